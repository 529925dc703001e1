/*
 * Models the local user as a Person that also tracks the places it belongs to and the contact
 * lists it owns, all kept in the shared dictionary. InitPerson marks the user Online and writes a
 * default presence map. Activate opens two subscriptions: one over the member entries of every
 * place, and one over this owner's contact-list entries. Their notifications update the local
 * tables and raise the events; SubscribePlace and CreateContactList only write entries and wait
 * for them to come back. Activated is raised through CheckActive once both subscriptions and the
 * two base flags report ready.
 */
using System;
using GroupLab.Networking;
using System.Collections;
using CbModel;

namespace CbModel
{
	public class Owner : Person
	{
		private Subscription subscriptionChange;
		private bool subscriptionChangeActive;
		private Subscription contactListChange;
		private bool contactListChangeActive;
		/// <summary>
		/// Keys of places whose activation has completed; filled by place_Activated, so
		/// IsSubscribed stays false between SubscribePlace and the place becoming active.
		/// </summary>
		private ArrayList subscribedPlaceKeys;
		/// <summary>
		/// Contact lists keyed by the dictionary path of their presence entry, such as Key +
		/// "/contactlist/&lt;guid&gt;/presence".
		/// </summary>
		private Hashtable contactLists;
		public Owner(SharedDictionary sd, MainModel mainModel, String email, String displayName) : base(sd, mainModel, email, displayName) 
		{
			this.mainModel = mainModel;
		}

		public Owner(SharedDictionary sd, MainModel mainModel, String key) : base(sd, mainModel, key) 
		{
			this.mainModel = mainModel;
		}

		protected override void InitPerson()
		{
			base.InitPerson();
			subscribedPlaceKeys = new ArrayList();
			contactLists = new Hashtable();
			subscriptionChangeActive = false;	
			contactListChangeActive = false;
			sd[Key + "/status"] = "Online";
			// The presence shown to those who are on none of this owner's contact lists.
			Map presence = new Map();
			presence["owner"] = Key;
			presence["type"] = "Presence";
			sd[Key + "/default_presence"] = presence;
		}

		public override bool Equals(Object obj)
		{
			// Equal to any person with the same Key, as Person.Equals has it.
			return base.Equals(obj);
		}
	
		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
		
		public void LogOut()
		{
			sd[Key + "/status"] = "OffLine";
		}

		public override void Activate()
		{
			base.Activate();

			subscriptionChange = new Subscription();
			subscriptionChange.Notified += new SubscriptionEventHandler(subscriptionChange_Notified);
			subscriptionChange.SubscriptionChanged += new SubscriptionChangedEventHandler(subscriptionChange_SubscriptionChanged);
			// Each ? matches one segment, so this hears every member entry of every place, for
			// example "/places/p1/member/<guid>"; subscriptionChange_Notified keeps only those
			// naming this owner.
			subscriptionChange.Pattern = "/places/?/member/?";
			subscriptionChange.Enabled = true;
			subscriptionChange.Dictionary = sd;

			contactListChange = new Subscription();
			contactListChange.Notified += new SubscriptionEventHandler(contactListChange_Notified);
			contactListChange.SubscriptionChanged += new SubscriptionChangedEventHandler(contactListChange_SubscriptionChanged);
			contactListChange.Pattern = Key + "/contactlist/?/?";
			contactListChange.Enabled = true;
			contactListChange.Dictionary = sd;
		}
		
		public override void DeActivate()
		{
			base.DeActivate();
			subscriptionChangeActive = false;
			subscriptionChange.Enabled = false;
			contactListChangeActive = false;
			contactListChange.Enabled = false;
		}
		
		public void SubscribePlace(Place place)
		{
			// Each call writes a fresh GUID-named entry holding this owner's key; the place is
			// recorded only when the Added notification arrives and the place activates.
			sd[place.Key + "/member/" + Guid.NewGuid().ToString()] = Key;
		}

		public void UnsubscribePlace(Place place)
		{
			// Place.Unsubscribe removes every member entry of this owner under the place; the key
			// leaves subscribedPlaceKeys when the Removed notification comes back.
			place.Unsubscribe(this);
		}

		// Used for subscribe and unsubscribe events

		public event PlaceEventHandler SubscribedPlace;
		protected virtual void OnSubscribedPlace(PlaceEventArgs e) 
		{
			if (SubscribedPlace != null) 
				SubscribedPlace(this, e);
		}
		public event PlaceEventHandler UnsubscribedPlace;
		protected virtual void OnUnsubscribedPlace(PlaceEventArgs e) 
		{
			if (UnsubscribedPlace != null) 
				UnsubscribedPlace(this, e);
		}
		public event ContactListEventHandler ContactListAdded;
		protected virtual void OnContactListAdded(ContactListEventArgs e) 
		{
			if (ContactListAdded != null) 
				ContactListAdded(this, e);
		}
		public event ContactListEventHandler ContactListRemoved;
		protected virtual void OnContactListRemoved(ContactListEventArgs e) 
		{
			if (ContactListRemoved != null) 
				ContactListRemoved(this, e);
		}

		protected override void CheckActive()
		{
			// nameChangeActive and ownerContactActive belong to the base; each SubscriptionChanged
			// handler sets its flag and calls this, so Activated is raised only when the last of
			// the four is ready.
			if (subscriptionChangeActive && nameChangeActive && ownerContactActive && contactListChangeActive)
				OnActivated(new PersonEventArgs(this));
		}

		private void subscriptionChange_Notified(object sender, SubscriptionEventArgs e)
		{
			// A removal carries a null Value, so the old value identifies whose membership ended;
			// an addition is matched by its new value.
			if ((e.Value == null && (string)e.PreviousValue == Key) || (string)e.Value == Key)
			{
				// For "/places/p1/member/abc", the index of "/member" is 10, leaving placeKey
				// "/places/p1".
				int index = e.Path.LastIndexOf("/member");
				String placeKey = e.Path.Substring(0, index);
				Place place = new Place(sd, mainModel, placeKey);
				if (e.Reason == SubscriptionNotification.Added)
				{
					// The place is recorded and SubscribedPlace raised only after it activates, in
					// place_Activated, so listeners get a place whose subscriptions are live.
					place.Activated += new PlaceEventHandler(place_Activated);
					place.Activate();
				}
				else if (SubscriptionNotification.Removed == e.Reason)
				{
					subscribedPlaceKeys.Remove(place.Key);
					PlaceEventArgs pe = new PlaceEventArgs(place);
					OnUnsubscribedPlace(pe);
				}
			}
		}

		private void place_Activated(object sender, PlaceEventArgs e)
		{
			subscribedPlaceKeys.Add(e.Place.Key);				
			OnSubscribedPlace(e);
		}

		private void subscriptionChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!subscriptionChangeActive)
			{
				subscriptionChangeActive = true;
				CheckActive();
			}
		}

		public bool IsSubscribed(Place place)
		{
			return subscribedPlaceKeys.Contains(place.Key);
		}
		public void CreateContactList(String name)
		{	
			Map contactList = new Map();
			contactList["owner"] = Key;
			contactList["type"] = "Presence";
			contactList["name"] = name;

			sd[Key + "/contactlist/" + Guid.NewGuid().ToString() + "/presence"] = contactList;
		}

		private void contactListChange_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Added)
			{
				// The list is stored at once so a later removal can find it, but ContactListAdded
				// waits for its activation.
				ContactList contacts = new ContactList(sd, mainModel, this, e.Path);
				contactLists.Add(e.Path, contacts);
				contacts.Activated += new ContactListEventHandler(contacts_Activated);
				contacts.Activate();
			}
			else if (SubscriptionNotification.Removed == e.Reason)
			{
				// A path missing from the table gives null here, and the event then carries null.
				ContactList contacts = (ContactList)contactLists[e.Path];
				contactLists.Remove(e.Path);
				ContactListEventArgs pe = new ContactListEventArgs(contacts);
				OnContactListRemoved(pe);
			}
		}

		private void contactListChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!contactListChangeActive)
			{
				contactListChangeActive = true;
				CheckActive();
			}
		}

		private void contacts_Activated(object sender, ContactListEventArgs e)
		{
			ContactListEventArgs ev = new ContactListEventArgs(e.ContactList);
			OnContactListAdded(ev);
		}
	}
}
