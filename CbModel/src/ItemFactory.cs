/*
 * Builds IItem implementations for item entries, choosing the class by the entry's type string. A
 * single shared factory scans the items folder under the current directory on first use and
 * records each type implementing IItem under its display name. MakeItem picks the built-in
 * presence item, a loaded type or DefaultItem, then starts it.
 */
namespace CbModel {
	using System;
	using System.Collections;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Windows.Forms;
	using System.Diagnostics;

	using GroupLab.Networking;

	using SideItem;


	public class ItemFactory {
		private static ItemFactory factory;

		private Hashtable itemTypes; // Maps from string type Name to the types of items
		private SharedDictionary sd;
		private Person owner;
		string itemDirectory;

		/// <summary>
		/// Only the first call's dictionary and owner are used; later arguments are ignored.
		/// </summary>
		public static ItemFactory GetItemFactory(SharedDictionary sd, Person owner) {
			if(factory == null) {
				factory = new ItemFactory(sd, owner);
			}
			return factory;
		}

		public ItemFactory(SharedDictionary sd, Person owner) {
			this.itemTypes = new Hashtable();
			this.itemDirectory = Directory.GetCurrentDirectory() + "\\items";
			this.sd = sd;
			this.owner = owner;

			this.LoadItems();
		}

		public IItem GetExistingItem(string key, Person owner) {
			string type = (string)((Map)this.sd[key])["type"];
			string ownerKey = (string)((Map)this.sd[key])["owner"];
			bool master;
			if(ownerKey == owner.Key) {
				master = true;
			} else {
				master = false;
			}
			
			return MakeItem(key, type, master);
		}

		public IItem CreateNewItem(string key, string type) {
			return this.MakeItem(key, type, true);
		}

		public IItem MakeItem(string key, string type, bool master) {
			IItem item;
			if (type == "Presence") {
				item = new PresenceItem.PresenceItem();
			} else if (itemTypes.Contains(type)) {
				Type t = (Type) (this.itemTypes[type]);
				// A loaded type needs a public parameterless constructor.
				ConstructorInfo cInfo = t.GetConstructor(new Type[0]);
				item = cInfo.Invoke(new object[] {}) as IItem;
			} else {
				// Unknown type strings fall back to DefaultItem, which shows the type as not
				// installed.
				item = new DefaultItem();
			}
			item.StartItem(this.sd, key, master);
			
			return item;
		}

		public ICollection GetItemTypeNames() {
			return itemTypes.Keys;
		}

		private void LoadItems() {
			TypeFilter myFilter = new TypeFilter(MyInterfaceFilter);
			// Directory.GetFiles throws if the items folder is missing.
			string[] files = Directory.GetFiles(itemDirectory, "*.dll");
			foreach(string file in files) {
				try {
					Assembly a = Assembly.LoadFrom(file);
					Type[] t = a.GetTypes();
					foreach (Type type in t) {
						Type[] interfaceTypes = type.FindInterfaces(myFilter, typeof(IItem));
						if (interfaceTypes.Length > 0) {
							// Get the human readable string out.
							string s = "";
							object[] o = type.GetCustomAttributes(typeof(ItemNameAttribute), false);
							if(o.Length == 0) {
								// Without an ItemNameAttribute the full type name is the key, and
								// a later type with the same name replaces the earlier one.
								s = type.ToString();
							} else {
								s = ((ItemNameAttribute)o[0]).Name;
							}
							itemTypes[s] = type;
						}
					}
				} catch(ReflectionTypeLoadException e) {
					// Somehow this happens sometimes...
					Debug.WriteLine(e.Message);
				}
			}
		}

		public static bool MyInterfaceFilter(Type typeObj,Object criteriaObj) {
			// Interfaces are matched by their full-name text, so an IItem loaded from another
			// assembly still counts.
			if(typeObj.ToString() == criteriaObj.ToString()) 
				return true;
			else 
				return false;
		}
	}
}
