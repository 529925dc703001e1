// Stand-in for the shared dictionary library (see the README): subscriptions to the entries
// of a SharedDictionary that match a pattern, and their events.
namespace GroupLab.Networking
{
	using System;
	using System.ComponentModel;


	public enum SubscriptionNotification
	{
		Added,
		Removed,
		Modified,
		PathAdded = Added,
		PathRemoved = Removed,
		PathModified = Modified
	}

	public delegate void SubscriptionEventHandler(object sender, SubscriptionEventArgs e);
	public delegate void SubscriptionChangedEventHandler(object sender, SubscriptionChangedEventArgs e);

	public class SubscriptionEventArgs : EventArgs
	{
		private string path;
		private object value;
		private object previousValue;
		private SubscriptionNotification reason;

		public SubscriptionEventArgs(string path, object value, object previousValue, SubscriptionNotification reason)
		{
			this.path = path;
			this.value = value;
			this.previousValue = previousValue;
			this.reason = reason;
		}

		public string Path { get { return path; } }
		public object Value { get { return value; } }
		public object PreviousValue { get { return previousValue; } }
		public SubscriptionNotification Reason { get { return reason; } }
	}

	public class SubscriptionChangedEventArgs : EventArgs
	{
		private SubscriptionNotification reason;

		public SubscriptionChangedEventArgs(SubscriptionNotification reason)
		{
			this.reason = reason;
		}

		public SubscriptionNotification Reason { get { return reason; } }
	}

	/// <summary>
	/// Live once it has a Dictionary, a Pattern and Enabled, outside BeginInit/EndInit. Going live
	/// (or a new Pattern) asks the server; its answer brings Added for every matching entry, then
	/// SubscriptionChanged. After that each change to a matching entry is notified.
	/// </summary>
	public class Subscription : ISupportInitialize
	{
		private string pattern;
		private bool enabled;
		private SharedDictionary dictionary;
		private bool initializing;
		private string asked; // The pattern the dictionary was asked for, null when none
		internal int Request; // The request whose answer makes this subscription live
		internal SubscriptionNotification Reason;

		public string Pattern
		{
			get { return pattern; }
			set { pattern = value; Update(); }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; Update(); }
		}

		public SharedDictionary Dictionary
		{
			get { return dictionary; }
			set { dictionary = value; Update(); }
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			Update();
		}

		private void Update()
		{
			if (dictionary == null || initializing)
				return;
			string wanted = enabled ? pattern : null;
			if (wanted == asked)
				return;
			Reason = asked == null ? SubscriptionNotification.Added : SubscriptionNotification.Modified;
			asked = wanted;
			if (wanted == null)
				dictionary.Drop(this);
			else
				dictionary.Ask(this);
		}

		internal void Dropped()
		{
			asked = null;
			Request = 0;
		}

		/// <summary>
		/// Tells of a change to one path: it may start to match, change while matching, or stop.
		/// </summary>
		internal void Changed(string path, object previousValue, object value)
		{
			string pattern = asked; // Null once another thread has stopped this subscription
			if (pattern == null)
				return;
			bool was = Internals.Dictionary.Matches(pattern, path, previousValue);
			bool now = Internals.Dictionary.Matches(pattern, path, value);
			if (now)
				OnNotified(new SubscriptionEventArgs(path, value, was ? previousValue : null,
					was ? SubscriptionNotification.Modified : SubscriptionNotification.Added));
			else if (was)
				OnNotified(new SubscriptionEventArgs(path, null, previousValue, SubscriptionNotification.Removed));
		}

		public event SubscriptionEventHandler Notified;
		internal void OnNotified(SubscriptionEventArgs e)
		{
			if (Notified != null)
				Notified(this, e);
		}

		public event SubscriptionChangedEventHandler SubscriptionChanged;
		internal void OnSubscriptionChanged()
		{
			if (SubscriptionChanged != null)
				SubscriptionChanged(this, new SubscriptionChangedEventArgs(Reason));
		}
	}
}
