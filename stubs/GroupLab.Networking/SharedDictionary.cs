// Stand-in for the shared dictionary library (see the README): the client, which mirrors the
// server's entries and tells its subscriptions of the changes the server sends back.
namespace GroupLab.Networking
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Net.Sockets;
	using System.Threading;

	using GroupLab.Networking.Internals;

	public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

	public class DisconnectedEventArgs : EventArgs
	{
		private bool retry;

		/// <summary>
		/// Set by a handler to open the dictionary again.
		/// </summary>
		public bool Retry
		{
			get { return retry; }
			set { retry = value; }
		}
	}

	/// <summary>
	/// Writes go to the server at Url ("tcp://host:port"); the mirror, and the subscriptions,
	/// change only when the server sends the change back, on the connection's thread or through
	/// SynchronizingObject.
	/// </summary>
	public class SharedDictionary
	{
		private delegate void Call();

		private string url;
		private int id;
		private ISynchronizeInvoke synchronizingObject;
		private Dictionary mirror = new Dictionary();
		private TcpClient connection;
		private bool writable;
		private ArrayList live = new ArrayList();
		private Hashtable asked = new Hashtable(); // Request number to the subscription waiting on it
		private int requests;

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		/// <summary>
		/// The server's number for this connection.
		/// </summary>
		public int Id
		{
			get { return id; }
		}

		public ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		public event EventHandler Opened;
		public event DisconnectedEventHandler Disconnected;

		/// <summary>
		/// A path with "?" or "*" gives a copy of the matching entries, as Dictionary.Entry items.
		/// Setting null removes the entry.
		/// </summary>
		public object this[string path]
		{
			get
			{
				if (Dictionary.IsPattern(path))
					return mirror.Match(path);
				return mirror[path];
			}
			set { Send("set", path, value); }
		}

		public bool Contains(string path)
		{
			return mirror[path] != null;
		}

		/// <summary>
		/// Removes every entry that matches the pattern.
		/// </summary>
		public void Remove(string pattern)
		{
			Send("remove", pattern);
		}

		/// <summary>
		/// Connects on a thread of its own; Opened follows, or Disconnected when it fails.
		/// </summary>
		public void Open()
		{
			lock (this)
			{
				if (connection != null)
					return;
				connection = new TcpClient();
				connection.NoDelay = true;
			}
			Thread thread = new Thread(new ParameterizedThreadStart(Run));
			thread.IsBackground = true;
			thread.Start(connection);
		}

		/// <summary>
		/// Stops writing; the server then applies what was sent and ends the connection.
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				if (connection == null || !writable)
					return;
				writable = false;
				connection.Client.Shutdown(SocketShutdown.Send);
			}
		}

		private void Run(object o)
		{
			TcpClient client = (TcpClient)o;
			try
			{
				Uri uri = new Uri(url);
				client.Connect(uri.Host, uri.Port);
				object[] welcome = Dictionary.Read(client.GetStream());
				Raise(delegate { Welcome(welcome); });
				object[] message;
				while ((message = Dictionary.Read(client.GetStream())) != null)
				{
					object[] m = message;
					Raise(delegate { Receive(m); });
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("SharedDictionary: " + e.Message);
			}
			Raise(new Call(TearDown));
		}

		/// <summary>
		/// Everything from the server is handled in one call, in the order it came.
		/// </summary>
		private void Raise(Call call)
		{
			Call locked = delegate
			{
				lock (this)
				{
					try
					{
						call();
					}
					catch (Exception e)
					{
						Console.Error.WriteLine("SharedDictionary: a handler threw " + e);
					}
				}
			};
			try
			{
				if (synchronizingObject != null && synchronizingObject.InvokeRequired)
					synchronizingObject.Invoke(locked, null);
				else
					locked();
			}
			catch (Exception e)
			{
				// The synchronizing object is gone.
				Console.Error.WriteLine("SharedDictionary: " + e.Message);
			}
		}

		private void Welcome(object[] welcome)
		{
			id = (int)welcome[1];
			foreach (Dictionary.Entry e in (ArrayList)welcome[2])
				mirror[e.Path] = e.Value;
			writable = true;
			if (Opened != null)
				Opened(this, EventArgs.Empty);
		}

		private void Receive(object[] message)
		{
			if ((string)message[0] == "set")
			{
				string path = (string)message[1];
				object previous = mirror[path];
				mirror[path] = message[2];
				foreach (Subscription s in live.ToArray())
					if (live.Contains(s))
						s.Changed(path, previous, message[2]);
			}
			else
			{
				Subscription s = (Subscription)asked[message[1]];
				asked.Remove(message[1]);
				if (s == null || s.Request != (int)message[1])
					return;
				live.Add(s);
				foreach (Dictionary.Entry e in mirror.Match(s.Pattern))
					s.OnNotified(new SubscriptionEventArgs(e.Path, e.Value, null, SubscriptionNotification.Added));
				s.OnSubscriptionChanged();
			}
		}

		/// <summary>
		/// The connection is gone: the entries go newest first, as if the server removed them, so
		/// an entry goes before the older entries it names; then every subscription is dropped
		/// and Disconnected raised.
		/// </summary>
		private void TearDown()
		{
			writable = false;
			connection.Close();
			connection = null;
			foreach (Subscription s in asked.Values)
				s.Dropped();
			asked.Clear();
			ArrayList entries = mirror.Match("*");
			for (int i = entries.Count - 1; i >= 0; i--)
				Receive(new object[] {"set", ((Dictionary.Entry)entries[i]).Path, null});
			foreach (Subscription s in live)
				s.Dropped();
			live = new ArrayList();
			DisconnectedEventArgs args = new DisconnectedEventArgs();
			if (Disconnected != null)
				Disconnected(this, args);
			if (args.Retry)
				Open();
		}

		internal void Ask(Subscription s)
		{
			lock (this)
			{
				live.Remove(s);
				if (!writable)
					return;
				s.Request = ++requests;
				asked[s.Request] = s;
				Send("subscribe", s.Request);
			}
		}

		internal void Drop(Subscription s)
		{
			lock (this)
			{
				live.Remove(s);
				s.Request = 0;
			}
		}

		/// <summary>
		/// Dropped while the dictionary is closed.
		/// </summary>
		private void Send(params object[] message)
		{
			lock (this)
			{
				if (writable)
					Dictionary.Write(connection.GetStream(), message);
			}
		}
	}
}
