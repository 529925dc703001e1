/*
 * Shows one Place as a group of the Places section. At construction it builds an ItemItem for each
 * item the place already has, inside one layout suspension, then follows the place's ItemAdded and
 * ItemRemoved events. A table from model item to ItemItem lets a removal find the view it made.
 * The hover view is a new PlaceTooltipView each time.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class PlaceGroup : Group
	{
		private Place place;
		private MainModel mainModel;
		private PlaceTooltipView toolView;
		private Hashtable itemModelToView;
		private bool changed;
		private System.ComponentModel.Container components = null;

		public PlaceGroup(MainModel mainModel, Section section, Place place)
		{
			InitializeComponent();

			// Set before any items are built, so each ItemItem is made for a group that already
			// belongs to its section.
			this.Section = section;

			itemModelToView = new Hashtable();

			this.mainModel = mainModel;
			this.place = place;
			changed = true;
			Title = place.Name;

			// Existing items are loaded before the events are hooked up, so later additions come
			// only through place_ItemAdded.
			InitialiseItems();

			this.place.ItemAdded += new ItemEventHandler(place_ItemAdded);
			this.place.ItemRemoved += new ItemEventHandler(place_ItemRemoved);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		private void InitialiseItems()
		{		
			// Layout is held back while the items are added and done once when ResumeLayout(true)
			// runs.
			SuspendLayout();

			foreach (CbModel.Item item in place.Items)
				AddItemView(item);

			ResumeLayout(true);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "PlaceGroup";
		}
		#endregion


		private void place_ItemAdded(object sender, ItemEventArgs e)
		{
			changed = true;
			AddItemView(e.Item);
		}

		private void AddItemView(CbModel.Item item)
		{
			ItemItem collageItem = new ItemItem(this,item);
			// Hashtable.Add throws if the same model item is added twice.
			itemModelToView.Add(item,collageItem);
			AddItem(collageItem);
		}

		private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
			changed = true;
			// An item that was never added gives null from the table, and RemoveItem is handed
			// null.
			ItemItem collageItem = (ItemItem) itemModelToView[e.Item];
			itemModelToView.Remove(e.Item);
			RemoveItem(collageItem);
		}

		public override System.Windows.Forms.Control GetTooltipView()
		{
			// A new view is built on every hover, and each one subscribes to the place's events;
			// the one before is disposed, which drops its subscriptions.
			if (toolView != null)
				toolView.Dispose();
			toolView = new PlaceTooltipView(this.mainModel, this.place);
			// Cleared whenever a new tooltip view is built; the add and remove handlers set it
			// again.
			changed = false;
			return toolView;
		}


	}
}
