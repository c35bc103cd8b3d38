using System;
using System.IO;
using System.Linq;
using GameServer;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	public class RaidTests
	{
		/// <summary> The screen point of the ground beside a starting town's gold storage, where a hero may be deployed. </summary>
		const string BesideTheGoldStorage = "495 471";

		[Fact]
		public void MailRewardIsReceivedOnceIntoTheAvatar ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			int key = Me ().avatar.key;

			GameFixture.Do ("click TownUI(Clone)/Mail");
			string screen = GameFixture.RunUntilShown ("mailObj/Receive");
			Assert.Contains ("mailObj/itemTable/itemSprite(Clone)/quantityLabel: \"x500\"", screen);

			GameFixture.Do ("click mailObj/Receive");
			GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Received\"");
			GameFixture.RunUntilShown ("Gold/resourceInfo3_label: \"1,500\"");
			Assert.Equal ((1500, 150, key + 5), (Me ().avatar.gold, Me ().avatar.gem, Me ().avatar.key));

			// The page is received: asking again is refused, and nothing more is given.
			GameFixture.Do ("click mailObj/Receive");
			GameFixture.RunUntilShown ("/messageLabel: \"Received\"");
			Assert.Equal (1500, Me ().avatar.gold);
			Assert.Equal (1500, (int)Avatar.Instance.gold);
		}

		[Fact]
		public void GoldRaidTakesTheLootFromTheDefenderWhoIsToldAtLogin ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			string defenderDevice = Device;
			string defender = Avatar.Instance.uid;
			GameFixture.EnterTownAsNewPlayer ("Lucia", true);
			int gold = Me ().avatar.gold;

			string screen = GoldRaid ();

			// The loot is the lootable share of the gold buildings that fell, won or lost; a win shows it.
			PM_RaidReport report = Player (defender).raidReports.Single ();
			if (report.result == eBattleResult.Win)
				Assert.Contains ("lootGold/lootResources0_label: \"+" + report.lootGold + "\"", screen);
			Assert.Equal (gold - 100 + report.lootGold, Me ().avatar.gold);
			Assert.Equal (1000 - report.lootGold, Player (defender).avatar.gold);
			Assert.Equal (report.raidTime, Me ().attackReports.Single ().raidTime);

			GameFixture.UseDevice (defenderDevice);
			Assert.Contains ("goldLabel: \"" + Localization.GetNumberText (1000 - report.lootGold.Value) + "\"", GameFixture.RunUntilInTown ());
		}

		[Fact]
		public void ADefenderLoggingInDuringARaidWaitsForItsTimeLeft ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			string defenderDevice = Device;
			GameFixture.EnterTownAsNewPlayer ("Lucia", true);
			Account attacker = Me ();
			GameFixture.Do ("click TownUI(Clone)/GoldRaid");
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready), GameFixture.Screen ());
			GameFixture.Do ("wait 2");
			GameFixture.Do ("click myHeroObj/button");
			GameFixture.Do ("tap " + BesideTheGoldStorage);
			Assert.True (GameFixture.RunUntil (() => attacker.raid?.warStart != null), GameFixture.Screen ());

			GameFixture.UseDevice (defenderDevice);
			string screen = GameFixture.RunUntilShown ("PopupUnderAttack(Clone)/enterButton: [button, disabled]");
			Assert.Matches ("timerLabel: \"Your town is under attack. Try again in (3m|2m 5\\ds)\\.\"", screen);

			// The raid's time runs out: the count ends and the player enters the town.
			lock (GameFixture.Server.State) attacker.raid.warStart -= TimeSpan.FromMinutes (3);
			GameFixture.Do ("wait 185");
			GameFixture.Do ("click PopupUnderAttack(Clone)/enterButton");
			GameFixture.RunUntilInTown ();
		}

		[Fact]
		public void ReplayOfADefenceReportPlaysTheSameDeploysToTheSameResult ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			string defenderDevice = Device;
			string defender = Avatar.Instance.uid;
			GameFixture.EnterTownAsNewPlayer ("Abyss", true);
			GoldRaid ();
			PM_RaidReport report = Player (defender).raidReports.Single ();
			PM_Replay.Record deploy = Me ().raids.Single ().battle.replayData.records[eRecordType.DeployHero].Single ();

			GameFixture.UseDevice (defenderDevice);
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click TownUI(Clone)/Mail");
			GameFixture.Do ("click Category2");
			string screen = GameFixture.RunUntilShown ("Report0/replayButton");
			Assert.Contains ("Report0/resultLabel: \"" + (report.result == eBattleResult.Win ? "Defense lost" : "Defense won") + "\"", screen);
			Assert.Contains ("Report0/destroyRateLabel: \"" + report.destroyRate + "%\"", screen);

			GameFixture.Do ("click Report0/replayButton");
			GameFixture.RunUntilShown ("PopupMessageBox(Clone)/okButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			GameFixture.RunUntilShown ("BattleReplayResultUI(Clone)/Return", 300f);

			Assert.True (Battle.Instance.isReplay);
			Hero hero = CharacterManager.Instance.heroes.Single (h => h.originalSide == eBattleSide.Offense && h.isDeployed);
			Assert.Equal (deploy.uid, hero.uid);
			Assert.Equal (report.result, Battle.Instance.result);
		}

		[Fact]
		public void RankingRaidOnAChosenOpponentIsFoughtForTrophies ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");

			GameFixture.Do ("click TownUI(Clone)/RankingBattle");
			GameFixture.RunUntilShown ("Row0/ThumbnailButton");
			GameFixture.Do ("click Row0/ThumbnailButton");
			string screen = GameFixture.RunUntilShown ("Opponent/challengeButton");
			PM_RaidPlayer opponent = Me ().rankingOpponents[0];
			Assert.Contains ("Opponent/playerInfos1_profile/nameLabel: \"" + opponent.name + "\"", screen);

			GameFixture.Do ("click challengeButton");
			screen = Fight ();

			// A win brings the trophies offered; a loss takes none from a player who has none.
			PM_RaidReport report = Me ().attackReports.Single ();
			Assert.Equal (opponent.uid, report.player.uid);
			int trophy = report.result == eBattleResult.Win ? report.lootTrophy.Value : 0;
			if (report.result == eBattleResult.Win)
				Assert.Contains ("lootTrophy/lootResources1_label: \"+" + trophy + "\"", screen);
			Assert.Equal (trophy, Me ().avatar.trophy);
			Assert.Equal (trophy, (int)Avatar.Instance.trophy);
		}

		// ---------------------------------------------------------------- helpers

		static string Device { get { return Environment.GetEnvironmentVariable ("GAME_DATA_DIR"); } }

		static Account Player (string uid)
		{
			lock (GameFixture.Server.State) return GameFixture.Server.State.accounts.Single (a => a.avatar != null && a.avatar.uid == uid);
		}

		/// <summary> The player of the game running now. </summary>
		static Account Me () { return Player (Avatar.Instance.uid); }

		/// <summary> From the town: a gold raid, fought to its result screen. </summary>
		static string GoldRaid ()
		{
			GameFixture.Do ("click TownUI(Clone)/GoldRaid");
			return Fight ();
		}

		/// <summary>
		/// The raid battle once it loads and the camera has come to rest: the first hero deployed beside the gold storage, then
		/// the fight to its result screen.
		/// </summary>
		static string Fight ()
		{
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready), GameFixture.Screen ());
			GameFixture.Do ("wait 2");
			GameFixture.Do ("click myHeroObj/button");
			GameFixture.Do ("tap " + BesideTheGoldStorage);
			return GameFixture.RunUntilShown ("BattleResultUI(Clone)/townReturnButton", 300f);
		}
	}
}
