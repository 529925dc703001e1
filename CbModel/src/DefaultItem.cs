/*
 * Stands in for any item whose type has no installed implementation, showing a plain label that
 * names the type and who posted it.
 */
namespace CbModel {
	using System;
	using System.Windows.Forms;

	using GroupLab.Networking;

	using SideItem;
	using System.Drawing;

	public class DefaultItem : IItem {
		private SharedDictionary sd;
		private string key;
		bool master;

		public DefaultItem() {
			// Null constructor
		}

		public void StartItem(SharedDictionary sd, string path, bool master) {
			this.sd = sd;
			key = path;
			this.master = master;
		}

		public void StopItem() {
		}

		public Control GetTile(Size size) {
			Label l = new Label();
			l.Text = "Unknown";
			l.TextAlign = ContentAlignment.MiddleCenter;
			l.Size = size;
			return l;
		}

		public Control GetTransientFocus(Size size) {
			Label l = new Label();
			// Reads the item's Map for its owner key and type, then the display name stored at
			// that owner's key.
			string ownerKey = (string)((Map)sd[key])["owner"];
			string ownerName = (string)sd[ownerKey];
			string type = (string)((Map)sd[key])["type"];
			l.Text = "Item type not installed.\n Type: " + type + "\nPosted by: " + ownerName;
			l.TextAlign = ContentAlignment.TopLeft;
			l.Size = size;
			return l;
		}

		public void SeparateItem() {
		}

		public int MaxHeight() {
			// Height stays fixed between 10 and 100, and width changes are ignored.
			return 100;
		}
		
		public int MinHeight() {
			return 10;
		}

		public void SetWidth(int width) {
		}
	}
}
