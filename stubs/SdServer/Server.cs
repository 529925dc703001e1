// Stand-in for the shared dictionary server (see the README): holds the entries, applies the
// writes of every client in the order they arrive and sends each change to all of them.
namespace SdServer
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	using GroupLab.Networking.Internals;

	public class Server
	{
		private const string Transient = ".transient";

		private int port;
		private TcpListener listener;
		private Dictionary entries = new Dictionary();
		private Hashtable transients = new Hashtable(); // Path to the id of the connection it dies with
		private SortedList clients = new SortedList(); // Connection id to its stream, in the order they came
		private int lastId;

		public Server(int port)
		{
			this.port = port;
		}

		static void Main(string[] args)
		{
			new Server(int.Parse(args[0])).Start();
			Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens on 127.0.0.1; the entries stay across Stop and Start.
		/// </summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Thread thread = new Thread(new ThreadStart(Accept));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Stops listening and ends every connection.
		/// </summary>
		public void Stop()
		{
			listener.Stop();
			lock (this)
				foreach (Stream stream in clients.Values)
					stream.Close();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					Thread thread = new Thread(new ParameterizedThreadStart(Serve));
					thread.IsBackground = true;
					thread.Start(listener.AcceptTcpClient());
				}
			}
			catch (SocketException)
			{
				// Stopped
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// A new client gets its id and every entry, oldest first; then its messages are applied one
		/// by one. When it goes, the entries marked transient with its id go with it.
		/// </summary>
		private void Serve(object o)
		{
			TcpClient client = (TcpClient)o;
			client.NoDelay = true;
			Stream stream = client.GetStream();
			int id;
			lock (this)
			{
				id = ++lastId;
				Dictionary.Write(stream, "welcome", id, entries.Match("*"));
				clients[id] = stream;
			}
			try
			{
				object[] message;
				while ((message = Dictionary.Read(stream)) != null)
					lock (this)
						Apply(stream, message);
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			lock (this)
			{
				clients.Remove(id);
				foreach (string path in new ArrayList(transients.Keys))
					if (id.Equals(transients[path]))
					{
						transients.Remove(path);
						Remove(path);
						Remove(path + "/*");
					}
			}
			client.Close();
		}

		private void Apply(Stream from, object[] message)
		{
			string path = message[1] as string;
			if ((string)message[0] == "subscribe")
				Dictionary.Write(from, "subscribed", message[1]);
			else if ((string)message[0] == "remove")
				Remove(path);
			else if (path.EndsWith(Transient))
				transients[path.Substring(0, path.Length - Transient.Length)] = message[2];
			else
				Set(path, message[2]);
		}

		private void Remove(string pattern)
		{
			foreach (Dictionary.Entry e in entries.Match(pattern))
				Set(e.Path, null);
		}

		private void Set(string path, object value)
		{
			if (value == null && entries[path] == null)
				return;
			entries[path] = value;
			foreach (Stream stream in new ArrayList(clients.Values))
			{
				try
				{
					Dictionary.Write(stream, "set", path, value);
				}
				catch (Exception)
				{
					// That client is going; its own thread cleans up.
				}
			}
		}
	}
}
