/*
 * Mirrors one place subtree of the shared dictionary: its name at Key, items at Key/items/<guid>
 * and members at Key/member/<guid>, whose values are person keys. The constructor preloads known
 * members. Activate opens three subscriptions whose notifications keep the items and people tables
 * current and raise the item and person events. Activated fires once all three subscriptions have
 * reported ready, and from then on Name is read from the dictionary. Subscribe and Unsubscribe
 * only write or remove member entries; the tables change when the notifications come back.
 */
using System;
using System.Collections;
using GroupLab.Networking;
using CbModel;

namespace CbModel
{
	public class Place
	{
		/// <summary>
		/// Name used by the key-only constructor, returned by Name until the place is active.
		/// </summary>
		private const String DefaultName = "Default Place Name";

		private SharedDictionary sd;
		String key;
		MainModel mainModel;
		private Object tag;

		private Subscription itemChange;
		private Subscription nameChange;
		private Subscription personChange;

		/// <summary>
		/// Items keyed by their full dictionary path, as the item notifications report it.
		/// </summary>
		private Hashtable items;
		private Hashtable people;

		private String name;
		private bool itemChangeActive;
		private bool nameChangeActive;
		private bool personChangeActive;

		public Place(SharedDictionary sd, MainModel mainModel, String key, String name)
		{
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = key;
			this.name = name;
			
			items = new Hashtable();
			people = new Hashtable();
			// Preloading members lets IsSubscribed answer before Activate; persons the model
			// cannot find are left out.
			InitPeople();
			
			itemChangeActive = false;
			nameChangeActive = false;
			personChangeActive = false;
		}

		public Place(SharedDictionary sd, MainModel mainModel, String key) : this(sd, mainModel, key, DefaultName)
		{
		}

		public void Activate()
		{
			nameChange = new Subscription();
			nameChange.SubscriptionChanged += new SubscriptionChangedEventHandler(nameChange_SubscriptionChanged);
			nameChange.Notified += new SubscriptionEventHandler(nameChange_Notified);
			// The name subscription's Notified handler is empty; it matters only for readiness,
			// and Name reads the entry directly.
			nameChange.Pattern = Key;
			nameChange.Enabled = true;
			nameChange.Dictionary = sd;		

			itemChange = new Subscription();
			itemChange.SubscriptionChanged += new SubscriptionChangedEventHandler(itemChange_SubscriptionChanged);
			itemChange.Notified += new SubscriptionEventHandler(itemsChanged_Notified);
			itemChange.Pattern = Key + "/items/?";
			itemChange.Enabled = true;
			itemChange.Dictionary = sd;	
		
			personChange = new Subscription();
			personChange.SubscriptionChanged += new SubscriptionChangedEventHandler(personChange_SubscriptionChanged);
			personChange.Notified += new SubscriptionEventHandler(personChange_Notified);
			personChange.Pattern = Key + "/member/?";
			personChange.Enabled = true;
			personChange.Dictionary = sd;		
		}

		public void DeActivate()
		{
			// Subscriptions exist only after Activate; a place never activated skips this.
			if (nameChange != null)
			{
				nameChangeActive = false;
				itemChangeActive = false;
				personChangeActive = false;
				nameChange.Enabled = false;
				itemChange.Enabled = false;
				personChange.Enabled = false;	
			}
		}

		private void InitPeople()
		{
			Person person;
			// Keyed by person key, as person_Activated, IsSubscribed and the removal key them.
			foreach (GroupLab.Networking.Internals.Dictionary.Entry e in sd[Key + "/member/?"] as IEnumerable)
			{
				person = mainModel.GetPerson((String)e.Value);
				if (null != person)
					people[person.Key] = person;
			}
		}

		public override String ToString()
		{	
			return Name;
		}

		public MainModel MainModel
		{
			get
			{
				return mainModel;
			}
		}

		public void CreateItem(String itemType)
		{
			// For example Key + "/items/<guid>"; the map records the type, the owner's key and
			// this place's key, and itemsChanged_Notified builds the Item when the entry comes
			// back.
			String itemKey = Key + "/items/" + Guid.NewGuid().ToString();
			Map map = new Map();
			map["type"] = itemType;
			map["owner"] = mainModel.Owner.Key;
			map["place"] = Key;
			sd[itemKey] = map;
			// A second entry at the item path plus ".transient" holds this dictionary's Id.
			sd[itemKey + ".transient"] = sd.Id;
		}

		public bool Active
		{
			get
			{
				// Requires all three subscriptions to have reported ready.
				return itemChangeActive && nameChangeActive && personChangeActive;				
			}
		}

		public String Name
		{
			get
			{
				if (Active)
				{
					// Once active, the dictionary value at Key is returned, so renames show
					// through; before that, the constructor's name is returned.
					return (String)sd[key];
				}
				return name;
			}
		}

		public Object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public String Key
		{
			get
			{
				return key;
			}
		}

		public ICollection Items
		{
			get
			{
				return items.Values;
			}
		}

		public ICollection People
		{
			get
			{
				return people.Values;
			}
		}

		public void Subscribe(Person person)
		{
			// Skips the write only when the person is already in the people table, which fills on
			// activation.
			if (!IsSubscribed(person))
				sd[key + "/member/" + Guid.NewGuid().ToString()] = person.Key;
		}

		public void Unsubscribe(Person person) 
		{	
			ArrayList remove = new ArrayList();
			// Paths are gathered first and removed afterwards, so the dictionary is not altered
			// while its entries are enumerated.
			foreach (GroupLab.Networking.Internals.Dictionary.Entry e in sd[key + "/member/?"] as IEnumerable)
				if ((String)e.Value == person.Key)
					remove.Add(e.Path);
			
			foreach (String path in remove)
				sd.Remove(path);
		}

		public override bool Equals(Object obj)
		{
			return obj is Place && Key == ((Place)obj).Key;
		}
	
		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		// Determines if the person subscribes to this place
		public bool IsSubscribed(Person person)
		{
			return people.Contains(person.Key);
		}
		
		private void itemsChanged_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Added)
			{
				Item item = new Item(sd, mainModel, e.Path);
				// Hashtable.Add throws if the same path is reported as added twice.
				items.Add(e.Path, item);
				ItemEventArgs ev = new ItemEventArgs(item);
				OnItemAdded(ev);
			}
			else if (SubscriptionNotification.Removed == e.Reason)
			{
				// A path not in the table yields a null item, which the event then carries.
				Item item = (Item)items[e.Path];
				items.Remove(e.Path);
				ItemEventArgs pe = new ItemEventArgs(item);
				OnItemRemoved(pe);
			}
		}

		public event ItemEventHandler ItemAdded;
		protected virtual void OnItemAdded(ItemEventArgs e) 
		{
			if (ItemAdded != null) 
				ItemAdded(this, e);
		}
		public event ItemEventHandler ItemRemoved;
		protected virtual void OnItemRemoved(ItemEventArgs e) 
		{
			if (ItemRemoved != null) 
				ItemRemoved(this, e);
		}
		public event PersonEventHandler PersonSubscribed;
		protected virtual void OnPersonSubscribed(PersonEventArgs e) 
		{
			if (PersonSubscribed != null) 
				PersonSubscribed(this, e);
		}

		public event PersonEventHandler PersonUnsubscribed;
		protected virtual void OnPersonUnsubscribed(PersonEventArgs e) 
		{
			if (PersonUnsubscribed != null) 
				PersonUnsubscribed(this, e);
		}
		
		
		public event PlaceEventHandler Activated;
		protected virtual void OnActivate(PlaceEventArgs e) 
		{
			if (Activated != null) 
				Activated(this, e);
		}


		private void personChange_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.Added)
			{
				// The member entry's value is the person key; a person already active is recorded
				// at once, otherwise after its Activated event.
				Person person = new Person(sd, mainModel, (String)e.Value);
				if (!person.Active)
				{
					person.Activated += new PersonEventHandler(person_Activated);
					person.Activate();
				}
				else
				{
					PersonEventArgs ev = new PersonEventArgs(person);
					person_Activated(null, ev);
				}
			}
			else if (SubscriptionNotification.Removed == e.Reason && people.Contains((String)e.PreviousValue))
			{
				Person person = (Person)people[(String)e.PreviousValue];
				// Delete the items of this place owned by the person who unsubscribed
				foreach (Item item in this.Items)
					if (person == item.Owner)
						item.Delete();
				people.Remove((String)e.PreviousValue);
				PersonEventArgs pe = new PersonEventArgs(person);
				OnPersonUnsubscribed(pe);
			}
		}

		private void nameChange_Notified(object sender, SubscriptionEventArgs e)
		{
		}

		private void nameChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			// Each of the three readiness handlers sets its flag once; whichever arrives last sees
			// Active true and raises Activated.
			if (!nameChangeActive)
			{
				nameChangeActive = true;
				if (Active)
					OnActivate(new PlaceEventArgs(this));
			}
		}

		private void itemChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!itemChangeActive)
			{
				itemChangeActive = true;
				if (Active)
					OnActivate(new PlaceEventArgs(this));
			}
		}
		private void personChange_SubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (!personChangeActive)
			{
				personChangeActive = true;
				if (Active)
					OnActivate(new PlaceEventArgs(this));
			}
		}

		private void person_Activated(object sender, PersonEventArgs e)
		{
			// A person with more than one member entry is added and announced only once.
			if (!IsSubscribed(e.Person))
			{
				people.Add(e.Person.Key, e.Person);
				OnPersonSubscribed(e);
			}
		}

		/// <summary>
		/// Keys compare case-insensitively here, unlike Equals, which compares them case-sensitively
		/// as the hash does.
		/// </summary>
		public static bool operator!=(Place a, Place b)
		{
			if (Object.ReferenceEquals(a, null))
				if (Object.ReferenceEquals(b, null))
					return false;
				else return true;
			else
				if (Object.ReferenceEquals(b, null))
					return true;
				else return (0 != String.Compare(a.Key, b.Key, true));

		}

		public static bool operator==(Place a, Place b)
		{
			// Two nulls are equal, one null is not; otherwise "/places/A" equals "/places/a".
			if (Object.ReferenceEquals(a, null))
				if (Object.ReferenceEquals(b, null))
					return true;
				else return false;
			else
				if (Object.ReferenceEquals(b, null))
					return false;
				else return (0 == String.Compare(a.Key, b.Key, true));
			
		}	
	}

	/// <summary>
	/// Carries the place an event concerns, such as the one just activated or subscribed.
	/// </summary>
	public class PlaceEventArgs : EventArgs
	{
		private Place place;

		public PlaceEventArgs(Place place)
		{
			this.place = place;
		}

		public Place Place
		{
			get
			{
				return place;
			}
		}
	}
}
