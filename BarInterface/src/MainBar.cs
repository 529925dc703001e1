using System;
using System.Drawing;
using System.Windows.Forms;

namespace BarInterface
{
	/// <summary>
	/// The bar: its sections stacked from the top in the order added, and one tooltip window at
	/// a time beside it.
	/// </summary>
	public class MainBar : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel scroller;
		private StackedControl sections;
		private Form tooltip;
		private System.ComponentModel.Container components = null;

		public MainBar()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.scroller = new System.Windows.Forms.Panel();
			this.sections = new StackedControl();
			this.scroller.SuspendLayout();
			this.SuspendLayout();
			// 
			// scroller
			// 
			this.scroller.AutoScroll = true;
			this.scroller.Controls.Add(this.sections);
			this.scroller.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scroller.Location = new System.Drawing.Point(0, 0);
			this.scroller.Name = "scroller";
			this.scroller.Size = new System.Drawing.Size(292, 273);
			this.scroller.TabIndex = 0;
			// 
			// sections
			// 
			this.sections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.sections.Location = new System.Drawing.Point(0, 0);
			this.sections.Name = "sections";
			this.sections.Size = new System.Drawing.Size(292, 0);
			// 
			// MainBar
			// 
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.scroller);
			this.Name = "MainBar";
			this.Text = "MainBar";
			this.scroller.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public void AddSection(Section section)
		{
			sections.AddStacked(section);
		}

		/// <summary>
		/// A section that is not shown is no error.
		/// </summary>
		public void RemoveSection(Section section)
		{
			sections.RemoveStacked(section);
		}

		/// <summary>
		/// Shows the view in a window beside the bar that holds the element, in place of the
		/// tooltip shown before; nothing for a null view.
		/// </summary>
		internal static void ShowTooltip(Control element, Control view)
		{
			MainBar bar = element.FindForm() as MainBar;
			if (bar == null)
				return;
			bar.CloseTooltip();
			if (view == null)
				return;
			bar.tooltip = new Form();
			bar.tooltip.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			bar.tooltip.ShowInTaskbar = false;
			bar.tooltip.StartPosition = FormStartPosition.Manual;
			bar.tooltip.Location = new Point(bar.Right, Cursor.Position.Y);
			bar.tooltip.ClientSize = view.Size;
			view.Location = new Point(0, 0);
			bar.tooltip.Controls.Add(view);
			bar.tooltip.Deactivate += new EventHandler(bar.tooltip_Deactivate);
			bar.tooltip.FormClosing += new FormClosingEventHandler(bar.tooltip_FormClosing);
			bar.tooltip.Show(bar);
			bar.tooltip.Activate();
		}

		private void CloseTooltip()
		{
			if (tooltip == null)
				return;
			Form closing = tooltip;
			tooltip = null;
			closing.Close();
		}

		private void tooltip_Deactivate(object sender, EventArgs e)
		{
			CloseTooltip();
		}

		/// <summary>
		/// The view is taken out first, whether CloseTooltip or the window's own close box closes
		/// it: closing the window must not dispose it.
		/// </summary>
		private void tooltip_FormClosing(object sender, FormClosingEventArgs e)
		{
			((Form)sender).Controls.Clear();
		}
	}
}
