/*
 * Hover view for one item of a place: it shows the model item's transient focus view filling the
 * control, with a small "<" button laid over the top left corner. The button asks the model item
 * to separate itself, and RefreshView swaps in a newly built view at a given size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CbModel;

namespace CommunityBar
{
	public class ItemTooltipView : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button separateBtn;
		private CbModel.Item modelItem;
		private Control view; // The view shown now, null before the first RefreshView
		private System.ComponentModel.Container components = null;

		public ItemTooltipView(CbModel.Item modelItem)
		{
			InitializeComponent();
			this.modelItem = modelItem;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.separateBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// separateBtn
			// 
			this.separateBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.separateBtn.Location = new System.Drawing.Point(1, 1);
			this.separateBtn.Name = "separateBtn";
			this.separateBtn.Size = new System.Drawing.Size(23, 23);
			this.separateBtn.TabIndex = 0;
			this.separateBtn.Text = "<";
			this.separateBtn.Click += new System.EventHandler(this.separateBtn_Click);
			// 
			// ItemTooltipView
			// 
			this.Controls.Add(this.separateBtn);
			this.Name = "ItemTooltipView";
			this.ResumeLayout(false);

		}
		#endregion

		private void separateBtn_Click(object sender, EventArgs e)
		{
			// The view does nothing itself; what separating means is left to the model item.
			modelItem.SeparateItem();
		}

		/// <summary>
		/// The view shown before goes; SendToBack keeps the separate button drawn above the
		/// fill-docked view.
		/// </summary>
		public void RefreshView(Size size) 
		{
			// The control is resized first, so the new view and the fill docking work at the
			// requested size.
			this.Size = size;
			if (view != null)
				view.Dispose();
			// A new view is requested on every call rather than resized.
			view = modelItem.GetTransientFocus(size);
			view.Dock = DockStyle.Fill;
			this.Controls.Add(view);
			view.SendToBack();
		}
	}
}
