using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	/// <summary>
	/// Bar item for one item of a place. Its width comes from the group, its heights from the model
	/// item, its close button deletes the model item, and one tooltip view is kept and refreshed on
	/// each hover.
	/// </summary>
	public class ItemItem : BarInterface.Item
	{
		private CbModel.Item modelItem;
		private PlaceGroup placeGroup;
		private ItemTooltipView tooltip;

		private System.ComponentModel.Container components = null;

		public ItemItem(PlaceGroup placeGroup, CbModel.Item modelItem)
			: base(placeGroup)
		{
			InitializeComponent();

			this.modelItem = modelItem;
			this.placeGroup = placeGroup;

			// The model item gets the group's width before ResetView, so the first view is built
			// at that width and at the item's maximum height.
			this.modelItem.SetWidth(this.placeGroup.Width);
			ResetView(new Size(this.placeGroup.Width,this.MaxHeight));

			this.tooltip = new ItemTooltipView(this.modelItem);
		}

		public override int MaxHeight
		{
			// Asked of the model item on each read, so a change there shows up without a stored
			// value.
			get { return modelItem.MaxHeight(); }
		}

		public override int MinHeight
		{
			get { return modelItem.MinHeight(); }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if (components != null) components.Dispose(); }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() { components = new System.ComponentModel.Container(); }
		#endregion

		protected override void closeButton_Click(object sender, EventArgs e)
		{
			// Only the model item is deleted here; this view is not taken out of the group by this
			// method.
			modelItem.Delete();
		}

		public override Control GetTooltipView()
		{
			// The same tooltip object is rebuilt at 150 by 150 each time it is asked for.
			tooltip.RefreshView(new Size(150,150));
			return tooltip;
		}

		public override Control GetView(Size size)
		{
			Control view = modelItem.GetTile(size);
			// Fill docking makes the tile take up the whole item, whatever size it was built at.
			view.Dock = DockStyle.Fill;
			return view;
		}
	}
}
