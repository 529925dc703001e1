/*
 * Builds the Contacts section of the bar. Once the model has started, it listens to the owner's
 * contact list events; each new list gets a ContactListGroup, kept in a table keyed by the list
 * and added to the section. A removed list's group is looked up, forgotten and removed. One
 * tooltip view, made at construction, is returned on every hover.
 */
using System;
using System.Collections;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class ContactsSection : Section
	{
		private MainModel mainModel;
		/// <summary>
		/// ContactList to the ContactListGroup made for it; removal relies on the same list object
		/// coming back as the key.
		/// </summary>
		private Hashtable contactListsToGroups;
		private ContactsTooltipView ttView;
		private System.ComponentModel.Container components = null;

		public ContactsSection(MainModel mainModel)
		{
			InitializeComponent();
			this.mainModel = mainModel;
			Title = "Contacts";
			contactListsToGroups = new Hashtable();
			// Built once and returned on every hover, so its text box keeps its state between
			// hovers.
			ttView = new ContactsTooltipView(this.mainModel);
			this.mainModel.Started += new System.EventHandler(this.mainModel_Started);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose();	}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() { components = new System.ComponentModel.Container(); }
		#endregion


		/// <summary>
		/// The owner's events are hooked here, when the model reports Started, not in the
		/// constructor.
		/// </summary>
		private void mainModel_Started(object sender, EventArgs e)
		{
			this.mainModel.Owner.ContactListAdded += new ContactListEventHandler(this.Owner_ContactListAdded);
			mainModel.Owner.ContactListRemoved += new ContactListEventHandler(this.Owner_ContactListRemoved);
		}

		private void Owner_ContactListAdded(object sender, ContactListEventArgs e)
		{
			ContactListGroup clGroup = new ContactListGroup(mainModel, this, e.ContactList);
			// Hashtable.Add throws if the same list is reported twice.
			this.contactListsToGroups.Add(e.ContactList, clGroup);
			AddGroup(clGroup);
		}

		private void Owner_ContactListRemoved(object sender, ContactListEventArgs e)
		{
			// An unknown list gives null from the table, so RemoveGroup is handed null.
			ContactListGroup group = (ContactListGroup) (this.contactListsToGroups[e.ContactList]);
			this.contactListsToGroups.Remove(e.ContactList);
			RemoveGroup(group);
		}


		public override System.Windows.Forms.Control GetTooltipView() 
		{
			return ttView;
		}
	}
}
