namespace SideItem {
	using System;

	/// <summary>
	/// The human-readable name of an item type; without it the type is named by its full name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ItemNameAttribute : Attribute {
		private string name;

		public ItemNameAttribute(string name) {
			this.name = name;
		}

		public string Name {
			get {
				return name;
			}
		}
	}
}
