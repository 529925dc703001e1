using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CbModel;
using GroupLab.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BarTests
{
	/// <summary>
	/// Every test body runs on one thread with a message loop, whose hidden form synchronizes the
	/// models, against one server. The process-wide ItemFactory keeps the first dictionary that
	/// asks for it, and every model's items read that one: here one that stays open, with no
	/// synchronizing object and no subscriptions of its own, and the models hear of each change
	/// a little later, so that it already holds what they hear of.
	/// </summary>
	static class Ui
	{
		static SdServer.Server server;
		static bool serverStopped;
		public static int Port;
		static Form sync;
		static SharedDictionary factorySd;
		static Queue answers = new Queue();
		static ArrayList running = new ArrayList(); // The models a test signed in
		static ArrayList stopped = new ArrayList();

		static Ui()
		{
			Form form = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				form = new Form();
				IntPtr handle = form.Handle;
				ready.Set();
				Application.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
			sync = form;
		}

		/// <summary>
		/// Runs the body on the thread of the models, then brings back a server it stopped, drops
		/// the answers it left and signs out the models it signed in; fails where a handler of
		/// theirs threw.
		/// </summary>
		public static void Run(Action body)
		{
			StringWriter log = new StringWriter();
			Console.SetError(TextWriter.Synchronized(log));
			Exception error = null;
			sync.Invoke((MethodInvoker)(() =>
			{
				try
				{
					Start();
					body();
				}
				catch (Exception e)
				{
					error = e;
				}
				RestartServer();
				answers.Clear();
				foreach (MainModel model in running)
					model.Stop();
				WaitFor(() => running.Cast<MainModel>().All(m => m.Owner == null || stopped.Contains(m)));
				running.Clear();
			}));
			if (error != null)
			{
				Console.WriteLine(log);
				ExceptionDispatchInfo.Capture(error).Throw();
			}
			Assert.False(log.ToString().Contains("threw"), log.ToString());
		}

		static void Start()
		{
			if (server != null)
				return;
			System.Windows.Forms.Timer answering = new System.Windows.Forms.Timer();
			answering.Interval = 50;
			answering.Tick += (s, e) => Answer();
			answering.Start();
			Port = FreePort();
			server = new SdServer.Server(Port);
			server.Start();
			factorySd = new SharedDictionary();
			factorySd.Url = "tcp://localhost:" + Port;
			bool opened = false;
			factorySd.Opened += (s, e) => opened = true;
			factorySd.Open();
			WaitFor(() => opened);
			ItemFactory.GetItemFactory(factorySd, null);
		}

		/// <summary>
		/// Ends every connection; RestartServer brings a stopped server back with what it held, and
		/// the factory's dictionary with it.
		/// </summary>
		public static void StopServer()
		{
			serverStopped = true;
			server.Stop();
		}

		public static void RestartServer()
		{
			if (!serverStopped)
				return;
			serverStopped = false;
			server.Start();
			int id = factorySd.Id;
			WaitFor(() => { factorySd.Open(); return factorySd.Id != id; });
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			WaitFor(() => DateTime.Now > end);
		}

		public static MainModel NewModel()
		{
			MainModel model = new MainModel();
			model.SynchronizingObject = new Later();
			return model;
		}

		class Later : ISynchronizeInvoke
		{
			public bool InvokeRequired
			{
				get { return sync.InvokeRequired; }
			}

			public object Invoke(Delegate method, object[] args)
			{
				Thread.Sleep(5);
				return sync.Invoke(method, args);
			}

			public IAsyncResult BeginInvoke(Delegate method, object[] args)
			{
				return sync.BeginInvoke(method, args);
			}

			public object EndInvoke(IAsyncResult result)
			{
				return sync.EndInvoke(result);
			}
		}

		/// <summary>
		/// Signs in through the dialog as user@test.example, display name name (else user), and
		/// waits for Started.
		/// </summary>
		public static MainModel SignIn(MainModel model, string user, string name = null)
		{
			bool started = false;
			model.Started += (s, e) => started = true;
			model.Stopped += (s, e) => stopped.Add(model);
			running.Add(model);
			Answers("IntroForm", "OK", LoginFields(user, Port, name));
			Assert.Equal(DialogResult.OK, model.PromptForLogin());
			model.Start();
			WaitFor(() => started);
			return model;
		}

		public static MainModel SignIn(string user, string name = null)
		{
			return SignIn(NewModel(), user, name);
		}

		public static string[] LoginFields(string user, int port, string name = null)
		{
			return new string[] {"emailText", user + "@test.example", "nameText", name ?? user, "locationText", "localhost", "serverNameText", port.ToString()};
		}

		public static string Key(string user)
		{
			return "/users/`" + user + "@test.example`";
		}

		/// <summary>
		/// The next dialog titled title, once shown, gets the fields filled in, then the button clicked.
		/// </summary>
		public static void Answers(string title, string button, params string[] fields)
		{
			answers.Enqueue(new object[] {title, button, fields});
		}

		public static int Unanswered
		{
			get { return answers.Count; }
		}

		static void Answer()
		{
			if (answers.Count == 0)
				return;
			object[] answer = (object[])answers.Peek();
			foreach (Form form in Application.OpenForms)
				if (form.Text == (string)answer[0] && form.Visible)
				{
					answers.Dequeue();
					string[] fields = (string[])answer[2];
					for (int i = 0; i < fields.Length; i += 2)
						form.Controls.Find(fields[i], true)[0].Text = fields[i + 1];
					Find<Button>(form, b => b.Text.Replace("&", "") == (string)answer[1]).PerformClick();
					return;
				}
		}

		/// <summary>
		/// The first control of type T under root that fits, or null.
		/// </summary>
		public static T Find<T>(Control root, Func<T, bool> fits = null) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				if (c is T && (fits == null || fits((T)c)))
					return (T)c;
				T found = Find(c, fits);
				if (found != null)
					return found;
			}
			return null;
		}

		public static int Count<T>(Control root) where T : Control
		{
			int n = 0;
			foreach (Control c in root.Controls)
				n += (c is T ? 1 : 0) + Count<T>(c);
			return n;
		}

		/// <summary>
		/// Raises an event of a control as the user's action would, e.g. "OnClick".
		/// </summary>
		public static void Raise(Control control, string on, EventArgs e)
		{
			control.GetType().GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(control, new object[] {e});
		}

		public static void Enter(TextBox box, string text)
		{
			box.Text = text;
			Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Enter));
		}
	}
}
