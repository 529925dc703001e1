using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// An item in a group: the view GetView makes, and a small close button over it. Resting
	/// the mouse on it shows GetTooltipView beside the bar.
	/// </summary>
	public class Item : System.Windows.Forms.UserControl
	{
		private Group group;
		private System.Windows.Forms.Button closeButton;
		internal Control view; // null until ResetView
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Calls no virtual member: a subclass sets its own fields only after this.
		/// </summary>
		public Item(Group group)
		{
			InitializeComponent();
			this.group = group;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.closeButton.Location = new System.Drawing.Point(130, 0);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(20, 20);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "x";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// Item
			// 
			this.Controls.Add(this.closeButton);
			this.Name = "Item";
			this.Size = new System.Drawing.Size(150, 40);
			this.MouseHover += new System.EventHandler(this.Item_MouseHover);
			this.ResumeLayout(false);
		}
		#endregion

		public virtual int MaxHeight
		{
			get { return 40; }
		}

		public virtual int MinHeight
		{
			get { return 20; }
		}

		public virtual Control GetView(Size size)
		{
			Control empty = new Control();
			empty.Size = size;
			return empty;
		}

		public virtual Control GetTooltipView()
		{
			return null;
		}

		/// <summary>
		/// Shows a new view from GetView in place of the old one, and takes its size.
		/// </summary>
		public void ResetView(Size size)
		{
			if (view != null)
				Controls.Remove(view);
			view = GetView(size);
			view.Dock = DockStyle.Fill;
			view.MouseHover += new System.EventHandler(this.Item_MouseHover);
			Controls.Add(view);
			closeButton.BringToFront();
			Size = size;
		}

		/// <summary>
		/// Takes the item out of its group.
		/// </summary>
		protected virtual void closeButton_Click(object sender, EventArgs e)
		{
			group.RemoveItem(this);
		}

		private void Item_MouseHover(object sender, EventArgs e)
		{
			MainBar.ShowTooltip(this, GetTooltipView());
		}
	}
}
