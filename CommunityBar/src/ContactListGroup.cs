/*
 * Mirrors one contact list as a group in the Contacts section. Each ContactAdded event builds a
 * ContactItem, stores it under the person's key and adds it to the group. ContactRemoved looks the
 * item up by that key, forgets it and takes it out of the group.
 */
using System.Collections;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactListGroup : Group
	{
		/// <summary>
		/// Person.Key to ContactItem; the key is how a removal finds the item added before.
		/// </summary>
		private Hashtable contactItems;
		private MainModel mainModel;
		private Section section;
		private ContactList contactList;
		private System.ComponentModel.Container components = null;

		public ContactListGroup(MainModel mainModel, Section section, ContactList contactList)
		{
			InitializeComponent();

			contactItems = new Hashtable();

			this.mainModel = mainModel;
			this.section = section;
			this.contactList = contactList;
			Title = this.contactList.Name;

			// No loop runs over the list here, so a contact gets an item only through a
			// ContactAdded event raised after this point.
			this.contactList.ContactAdded += new PersonEventHandler(contactList_ContactAdded);
			this.contactList.ContactRemoved += new PersonEventHandler(contactList_ContactRemoved);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() { components = new System.ComponentModel.Container(); }
		#endregion


		private void contactList_ContactAdded(object sender, PersonEventArgs e)
		{
			ContactItem contItem = new ContactItem(this, e.Person);
			// Hashtable.Add throws if the same key arrives twice.
			contactItems.Add(e.Person.Key, contItem);
			AddItem(contItem);
		}

		private void contactList_ContactRemoved(object sender, PersonEventArgs e)
		{
			// A key that was never added gives null from the indexer, and that null is what
			// RemoveItem receives.
			ContactItem contItem = (ContactItem) contactItems[e.Person.Key];
			contactItems.Remove(e.Person.Key);
			RemoveItem(contItem);
		}
	}
}
