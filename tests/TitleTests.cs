using System.Reflection;
using TalvoVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TitleTests
	{
		[Fact]
		public void BootShowsTheTitleScreenAndPointsTheNetworkAtServerList ()
		{
			GameFixture.Boot ();
			Engine.Run (1f);

			string screen = GameFixture.Screen ();
			Assert.Contains ("TitleUI(Clone)/versionLabel: \"1.0.0 debug\"", screen);
			Assert.Contains ("TitleUI(Clone)/statusLabel:", screen);

			object webApi = typeof (Network).GetField ("mWebApi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (Network.Instance);
			object uri = webApi.GetType ().GetField ("mServerUri", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (webApi);
			Assert.Equal ("http://127.0.0.1:" + GameFixture.Server.Port + "/api/", uri.ToString ());
		}

		[Fact]
		public void PatchLoadsTheTablesAndTextsThenOffersTheLogin ()
		{
			GameFixture.Boot ();
			string screen = GameFixture.RunUntilLoginOffered ();

			Assert.DoesNotContain ("PopupMessageBox", screen);
			Assert.Equal (eBuildingType.MainHall, DataManager.GetBuildingData ("MainHall").type);
			Assert.Equal (eRaceType.Lucia, DataManager.GetHeroData ("Valkyrie").race);
			Assert.Equal ("Main Hall", Localization.GetText ("MainHall"));
		}
	}
}
