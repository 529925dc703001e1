using System.Drawing;

namespace BarInterface
{
	/// <summary>
	/// A group in a section: its Title over its items.
	/// </summary>
	public class Group : StackedControl
	{
		private Section section;

		public Group()
		{
			this.header.BackColor = System.Drawing.SystemColors.ControlLight;
		}

		public Section Section
		{
			get { return section; }
			set { section = value; }
		}

		/// <summary>
		/// An item without a view yet gets one as wide as the group and as high as it may be.
		/// </summary>
		public void AddItem(Item item)
		{
			if (item.view == null)
				item.ResetView(new Size(Width, item.MaxHeight));
			AddStacked(item);
		}

		public void RemoveItem(Item item)
		{
			RemoveStacked(item);
		}
	}
}
