/*
 * Hover view for the Contacts section: a single text box where pressing Enter asks the owner to
 * create a contact list with the typed name, then puts the placeholder text back.
 */
using System.Windows.Forms;

using CbModel;

namespace CommunityBar
{
	public class ContactsTooltipView : UserControl
	{
		private TextBox newContactListTextBox;
		private CbModel.MainModel model;
		private System.ComponentModel.Container components = null;

		public ContactsTooltipView(CbModel.MainModel model)
		{
			InitializeComponent();
			this.model = model;			
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.newContactListTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.newContactListTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newContactListTextBox.Location = new System.Drawing.Point(0, 0);
			this.newContactListTextBox.Name = "newContactListTextBox";
			this.newContactListTextBox.Size = new System.Drawing.Size(150, 20);
			this.newContactListTextBox.TabIndex = 0;
			this.newContactListTextBox.Text = "[New Contact List Name]";
			this.newContactListTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newContactListTextBox_KeyUp);
			this.Controls.Add(this.newContactListTextBox);
			this.Name = "ContactsTooltipView";
			this.ResumeLayout(false);

		}
		#endregion

		private void newContactListTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Only Enter acts; the text is sent as typed, with no check for empty text or for the
			// unchanged placeholder.
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				string name = newContactListTextBox.Text; 
				model.Owner.CreateContactList(name);
				newContactListTextBox.Text = "[New Contact List Name]";
			}
		}
	}
}
