/*
 * Keeps one contact list of the owner in the shared dictionary and reports people joining or
 * leaving it. A contact is an entry at the owner's key plus the person's key, with this list's key
 * as its value. AddContact and RemoveContact write and remove these entries, and the subscription
 * started by Activate reports them back through contactSub_Notified. People the model does not
 * know yet are held as null and announced once the model's PersonAdded reports them.
 */
namespace CbModel {
	using System;
	using System.Collections;

	using GroupLab.Networking;

	public class ContactList {
		private SharedDictionary sd;
		private Subscription contactSub; // Notifies of new contacts being added/removed
		private MainModel mainModel;
		private Owner owner;

		private string key;

		/// <summary>
		/// Maps a person key to its Person; the value stays null until the model reports that
		/// person.
		/// </summary>
		private Hashtable contacts; // A list of contacts to this list (by key)

		private Item presence; // The sideitem that stores the presence for this contact list

		public ContactList(SharedDictionary sd, MainModel mainModel, Owner owner, string key)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.owner = owner;

			this.key = key;

			contacts = new Hashtable();

			// Init presence item
			presence = new Item(this.sd, this.mainModel, Key);
		}

		public string Key {
			get {
				return key;
			}
		}

		public string Name {
			get {
				// Requires the entry at Key to be a Map holding a "name" string, or the cast
				// fails.
				return (string)((Map)sd[Key])["name"];	
			}
		}

		public void Delete() {
			sd.Remove(Key);
		}

		// Events 
		public event ContactListEventHandler Activated; // Activated
		protected virtual void OnActivate(ContactListEventArgs e) {
			if (Activated != null) {
				Activated(this, e);
			}
		}

		public event PersonEventHandler ContactAdded;
		protected virtual void OnContactAdded(PersonEventArgs e) {
			if (ContactAdded != null) ContactAdded(this, e);
		}
		public event PersonEventHandler ContactRemoved;
		protected virtual void OnContactRemoved(PersonEventArgs e) {
			if (ContactRemoved != null) ContactRemoved(this, e);
		}


		// Methods

		public void Activate()	{
			// Activate Contacts
			contactSub = new Subscription ();
			contactSub.BeginInit ();
			contactSub.SubscriptionChanged +=
				new SubscriptionChangedEventHandler (contactSub_SubscriptionChanged);
			contactSub.Notified +=
				new SubscriptionEventHandler (contactSub_Notified);
			contactSub.Enabled = true;
			// Matches the entries AddContact writes: paths under the owner's key in /users/ whose
			// value is this list's key.
			contactSub.Pattern = owner.Key + "/users/?|value is " + key;
			contactSub.Dictionary = sd;
			contactSub.EndInit ();
			// Contacts reported before the model knows the person are shown once it does.
			mainModel.PersonAdded += new PersonEventHandler(mainModel_PersonAdded);
		}

		public void AddContact(Person person) {
			string k = owner.Key + person.Key;
			// The entry holds a single list key, so a person sits on at most one of this owner's
			// lists at a time.
			sd[k] = Key;
		}
		
		public void RemoveContact(Person person) {
			sd.Remove(owner.Key + person.Key);
		}


		// Event handlers

		private void contactSub_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e) {
			ContactListEventArgs args = new ContactListEventArgs(this);
			OnActivate(args);
		}

		private void contactSub_Notified(object sender, SubscriptionEventArgs e) {
			// The entry is at owner key plus person key (AddContact), so the person key is the rest
			// of the path after the owner's key.
			string personKey = e.Path.Substring(owner.Key.Length);
			Person person = mainModel.GetPerson(personKey);
			PersonEventArgs args = new PersonEventArgs(person);
			if (e.Reason == SubscriptionNotification.PathAdded) {
				// Hashtable.Add throws on a key already held, so each person key must be added
				// once before it is removed.
				contacts.Add(personKey, person);
				if (person != null)
					OnContactAdded(args);
			} else if (e.Reason == SubscriptionNotification.PathRemoved) {
				contacts.Remove(personKey);
				// Raised even when the model does not know the person, so the event's person can
				// be null.
				OnContactRemoved(args);
			}
		}

		private void mainModel_PersonAdded(object sender, PersonEventArgs e) {
			// Only a key held with a null person is filled, so a contact already announced is not
			// raised twice.
			if (contacts.Contains(e.Person.Key) && contacts[e.Person.Key] == null) {
				contacts[e.Person.Key] = e.Person;
				OnContactAdded(e);
			}
		}


		// Operators

		public static bool operator!=(ContactList a, ContactList b) {
			if(object.ReferenceEquals(a, null)) {
				if(object.ReferenceEquals(b, null)) return false;
				else return true;
			} else {
				if(object.ReferenceEquals(b, null)) return true;
				else return (0 != String.Compare(a.Key, b.Key, true));
			}
		}
		
		/// <summary>
		/// Two nulls are equal; otherwise keys are compared ignoring case, so "/A" equals "/a".
		/// </summary>
		public static bool operator==(ContactList a, ContactList b) {
			if(object.ReferenceEquals(a, null)) {
				if(object.ReferenceEquals(b, null)) return true;
				else return false;
			} else {
				if(object.ReferenceEquals(b, null)) return false;
				else return (0 == String.Compare(a.Key, b.Key, true));
			}
		}
	}
}
