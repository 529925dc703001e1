namespace CbModel {
	using System;
	using GroupLab.Networking;
	using System.Security.Cryptography;

	/// <summary>
	/// A user at "/users/`email`"; becomes usable only after its name and status subscriptions
	/// report in.
	/// </summary>
	public class Person {
		protected SharedDictionary sd;
		protected MainModel mainModel;
		private string key;
		private Item presenceItem; // The presence item for the owner for this user
		private Subscription nameChange;
		private Subscription statusChange;
		private Subscription ownerContact;
		private Subscription presence;
		protected bool nameChangeActive;
		protected bool statusChangeActive;
		protected bool ownerContactActive;
		protected bool presenceActive;
		

		public Person(SharedDictionary sd, MainModel mainModel, string email, string displayName) {
			// Writes the display name into the shared dictionary before the fields are set.
			this.key = "/users/`" + email + "`";
			sd[key] = displayName;
			this.sd = sd;
			this.mainModel = mainModel;
			InitPerson();
		}

		public Person(SharedDictionary sd, MainModel mainModel, string key) {
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = key;
			InitPerson();
		}

		protected virtual void InitPerson() {
			this.nameChangeActive = false;
			this.statusChangeActive = false;
			this.ownerContactActive = false;
			this.presenceActive = false;
		}


		// Operators

		public static bool operator!=(Person a, Person b) {
			if (Object.ReferenceEquals(a, null)) {
				if (Object.ReferenceEquals(b, null)) return false;
				else return true;
			} else {
				if (Object.ReferenceEquals(b, null)) return true;
				else return (0 != String.Compare(a.Key, b.Key, true));
			}
		}
		
		public static bool operator==(Person a, Person b) {
			if (Object.ReferenceEquals(a, null)) {
				if (Object.ReferenceEquals(b, null)) return true;
				else return false;
			} else {
				if (Object.ReferenceEquals(b, null)) return false;
				else return (0 == String.Compare(a.Key, b.Key, true));
			}
		}
		
		public override bool Equals(object obj) {
			return obj is Person && Key == ((Person)obj).Key;
		}
		
		public override int GetHashCode() {
			return Key.GetHashCode();
		}
		
		public virtual void Activate() {
			// Subscribe to changes to the contact list that contains the owner. Started first, as
			// subscriptions answer in order: its flag is set before the name and status flips run
			// CheckActive.
			ownerContact = new Subscription ();
			ownerContact.BeginInit ();
			ownerContact.SubscriptionChanged +=
				new SubscriptionChangedEventHandler (ownerContact_SubscriptionChanged);
			ownerContact.Notified +=
				new SubscriptionEventHandler (ownerContact_Notified);
			// Owner key appended to this person's key names the entry that holds which of this
			// person's contact lists has the owner.
			ownerContact.Pattern = key + mainModel.Owner.Key;
			ownerContact.Enabled = true;
			ownerContact.Dictionary = sd;
			ownerContact.EndInit ();

			//Subscribe to name changes.
			nameChange = new Subscription ();
			nameChange.BeginInit ();
			nameChange.SubscriptionChanged +=
				new SubscriptionChangedEventHandler (nameChange_SubscriptionChanged);
			nameChange.Notified +=
				new SubscriptionEventHandler (nameChange_Notified);
			nameChange.Pattern = key;
			nameChange.Enabled = true;
			nameChange.Dictionary = sd;
			nameChange.EndInit ();

			// Subscribe to status changes.
			statusChange = new Subscription ();
			statusChange.BeginInit ();
			statusChange.SubscriptionChanged +=
				new SubscriptionChangedEventHandler (statusChange_SubscriptionChanged);
			statusChange.Notified +=
				new SubscriptionEventHandler (statusChange_Notified);
			statusChange.Pattern = key + "/status";
			statusChange.Enabled = true;
			statusChange.Dictionary = sd;
			statusChange.EndInit ();

		}
		public virtual void DeActivate() {
			// Every subscription is turned off; presence exists only once a contact list holds the
			// owner.
			nameChangeActive = false;
			nameChange.Enabled = false;
			statusChangeActive = false;
			statusChange.Enabled = false;
			ownerContactActive = false;
			ownerContact.Enabled = false;
			presenceActive = false;
			if (presence != null)
				presence.Enabled = false;
		}
		/// <summary>
		/// Active ignores ownerContactActive, so DisplayName works before Activated is raised.
		/// </summary>
		public virtual bool Active {
			get {
				return nameChangeActive && statusChangeActive;
			}
		}

		public string DisplayName {
			get {
				// Throws until both name and status subscriptions have reported in.
				if (Active) return (string)sd[key];
				else throw new Exception("Person not active yet.");
			}
		}

		public string Key {
			get {
				return key;
			}
		}

		public override string ToString() {
			return DisplayName;
		}

		public event EventHandler NameChanged;
		protected virtual void OnNameChanged(EventArgs e) {
			if(NameChanged != null) {
				NameChanged(this, e);
			}
		}

		/// <summary>
		/// CheckActive runs after each of the name, status and owner contact flips; ownerContact
		/// is asked first, so for the owner's own person too Activated is raised once, on the
		/// last flip.
		/// </summary>
		public event PersonEventHandler Activated; // Should only be called once
		protected virtual void OnActivated(PersonEventArgs e) {
			if (Activated != null) {
				Activated(this, e);
			}
		}
		public event PersonEventHandler StatusChanged;
		protected virtual void OnStatusChanged(PersonEventArgs e) {
			if(StatusChanged != null) {
				StatusChanged(this, e);
			}
		}

		#region Event Handlers
		private void nameChange_Notified(object sender, SubscriptionEventArgs e) {
			System.EventArgs ea = new System.EventArgs();
			OnNameChanged(ea);
		}

		/// <summary>
		/// Active means name, status and the owner's contact entry have all reported in; the owner
		/// itself skips the last one.
		/// </summary>
		protected virtual void CheckActive() {
			bool active = false;
			if (nameChangeActive && statusChangeActive) {
				if (ownerContactActive) {
					active = true;
				} else if (this.Equals(mainModel.Owner)) {
					// This is an exception. If this is the owner, then we do not want to wait for
					// him to subscribe to his own changes - they will never come!
					active = true;
				}
			}
			if (active) {
				// We have reached the peak of "active", and so we can go on.
				PersonEventArgs ea = new PersonEventArgs(this);
				OnActivated(ea);
			}
		}

		private void nameChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e) {
			if (!nameChangeActive) {
				nameChangeActive = true;
				CheckActive();
			}
		}
		
		private void statusChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e) {
			if (!statusChangeActive) {
				statusChangeActive = true;
				CheckActive();
			}
		}
		
		private void statusChange_Notified(object sender, SubscriptionEventArgs e) {
			if(SubscriptionNotification.PathModified == e.Reason) {
				PersonEventArgs pe = new PersonEventArgs(this);
				OnStatusChanged(pe);
			}
		}

		private void ownerContact_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e) {
			if (!ownerContactActive) {
				ownerContactActive = true;

				// We have to check for the case where old presences exist, and the person already exists in a contact list
				// with the owner.
				if (sd.Contains(key + mainModel.Owner.Key)) {
					// This person already has a contact list, so use that.
					InitPresence((string)sd[key + mainModel.Owner.Key]);
				}
				CheckActive();
			}
		}
		
		private void ownerContact_Notified(object sender, SubscriptionEventArgs e) {
			if (SubscriptionNotification.PathAdded == e.Reason) {
				InitPresence((string) e.Value);
			} else if (SubscriptionNotification.PathModified == e.Reason) {
				// Contact List Changed
				presenceActive = false;
				// Points the existing presence subscription at the new list; it must already exist
				// from InitPresence.
				presence.Pattern = (string)e.Value;
			} else if (SubscriptionNotification.PathRemoved == e.Reason) {
				// Contact List Removed
				presenceActive = false;
				presence.Enabled = false;
			}
		}

		private void InitPresence(string contactListKey) {
			// We have a new contact list! So lets look at the presence!
			presence = new Subscription();
			presence.BeginInit();
			presence.Pattern = contactListKey;
			presence.Dictionary = sd;
			presence.SubscriptionChanged +=
				new SubscriptionChangedEventHandler
				  (presence_SubscriptionChanged);
			presence.Notified +=
				new SubscriptionEventHandler(presence_Notified);
			presence.Enabled = true;
			presence.EndInit();
		}

		private void presence_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e) {
			// Only these reasons mark presence as ready; any other leaves it false.
			if (SubscriptionNotification.PathAdded == e.Reason ||
				SubscriptionNotification.PathModified == e.Reason) {
				presenceActive = true;
			}
		}
		
		private void presence_Notified(object sender, SubscriptionEventArgs e) {
		}

		/// <summary>
		/// Builds a new Item on every call; without a ready presence it falls back to this person's
		/// default presence entry.
		/// </summary>
		public Item GetPresenceForOwner() {
			// The first time someone calls this, we will see what the presence actually is,
			// because it is now needed.
			if (presenceActive)
				this.presenceItem = new Item(this.sd, mainModel, presence.Pattern);
			else
				this.presenceItem =
					new Item(this.sd, mainModel, key + "/default_presence");
		
			return this.presenceItem;
		}
		#endregion Event Handlers
	}
}
