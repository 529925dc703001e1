/*
 * Builds the Places section of the bar. Once the model has started, it listens to the owner's
 * subscribe and unsubscribe events; each subscribed place gets a PlaceGroup, kept in a table keyed
 * by the place and added to the section, and an unsubscribed place's group is looked up, removed
 * and forgotten. One PlacesTooltipView, built at construction, is the section's hover view.
 */
using System;
using System.Collections;
using BarInterface;
using CbModel;

namespace CommunityBar
{
	public class PlacesSection : Section
	{
		private MainModel model;
		/// <summary>
		/// Place to the PlaceGroup made for it when it was subscribed.
		/// </summary>
		private Hashtable placesToGroups;
		private PlacesTooltipView ttView;
		private System.ComponentModel.Container components = null;

		public PlacesSection(MainModel model)
		{
			InitializeComponent();
			this.model = model;
			Title = "Places";
			placesToGroups = new Hashtable();
			ttView = new PlacesTooltipView(this.model);

			// The owner's events are hooked later, in model_Started, not here.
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
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "PlacesSection";
		}
		#endregion


		private void Owner_SubscribedPlace(object sender, PlaceEventArgs e)
		{
			PlaceGroup newGroup = new PlaceGroup(model, this, e.Place);
			// Hashtable.Add throws if the same place is reported as subscribed twice.
			placesToGroups.Add(e.Place, newGroup);
			AddGroup(newGroup);
		}

		public override System.Windows.Forms.Control GetTooltipView()
		{
			return ttView;
		}

		private void model_Started(object sender, EventArgs e)
		{
			model.Owner.SubscribedPlace += new PlaceEventHandler(Owner_SubscribedPlace);
			model.Owner.UnsubscribedPlace += new PlaceEventHandler(Owner_UnsubscribedPlace);
		}

		private void Owner_UnsubscribedPlace(object sender, PlaceEventArgs e)
		{
			// An unknown place gives null from the table, which RemoveGroup then receives.
			PlaceGroup group = (PlaceGroup) placesToGroups[e.Place];
			RemoveGroup(group);
			placesToGroups.Remove(e.Place);
			
		}


	}
}
