/*
 * Checks single rules behind the jobs in isolation: plug-in loading by ItemFactory, the activation
 * rule of Person, the absence of a query when stopping on purpose, and how the bar places and
 * keeps its tooltip forms. Each test runs inside Ui.Run.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CbModel;
using CommunityBar;
using Xunit;

namespace BarTests
{
	/// <summary>
	/// The rules and branches the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void ItemFactory_LoadsAndNamesThePlugInsInItems()
		{
			Ui.Run(() =>
			{
				string bin = Environment.CurrentDirectory;
				// ItemFactory reads an "items" folder under the current directory, so a temporary
				// directory holding copies of the three DLLs is made current.
				string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				string items = Path.Combine(dir, "items");
				Directory.CreateDirectory(items);
				foreach (string dll in new string[] {"PresenceItem.dll", "CbModel.dll", "SideItem.dll"})
					File.Copy(Path.Combine(bin, dll), Path.Combine(items, dll));
				try
				{
					Environment.CurrentDirectory = dir;
					ItemFactory factory = new ItemFactory(null, null);
					// Only two type names come from three DLLs. An unknown type name such as
					// "Drawing" falls back to DefaultItem.
					Assert.Equal(new string[] {"CbModel.DefaultItem", "Presence"}, factory.GetItemTypeNames().Cast<string>().OrderBy(n => n));
					Assert.IsType<DefaultItem>(factory.MakeItem("/places/p/items/i", "Drawing", false));

					Directory.Delete(items, true);
					// Without the "items" folder, building the factory throws instead of starting
					// with no types.
					Assert.Throws<DirectoryNotFoundException>(() => new ItemFactory(null, null));
				}
				finally
				{
					// The current directory is restored before the temporary one is deleted,
					// whether the test passes or fails.
					Environment.CurrentDirectory = bin;
					Directory.Delete(dir, true);
				}
			});
		}

		/// <summary>
		/// Subclasses Person to reach its protected flags and CheckActive. Activates sets the name
		/// flag, applies the two given flags, then reports whether Activated fired.
		/// </summary>
		class Probe : Person
		{
			public Probe(MainModel model, string key) : base(null, model, key)
			{
			}

			public bool Activates(bool status, bool ownerContact)
			{
				bool activated = false;
				Activated += (s, e) => activated = true;
				nameChangeActive = true;
				statusChangeActive = status;
				ownerContactActive = ownerContact;
				CheckActive();
				return activated;
			}
		}

		[Fact]
		public void Person_OnlyTheOwnerIsActiveWithoutItsOwnerContact()
		{
			Ui.Run(() =>
			{
				MainModel model = Ui.SignIn("sam");
				// The owner's own key activates with status alone. Any other key also needs the
				// owner contact flag, and nothing activates without status.
				Assert.True(new Probe(model, Ui.Key("sam")).Activates(true, false));
				Assert.False(new Probe(model, Ui.Key("sam")).Activates(false, false));
				Assert.False(new Probe(model, Ui.Key("tom")).Activates(true, false));
				Assert.True(new Probe(model, Ui.Key("tom")).Activates(true, true));
			});
		}

		[Fact]
		public void MainModel_DeliberateStopAsksNothing()
		{
			Ui.Run(() =>
			{
				MainModel model = Ui.SignIn("uma");
				bool stopped = false;
				model.Stopped += (s, e) => stopped = true;
				Ui.Answers("Connection Query", "No");
				model.Stop();
				Ui.WaitFor(() => stopped);
				Ui.Pump(300);
				// The queued answer is still unused after the stop and 300 ms of pumping, so a
				// deliberate stop raised no connection query.
				Assert.Equal(1, Ui.Unanswered);
			});
		}

		[Fact]
		public void Bar_TooltipShowsBesideTheBarAndKeepsItsView()
		{
			Ui.Run(() =>
			{
				Ui.Answers("IntroForm", "OK", Ui.LoginFields("vic", Ui.Port));
				CommunityBar.CommunityBar bar = new CommunityBar.CommunityBar();
				bar.Show();
				PlacesSection places = null;
				ContactsSection contacts = null;
				Ui.WaitFor(() => (places = Ui.Find<PlacesSection>(bar)) != null && (contacts = Ui.Find<ContactsSection>(bar)) != null);
				Assert.True(places.Bottom <= contacts.Top);

				Ui.Raise(Ui.Find<Label>(places, l => l.Text == "Places"), "OnMouseHover", EventArgs.Empty);
				Form tip = Application.OpenForms.Cast<Form>().Single(f => f.Contains(places.GetTooltipView()));
				Assert.True(tip.Left >= bar.Right);
				Ui.Raise(Ui.Find<Label>(contacts, l => l.Text == "Contacts"), "OnMouseHover", EventArgs.Empty);
				// Hovering over the other section closes the first tooltip form but leaves its
				// view undisposed, ready to be shown again.
				Assert.True(tip.IsDisposed);
				Assert.False(places.GetTooltipView().IsDisposed);
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Contains(contacts.GetTooltipView()));

				Application.OpenForms.Cast<Form>().Single(f => f.Contains(contacts.GetTooltipView())).Close();
				// Closing the tooltip form by hand also keeps the view, and hovering shows it in a
				// new form.
				Assert.False(contacts.GetTooltipView().IsDisposed);
				Ui.Raise(Ui.Find<Label>(contacts, l => l.Text == "Contacts"), "OnMouseHover", EventArgs.Empty);
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Contains(contacts.GetTooltipView()));
				bar.Close();
			});
		}
	}
}
