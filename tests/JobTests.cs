using System;
using System.Drawing;
using System.Linq;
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
			Ui.WaitFor(() => (place = model.Places.Cast<Place>().FirstOrDefault(p => p.Name == name)) != null);
			Place joined = null;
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
				PromptForLoginForm next = new PromptForLoginForm();
				Assert.Equal("ann@test.example", next.Email);
				Assert.Equal("ann", next.DisplayName);
				Assert.Equal("tcp://localhost:" + Ui.Port, next.ServerName);

				Ui.Answers("IntroForm", "Cancel", Ui.LoginFields("cat", 1));
				Assert.Equal(DialogResult.Cancel, Ui.NewModel().PromptForLogin());
				Assert.Equal("tcp://localhost:" + Ui.Port, new PromptForLoginForm().ServerName);
			});
		}
	}
}
