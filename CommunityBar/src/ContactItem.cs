/*
 * Shows one contact of a contact list group as a bar item, getting both its tile and its hover
 * view from the contact's presence for the owner and keeping no view of its own.
 */
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactItem : BarInterface.Item
	{
		private ContactListGroup clGroup;
		private Person contact;
		private System.ComponentModel.Container components = null;

		public ContactItem(ContactListGroup clGroup, Person contact)
			: base(clGroup)
		{
			InitializeComponent();
			this.clGroup = clGroup;
			this.contact = contact;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if( components != null )  components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() { components = new System.ComponentModel.Container(); }
		#endregion

		public override System.Windows.Forms.Control GetTooltipView()
		{
			// The hover view is always asked for at a fixed 150 by 150, whatever the size of the
			// bar.
			return contact.GetPresenceForOwner().GetTransientFocus(new System.Drawing.Size(150, 150));
		}

		public override System.Windows.Forms.Control GetView(System.Drawing.Size size)
		{
			// Unlike the tooltip, the tile takes the size the caller passes in.
			return contact.GetPresenceForOwner().GetTile(size);
		}
	}
}
