namespace PresenceItem {
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	using GroupLab.Networking;

	using SideItem;

	/// <summary>
	/// Shows a person's display name and status. The Map at the item's path names that person's
	/// key as "owner"; the views handed out follow the status while the item runs.
	/// </summary>
	[ItemName("Presence")]
	public class PresenceItem : IItem {
		private SharedDictionary sd;
		private string key;
		bool master;
		private string ownerKey; // The key of the person whose presence this is
		private Subscription statusChange;
		private ArrayList views = new ArrayList(); // Every view handed out

		public PresenceItem() {
			// Null constructor
		}

		public void StartItem(SharedDictionary sd, string path, bool master) {
			this.sd = sd;
			key = path;
			this.master = master;
			ownerKey = (string)((Map)sd[key])["owner"];

			statusChange = new Subscription();
			statusChange.Notified += new SubscriptionEventHandler(statusChange_Notified);
			statusChange.Pattern = ownerKey + "/status";
			statusChange.Enabled = true;
			statusChange.Dictionary = sd;
		}

		public void StopItem() {
			statusChange.Enabled = false;
		}

		public Control GetTile(Size size) {
			Label l = new Label();
			l.Text = Describe();
			l.TextAlign = ContentAlignment.MiddleLeft;
			l.Size = size;
			views.Add(l);
			return l;
		}

		public Control GetTransientFocus(Size size) {
			return GetTile(size);
		}

		/// <summary>
		/// The focus view in a window of its own.
		/// </summary>
		public void SeparateItem() {
			Form f = new Form();
			f.Text = (string)sd[ownerKey];
			f.ClientSize = new Size(150, 150);
			Control view = GetTransientFocus(f.ClientSize);
			view.Dock = DockStyle.Fill;
			f.Controls.Add(view);
			f.Show();
		}

		public int MaxHeight() {
			return 40;
		}

		public int MinHeight() {
			return 20;
		}

		public void SetWidth(int width) {
		}

		private string Describe() {
			return (string)sd[ownerKey] + "\n" + (string)sd[ownerKey + "/status"];
		}

		private void statusChange_Notified(object sender, SubscriptionEventArgs e) {
			foreach (Control view in views)
				view.Text = Describe();
		}
	}
}
