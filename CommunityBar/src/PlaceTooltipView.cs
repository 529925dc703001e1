/*
 * Hover view for one place: the place name on top, a member list and a menu of buttons (leave the
 * place, then one per item type) in the first cell, and the place's items laid out in a grid of
 * 150-pixel squares, four cells to a row. The view grows as items are added, and a removal
 * rebuilds the whole grid. It follows the place's item and member events from construction until
 * it is disposed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CbModel;

namespace CommunityBar
{
	public class PlaceTooltipView : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel menuPanel;
		private System.Windows.Forms.Label titleLbl;
		private System.Windows.Forms.Panel itemPanel;
		private Place place;
		private MainModel mainModel;
		private System.Windows.Forms.ListBox memberListBox;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The model items shown so far; its count picks the grid cell for the next item.
		/// </summary>
		private ArrayList items;
		/// <summary>
		/// Cells per grid row, counting the cell taken by the member list and menu.
		/// </summary>
		private const int GRID_WIDTH = 4;
		/// <summary>
		/// Side in pixels of each item view and of each grid cell.
		/// </summary>
		private const int ITEM_SIDE = 150;

		public PlaceTooltipView(MainModel mainModel, Place place)
		{
			InitializeComponent();

			// Starting size before any items: width 100 + 50 = 150 and height 150 + 16 = 166, from
			// the designer sizes of the menu, member list and title.
			this.Size = new Size(menuPanel.Width + memberListBox.Width, menuPanel.Height + titleLbl.Height);

			this.mainModel = mainModel;
			this.place = place;
			titleLbl.Text = this.place.Name;

			items = new ArrayList();

			// mainModel must be set first, since CreateMenu reads its item types.
			CreateMenu();
			ListMembers();
			InitialiseItems();

			this.place.ItemAdded += new ItemEventHandler(place_ItemAdded);
			this.place.ItemRemoved += new ItemEventHandler(place_ItemRemoved);
			this.place.PersonSubscribed += new PersonEventHandler(place_PersonSubscribed);
			this.place.PersonUnsubscribed += new PersonEventHandler(place_PersonUnsubscribed);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) components.Dispose();
				// A new delegate for the same method and target matches the one added in the
				// constructor, so each -= drops that subscription.
				this.place.ItemAdded -= new ItemEventHandler(place_ItemAdded);
				this.place.ItemRemoved -= new ItemEventHandler(place_ItemRemoved);
				this.place.PersonSubscribed -= new PersonEventHandler(place_PersonSubscribed);
				this.place.PersonUnsubscribed -= new PersonEventHandler(place_PersonUnsubscribed);
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.menuPanel = new System.Windows.Forms.Panel();
			this.titleLbl = new System.Windows.Forms.Label();
			this.itemPanel = new System.Windows.Forms.Panel();
			this.memberListBox = new System.Windows.Forms.ListBox();
			this.itemPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuPanel
			// 
			this.menuPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.menuPanel.BackColor = System.Drawing.Color.White;
			this.menuPanel.Location = new System.Drawing.Point(50, 0);
			this.menuPanel.Name = "menuPanel";
			this.menuPanel.Size = new System.Drawing.Size(100, 150);
			this.menuPanel.TabIndex = 0;
			// 
			// titleLbl
			// 
			this.titleLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLbl.Location = new System.Drawing.Point(0, 0);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(150, 16);
			this.titleLbl.TabIndex = 1;
			this.titleLbl.Text = "label1";
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.memberListBox);
			this.itemPanel.Controls.Add(this.menuPanel);
			this.itemPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemPanel.Location = new System.Drawing.Point(0, 16);
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(150, 148);
			this.itemPanel.TabIndex = 2;
			// 
			// memberListBox
			// 
			this.memberListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.memberListBox.Location = new System.Drawing.Point(0, 0);
			this.memberListBox.Name = "memberListBox";
			this.memberListBox.Size = new System.Drawing.Size(50, 147);
			this.memberListBox.TabIndex = 1;
			// 
			// PlaceTooltipView
			// 
			this.Controls.Add(this.itemPanel);
			this.Controls.Add(this.titleLbl);
			this.Name = "PlaceTooltipView";
			this.Size = new System.Drawing.Size(150, 164);
			this.itemPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void CreateMenu()
		{
			Button leaveBtn = new Button();
			leaveBtn.Height = 18;
			leaveBtn.Text = "Leave this Place";
			leaveBtn.Click += new EventHandler(leaveGroupBtn_Click);
			leaveBtn.Dock = DockStyle.Top;
			menuPanel.Controls.Add(leaveBtn);

			Splitter divider = new Splitter();
			divider.Dock = DockStyle.Top;
			// Disabled, so the splitter only draws a line and cannot be dragged.
			divider.Enabled = false;
			menuPanel.Controls.Add(divider);

			// Each button's text is the type name that itemBtn_Click later passes to CreateItem.
			foreach (string opType in mainModel.ItemTypes)
			{
				Button btn = new Button();
				btn.Height = 18;
				btn.Text = opType;
				btn.Dock = DockStyle.Top;
				btn.Click += new EventHandler(itemBtn_Click);
				menuPanel.Controls.Add(btn);
			}
		}

		private void ListMembers()
		{
			// Person objects go into the list box directly, so PersonUnsubscribed can remove the
			// same object later.
			foreach (Person person in place.People)
				memberListBox.Items.Add(person);				
		}

		private void InitialiseItems()
		{		
			foreach (Item item in place.Items)
				AddItem(item);
		}

		private void place_ItemAdded(object sender, ItemEventArgs e)
		{			
			AddItem(e.Item);
		}

		/// <summary>
		/// Removal rebuilds the grid from place.Items rather than finding the removed control;
		/// the view takes its starting size again, and the item views shown before are disposed,
		/// which takes them out of itemPanel, where the member list and the menu stay.
		/// </summary>
		private void place_ItemRemoved(object sender, ItemEventArgs e)
		{
			items.Clear();
			this.Size = new Size(menuPanel.Width + memberListBox.Width, menuPanel.Height + titleLbl.Height);
			foreach (Control control in new ArrayList(itemPanel.Controls))
				if (control != memberListBox && control != menuPanel)
					control.Dispose();
			InitialiseItems();
		}

		private void AddItem(Item item)
		{
			// Every item view is asked for at 150 by 150, the size of one grid cell.
			Control control = item.GetTransientFocus(new Size(ITEM_SIDE,ITEM_SIDE));
			// With n = items.Count + 1, row and column place n in the grid. For example,
			// count 4 gives n 5, row 1 and column 1, so the control goes at (150,150). Count 7
			// gives n 8, row 2 and column 0, which adds 150 to the height and places it at
			// (0,300).
			int row = (items.Count + 1) / GRID_WIDTH;
			int column = items.Count + 1 - (row * GRID_WIDTH);
			int x = column * ITEM_SIDE;

			// Cell 0 holds the member list and menu, so only the first three items widen the view,
			// 150 each, taking the width from 150 to 600; those items are also anchored top left.
			if (items.Count + 1 < GRID_WIDTH)
			{
				this.Width += ITEM_SIDE;
				control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			}
			else
			{
				// Past the first row the width stays put, and only an item that opens a new row at
				// column 0 adds 150 to the height.
				if (column == 0)
					this.Height += ITEM_SIDE;
			}

			int y = row * ITEM_SIDE;

			control.Location = new Point(x,y);
			itemPanel.Controls.Add(control);
			// The item is counted only after it is placed, so the math above works on the count
			// before it.
			items.Add(item);
		}

		private void leaveGroupBtn_Click(object sender, EventArgs e)
		{
			// Unsubscribing waits for a Yes in the confirmation box; No does nothing.
			if (MessageBox.Show("Really leave the Place called \"" + place.Name + "\"", "Leave Place", MessageBoxButtons.YesNo) == DialogResult.Yes)
				mainModel.Owner.UnsubscribePlace(place);
		}

		private void itemBtn_Click(object sender, EventArgs e)
		{
			// The sender is the type button built in CreateMenu, whose text names the type.
			string type = ((Button) sender).Text;
			place.CreateItem(type);
		}

		private void place_PersonSubscribed(object sender, PersonEventArgs e)
		{
			memberListBox.Items.Add(e.Person);
		}

		private void place_PersonUnsubscribed(object sender, PersonEventArgs e)
		{
			memberListBox.Items.Remove(e.Person);
		}


	}
}
