/*
 * Checks three login paths: a new guest, a returning player, and a second login elsewhere. A new
 * player enters the town with its starting labels and buildings. A restart skips player creation.
 * A login posted straight to the server's HTTP endpoint with the same identity sends the running
 * game back to the title.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	public class LoginTests
	{
		[Fact]
		public void NewGuestCreatesAPlayerAndEntersTheTown ()
		{
			string screen = GameFixture.EnterTownAsNewPlayer ("Union");

			Assert.Contains ("TownUI(Clone)/playerProfile/levelLabel: \"Lv.1\"", screen);
			Assert.Contains ("TownUI(Clone)/goldLabel: \"1,000\"", screen);
			Assert.Contains ("TownUI(Clone)/builderCampLabel: \"1/1\"", screen);
			Assert.Equal (eRaceType.Union, Avatar.Instance.race);
			Assert.Contains (Ground.Instance.Buildings, b => b.dataId == "CannonTower");
			// Single expects the server to hold exactly one account, and the client's ground shows
			// as many buildings as that account has.
			Assert.Equal (GameFixture.Server.State.accounts.Single ().buildings.Count, Ground.Instance.Buildings.Count);
		}

		[Fact]
		public void ReturningPlayerEntersTheTownDirectly ()
		{
			GameFixture.EnterTownAsNewPlayer ("Abyss");

			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();

			Assert.DoesNotContain ("PlayerCreationUI", GameFixture.Screen ());
			Assert.Equal (eRaceType.Abyss, Avatar.Instance.race);
		}

		[Fact]
		public void LoginOfTheSameIdentityElsewhereLogsThisGameOut ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");

			var login = new TalvoVia.C2L.LoginRequest { identityId = GameSetting.Instance.identityId };
			// Wraps the request in the packet envelope: the request type's full name, index 1, and
			// the request itself as JSON.
			var core = new PacketCore { name = typeof (TalvoVia.C2L.LoginRequest).FullName, index = 1, data = JsonConvert.SerializeObject (login) };
			using (var http = new HttpClient ())
				http.PostAsync ("http://127.0.0.1:" + GameFixture.Server.Port + "/api/login", new StringContent (JsonConvert.SerializeObject (core), System.Text.Encoding.UTF8, "application/json")).GetAwaiter ().GetResult ().EnsureSuccessStatusCode ();

			// The running game falls back to title mode within ten seconds.
			Assert.True (GameFixture.RunUntil (() => GameMain.Instance.gameMode == eGameMode.Title, 10f));
		}
	}
}
