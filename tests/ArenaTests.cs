/*
 * Runs arena and tomb-raid flows end to end through GameFixture. Each test starts a new player on
 * a fresh server, edits that player's account in the server's state under its lock, then clicks
 * through the screens by console commands. Checks go against both the printed screen and the
 * server's account. Edits the client must see at login (a building, relics) are saved and followed
 * by a restart, while later edits are read by the running server on the next request.
 * StartAndTakeTheEnemyHall is shared by arena and tomb battles: it starts the battle and zeroes
 * the opponent's ArenaHall hp so the result screen can be awaited.
 */
using System;
using System.Linq;
using GameServer;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	public class ArenaTests
	{
		/// <summary> The player's account on the server stand-in (the stand-in players aside). </summary>
		static Account Me () { return GameFixture.Server.State.accounts.Single (a => a.avatar != null && !a.identityId.StartsWith ("standin:")); }

		/// <summary> A new player whose town also has this building (level 1), with that many relics, as a returning player. </summary>
		static void NewPlayerWith (string building, int relic = 0)
		{
			// Boots a fresh data folder and server, so no account from an earlier test is left;
			// Me's Single then throws unless exactly one matching account exists.
			GameFixture.EnterTownAsNewPlayer ("Union");
			// The lock keeps the server from using the account mid-edit. Save writes the state
			// file, and Restart starts the server again from that file, so without Save the
			// building and relics would be lost.
			lock (GameFixture.Server.State)
			{
				Account me = Me ();
				// A level-1 building with a new id from the server state, updated now; Me() is
				// looked up once so both edits go to the same account.
				me.buildings.Add (new PM_Building { uid = GameFixture.Server.State.NewId ("b"), dataId = building, level = 1, x = 4, z = 4, updateTime = DateTime.UtcNow });
				me.avatar.relic = relic;
				GameFixture.Server.State.Save ();
			}
			// Restart starts the game again on the same data folder, so the client logs in anew
			// and loads the edited town before the test clicks anything.
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
		}

		/// <summary> From the battle's Ready, the Start button, then the opponent's arena hall falls in the Wartime. </summary>
		static void StartAndTakeTheEnemyHall ()
		{
			// The screen is the assertion message, so a failed wait shows where the flow stopped;
			// this waits up to 30 seconds of game time.
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Ready && GameFixture.Screen ().Contains ("BattleUI(Clone)/startButton")), GameFixture.Screen ());
			GameFixture.Do ("click BattleUI(Clone)/startButton");
			Assert.True (GameFixture.RunUntil (() => Battle.Instance.status == eBattleStatus.Wartime), GameFixture.Screen ());
			// The hall's hp is set to 0 directly during the Wartime; the callers then expect a
			// Victory result.
			Ground.Instance.GetBuildingByDataId ("ArenaHall", 1).hp = 0;
		}

		/// <summary>
		/// Worked numbers: a new player has 0 points and 5 of 5 challenges; one win gives +20, so
		/// 20 points and 4 challenges, and the opponent is cleared.
		/// </summary>
		[Fact]
		public void ArenaWinOverAnOpponentRaisesThePoints ()
		{
			NewPlayerWith ("ArenaHall");
			GameFixture.Do ("click ArenaButton");
			GameFixture.RunUntilShown ("ArenaUI(Clone)/remainChallengeCountLabel: \"5/5\"");
			GameFixture.Do ("click listGrid/listSlot/challengeButton");
			GameFixture.RunUntilShown ("PopupArenaOpponentDetail(Clone)");
			// These two clicks lead on to the battle here, while the next test, with no challenges
			// left, gets the purchase offer from the same two clicks.
			GameFixture.Do ("click featureButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/cancelButton");
			StartAndTakeTheEnemyHall ();

			string screen = GameFixture.RunUntilShown ("ArenaBattleResultUI(Clone)/resultLabel: \"Victory\"");
			Assert.Contains ("ArenaBattleResultUI(Clone)/rewardPointLabel: \"+20 points\"", screen);
			Assert.Equal (20, Me ().arenaPoint);
			Assert.Equal (4, Me ().arena.challenges);
			Assert.Null (Me ().arena.opponent);
		}

		[Fact]
		public void ChallengeWithNoneLeftOffersToBuyAndTooFewGemsSayWhy ()
		{
			NewPlayerWith ("ArenaHall");
			lock (GameFixture.Server.State)
			{
				// Today's UTC date is set together with 0 challenges, and the screen is then
				// expected to show 0/5; no Save is needed, as the running server reads its state
				// in memory.
				Me ().arena.day = DateTime.UtcNow.Date;
				Me ().arena.challenges = 0;
				Me ().arenaPoint = 1200;
			}
			GameFixture.Do ("click ArenaButton");
			GameFixture.RunUntilShown ("ArenaUI(Clone)/remainChallengeCountLabel: \"0/5\"");
			// Points past the last tier's threshold are in the last tier.
			Assert.Contains ("tierLabel: \"Diamond\"", GameFixture.Screen ());
			GameFixture.Do ("click listGrid/listSlot/challengeButton");
			GameFixture.RunUntilShown ("PopupArenaOpponentDetail(Clone)");
			GameFixture.Do ("click featureButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/cancelButton");

			// The offer costs 150 gems, and a new player has 100, so the OK leads to the shop
			// prompt; gems stay 100 and no purchase is counted.
			GameFixture.RunUntilShown ("No challenges left.\\nBuy more for 150 gems?\\n\\n5 purchases left");
			GameFixture.Do ("click PopupMessageBoxEx(Clone)/okButton");
			GameFixture.RunUntilShown ("Not enough gems. Open the shop?");
			Assert.Equal (100, Me ().avatar.gem);
			Assert.Equal (0, Me ().arena.bought);
		}

		[Fact]
		public void AnEarnedTiersRewardIsPaidOnceAndAnUnearnedOneNot ()
		{
			NewPlayerWith ("ArenaHall");
			GameFixture.Do ("click ArenaButton");
			GameFixture.RunUntilShown ("ArenaUI(Clone)/TierReward");
			GameFixture.Do ("click ArenaUI(Clone)/TierReward");
			// A new player's 0 points earn Bronze, whose reward takes gems from 100 to 110.
			GameFixture.RunUntilShown ("rewardGrid/rewardSlot/tierLabel: \"Bronze\"");
			GameFixture.Do ("click rewardGrid/rewardSlot/RewardButton");
			GameFixture.RunUntilShown ("resourceInfo4_label: \"110\"");
			Assert.Equal (110, Me ().avatar.gem);

			// Again, from a popup opened anew; and Silver, which needs 100 points.
			GameFixture.Do ("click PopupArenaTierReward(Clone)/CloseButton");
			GameFixture.Do ("click ArenaUI(Clone)/TierReward");
			GameFixture.RunUntilShown ("rewardGrid/rewardSlot/tierLabel: \"Bronze\"");
			// Bronze is claimed already and Silver needs 100 points against 0, so neither click
			// pays; the two-second wait lets any server answer arrive before gems are checked to
			// still be 110.
			GameFixture.Do ("click rewardGrid/rewardSlot/RewardButton");
			GameFixture.Do ("click rewardGrid/rewardSlot(Clone)/RewardButton");
			string screen = GameFixture.Do ("wait 2");
			Assert.Contains ("resourceInfo4_label: \"110\"", screen);
			Assert.Equal (110, Me ().avatar.gem);
			Assert.Equal (new[] { true, false }, Me ().arena.tierRewards.Take (2));
		}

		[Fact]
		public void ATombShopItemIsBoughtWithRelicsAndTooFewRelicsAreRefused ()
		{
			// Starts with 30 relics; the hero count is taken before any purchase so it can be
			// compared at the end.
			NewPlayerWith ("Ruins", 30);
			int heroes = Me ().heroes.Count;
			GameFixture.Do ("click TownUI(Clone)/TombRaid");
			GameFixture.RunUntilShown ("TombRaidUI(Clone)/myHeroesTable/myHeroObj/Slot");
			// This draw of the shop: a gold refill (10 relics), 10 gems (8 relics), a hero (40 relics).
			lock (GameFixture.Server.State)
			{
				// The shop's draw is set directly, with nothing bought and the renewal time now,
				// so the prices on screen are known.
				Me ().tombRaid.shopItems = new[] { 1, 3, 5 };
				Me ().tombRaid.shopIsPurchases = new bool[3];
				Me ().tombRaid.shopRenewalTime = DateTime.UtcNow;
			}
			GameFixture.Do ("click TombRaidUI(Clone)/Shop");
			GameFixture.RunUntilShown ("itemTable/itemObj(Clone)/priceLabel: \"8\"");
			GameFixture.Do ("click itemTable/itemObj(Clone)/purchaseButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			// Worked: 30 − 8 = 22 relics, and the 10 gems take 100 to 110.
			GameFixture.RunUntilShown ("resourceInfo2_label: \"22\"");
			Assert.Equal ((22, 110), (Me ().avatar.relic, Me ().avatar.gem));

			// The second entry is the 40-relic hero, more than the 22 left, so it is refused and
			// neither relics nor heroes change.
			string screen = GameFixture.Do ("click itemTable/itemObj(Clone)#2/purchaseButton");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"Not enough relics.\"", screen);
			Assert.Equal (22, Me ().avatar.relic);
			Assert.Equal (heroes, Me ().heroes.Count);
		}

		[Fact]
		public void TombStepWonGivesRelicThenItsBoxOnce ()
		{
			NewPlayerWith ("Ruins");
			GameFixture.Do ("click TownUI(Clone)/TombRaid");
			GameFixture.RunUntilShown ("TombRaidUI(Clone)/myHeroesTable/myHeroObj/Slot");
			// With no hero picked the team is asked for, not sent.
			string screen = GameFixture.Do ("click TombRaidUI(Clone)/Enter");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"Tomb raid team\"", screen);
			Assert.DoesNotContain ("PopupMessageBox(Clone)", screen);
			GameFixture.Do ("click myHeroesTable/myHeroObj/Slot");
			GameFixture.Do ("click TombRaidUI(Clone)/Enter");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			GameFixture.RunUntilShown ("TombRaidUI(Clone)/stepStateLabel: \"Step 0/3\"");
			// Single also asserts the team has exactly one hero, and that hero must be locked for
			// the raid.
			string hero = Me ().tombRaid.heroIds.Single ();
			Assert.Contains (hero, Me ().lockHeroIds);
			GameFixture.Do ("click TombRaidUI(Clone)/teamButton");
			GameFixture.Do ("click PopupTombFormation(Clone)/heroGrid/heroObj/Slot");
			GameFixture.Do ("click PopupTombHeroInfo(Clone)/heroTable/heroObj(Clone)/Slot");
			GameFixture.Do ("click PopupTombFormation(Clone)/Apply");
			GameFixture.RunUntilShown ("Changed.");
			Assert.Equal (hero, Me ().tombRaid.formations[0][0]);
			GameFixture.Do ("click TombRaidUI(Clone)/challengeButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			StartAndTakeTheEnemyHall ();

			// Relics start at 0 here, so +5 leaves 5; the won step takes clearStep from 0 to 1.
			screen = GameFixture.RunUntilShown ("ArenaBattleResultUI(Clone)/rewardRelicLabel: \"+5\"");
			Assert.Contains ("resultLabel: \"Victory\"", screen);
			Assert.Equal (1, Me ().tombRaid.clearStep);
			Assert.Equal (5, Me ().avatar.relic);

			GameFixture.RunUntilShown ("ArenaBattleResultUI(Clone)/townReturnButton");
			GameFixture.Do ("click ArenaBattleResultUI(Clone)/townReturnButton");
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click TownUI(Clone)/TombRaid");
			GameFixture.RunUntilShown ("TombRaidUI(Clone)/stepStateLabel: \"Step 1/3\"");
			// After returning to town and reopening, the first step's reward is claimed: its flag
			// is set and one gold-charge item is added.
			GameFixture.Do ("click TombRaidUI(Clone)/stepGrid/stepObj/rewardButton");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			GameFixture.RunUntilShown ("PopupChestItemBox(Clone)/messageLabel: \"Clear reward\"");
			Assert.True (Me ().tombRaid.isStepRewards[0]);
			Assert.Equal (1, Me ().items.Single (i => i.dataId == "ITEM_GOLDCHARGE_1").quantity);
		}
	}
}
