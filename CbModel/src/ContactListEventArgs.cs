/*
 * Carries the contact list that raised an Activated event to its handlers.
 */
namespace CbModel {
	public class ContactListEventArgs {
		private ContactList contactList;

		public ContactListEventArgs(ContactList contactList) {
			this.contactList = contactList;
		}

		public ContactList ContactList {
			get {
				return contactList;
			}
		}

	}
}
