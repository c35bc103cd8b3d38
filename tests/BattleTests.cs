/*
 * Each test starts a new player on a new server and drives the game by console commands (click,
 * tap, wait). It lets frames run until screen text or a battle state appears, then checks the
 * screen dump and the server's account records. EnterStageAndDeploy takes the game from the town
 * into a campaign battle and deploys a hero. RunToResult waits out the fight and returns the
 * result screen.
 */
using System;
using System.Linq;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	/// <summary> The battle engine through the campaign: a stage entered from the town, a hero deployed by a tap, fought to its result. </summary>
	public class BattleTests
	{
		/// <summary> A tap on the screen where the camera shows the ground's far corner, outside the town's protected area. </summary>
		static string DeployTap ()
		{
			// The projected point depends on where the camera rests when this is called, and it is
			// rounded to whole pixels.
			UnityEngine.Vector3 p = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (new UnityEngine.Vector3 (-16f, 0f, -16f));
			return FormattableString.Invariant ($"tap {p.x:0} {p.y:0}");
		}

		/// <summary>
		/// Single throws unless exactly one account has an avatar, so this holds only on a server
		/// where a single player has been created.
		/// </summary>
		static GameServer.Account Account { get { return GameFixture.Server.State.accounts.Single (a => a.avatar != null); } }

		/// <summary> From the town: the campaign, its stage on offer entered, and once the battle is ready, the first hero deployed. </summary>
		static void EnterStageAndDeploy (string tap = null)
		{
			GameFixture.Do ("click TownUI(Clone)/Campaign");
			// The charge timer label is the sign that the campaign screen has loaded before
			// EnterButton is clicked.
			GameFixture.RunUntilShown ("CampaignUI(Clone)/remainChargeTimeLabel");
			GameFixture.Do ("click EnterButton");
			GameFixture.RunUntilShown ("Battle starts in");
			// The wait lets the start countdown finish before the tap, which is checked to have
			// moved the battle into Wartime.
			GameFixture.Do ("wait 1");
			string screen = GameFixture.Do (tap ?? DeployTap ());
			Assert.True (Battle.Instance.status == eBattleStatus.Wartime, screen);
		}

		static string RunToResult ()
		{
			// RunUntil stops at 400 seconds of game time or of wall time, whichever comes first;
			// Battle.Instance is checked for null because the battle object may not exist yet.
			Assert.True (GameFixture.RunUntil (() => Battle.Instance != null && Battle.Instance.status == eBattleStatus.Finish, 400f), "battle did not end");
			return GameFixture.RunUntilShown ("BattleResultUI(Clone)/stageLabel");
		}

		[Fact]
		public void StageOneIsWonAndTheNextStageOpens ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			// A snapshot taken before the stage, so that later checks compare changes rather than
			// absolute amounts.
			int gold = Account.avatar.gold, keys = Account.avatar.key;

			EnterStageAndDeploy ();
			Assert.True (GameFixture.RunUntil (() => Ground.Instance.Buildings.Any (b => b.hp < b.hpMax), 60f), "no building lost HP");
			// Once the rage covers it, the deployed hero's slot fires its active skill, which then cools down.
			Hero hero = CharacterManager.Instance.heroes.Single (h => h.side == eBattleSide.Offense);
			// The skill is tried only once the rage count reaches the skill's cost and the hero is
			// attacking.
			Assert.True (GameFixture.RunUntil (() => Battle.Instance.offenseRageCount >= hero.activeSkill.rageCost && hero.state == eEntityState.Attack, 60f));
			string screen = GameFixture.Do ("click BattleUI(Clone)/myHeroGrid/myHeroObj/button");
			Assert.Contains ("myHeroObj/skillCooltimeLabel: \"10\"", screen);
			// The click spends the rage, leaving the count below the cost.
			Assert.True (Battle.Instance.offenseRageCount < hero.activeSkill.rageCost);
			screen = RunToResult ();

			Assert.Equal (eBattleResult.Win, Battle.Instance.result);
			// The first stage's label is checked, along with its 200-gold clear reward below.
			Assert.Contains ("BattleResultUI(Clone)/stageLabel: \"1-1 Abyss Outpost\"", screen);
			screen = GameFixture.RunUntilShown ("PopupRewardItemBox(Clone)/messageLabel: \"Clear reward\"");
			int stars = Battle.Instance.GetStarNum ();
			Assert.InRange (stars, 1, 3);
			Assert.Contains ("itemPrefab(Clone)/quantityLabel: \"200\"", screen);
			// Stars, keys and gold are read together under the server state's lock.
			lock (GameFixture.Server.State)
			{
				// Index 0 of campaignStars holds the first stage's stars.
				Assert.Equal (stars, Account.campaignStars[0]);
				Assert.Equal (keys - 1, Account.avatar.key);
				// The loot of the stage (up to its 300 gold) and the first star's 200 gold.
				Assert.InRange (Account.avatar.gold, gold + 200 + 1, gold + 200 + 300);
			}

			GameFixture.Do ("click PopupRewardItemBox(Clone)/OK");
			GameFixture.Do ("click BattleResultUI(Clone)/townReturnButton");
			screen = GameFixture.RunUntilInTown ();
			// The label uses thousands separators: 1500 gold shows as "1,500".
			Assert.Contains ("TownUI(Clone)/goldLabel: \"" + Account.avatar.gold.ToString ("#,##0") + "\"", screen);

			GameFixture.Do ("click TownUI(Clone)/Campaign");
			screen = GameFixture.RunUntilShown ("CampaignUI(Clone)/remainChargeTimeLabel");
			// The "#2" suffix names the second stage entry of the grid, which now shows [x].
			Assert.Contains ("stageSelectGrid/stagePrefab(Clone)#2: [x]", screen);
			Assert.Contains ("stageSelectGrid/stagePrefab(Clone): [ ]", screen);
		}

		[Fact]
		public void AMeleeHeroDeployedBesideABuildingWalksIntoReachAndHitsIt ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			// This fixed screen point replaces the default far-corner tap, placing the hero next
			// to a building.
			EnterStageAndDeploy ("tap 1100 150");
			Hero hero = CharacterManager.Instance.heroes.Single (h => h.side == eBattleSide.Offense);
			// Both sides losing HP shows that the hero reached melee range and traded blows.
			Assert.True (GameFixture.RunUntil (() => Ground.Instance.Buildings.Any (b => b.hp < b.hpMax) && hero.hp < hero.hpMax, 60f), "the hero stood short of its target");
		}

		[Fact]
		public void TheBossStageIsLostByALoneLevelOneHero ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			// Two cleared stages with three stars each put the third stage, the boss, on offer.
			lock (GameFixture.Server.State) { Account.campaignStars.Clear (); Account.campaignStars.AddRange (new[] { 3, 3 }); }
			int gold = Account.avatar.gold, keys = Account.avatar.key;

			EnterStageAndDeploy ();
			// The stage identifier is read from the mode parameters, which confirms that the boss
			// stage was entered.
			Assert.Equal ("CAMPAIGN_1_3", GameMain.Instance.modeParams[1]);
			string screen = RunToResult ();

			Assert.Equal (eBattleResult.Lose, Battle.Instance.result);
			Assert.Contains ("BattleResultUI(Clone)/stageLabel: \"BOSS Lucia Keep\"", screen);
			// The keep's towers and heroes wore the lone hero down.
			Assert.DoesNotContain ("BattleResultUI(Clone)/heroSlot/heroHpLabel: \"960/960\"", screen);
			Assert.DoesNotContain ("PopupRewardItemBox", screen);
			lock (GameFixture.Server.State)
			{
				// The loss adds a zero-star entry for the third stage.
				Assert.Equal (new[] { 3, 3, 0 }, Account.campaignStars);
				// Two keys are spent on this stage.
				Assert.Equal (keys - 2, Account.avatar.key);
				// A loss may still bring up to 1000 gold, but never reduces it.
				Assert.InRange (Account.avatar.gold, gold, gold + 1000);
			}
		}

		[Fact]
		public void WithoutKeysTheStageIsNotEntered ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			lock (GameFixture.Server.State)
			{
				Account.avatar.key = 0;
				// The key count is zeroed, the key-use time set, and the state saved, so that
				// Restart reloads this state from its file.
				Account.avatar.keyUsedTime = DateTime.UtcNow;
				GameFixture.Server.State.Save ();
			}
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();

			GameFixture.Do ("click TownUI(Clone)/Campaign");
			// Waiting for the key label to read 0 confirms that the reloaded state reached the
			// campaign screen.
			GameFixture.RunUntilShown ("CampaignUI(Clone)/keyLabel: \"0\"");
			string screen = GameFixture.Do ("click EnterButton");

			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"Not enough keys.\"", screen);
			GameFixture.Do ("wait 2");
			// After the message, the game is still in the town.
			Assert.Equal (eGameMode.Town, GameMain.Instance.gameMode);
			Assert.Equal (0, Account.avatar.key);
		}
	}
}
