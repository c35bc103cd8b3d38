/*
 * Drives the shop, hero hiring, gem packs and magic through console commands, then checks the
 * result both on screen and in the server's account. Each `GameFixture.Do` or `RunUntilShown` call
 * returns the screen as text lines of the form `path: "text"`, and `PathOf` reads those lines to
 * find the object a row or button lives under. `Player` reads the only account that has an avatar.
 * `ChangePlayerAndRestart` edits that account on the server and restarts the client so the client
 * loads the edited state. `BillingStore.approve` is shared static state, so the test that sets it
 * resets it in a `finally` block.
 */
using System;
using System.Linq;
using Billing;
using GameServer;
using TalvoVia;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Every test starts from `EnterTownAsNewPlayer`, so the server is expected to hold exactly one
	/// account with an avatar when `Player` is read.
	/// </summary>
	public class ShopTests
	{
		/// <summary> The path of the object holding the line (under that path) that shows this text: a shop row, a command button. </summary>
		static string PathOf (string screen, string text, string under = "")
		{
			// `StartsWith ("")` is true for every line, so the default `under` searches the whole
			// screen; `First` throws when no line ends with that exact quoted text, which fails
			// the test.
			string line = screen.Split ('\n').First (l => l.StartsWith (under) && l.EndsWith (": \"" + text + "\""));
			// The path is everything before the first `": "`; for example `A/row3/nameLabel: "100
			// Scrolls"` gives `A/row3/nameLabel`.
			string path = line.Substring (0, line.IndexOf (": ", StringComparison.Ordinal));
			// Dropping the last segment (the label itself) leaves its parent, `A/row3`, which the
			// tests extend with `/purchaseButton` or `/priceLabel`.
			return path.Substring (0, path.LastIndexOf ('/'));
		}

		/// <summary>
		/// `Single` throws if there are no accounts with an avatar, or more than one, so a stray
		/// second player breaks every check that uses this property.
		/// </summary>
		static Account Player { get { return GameFixture.Server.State.accounts.Single (a => a.avatar != null); } }

		/// <summary> Changes the player on the server, then starts the game again so that it reads the player anew. </summary>
		static void ChangePlayerAndRestart (Action<Account> change)
		{
			// The lock keeps the edit and the save together against any other code that locks the
			// same `State` object.
			lock (GameFixture.Server.State)
			{
				change (Player);
				GameFixture.Server.State.Save ();
			}
			// The restart must come after the save, otherwise the client would read the account
			// from before the edit; `RunUntilInTown` then waits until the town is shown again.
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
		}

		/// <summary> A tap on the screen where the camera shows that point of the ground. </summary>
		static string TapAt (UnityEngine.Vector3 ground)
		{
			// `WorldToScreenPoint` gives pixel x and y; its z, the depth, is not used by the tap.
			UnityEngine.Vector3 p = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (ground);
			// The invariant culture keeps `.` out of the command under other locales, and `0`
			// rounds to whole pixels, for example 495.6 becomes `496`.
			return FormattableString.Invariant ($"tap {p.x:0} {p.y:0}");
		}

		[Fact]
		public void BuyingScrollsWithGoldTakesTheDataPrice ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			int gold = Player.avatar.gold, scroll = Player.avatar.scroll;

			// The returned screen is discarded; the next call waits until the scroll row is
			// actually shown.
			string screen = GameFixture.Do ("click TownUI(Clone)/ScrollButton");
			screen = GameFixture.RunUntilShown ("\"100 Scrolls\"");
			// The row is found by its text rather than by index, so the `priceLabel` check and the
			// click below target the same row.
			string row = PathOf (screen, "100 Scrolls");
			Assert.Contains (row + "/priceLabel: \"500\"", screen);
			GameFixture.Do ("click " + row + "/purchaseButton");
			// The popup repeats the amount bought, 100, before the purchase is confirmed.
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/resourceLabel: \"100\"");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/purchaseObj/purchaseButton");

			GameFixture.RunUntilShown ("\"Purchase complete.\"");
			// The resource labels count to their new values.
			GameFixture.RunUntilShown ("resourceTable/Gold/resourceInfo3_label: \"" + (gold - 500).ToString ("#,##0") + "\"");
			// The `#,##0` format adds thousands separators, for example 1500 becomes `1,500`,
			// matching the label's format.
			GameFixture.RunUntilShown ("resourceTable/Scroll/resourceInfo0_label: \"" + (scroll + 100).ToString ("#,##0") + "\"");
			// The server values are checked after the labels, which means the client has already
			// received the server's answer.
			Assert.Equal (gold - 500, Player.avatar.gold);
			Assert.Equal (scroll + 100, Player.avatar.scroll);
		}

		[Fact]
		public void APurchaseWithoutEnoughGoldShowsTheCodesMessage ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			int heroes = Player.heroes.Count;
			GameFixture.Do ("click TownUI(Clone)/HeroGachaButton");
			GameFixture.RunUntilShown ("\"Hire\"");
			// `Hire` is a tab button whose path is taken from the live screen, because its
			// parent's name is not fixed in the test.
			GameFixture.Do ("click " + PathOf (GameFixture.Screen (), "Hire"));
			string screen = GameFixture.RunUntilShown ("\"'Medic' Sana\"");
			string medic = PathOf (screen, "'Medic' Sana");
			// At 2,000 gold the medic costs more than the new player holds, so the client-side
			// check is what reacts.
			Assert.Contains (medic + "/priceLabel: \"2,000\"", screen);

			// The client knows it has too little gold: its own check offers the shop.
			GameFixture.Do ("click " + medic + "/purchaseButton");
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/confirmLabel: \"Hire this hero?\"");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/purchaseObj/purchaseButton");
			GameFixture.RunUntilShown ("PopupMessageBox(Clone)/messageLabel: \"Not enough gold. Open the shop?\"");
			GameFixture.Do ("click PopupMessageBox(Clone)/cancelButton");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/CloseButton");

			// The gold was spent elsewhere meanwhile: the server refuses, and the client says so.
			lock (GameFixture.Server.State) Player.avatar.gold = 100;
			// The gacha list is still open from the previous step, so the current screen still
			// contains the Vex row.
			string vex = PathOf (GameFixture.Screen (), "'Gunner' Vex");
			GameFixture.Do ("click " + vex + "/purchaseButton");
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/heroView/nameLabel: \"'Gunner' Vex\"");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/purchaseObj/purchaseButton");
			GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Not enough gold.\"");
			// A refusal leaves the server's gold at the 100 set above and adds no hero.
			Assert.Equal (100, Player.avatar.gold);
			Assert.Equal (heroes, Player.heroes.Count);
		}

		[Fact]
		public void HiringAHeroShowsItInTheGachaResult ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			int heroes = Player.heroes.Count;
			GameFixture.Do ("click TownUI(Clone)/HeroGachaButton");
			GameFixture.RunUntilShown ("\"Hire\"");
			GameFixture.Do ("click " + PathOf (GameFixture.Screen (), "Hire"));
			// The screen returned by the wait is passed straight to `PathOf`, so the row's path
			// comes from the screen that first showed it.
			string vex = PathOf (GameFixture.RunUntilShown ("\"'Gunner' Vex\""), "'Gunner' Vex");
			GameFixture.Do ("click " + vex + "/purchaseButton");
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/confirmLabel: \"Hire this hero?\"");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/purchaseObj/purchaseButton");

			string screen = GameFixture.RunUntilShown ("PopupHeroHireResult(Clone)/statusLabel: \"Hero hired.\"");
			Assert.Contains ("PopupHeroHireResult(Clone)/heroNameLabel: \"'Gunner' Vex\"", screen);
			// The count label reads the new total, then `" / 10"`.
			Assert.Contains ("PopupHeroHireResult(Clone)/heroCountLabel: \"" + (heroes + 1) + " / 10\"", screen);
			Assert.Equal (heroes + 1, Player.heroes.Count);
			// The hire is expected to take all of a new Union player's gold, leaving exactly 0.
			Assert.Equal (0, Player.avatar.gold);
			// The hired hero must also be in the client's own inventory, looked up by the uid the
			// server gave it.
			Assert.NotNull (Inventory.GetHero (Player.heroes.Last ().uid));
		}

		[Fact]
		public void TheFreeSummonIsFreeOnceADay ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			int heroes = Player.heroes.Count;
			GameFixture.Do ("click TownUI(Clone)/HeroGachaButton");
			string free = PathOf (GameFixture.RunUntilShown ("\"Free Summon\""), "Free Summon");
			GameFixture.Do ("click " + free + "/purchaseButton");
			// Only the popup's appearance is awaited here, because the free summon shows no price
			// to check.
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/purchaseObj/purchaseButton");

			string screen = GameFixture.RunUntilShown ("PopupHeroHireResult(Clone)/statusLabel: \"Hero hired.\"");
			PM_Hero summoned = Player.heroes.Last ();
			Assert.Equal (heroes + 1, Player.heroes.Count);
			// The summon's grade must be one of the two grades listed, and its race must match the
			// player's race, Lucia.
			Assert.Contains (DataManager.GetHeroData (summoned.dataId).grade, new[] { eHeroGrade.Normal, eHeroGrade.Elite });
			Assert.Equal (eRaceType.Lucia, DataManager.GetHeroData (summoned.dataId).race);
			// The gems stay at 100, the starting amount, so the summon cost nothing.
			Assert.Equal (100, Player.avatar.gem);

			// Again at once: none is left.
			GameFixture.Do ("click PopupHeroHireResult(Clone)/purchaseButtons0");
			// The count is checked after the refusal message, so the refused second summon has
			// added nothing.
			GameFixture.RunUntilShown ("\"No free purchases left.\"");
			Assert.Equal (heroes + 1, Player.heroes.Count);
		}

		[Fact]
		public void AGemPackIsGivenOnlyWhenTheStoreSaysPaid ()
		{
			GameFixture.EnterTownAsNewPlayer ("Abyss");
			GameFixture.Do ("click TownUI(Clone)/GemButton");
			string pack = PathOf (GameFixture.RunUntilShown ("\"230 Gems\""), "230 Gems");

			GameFixture.Do ("click " + pack + "/purchaseButton");
			GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/payObj/payButton");
			GameFixture.Do ("click PopupShopItemPurchase(Clone)/payObj/payButton");
			// With `approve` unset the payment does not go through; the test only waits up to 5
			// seconds for the popup to close.
			Assert.True (GameFixture.RunUntil (() => !GameFixture.Screen ().Contains ("PopupShopItemPurchase(Clone)"), 5f));
			// The extra second gives a late grant time to arrive before the check that none came.
			GameFixture.Do ("wait 1");
			Assert.Equal (100, Player.avatar.gem);
			Assert.Contains ("resourceTable/Gem/resourceInfo4_label: \"100\"", GameFixture.Screen ());

			try
			{
				// The predicate approves only this product id, so a pack reported under any other
				// id would still not be paid.
				BillingStore.approve = id => id == "SHOP_GEMS_230";
				GameFixture.Do ("click " + pack + "/purchaseButton");
				GameFixture.RunUntilShown ("PopupShopItemPurchase(Clone)/payObj/payButton");
				GameFixture.Do ("click PopupShopItemPurchase(Clone)/payObj/payButton");
				GameFixture.RunUntilShown ("\"Purchase complete.\"");
				GameFixture.RunUntilShown ("resourceTable/Gem/resourceInfo4_label: \"330\"");
				// The approved pack adds its 230 gems to the 100 already held, giving 330.
				Assert.Equal (330, Player.avatar.gem);
			}
			finally { BillingStore.approve = null; }
		}

		[Fact]
		public void AMagicIsUpgradedEquippedAndReadiedWithGems ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			ChangePlayerAndRestart (p =>
			{
				// The ruins are added directly to the server account, with a fresh uid from
				// `NewId` and a tile at 10, 10, before the restart loads them.
				p.buildings.Add (new PM_Building { uid = GameFixture.Server.State.NewId ("b"), dataId = "Ruins", level = 1, x = 10, z = 10, updateTime = DateTime.UtcNow });
				// 30 relics cover the 20 of the first upgrade, leaving 10, which is less than
				// Healing Rain's level 2 price.
				p.avatar.relic = 30;
			});

			// The restarted town gets three seconds before the ruins' screen point is read for the
			// tap.
			GameFixture.Do ("wait 3");
			// Index 0 selects the first building with that data id, and the only one here.
			GameFixture.Do (TapAt (Ground.Instance.GetBuildingByDataId ("Ruins", 0).cachedTransform.position));
			string screen = GameFixture.RunUntilShown ("\"Magic\"");
			GameFixture.Do ("click " + PathOf (screen, "Magic") + "/button");
			screen = GameFixture.RunUntilShown ("\"Lv.1 Fireball\"");
			// Nothing is equipped yet, so 0 of the 4 casts are used.
			Assert.Contains ("castCountLabel: \"Casts 0/4\"", screen);

			// Upgrade: level 1 to 2 takes level 2's price, 20 relics.
			GameFixture.Do ("click " + PathOf (screen, "Upgrade", "MagicUI(Clone)/categoryGrid"));
			screen = GameFixture.RunUntilShown ("upgradeMagicGrid/Magic0/nameLabel: \"Lv.1 Fireball\"");
			GameFixture.Do ("click MagicUI(Clone)/upgradeObj/upgradeMagicGrid/Magic0/slotButton");
			GameFixture.Do ("click MagicUpgrade");
			// The wait is not asserted; the asserts that follow fail if the level never reaches 2.
			GameFixture.RunUntil (() => Player.magicLevels[0] == 2, 5f);
			// Only the first of the three magic levels rises.
			Assert.Equal (new[] { 2, 1, 1 }, Player.magicLevels);
			Assert.Equal (10, Player.avatar.relic);
			// Level 3 needs Ruins level 2; Healing Rain's level 2 costs more relics than are left.
			GameFixture.Do ("click MagicUpgrade");
			// Fireball is still selected, so this asks for its level 3, which is refused.
			GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Upgrade the ruins first.\"");
			GameFixture.Do ("click MagicUI(Clone)/upgradeObj/upgradeMagicGrid/Magic1/slotButton");
			GameFixture.Do ("click MagicUpgrade");
			// Magic1 is Healing Rain; its level 2 costs more than the 10 relics left.
			GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Not enough relics.\"");
			Assert.Equal (new[] { 2, 1, 1 }, Player.magicLevels);

			// Equip: its price in relics, and the cast takes its level's equip time.
			GameFixture.Do ("click " + PathOf (GameFixture.Screen (), "Cast", "MagicUI(Clone)/categoryGrid"));
			GameFixture.RunUntilShown ("magicListGrid/Magic0/nameLabel: \"Lv.2 Fireball\"");
			GameFixture.Do ("click MagicUI(Clone)/castObj/magicListGrid/Magic0/slotButton");
			// Equipping fills one of the four casts.
			screen = GameFixture.RunUntilShown ("castCountLabel: \"Casts 1/4\"");
			// The equip price, 5, is taken from the 10 relics left, leaving 5.
			Assert.Equal (5, Player.avatar.relic);
			PM_Magic equipped = Player.avatar.magics.Single ();
			Assert.Equal ("MagicFireball", equipped.id);
			Assert.Equal (2, equipped.level);
			// The 290 to 300 second range allows for the few seconds that pass between the equip
			// and this check.
			Assert.InRange ((equipped.castEndTime - DateTime.UtcNow).TotalSeconds, 290, 300);
			GameFixture.RunUntilShown ("instantObj/instantPriceLabel: \"5\"");

			// Ruins level 1 has one slot.
			GameFixture.Do ("click MagicUI(Clone)/castObj/magicListGrid/Magic1/slotButton");
			// The second equip is refused, because Fireball already holds the single slot.
			GameFixture.RunUntilShown ("\"All magic slots are full.\"");

			// Ready now for the gems of the time left.
			GameFixture.Do ("click Instant");
			// The confirm box asks before the gems are spent.
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			// The 5 gems shown as the instant price are taken from 100, leaving 95.
			GameFixture.RunUntil (() => Player.avatar.gem == 95, 5f);
			Assert.Equal (95, Player.avatar.gem);
			// Readying moves the cast's end time to now or earlier.
			Assert.True (Player.avatar.magics.Single ().castEndTime <= DateTime.UtcNow);
		}

		[Fact]
		public void AReadyMagicIsCastInACampaignBattle ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			// An end time one minute in the past makes the fireball ready as soon as the battle
			// begins.
			ChangePlayerAndRestart (p => p.avatar.magics.Add (new PM_Magic { id = "MagicFireball", level = 1, castEndTime = DateTime.UtcNow.AddMinutes (-1) }));

			GameFixture.Do ("click TownUI(Clone)/Campaign");
			GameFixture.RunUntilShown ("CampaignUI(Clone)/remainChargeTimeLabel");
			GameFixture.Do ("click EnterButton");
			// Battle start is detected from the countdown text, not from a screen path.
			GameFixture.RunUntilShown ("Battle starts in");
			GameFixture.Do ("wait 1");
			// The hero deployed in the far corner starts the fight; the magic bar offers the fireball.
			GameFixture.Do (TapAt (new UnityEngine.Vector3 (-16f, 0f, -16f)));
			GameFixture.RunUntilShown ("magicTable/Magic0/levelLabel: \"Lv.1\"");
			// Exactly one defending hero is expected, and it starts at full health.
			Hero defender = CharacterManager.Instance.heroes.Single (h => h.side == eBattleSide.Defense);
			Assert.Equal (defender.hpMax, defender.hp);

			// Chosen, then cast with a tap by the main hall: it strikes the defending hero, and the magic is used up.
			GameFixture.Do ("click magicTable/Magic0");
			// Selecting the bar's first entry sets the selected magic index to 0.
			Assert.Equal (0, TownMain.MagicIndex);
			GameFixture.Do (TapAt (Ground.Instance.GetBuildingByDataId ("MainHall", 0).cachedTransform.position));
			// The hit must land within one second of the cast tap.
			Assert.True (GameFixture.RunUntil (() => defender.hp < defender.hpMax, 1f), "the fireball did not hit");
			// The server's list is read under the lock, because the battle's result reaches it
			// while the test is polling.
			Assert.True (GameFixture.RunUntil (() => { lock (GameFixture.Server.State) return Player.avatar.magics.Count == 0; }, 5f));
			// After the cast, the selection goes back to -1, and the magic's entry leaves the bar.
			Assert.Equal (-1, TownMain.MagicIndex);
			Assert.DoesNotContain ("magicTable/Magic0/levelLabel", GameFixture.Screen ());
		}
	}
}
