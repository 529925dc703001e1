/*
 * Drives the bar end to end against a test server, with one xunit fact per job, each run through
 * Ui.Run. Every test signs one or more models in, acts through the model or through controls found
 * in the sections, and then polls with Ui.WaitFor. Polling is needed because server updates arrive
 * asynchronously. Join and GroupOf are shared helpers. Join waits for a named place to be listed
 * before subscribing to it, and GroupOf finds a joined place's group within a section by its
 * title.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CbModel;
using CommunityBar;
using Xunit;

namespace BarTests
{
	/// <summary>
	/// One test a job of ../shared/JOBS.md, in its order.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// The place of that name, joined by the model's owner: the place the bar shows.
		/// </summary>
		static Place Join(MainModel model, string name)
		{
			Place place = null;
			// The assignment inside the predicate captures the matching place, so the poll both
			// waits for the place to be listed and yields it.
			Ui.WaitFor(() => (place = model.Places.Cast<Place>().FirstOrDefault(p => p.Name == name)) != null);
			Place joined = null;
			// The handler is attached before SubscribePlace so that an event raised during that
			// call is not missed. It matches by Key because the object carried by the event is the
			// one returned, not the listed one.
			model.Owner.SubscribedPlace += (s, e) => { if (e.Place.Key == place.Key) joined = e.Place; };
			model.Owner.SubscribePlace(place);
			Ui.WaitFor(() => joined != null);
			return joined;
		}

		static PlaceGroup GroupOf(PlacesSection section, string title)
		{
			return Ui.Find<PlaceGroup>(section, g => g.Title == title);
		}

		[Fact]
		public void Job1_SignInSavesOnOkOnly()
		{
			Ui.Run(() =>
			{
				MainModel model = Ui.SignIn("ann");
				Assert.Equal(Ui.Key("ann"), model.Owner.Key);
				// A fresh login form must come up prefilled with what the OK sign-in saved: email,
				// display name and the server address on the test port.
				PromptForLoginForm next = new PromptForLoginForm();
				Assert.Equal("ann@test.example", next.Email);
				Assert.Equal("ann", next.DisplayName);
				Assert.Equal("tcp://localhost:" + Ui.Port, next.ServerName);

				// The queued answer cancels a dialog whose fields point at port 1, so the
				// following check that the form still shows the real port proves that cancelling
				// saved nothing.
				Ui.Answers("IntroForm", "Cancel", Ui.LoginFields("cat", 1));
				Assert.Equal(DialogResult.Cancel, Ui.NewModel().PromptForLogin());
				Assert.Equal("tcp://localhost:" + Ui.Port, new PromptForLoginForm().ServerName);
			});
		}

		[Fact]
		public void Job2_ConnectDropReconnectSignOut()
		{
			Ui.Run(() =>
			{
				Ui.Answers("IntroForm", "OK", Ui.LoginFields("una", Ui.Port));
				CommunityBar.CommunityBar bar = new CommunityBar.CommunityBar();
				bar.Show();
				Ui.WaitFor(() => Ui.Find<PlacesSection>(bar) != null && Ui.Find<ContactsSection>(bar) != null);
				Control places = Ui.Find<PlacesSection>(bar).GetTooltipView();
				Ui.Enter(Ui.Find<TextBox>(places), "Hall");
				Func<bool> hall = () => Ui.Find<CheckedListBox>(places).Items.Cast<Place>().Any(p => p.Name == "Hall");
				Ui.WaitFor(hall);
				// The bar keeps its model in a private field, which is read by reflection so that
				// the test can act as the bar's own user.
				MainModel model = (MainModel)typeof(CommunityBar.CommunityBar).GetField("mainModel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
				// Signing in and stopping at once makes the watcher a known person who is offline
				// while the bar is tested.
				Ui.SignIn("watcher").Stop();
				ContactList friends = null;
				model.Owner.ContactListAdded += (s, e) => friends = e.ContactList;
				model.Owner.CreateContactList("Friends");
				Person contact = null;
				Ui.WaitFor(() => friends != null && (contact = model.GetPerson(Ui.Key("watcher"))) != null);
				friends.AddContact(contact);
				Ui.WaitFor(() => Ui.Find<ContactItem>(bar) != null);

				// Two replies are queued for the connection query. The disconnect button is looked
				// for only after both have been used up, so the bar has asked twice before it
				// gives up.
				Ui.Answers("Connection Query", "Yes");
				Ui.Answers("Connection Query", "No");
				Ui.StopServer();
				Button connect = null;
				Ui.WaitFor(() => Ui.Unanswered == 0 && (connect = Ui.Find<Button>(bar, b => b.Text == "Disconnected. Connect?" && b.Visible && b.Enabled)) != null);
				// While disconnected, the places section is gone and the tooltip's list of places
				// is emptied.
				Assert.Null(Ui.Find<PlacesSection>(bar));
				Assert.Empty(Ui.Find<CheckedListBox>(places).Items);

				Ui.RestartServer();
				connect.PerformClick();
				Ui.WaitFor(() => Ui.Find<PlacesSection>(bar) != null && hall());
				// Reconnecting hides the button again, and the searched place shows up once more
				// in the kept tooltip view.
				Assert.False(connect.Visible);

				MainModel watcher = Ui.SignIn("watcher");
				Person una = null;
				Ui.WaitFor(() => (una = watcher.GetPerson(Ui.Key("una"))) != null);
				bool changed = false;
				una.StatusChanged += (s, e) => changed = true;
				// Closing the bar must change this user's status as another signed-in client sees
				// it.
				bar.Close();
				Ui.WaitFor(() => changed);
			});
		}

		[Fact]
		public void Job3_PlacesList()
		{
			Ui.Run(() =>
			{
				MainModel model = Ui.NewModel();
				PlacesSection section = new PlacesSection(model);
				Ui.SignIn(model, "eve");
				Control view = section.GetTooltipView();
				Ui.Enter(Ui.Find<TextBox>(view), "Attic");
				CheckedListBox list = Ui.Find<CheckedListBox>(view);
				Place place = null;
				Ui.WaitFor(() => (place = list.Items.Cast<Place>().FirstOrDefault(p => p.Name == "Attic")) != null);
				// A place that has only been searched for starts unchecked in the list.
				Assert.False(list.GetItemChecked(list.Items.IndexOf(place)));

				list.SetItemChecked(list.Items.IndexOf(place), true);
				// Checking a place subscribes the owner and adds its group to the section, and
				// unchecking reverses both.
				Ui.WaitFor(() => model.Owner.IsSubscribed(place) && GroupOf(section, "Attic") != null);
				list.SetItemChecked(list.Items.IndexOf(place), false);
				Ui.WaitFor(() => !model.Owner.IsSubscribed(place) && GroupOf(section, "Attic") == null);
			});
		}

		[Fact]
		public void Job4_JoinedPlaceShowsItsItemsAndMembers()
		{
			Ui.Run(() =>
			{
				MainModel gus = Ui.SignIn("gus");
				gus.CreatePlace("Den");
				Place gusDen = Join(gus, "Den");
				MainModel fay = Ui.NewModel();
				PlacesSection section = new PlacesSection(fay);
				Ui.SignIn(fay, "fay");
				// The second user waits until the first is known before joining, so the member
				// list can name both.
				Ui.WaitFor(() => fay.GetPerson(Ui.Key("gus")) != null);
				Join(fay, "Den");
				gusDen.CreateItem("Presence");
				PlaceGroup group = null;
				Ui.WaitFor(() => (group = GroupOf(section, "Den")) != null && Ui.Count<ItemItem>(group) == 1);

				Control first = group.GetTooltipView();
				Control view = group.GetTooltipView();
				// Each call to GetTooltipView builds a new view and disposes the one it handed out
				// before.
				Assert.True(first.IsDisposed);
				ListBox members = Ui.Find<ListBox>(view);
				Control itemPanel = members.Parent;
				// The item panel sits to the right of the column that holds the item type buttons.
				Assert.True(Ui.Find<Label>(itemPanel).Left >= Ui.Find<Button>(view).Parent.Right);
				Func<string> names = () => string.Join(",", members.Items.Cast<Person>().Select(p => p.DisplayName).OrderBy(n => n));
				Assert.Equal("fay,gus", names());
				Label shown = Ui.Find<Label>(itemPanel);
				gusDen.Items.Cast<CbModel.Item>().Single().Delete();
				Ui.WaitFor(() => Ui.Find<Label>(itemPanel) == null);
				Assert.True(shown.IsDisposed);
				// Deleting the last item disposes its label but keeps the same member list. The
				// view then shrinks to the right edge of the button column, which still offers the
				// item type.
				Assert.Same(members, Ui.Find<ListBox>(view));
				Assert.Equal(Ui.Find<Button>(view).Parent.Right, view.Width);
				Assert.NotNull(Ui.Find<Button>(view, b => b.Text == "Presence"));
				gus.Owner.UnsubscribePlace(gusDen);
				// The member list follows leaving and rejoining: the one who left drops out and
				// comes back.
				Ui.WaitFor(() => names() == "fay");
				Join(gus, "Den");
				Ui.WaitFor(() => names() == "fay,gus");
			});
		}

		[Fact]
		public void Job5_PostAnItem()
		{
			Ui.Run(() =>
			{
				MainModel hal = Ui.NewModel();
				PlacesSection halSection = new PlacesSection(hal);
				Ui.SignIn(hal, "hal");
				MainModel ivy = Ui.NewModel();
				PlacesSection ivySection = new PlacesSection(ivy);
				Ui.SignIn(ivy, "ivy");
				hal.CreatePlace("Yard");
				Place halYard = Join(hal, "Yard");
				Place ivyYard = Join(ivy, "Yard");
				Ui.WaitFor(() => ivy.GetPerson(Ui.Key("hal")) != null);

				Assert.Contains("Presence", ivy.ItemTypes.Cast<string>());
				Control menu = GroupOf(ivySection, "Yard").GetTooltipView();
				// Raise calls the protected OnClick directly, so posting is tested without a real
				// mouse click.
				Ui.Raise(Ui.Find<Button>(menu, b => b.Text == "Presence"), "OnClick", EventArgs.Empty);
				Ui.WaitFor(() => Ui.Count<ItemItem>(GroupOf(halSection, "Yard")) == 1);
				Assert.Contains("ivy", Ui.Find<Label>(Ui.Find<ItemItem>(GroupOf(halSection, "Yard"))).Text);

				halYard.CreateItem("Sketch");
				Ui.WaitFor(() => ivyYard.Items.Count == 2);
				// The item whose focus text does not start with the poster's name is the Sketch
				// item. Its type has no plug-in, so its focus shows a fallback that still names
				// who posted it.
				string sketch = ivyYard.Items.Cast<CbModel.Item>().Select(i => i.GetTransientFocus(new Size(150, 150)).Text).Single(t => !t.StartsWith("ivy"));
				Assert.Contains("Item type not installed", sketch);
				Assert.Contains("Posted by: hal", sketch);

				// When the poster stops, the Sketch item is removed on the other side, leaving
				// only that side's own item and tile.
				hal.Stop();
				Ui.WaitFor(() => ivyYard.Items.Count == 1 && Ui.Count<ItemItem>(GroupOf(ivySection, "Yard")) == 1);
			});
		}

		[Fact]
		public void Job6_ItemCloseButtonDeletesItForAll()
		{
			Ui.Run(() =>
			{
				MainModel jay = Ui.SignIn("jay");
				MainModel kim = Ui.NewModel();
				PlacesSection section = new PlacesSection(kim);
				Ui.SignIn(kim, "kim");
				jay.CreatePlace("Deck");
				Place jayDeck = Join(jay, "Deck");
				Join(kim, "Deck");
				jayDeck.CreateItem("Presence");
				ItemItem tile = null;
				Ui.WaitFor(() => (tile = Ui.Find<ItemItem>(GroupOf(section, "Deck"))) != null && jayDeck.Items.Count == 1);
				Control tip = tile.GetTooltipView();
				tile.GetTooltipView();
				// A second call must not change the view returned by the first, which keeps
				// exactly two controls.
				Assert.Equal(2, tip.Controls.Count);

				// The tile's "x" button deletes the item in the model and removes the tile for
				// everyone in the place.
				Ui.Raise(Ui.Find<Button>(tile, b => b.Text == "x"), "OnClick", EventArgs.Empty);
				Ui.WaitFor(() => jayDeck.Items.Count == 0 && Ui.Count<ItemItem>(GroupOf(section, "Deck")) == 0);
			});
		}

		[Fact]
		public void Job7_LeavingDeletesTheItemsPostedThere()
		{
			Ui.Run(() =>
			{
				MainModel lea = Ui.SignIn("lea");
				MainModel max = Ui.SignIn("max");
				lea.CreatePlace("Loft");
				Place leaLoft = Join(lea, "Loft");
				Place maxLoft = Join(max, "Loft");
				Ui.WaitFor(() => lea.GetPerson(Ui.Key("max")) != null && leaLoft.People.Count == 2);
				leaLoft.CreateItem("Presence");
				maxLoft.CreateItem("Presence");
				Ui.WaitFor(() => leaLoft.Items.Count == 2 && maxLoft.Items.Count == 2);

				max.Owner.UnsubscribePlace(maxLoft);
				// Leaving removes the leaver from the place and deletes only the item that person
				// posted. The one remaining item is checked to belong to the other member.
				Ui.WaitFor(() => leaLoft.Items.Count == 1 && leaLoft.People.Count == 1);
				Assert.Equal(Ui.Key("lea"), leaLoft.Items.Cast<CbModel.Item>().Single().Owner.Key);
			});
		}

		[Fact]
		public void Job8_ContactListFromTheTooltip()
		{
			Ui.Run(() =>
			{
				MainModel ned = Ui.NewModel();
				ContactsSection section = new ContactsSection(ned);
				Ui.SignIn(ned, "ned");
				// Typing a name into the contacts tooltip creates a contact list, which then
				// appears as a group titled with that name.
				Ui.Enter(Ui.Find<TextBox>(section.GetTooltipView()), "Friends");
				Ui.WaitFor(() => Ui.Find<ContactListGroup>(section, g => g.Title == "Friends") != null);
			});
		}

		[Fact]
		public void Job9_ContactsInAList()
		{
			Ui.Run(() =>
			{
				MainModel oli = Ui.NewModel();
				ContactsSection section = new ContactsSection(oli);
				Ui.SignIn(oli, "oli");
				MainModel pam = Ui.SignIn("pam");
				ContactList mates = null;
				oli.Owner.ContactListAdded += (s, e) => mates = e.ContactList;
				oli.Owner.CreateContactList("Mates");
				Person contact = null;
				Ui.WaitFor(() => mates != null && (contact = oli.GetPerson(Ui.Key("pam"))) != null);
				ContactListGroup group = Ui.Find<ContactListGroup>(section, g => g.Title == "Mates");

				mates.AddContact(contact);
				Ui.WaitFor(() => Ui.Find<ContactItem>(group) != null);
				Assert.Equal("pam\nOnline", Ui.Find<Label>(Ui.Find<ContactItem>(group)).Text);
				// Before the contact adds the owner to any list, the owner sees the contact's
				// presence under the key ending in /default_presence.
				Assert.Equal(Ui.Key("pam") + "/default_presence", contact.GetPresenceForOwner().Key);

				// A list that already holds pam when oli signs in again shows her too.
				MainModel oliAgain = Ui.NewModel();
				ContactsSection again = new ContactsSection(oliAgain);
				Ui.SignIn(oliAgain, "oli");
				Ui.WaitFor(() => Ui.Find<ContactItem>(again) != null);
				Assert.Equal("Mates", Ui.Find<ContactListGroup>(again).Title);
				Assert.Equal("pam\nOnline", Ui.Find<Label>(Ui.Find<ContactItem>(again)).Text);

				ContactList work = null;
				pam.Owner.ContactListAdded += (s, e) => work = e.ContactList;
				pam.Owner.CreateContactList("Work");
				Ui.WaitFor(() => work != null && pam.GetPerson(Ui.Key("oli")) != null);
				work.AddContact(pam.GetPerson(Ui.Key("oli")));
				// Once the contact puts the owner in a list of her own, the presence the owner
				// sees switches to that list, which still shows her name and status.
				Ui.WaitFor(() => contact.GetPresenceForOwner().Key == work.Key);
				Assert.Equal("pam\nOnline", contact.GetPresenceForOwner().GetTile(new Size(150, 40)).Text);

				mates.RemoveContact(contact);
				// Removing the contact clears its item from the group, and deleting the list
				// removes the group itself.
				Ui.WaitFor(() => Ui.Find<ContactItem>(group) == null);
				mates.Delete();
				Ui.WaitFor(() => Ui.Find<ContactListGroup>(section) == null);
			});
		}

		[Fact]
		public void Job10_PresenceFollowsStatus()
		{
			Ui.Run(() =>
			{
				MainModel quin = Ui.SignIn("quin");
				MainModel rex = Ui.SignIn("rex");
				Person seen = null;
				Ui.WaitFor(() => (seen = quin.GetPerson(Ui.Key("rex"))) != null);
				Control tile = seen.GetPresenceForOwner().GetTile(new Size(150, 40));
				Assert.Equal("rex\nOnline", tile.Text);
				rex.Stop();
				// The presence tile keeps updating its text: it reads "OffLine" after the person
				// stops.
				Ui.WaitFor(() => tile.Text == "rex\nOffLine");
				bool renamed = false;
				seen.NameChanged += (s, e) => renamed = true;
				Ui.SignIn("rex", "Rex");
				// Signing in again under a new display name raises NameChanged on the Person
				// object already held, and the name updates in place.
				Ui.WaitFor(() => renamed && seen.DisplayName == "Rex");
			});
		}
	}
}
