/*
 * Hover view for the Places section: a checked list of every place the model reports, with each
 * check mark following the owner's subscription, and a text box where Enter creates a new place.
 * Ticking or clearing a box subscribes or unsubscribes the owner. The model's place events are
 * hooked at construction, the owner's subscription events only after the model starts, and those
 * owner events set the check marks from the other side.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using CbModel;

using Model = CbModel;

namespace CommunityBar
{
	public class PlacesTooltipView : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox newPlaceTextBox;
		private System.Windows.Forms.CheckedListBox placeList;
		private Model.MainModel model;
		private System.ComponentModel.Container components = null;

		public PlacesTooltipView(Model.MainModel model)
		{
			InitializeComponent();
			this.model = model;

			// Place additions and removals come from the model itself, so they are hooked here,
			// while the owner's events wait for Started.
			this.model.PlaceAdded += new Model.PlaceEventHandler(model_PlaceAdded);
			this.model.PlaceRemoved += new PlaceEventHandler(model_PlaceRemoved);
			this.model.Started += new EventHandler(this.model_Started);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.newPlaceTextBox = new System.Windows.Forms.TextBox();
			this.placeList = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// newPlaceTextBox
			// 
			this.newPlaceTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.newPlaceTextBox.Location = new System.Drawing.Point(0, 0);
			this.newPlaceTextBox.Name = "newPlaceTextBox";
			this.newPlaceTextBox.Size = new System.Drawing.Size(150, 20);
			this.newPlaceTextBox.TabIndex = 0;
			this.newPlaceTextBox.Text = "[New Place Name]";
			this.newPlaceTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.newPlaceTextBox_KeyUp);
			// 
			// placeList
			// 
			this.placeList.CheckOnClick = true;
			this.placeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.placeList.Location = new System.Drawing.Point(0, 20);
			this.placeList.Name = "placeList";
			this.placeList.Size = new System.Drawing.Size(150, 124);
			this.placeList.TabIndex = 1;
			this.placeList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.placeList_ItemCheck);
			// 
			// PlacesTooltipView
			// 
			this.Controls.Add(this.placeList);
			this.Controls.Add(this.newPlaceTextBox);
			this.Name = "PlacesTooltipView";
			this.ResumeLayout(false);

		}
		#endregion

		private void placeList_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// The list items are the Place objects themselves, added in model_PlaceAdded.
			Place place = (Place) placeList.Items[e.Index];
		
			if (e.NewValue == System.Windows.Forms.CheckState.Checked)
			{
				// The IsSubscribed checks stop a loop: SetItemChecked in Owner_SubscribedPlace
				// raises ItemCheck again, and the owner is by then already subscribed, so no
				// second call is made.
				if (!model.Owner.IsSubscribed(place))
					model.Owner.SubscribePlace(place);
			}
			else if (e.NewValue == System.Windows.Forms.CheckState.Unchecked)
			{
				if (model.Owner.IsSubscribed(place))
					model.Owner.UnsubscribePlace(place);
			}
		}

		private void model_PlaceAdded(object sender, PlaceEventArgs e)
		{
			// The new entry's check mark starts out matching whether the owner is already
			// subscribed.
			placeList.Items.Add(e.Place, model.Owner.IsSubscribed(e.Place));
		}

		private void model_PlaceRemoved(object sender, PlaceEventArgs e)
		{
			placeList.Items.Remove(e.Place);
		}

		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			int index = this.placeList.Items.IndexOf(e.Place);
			// IndexOf gives -1 for a place not in the list, and that case is skipped.
			if (index > -1)
				this.placeList.SetItemChecked(index, true);
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			int index = this.placeList.Items.IndexOf(e.Place);
			if (index > -1)
				this.placeList.SetItemChecked(index, false);
		}

		private void newPlaceTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				// The text is sent as typed, with no check for empty text or for the unchanged
				// placeholder.
				string name = newPlaceTextBox.Text; 
				model.CreatePlace(name);
				newPlaceTextBox.Text = "[New Place Name]";
			}
		}

		private void model_Started(object sender, EventArgs e)
		{
			model.Owner.SubscribedPlace += new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace += new PlaceEventHandler(Owner_UnsubscribedPlace);
		}

	}
}
