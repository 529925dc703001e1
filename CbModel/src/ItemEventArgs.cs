/*
 * Carries the Item that an item event concerns to its handlers.
 */
namespace CbModel {
	using System;

	public class ItemEventArgs : EventArgs {
		private Item item;
		
		public ItemEventArgs(Item item) {
			this.item = item;
		}

		public Item Item {
			get {
				return item;
			}
		}
	}
}
