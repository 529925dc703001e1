/*
 * Wraps one item entry of the shared dictionary and hands drawing and sizing to the IItem that
 * ItemFactory builds for its type. The constructor reads the entry's owner to decide whether the
 * local owner created it, then asks the shared factory for the implementation. Delete stops the
 * implementation and then removes entries by the key-plus-"*" pattern. Equality and hashing are by
 * key.
 */
namespace CbModel {
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Security.Cryptography;
	using System.Windows.Forms;

	using GroupLab.Networking;
	using GroupLab.Networking.Internals;

	using SideItem;

	public class Item {
		private SharedDictionary sd; // The SD this item is located at
		private string key; // The key in the SD that this item references
		private MainModel mainModel; // The mainModel, used to helping getting other objects
		private object tag; // A tag for classes using this class
		private IItem item; // Reference to the IItem that implements this item
		private bool master; // Who created this Item?
		
		public Item(SharedDictionary sd, MainModel mainModel, string key) {
			this.sd = sd;
			this.mainModel = mainModel;
			this.key = key;

			// Requires the entry at key to be a Map with an "owner" string.
			string ownerKey = (string)((Map)this.sd[Key])["owner"];

			// Exact, case-sensitive match, so master is set only when the local owner posted this
			// item.
			if(this.mainModel.Owner.Key == ownerKey)
				master = true;
			else
				master = false;

			ItemFactory factory = ItemFactory.GetItemFactory(this.sd, this.mainModel.Owner);
			item = factory.GetExistingItem(this.key, this.mainModel.Owner);
		}

		public Place Place {
			get {
				string placeKey =
					(string)((Map)sd[Key])["place"];
				return mainModel.GetPlace(placeKey);
			}
		}

		public Person Owner {
			get {
				string ownerKey =
					(string)((Map)sd[Key])["owner"];
				return mainModel.GetPerson(ownerKey);
			}
		}

		public string Key {
			get {
				return key;
			}
		}

		public object Tag {
			get {
				return tag;
			}
			set {
				tag = value;
			}
		}

		public void Delete() {
			StopItem();
			// Uses the same key-plus-"*" pattern that StopItem clears.
			sd.Remove(Key + "*");
		}

		public override bool Equals(object obj) {
			// Case-sensitive like GetHashCode, unlike ==.
			return obj is Item && Key == ((Item)obj).Key;
		}
		
		public override int GetHashCode() {
			return Key.GetHashCode();
		}

		public void SeparateItem() {
			item.SeparateItem();
		}

		public Control GetTransientFocus(Size size) {
			return item.GetTransientFocus(size);
		}

		public void StopItem() {
			item.StopItem();
			// Indexing with the pattern yields the matching entries, and each is set to null
			// rather than removed.
			foreach (Dictionary.Entry entry in (sd[key + "*"]) as IEnumerable) {
				sd[entry.Path] = null;
			}
		}

		public int MaxHeight() {
			return item.MaxHeight();
		}

		public Control GetTile(Size size) {
			return item.GetTile(size);
		}

		public int MinHeight() {
			return item.MinHeight();
		}

		public void StartItem(SharedDictionary sd, string path, bool master) {
			item.StartItem(this.sd, key, this.master);
		}

		public void SetWidth(int width) {
			item.SetWidth(width);
		}



		// Operators

		public static bool operator!=(Item a, Item b) {
			if(object.ReferenceEquals(a, null)) {
				if(object.ReferenceEquals(b, null)) return false;
				else return true;
			} else {
				if(object.ReferenceEquals(b, null)) return true;
				else return (0 != String.Compare(a.Key, b.Key, true));
			}
		}
		
		/// <summary>
		/// Keys are compared ignoring case, so "/x/A" and "/x/a" are equal here but not under
		/// Equals.
		/// </summary>
		public static bool operator==(Item a, Item b) {
			if(object.ReferenceEquals(a, null)) {
				if(object.ReferenceEquals(b, null)) return true;
				else return false;
			} else {
				if(object.ReferenceEquals(b, null)) return false;
				else return (0 == String.Compare(a.Key, b.Key, true));
			}
		}
	}
}
