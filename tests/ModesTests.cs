/*
 * Tests for the defence, throne, and portal modes. Each one starts a new player, fights a mode's
 * battle through console clicks and taps to its result screen, and then compares the screen with
 * the server's records. Me finds the server account of the avatar that is currently running,
 * reading it under the server state's lock.
 */
using System.Linq;
using GameServer;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	public class ModesTests
	{
		[Fact]
		public void DefenceStageIsFoughtToItsEndAndItsClearRewardTaken ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click TownUI(Clone)/Defence");
			// The stage list is ready once the first challenge button shows.
			string stages = GameFixture.RunUntilShown ("stageObj(Clone)/challengeButton");
			// The second stage stays locked until the first has a star.
			Assert.DoesNotContain ("stageObj(Clone)#2/challengeButton", stages);
			GameFixture.Do ("click stageObj(Clone)/challengeButton");
			// The confirmation popup must be accepted before the battle loads.
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready), GameFixture.Screen ());
			// After the battle reaches Ready, a two-second wait comes before the start button is
			// clicked.
			GameFixture.Do ("wait 2");
			GameFixture.Do ("click BattleUI(Clone)/startButton");
			// A defence battle may take up to 400 seconds to end.
			string screen = GameFixture.RunUntilShown ("BattleResultUI(Clone)/townReturnButton", 400f);

			Assert.Contains ("BattleResultUI(Clone)/stageLabel: \"First Night\"", screen);
			int stars = Me ().defenceStars[0];
			// On a loss no stars are stored; on a win the stored count matches the battle's star
			// count.
			Assert.Equal (Battle.Instance.result == eBattleResult.Win ? Battle.Instance.GetStarNum () : 0, stars);
			// The entry cost 500 gold; each star earned gives its reward once, though the result screen asks twice.
			Assert.Equal (500 + (stars > 0 ? 500 : 0), Me ().avatar.gold);
		}

		[Fact]
		public void DefenceOutOfSeasonShowsTheSeasonMessage ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			// The season flag is set under the server lock and cleared in finally, even if an
			// assertion fails.
			lock (GameFixture.Server.State) GameFixture.Server.State.defenceClosed = true;
			try
			{
				GameFixture.Do ("click TownUI(Clone)/Defence");
				string screen = GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Defence season\"");
				// The defence screen never opens while the season is closed.
				Assert.DoesNotContain ("DefenceUI(Clone)", screen);
			}
			finally { lock (GameFixture.Server.State) GameFixture.Server.State.defenceClosed = false; }
		}

		[Fact]
		public void ThroneBattleFinishCountsItsDamageInTheRankingAndItsReplayPlays ()
		{
			GameFixture.EnterTownAsNewPlayer ("Abyss");
			GameFixture.Do ("click TownUI(Clone)/GameOfThrone");
			GameFixture.RunUntilShown ("throneObj(Clone)/challengeButton");
			GameFixture.Do ("click throneObj(Clone)/challengeButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready), GameFixture.Screen ());
			GameFixture.Do ("wait 2");
			GameFixture.Do ("click myHeroObj/button");
			// The hero slot is selected first, and the tap then deploys it at that screen point.
			GameFixture.Do ("tap 640 200");
			GameFixture.RunUntilShown ("BattleResultUI(Clone)/townReturnButton", 300f);
			Throne throne;
			// The throne is taken under the lock, and its damage is read after the lock is
			// released.
			lock (GameFixture.Server.State) throne = GameFixture.Server.State.thrones[0];
			// The indexer throws if this avatar has no damage entry, so the test also fails when
			// no damage was recorded.
			long damage = throne.damage[Avatar.Instance.uid];
			// The result screen shows the total damage with thousands separators, matching the
			// server's record.
			Assert.Contains ("totalDamageLabel: \"" + damage.ToString ("#,##0") + "\"", GameFixture.Screen ());

			GameFixture.Do ("click BattleResultUI(Clone)/townReturnButton");
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click TownUI(Clone)/GameOfThrone");
			GameFixture.RunUntilShown ("throneObj(Clone)/Ranking");
			GameFixture.Do ("click throneObj(Clone)/Ranking");
			GameFixture.RunUntilShown ("PopupThroneRanking(Clone)/rankingSlot/Replay");
			GameFixture.Do ("click PopupThroneRanking(Clone)/rankingSlot/Replay");
			// The replay runs to its own result screen, which may take up to 300 seconds.
			GameFixture.RunUntilShown ("BattleReplayResultUI(Clone)/Return", 300f);
			Assert.True (Battle.Instance.isReplay);
			Assert.Equal (eBattleMode.GameOfThrone, Battle.mode);
		}

		[Fact]
		public void PortalOpensAtTheSetLocationAndItsBattleIsFinished ()
		{
			// These variables are set before the game boots, and they stay set for the rest of the
			// process.
			System.Environment.SetEnvironmentVariable ("GAME_LOCATION_LAT", "37.5");
			System.Environment.SetEnvironmentVariable ("GAME_LOCATION_LON", "127.0");
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click TownUI(Clone)/PortalButton");
			// Waits until the portal map exists and has placed at least one portal.
			Assert.True (GameFixture.RunUntil (() => PortalMapMain.Instance != null && PortalMapMain.Instance.mapsAPI.m_kPortalRoot.childCount > 0), GameFixture.Screen ());
			UnityEngine.Vector3 portal = UnityEngine.Camera.main.WorldToScreenPoint (PortalMapMain.Instance.mapsAPI.m_kPortalRoot.GetChild (0).position);
			// The portal's screen point is truncated to whole pixels for the tap command.
			GameFixture.Do ("tap " + (int)portal.x + " " + (int)portal.y);
			// The label shows the set coordinates with five decimal places.
			GameFixture.RunUntilShown ("arPlaceNameLabel: \"점령 장소 : 37.50000, 127.00000\"");
			GameFixture.Do ("click PortalMapUI(Clone)/modeWidgets1/arBattleStartButton");
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready), GameFixture.Screen ());
			Assert.Equal (eBattleMode.Portal, Battle.mode);
			GameFixture.Do ("wait 2");
			GameFixture.Do ("click myHeroObj/button");
			// This is the same screen point that the raid tests use beside the gold storage.
			GameFixture.Do ("tap 495 471");
			GameFixture.RunUntilShown ("BattleResultUI(Clone)/townReturnButton", 300f);
			// Once the battle has finished, the account holds no raid, and its single attack
			// report carries the battle's result.
			Assert.Null (Me ().raid);
			Assert.Equal (Battle.Instance.result, Me ().attackReports.Single ().result);
		}

		static Account Me ()
		{
			// Single throws unless exactly one account matches the running avatar's uid.
			lock (GameFixture.Server.State) return GameFixture.Server.State.accounts.Single (a => a.avatar != null && a.avatar.uid == Avatar.Instance.uid);
		}
	}
}
