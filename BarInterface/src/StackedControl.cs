using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// A header, shown once Title is set, and under it the controls added, stacked from the top
	/// in the order added, each as wide as this; the height follows them. Resting the mouse on
	/// the header shows GetTooltipView beside the bar.
	/// </summary>
	public class StackedControl : UserControl
	{
		internal Label header;
		private ArrayList stacked;
		private bool stacking;
		private System.ComponentModel.Container components = null;

		public StackedControl()
		{
			InitializeComponent();
			stacked = new ArrayList();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.header = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// header
			// 
			this.header.BackColor = System.Drawing.SystemColors.ControlDark;
			this.header.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(150, 0);
			this.header.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.header.MouseHover += new System.EventHandler(this.header_MouseHover);
			// 
			// StackedControl
			// 
			this.Controls.Add(this.header);
			this.Name = "StackedControl";
			this.Size = new System.Drawing.Size(150, 0);
			this.Resize += new System.EventHandler(this.StackedControl_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		public string Title
		{
			get { return header.Text; }
			set
			{
				header.Text = value;
				header.Height = 18;
				Restack();
			}
		}

		public virtual Control GetTooltipView()
		{
			return null;
		}

		internal void AddStacked(Control control)
		{
			stacked.Add(control);
			Controls.Add(control);
			control.SizeChanged += new EventHandler(this.StackedControl_Resize);
			Restack();
		}

		/// <summary>
		/// A control that is not stacked here is no error.
		/// </summary>
		internal void RemoveStacked(Control control)
		{
			if (!stacked.Contains(control))
				return;
			stacked.Remove(control);
			control.SizeChanged -= new EventHandler(this.StackedControl_Resize);
			Controls.Remove(control);
			Restack();
		}

		private void Restack()
		{
			if (stacking)
				return;
			stacking = true;
			header.Width = Width;
			int y = header.Height;
			foreach (Control control in stacked)
			{
				control.SetBounds(0, y, Width, control.Height);
				y += control.Height;
			}
			Height = y;
			stacking = false;
		}

		private void StackedControl_Resize(object sender, EventArgs e)
		{
			Restack();
		}

		private void header_MouseHover(object sender, EventArgs e)
		{
			MainBar.ShowTooltip(this, GetTooltipView());
		}
	}
}
