namespace CbModel {
	using System;
	using System.ComponentModel;
	using System.Collections;

	using GroupLab.Networking;
	using System.Windows.Forms;
	using System.ComponentModel.Design;

	/// <summary>
	/// Holds the connection and the places and people seen on it; sign-in flows from PromptForLogin
	/// to Start, then sd_Opened, then owner_Activated.
	/// </summary>
	public class MainModel : System.ComponentModel.Component {
		private SharedDictionary sd;
		private PromptForLoginForm loginForm;
		private bool deliberateStop;

		private Owner owner;
		private Hashtable places;
		private Hashtable people;

		private Subscription placesChanged;
		private Subscription peopleChanged;

		public MainModel(System.ComponentModel.IContainer container) : this()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
				
		public MainModel()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
			places = new Hashtable();
			people = new Hashtable();
			sd = new SharedDictionary();
			// Set before the handlers are attached so dictionary events are raised on the
			// synchronizing object.
			sd.SynchronizingObject = this.SynchronizingObject;
			sd.Opened +=
				new System.EventHandler(sd_Opened);
			sd.Disconnected +=
				new GroupLab.Networking.DisconnectedEventHandler (sd_Disconnected);
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion

		/// <summary>
		/// useful for debugging, set equal to the ui thread on forms with a timer etc.
		/// </summary>
		[DefaultValue(null)]
		[Description ("The object used to synchronise events.")]
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject {
			get {
				// Its not always obvious what the synchronising obj shouuld be.
				if (this.DesignMode && sd.SynchronizingObject == null)
				{
					IDesignerHost host =
						this.GetService(typeof(IDesignerHost)) as IDesignerHost;

					if (host != null)
						sd.SynchronizingObject = host.RootComponent as ISynchronizeInvoke;
				}
				return sd.SynchronizingObject;
			}
			set {
				sd.SynchronizingObject = value;
			}
		}
		
		public ICollection ItemTypes {
			get {
				// Uses the owner at the time of the first call, which may still be null before
				// sign-in.
				return ItemFactory.GetItemFactory(sd, owner).GetItemTypeNames();
			}
		}

		public void CreatePlace(string placeName) {
			// A new GUID per call, so two places may share a name.
			string key = "/places/" + System.Guid.NewGuid().ToString();
			sd[key] = placeName;
		}

		public Owner Owner {
			get {
				return owner;
			}
		}

		public ICollection Places {
			get {
				return places.Values;
			}
		}

		public Place GetPlace(string key) {
			return (Place)places[key];
		}

		public Person GetPerson(string key) {
			return (Person)people[key];
		}

		#region events
		public event System.EventHandler Started;
		protected virtual void OnStarted(EventArgs e) {
			if(Started != null) {
				Started(this, e);
			}
		}
		public event System.EventHandler Stopped;
		protected virtual void OnStopped(EventArgs e) {
			if(Stopped != null) {
				Stopped(this, e);
			}
		}
		public event PlaceEventHandler PlaceAdded;
		protected virtual void OnPlaceAdded(PlaceEventArgs e) {
			if(PlaceAdded != null) {
				PlaceAdded(this, e);
			}
		}
		public event PlaceEventHandler PlaceRemoved;
		protected virtual void OnPlaceRemoved(PlaceEventArgs e) {
			if(PlaceRemoved != null) {
				PlaceRemoved(this, e);
			}
		}
		public event PersonEventHandler PersonAdded;
		protected virtual void OnPersonAdded(PersonEventArgs e) {
			if(PersonAdded != null) {
				PersonAdded(this, e);
			}
		}
		public event PersonEventHandler PersonRemoved;
		protected virtual void OnPersonRemoved(PersonEventArgs e) {
			if(PersonRemoved != null) {
				PersonRemoved(this, e);
			}
		}
		#endregion
		
		#region public methods
		public DialogResult PromptForLogin() {
			loginForm = new PromptForLoginForm();
			return loginForm.ShowDialog();
		}
		/// <summary>
		/// PromptForLogin must have run first; loginForm is read for the server URL.
		/// </summary>
		public void Start() {
			// Cleared so a dropped connection after this prompts to reconnect.
			deliberateStop = false;
			sd.Url = loginForm.ServerName;
			sd.Open();
		}
		public void Stop() {
			// Set before closing so the disconnect that follows asks nothing.
			deliberateStop = true;
			if(owner != null)
				owner.LogOut();
			sd.Close();
		}
		#endregion
		public ICollection People {
			get{ return people.Values; }
		}

		#region event handlers
		private void placesChanged_Notified(object sender, SubscriptionEventArgs e) {
			if(e.Reason == SubscriptionNotification.PathAdded) {
				Place p = new Place(sd, this, e.Path, (string)e.Value);
				// A place told of again takes the place of the one held.
				places[e.Path] = p;
				PlaceEventArgs ee = new PlaceEventArgs(p);
				OnPlaceAdded(ee);
			} else if(e.Reason == SubscriptionNotification.PathRemoved) {
				Place p = (Place)places[e.Path];
				places.Remove(e.Path);
				PlaceEventArgs ee = new PlaceEventArgs(p);
				OnPlaceRemoved(ee);
			}
		}
		private void peopleChanged_Notified(object sender, SubscriptionEventArgs e) {
			if (e.Reason == SubscriptionNotification.PathAdded) {
				// The person enters the list only once fully active, through p_Activated, so
				// PersonAdded never fires for a half-ready person.
				Person p = new Person(sd, this, e.Path);
				p.Activated += new PersonEventHandler(p_Activated);
				p.Activate();
			}
			else if (SubscriptionNotification.PathRemoved == e.Reason) {
				Person p = (Person) people[e.Path];
				people.Remove(e.Path);
				OnPersonRemoved(new PersonEventArgs(p));
			}
		}

		private void sd_Opened(object sender, System.EventArgs e) {
			// The owner is created only after the connection opens, because its constructor writes
			// its display name into the dictionary. The owner of the connection before is turned
			// off first.
			if (owner != null)
				owner.DeActivate();
			owner = new Owner(sd, this, loginForm.Email, loginForm.DisplayName);
			owner.Activated +=
				new PersonEventHandler(owner_Activated);
			owner.UnsubscribedPlace +=
				new PlaceEventHandler(owner_UnsubscribedPlace);

			owner.Activate();
		}

		private void owner_Activated(object sender, PersonEventArgs e) {
			// Started fires before the place and people subscriptions exist.
			OnStarted(EventArgs.Empty);

			// The place and people subscriptions of the connection before are turned off first.
			if (placesChanged != null) {
				placesChanged.Enabled = false;
				peopleChanged.Enabled = false;
			}

			// Get updates on changes to the list of places
			placesChanged = new Subscription();
			placesChanged.BeginInit();

			placesChanged.Notified +=
				new SubscriptionEventHandler
				 (this.placesChanged_Notified);
			placesChanged.Pattern = "/places/?";
			placesChanged.SubscriptionChanged +=
				new SubscriptionChangedEventHandler
				  (this.placesChanged_SubscriptionChanged);
			placesChanged.Enabled = true;
			placesChanged.Dictionary = sd;
			placesChanged.EndInit();

			// Subscribe to changes to people.
			peopleChanged = new Subscription();
			peopleChanged.BeginInit();
			peopleChanged.Notified +=
				new SubscriptionEventHandler
				 (this.peopleChanged_Notified);
			peopleChanged.Pattern = "/users/?";
			peopleChanged.Enabled = true;
			peopleChanged.Dictionary = sd;
			peopleChanged.EndInit();
		}
		private void owner_UnsubscribedPlace(object sender, PlaceEventArgs e) {
			e.Place.DeActivate();
		}

		private void p_Activated(object sender, PersonEventArgs e) {
			// A person activated again takes the place of the one held.
			people[e.Person.Key] = e.Person;
			OnPersonAdded(e);
		}

		private void placesChanged_SubscriptionChanged
		(object sender, GroupLab.Networking.SubscriptionChangedEventArgs e) {
		}

		private void sd_Disconnected(object sender,
			GroupLab.Networking.DisconnectedEventArgs e) {
			// Stopped is raised on every disconnect, deliberate or not.
			OnStopped(EventArgs.Empty);
			if(!deliberateStop) {
				string msg = "Failed connection to server: " + loginForm.ServerName +
					"\nTry again?";
				if(DialogResult.Yes ==
					MessageBox.Show(msg, "Connection Query",
						MessageBoxButtons.YesNo)) {
					// Retry asks the library to reconnect; only the user's Yes sets it.
					e.Retry = true;
				}
			}
		}

		#endregion
	}
}
