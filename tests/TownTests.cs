/*
 * Tests buying, placing, upgrading, cancelling, collecting, moving and arming town buildings with
 * console taps and clicks. The client side is read from the ground (`OnGround`) and from the
 * screen text, and the server side from `Account` and `ServerBuilding`. `Town` creates a Union
 * player, edits that player's server account under the state lock, saves it and restarts, so the
 * client begins from the edited account. Server changes arrive after the click that causes them,
 * which is why the tests poll with `RunUntil` instead of asserting at once.
 */
using System;
using System.Linq;
using GameServer;
using TalvoVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary> The town's building jobs, played with the console's taps and clicks. </summary>
	public class TownTests
	{
		/// <summary>
		/// `Single` expects exactly one account on the server; a second account makes it throw.
		/// </summary>
		static Account Account { get { return GameFixture.Server.State.accounts.Single (); } }

		/// <summary>
		/// `First` returns the first match when a data id repeats, as it does once a second gold
		/// mine or wall is added.
		/// </summary>
		static PM_Building ServerBuilding (string dataId) { return Account.buildings.First (b => b.dataId == dataId); }

		/// <summary> A new Union player whose server state the setup changes, back in the town after a restart. </summary>
		static void Town (Action<Account> setup)
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			lock (GameFixture.Server.State)
			{
				// The lock keeps the setup and the save together against any other code that locks
				// the same state.
				setup (Account);
				GameFixture.Server.State.Save ();
			}
			// The restart makes the client load the account as it was saved above.
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			// The three-second wait comes before any building's screen point is read.
			GameFixture.Do ("wait 3");
		}

		/// <summary>
		/// Only the first building with that data id is changed; if none exists, `First` throws.
		/// </summary>
		static void SetLevel (Account account, string dataId, int level) { account.buildings.First (b => b.dataId == dataId).level = level; }

		/// <summary> Taps the screen where the camera shows the building. </summary>
		static string Tap (Building building)
		{
			// The building's world position is projected to pixels through the town camera.
			Vector3 p = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (building.cachedTransform.position);
			// Unlike the shop tests, the coordinates are not rounded, only written with invariant
			// formatting; the screen after the tap is returned.
			return GameFixture.Do (FormattableString.Invariant ($"tap {p.x} {p.y}"));
		}

		static Building OnGround (string dataId) { return Ground.Instance.GetBuildingByDataId (dataId); }

		/// <summary> The building shop's resource tab, and the gold mine's purchase popup from it. </summary>
		static string OpenMinePurchase ()
		{
			// Item1 on Tab2 is the gold mine, as the placement test checks from its name label.
			GameFixture.Do ("click BuildingShopButton");
			GameFixture.RunUntilShown ("Item0/nameLabel");
			GameFixture.Do ("click Tab2");
			GameFixture.Do ("wait 1");
			// Returns the screen showing the purchase popup, so callers can inspect it before
			// pressing the price button.
			return GameFixture.Do ("click Item1/purchaseButton");
		}

		[Fact]
		public void AGoldMineIsBoughtInTheShopAndPlaced ()
		{
			// Level 2 of the main hall allows a second gold mine, and 5000 gold pays its 150.
			Town (a => { a.avatar.gold = 5000; SetLevel (a, "MainHall", 2); });

			GameFixture.Do ("click BuildingShopButton");
			GameFixture.RunUntilShown ("Item0/nameLabel");
			GameFixture.Do ("click Tab2");
			Assert.Contains ("Item1/nameLabel: \"Gold Mine\"", GameFixture.Do ("wait 1"));
			GameFixture.Do ("click Item1/purchaseButton");
			// The price button leaves the popup for placement, shown by the command bar; `OK` then
			// confirms where it stands.
			GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			Assert.Contains ("UICommandBar(Clone)/infoLabel: \"Gold Mine\"", GameFixture.Screen ());
			GameFixture.Do ("click OK/button");

			// 5000 less the mine's 150 leaves 4,850.
			GameFixture.RunUntilShown ("TownUI(Clone)/goldLabel: \"4,850\"");
			Assert.Contains ("UIUpgrade(Clone)/timeLeftLabel: \"10s\"", GameFixture.Screen ());
			// The server then holds two mines: the one the player started with and the new one.
			Assert.True (GameFixture.RunUntil (() => Account.buildings.Count (b => b.dataId == "MakeGold") == 2, 10f));
			// `Last` picks the new mine, which is expected at the end of the list.
			PM_Building mine = Account.buildings.Last ();
			Assert.Equal (0, mine.level);
			// Level 0 with ten seconds left means the mine is still under construction.
			Assert.Equal (10f, mine.upgradeTimeLeft);
			Assert.Equal (4850, Account.avatar.gold);
			Building placed = Ground.Instance.GetBuilding (mine.uid);
			// The client's tile must match the server's x and z.
			Assert.Equal (new Int2 (mine.x, mine.z), placed.tilePos);
			// The builder walks over to work on it, and leaves it when it stands.
			Assert.True (GameFixture.RunUntil (() => CharacterManager.Instance.builders[0].state == eEntityState.Work, 20f));
			Assert.Same (placed, CharacterManager.Instance.builders[0].targetBuilding);
			// After the ten-second build time the mine reaches level 1 and the builder's target is
			// cleared.
			GameFixture.Do ("wait 10");
			Assert.Equal (1, placed.level);
			Assert.Null (CharacterManager.Instance.builders[0].targetBuilding);
		}

		[Fact]
		public void BuildingWithTooLittleGoldOffersTheShop ()
		{
			// 100 gold is less than the mine's 150.
			Town (a => { a.avatar.gold = 100; SetLevel (a, "MainHall", 2); });

			OpenMinePurchase ();
			string screen = GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");

			Assert.Contains ("PopupBuildingManagement(Clone)/bottomTitleLabel: \"Not enough resources to build\"", screen);
			Assert.Contains ("PopupMessageBox(Clone)/messageLabel: \"Not enough gold. Open the shop?\"", screen);
			// Both the ground and the server still hold only the starting mine.
			Assert.Equal (1, Ground.Instance.GetBuildingCount ("MakeGold"));
			Assert.Single (Account.buildings, b => b.dataId == "MakeGold");
		}

		[Fact]
		public void APurchasePopupHasNoSetLevelButtonToClick ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			string screen = OpenMinePurchase ();

			Assert.Contains ("PopupBuildingManagement(Clone)/priceButton", screen);
			Assert.DoesNotContain ("SetBuildingLevel", screen);
			Assert.DoesNotContain ("setLevelButton", screen);
			// The command reports `nothing at` when no object matches, so the click reaches
			// nothing.
			Assert.Equal ("nothing at setLevelButton", GameStart.Program.Command ("click setLevelButton"));
		}

		[Fact]
		public void TheSetLevelButtonSetsTheMainHallToLevelSixteen ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("wait 3");
			Tap (OnGround ("MainHall"));
			GameFixture.Do ("click Upgrade/button");
			// This button exists on the upgrade popup, unlike the purchase popup in the test
			// above.
			GameFixture.Do ("click PopupBuildingManagement(Clone)/setLevelButton");

			// Level 16 must be reached on the server first, then on the ground.
			Assert.True (GameFixture.RunUntil (() => ServerBuilding ("MainHall").level == 16, 10f));
			Assert.True (GameFixture.RunUntil (() => OnGround ("MainHall").level == 16, 10f));
		}

		[Fact]
		public void APlacementTheServerRefusesIsTakenOffTheGround ()
		{
			// The client's main hall allows a second gold mine; the server's, back at level 1, allows only the one there is.
			Town (a => SetLevel (a, "MainHall", 2));
			// Only the server is changed: without a save and a restart the client keeps level 2.
			lock (GameFixture.Server.State) SetLevel (Account, "MainHall", 1);

			OpenMinePurchase ();
			GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			GameFixture.Do ("click OK/button");

			// Paid and placed here, refused there: the placement goes, the local price stays paid.
			GameFixture.RunUntilShown ("TownUI(Clone)/goldLabel: \"850\"");
			// The refused mine leaves the ground, and only the original remains.
			Assert.True (GameFixture.RunUntil (() => Ground.Instance.GetBuildingCount ("MakeGold") == 1, 10f));
			Assert.Single (Account.buildings, b => b.dataId == "MakeGold");
			// The server never charged, so it still holds the starting 1000, while the client
			// shows 850.
			Assert.Equal (1000, Account.avatar.gold);
		}

		[Fact]
		public void AnUpgradeIsFinishedInstantlyAndKeptOverARestart ()
		{
			Town (a => SetLevel (a, "MainHall", 2));

			Tap (OnGround ("MakeGold"));
			GameFixture.Do ("click Upgrade/button");
			string screen = GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			// The mine's next level takes one minute, shown as `1m`.
			Assert.Contains ("UIUpgrade(Clone)/timeLeftLabel: \"1m\"", screen);
			Assert.True (GameFixture.RunUntil (() => ServerBuilding ("MakeGold").upgradeTimeLeft == 60f, 10f));
			// The upgrade costs 800 gold: 1000 becomes 200.
			Assert.Equal (200, Account.avatar.gold);

			Assert.Contains ("Finish now/priceLabel: \"Free\"", GameFixture.Screen ());
			GameFixture.Do ("click Finish now/button");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			// The command bar shows level 2 as soon as the confirm is pressed, and the upgrade bar
			// is gone.
			Assert.Contains ("UICommandBar(Clone)/infoLabel: \"Gold Mine (level 2)\"", screen);
			Assert.DoesNotContain ("UIUpgrade(Clone)", screen);
			Assert.True (GameFixture.RunUntil (() => ServerBuilding ("MakeGold").level == 2, 10f));
			Assert.Equal (0f, ServerBuilding ("MakeGold").upgradeTimeLeft);
			// The test expects 10 experience left to the next level afterwards.
			Assert.Equal (10, Account.avatar.expNextLevel);

			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("wait 3");
			// After a restart the tapped mine still shows level 2, so the finish was saved on the
			// server.
			Assert.Contains ("UIBuildingInfo(Clone)/levelLabel: \"Lv. 2\"", Tap (OnGround ("MakeGold")));
		}

		[Fact]
		public void AnUpgradesExperienceRaisesThePlayerToTheTopLevel ()
		{
			// Level 9 with 4045 experience left to go; the finished upgrade's experience is
			// expected to bring the player to level 10.
			Town (a => { SetLevel (a, "MainHall", 2); a.avatar.level = 9; a.avatar.expNextLevel = 4045; });

			Tap (OnGround ("MakeGold"));
			GameFixture.Do ("click Upgrade/button");
			GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			GameFixture.RunUntilShown ("Finish now/priceLabel: \"Free\"");
			GameFixture.Do ("click Finish now/button");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			GameFixture.RunUntilShown ("TownUI(Clone)/playerProfile/levelLabel: \"Lv.10\"");
			Assert.Equal (10, Avatar.Instance.level);
		}

		[Fact]
		public void ACancelledUpgradeGivesHalfItsPriceBack ()
		{
			Town (a => SetLevel (a, "MainHall", 2));

			Tap (OnGround ("MakeGold"));
			GameFixture.Do ("click Upgrade/button");
			GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			GameFixture.Do ("click Cancel/button");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");

			// The upgrade's 800 took gold from 1000 down to 200; half of it, 400, comes back,
			// giving 600.
			GameFixture.RunUntilShown ("TownUI(Clone)/goldLabel: \"600\"");
			Assert.DoesNotContain ("UIUpgrade(Clone)", GameFixture.Screen ());
			// The cancel clears the upgrade on the client, and the server keeps level 1 with no
			// time left.
			Assert.False (OnGround ("MakeGold").inUpgrade);
			Assert.Equal (1, ServerBuilding ("MakeGold").level);
			Assert.Equal (0f, ServerBuilding ("MakeGold").upgradeTimeLeft);
			Assert.Equal (600, Account.avatar.gold);
		}

		[Fact]
		public void TheGoldAMineMadeIsCollected ()
		{
			// The mine (half a gold a second) last emptied ten minutes ago: 300 gold are waiting.
			Town (a => ServerBuilding ("MakeGold").updateTime = DateTime.UtcNow.AddSeconds (-600));

			// A tap on a full mine collects it; nothing else is clicked.
			Tap (OnGround ("MakeGold"));

			// 1000 held plus the 300 made gives 1,300.
			GameFixture.RunUntilShown ("TownUI(Clone)/goldLabel: \"1,300\"");
			Assert.True (GameFixture.RunUntil (() => Account.avatar.gold == 1300, 10f));
			Assert.Equal (0, OnGround ("MakeGold").production);
			// Collecting moves the mine's update time to the present, so its count starts again
			// from zero.
			Assert.True ((DateTime.UtcNow - ServerBuilding ("MakeGold").updateTime).TotalSeconds < 30);
		}

		[Fact]
		public void ADraggedBuildingStaysWhereItWasPut ()
		{
			// The empty setup still restarts the town, so every test begins from the same reload.
			Town (a => { });
			Building mine = OnGround ("MakeGold");
			// The start point is read before the tap, from the mine's position as it stands.
			Vector3 from = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (mine.cachedTransform.position);

			Tap (mine);
			// The drag moves the mine by 170 pixels right and 160 up on screen.
			GameFixture.Do (FormattableString.Invariant ($"drag {from.x} {from.y} {from.x + 170} {from.y + 160}"));
			// A tap on another spot ends the move, and the selection is cleared as checked below.
			GameFixture.Do ("tap 100 650");
			GameFixture.Do ("wait 6");

			Int2 tile = mine.tilePos;
			// The mine must have left the tile 18, 23.
			Assert.NotEqual (new Int2 (18, 23), tile);
			Assert.Null (TownMain.BuildingSelected);
			// The tile's `y` is compared with the server's `z`.
			Assert.True (GameFixture.RunUntil (() => ServerBuilding ("MakeGold").x == tile.x && ServerBuilding ("MakeGold").z == tile.y, 10f));
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			// After the restart the mine is still on the tile it was dragged to.
			Assert.Equal (tile, OnGround ("MakeGold").tilePos);
		}

		[Fact]
		public void AWallLineIsBuiltAndUpgraded ()
		{
			Town (a => { });

			GameFixture.Do ("click BuildingShopButton");
			// Wall is the first item of the default shop tab.
			GameFixture.RunUntilShown ("Item0/nameLabel: \"Wall\"");
			GameFixture.Do ("click Item0/purchaseButton");
			GameFixture.Do ("click PopupBuildingManagement(Clone)/priceButton");
			GameFixture.Do ("click OK/button");
			// The next wall is offered beside the first: placed too, then the third is declined.
			GameFixture.Do ("click OK/button");
			// `Cancel` declines the third wall, leaving two.
			GameFixture.Do ("click Cancel/button");
			Assert.True (GameFixture.RunUntil (() => Account.buildings.Count (b => b.dataId == "Wall") == 2, 10f));

			// The first wall's uid from the server selects the same wall on the ground.
			Tap (Ground.Instance.GetBuilding (Account.buildings.First (b => b.dataId == "Wall").uid));
			GameFixture.Do ("click Select line/button");
			// Upgrading the whole line costs 400.
			Assert.Contains ("Upgrade line/priceLabel: \"400\"", GameFixture.Screen ());
			string screen = GameFixture.Do ("click Upgrade line/button");

			Assert.Contains ("UICommandBar(Clone)/infoLabel: \"Wall (level 2)\"", screen);
			Assert.True (GameFixture.RunUntil (() => Account.buildings.Where (b => b.dataId == "Wall").All (b => b.level == 2), 10f));
			// From 1000, 100 went on the walls and 400 on the line upgrade, leaving 500.
			Assert.Equal (1000 - 100 - 400, Account.avatar.gold);
			GameFixture.RunUntilShown ("TownUI(Clone)/goldLabel: \"500\"");
			// The upgrade shows no message box, such as a shortage prompt.
			Assert.DoesNotContain ("PopupMessageBox", GameFixture.Screen ());
		}

		[Fact]
		public void ATowerGetsArmorAndShowsItInItsInformation ()
		{
			// 600 candy covers the armor's 500.
			Town (a => a.avatar.candy = 600);

			Tap (OnGround ("CannonTower"));
			Assert.Contains ("Upgrade armor/priceLabel: \"500\"", GameFixture.Screen ());
			GameFixture.Do ("click Upgrade armor/button");
			// 600 less 500 leaves 100.
			GameFixture.RunUntilShown ("TownUI(Clone)/candyLabel: \"100\"");
			Assert.True (GameFixture.RunUntil (() => ServerBuilding ("CannonTower").armorLevel == 1, 10f));
			Assert.Equal (100, Account.avatar.candy);

			Tap (OnGround ("CannonTower"));
			GameFixture.Do ("click Info/button");
			string screen = GameFixture.RunUntilShown ("PopupBuildingManagement(Clone)/titleLabel");
			// The armor does not change the tower's level.
			Assert.Contains ("PopupBuildingManagement(Clone)/nameLabel: \"Cannon Tower (level 1)\"", screen);
			// The armor points are shown under the localized label, followed by 100.
			Assert.Contains (Localization.GetText ("UI_ARMOR_POINT") + " : 100", screen);
			// Once armored, the tower's information popup no longer offers the armor upgrade.
			Assert.DoesNotContain ("Upgrade armor", screen);
		}
	}
}
