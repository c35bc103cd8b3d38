/*
 * Drives the game client through its hero screens and checks both what the screen shows and what
 * the server state holds. Each test starts as a new player in the town, then clicks, waits and
 * asserts through GameFixture, whose Do and RunUntilShown hand back the screen as text lines of
 * the form path: value. The helpers read that text: Cell turns a shown hero name into a clickable
 * path, and Names lists a hero list's names in order. Reads of GameFixture.Server.State take a
 * lock on it, and a test that changes that state saves it before GameFixture.Restart.
 */
using System.Linq;
using GameServer;
using TalvoVia;
using TalvoVia.C2S;
using Xunit;

namespace Game.Tests
{
	public class HeroTests
	{
		/// <summary>
		/// Path prefix of the first row of the level-up screen's hero list; a cell name such as
		/// Hero or Hero(Clone) is appended to it to click or match that cell.
		/// </summary>
		const string LevelUpList = "HeroLevelUpUI(Clone)/uiHeroList/wrapContent/goRow/";

		/// <summary>
		/// Single throws unless exactly one server account has an avatar, so the tests here expect
		/// the player they created to be the only such account.
		/// </summary>
		static Account Player () { return GameFixture.Server.State.accounts.Single (a => a.avatar != null); }

		/// <summary>
		/// Finds the player's first hero of that data id under the state lock and throws if there
		/// is none; the returned object is the server's own, and its fields are read after the lock
		/// is released.
		/// </summary>
		static PM_Hero ServerHero (string dataId) { lock (GameFixture.Server.State) return Player ().heroes.First (h => h.dataId == dataId); }

		/// <summary> The cell of a hero list on the screen that shows the hero of that name. </summary>
		static string Cell (string screen, string list, string heroName)
		{
			// For example, the line PopupHeroInventory(Clone)/a/Hero(Clone)#2/name: "'Gunner' Vex"
			// yields PopupHeroInventory(Clone)/a/Hero(Clone)#2, a path that can be clicked. First
			// throws if no line under the list ends with that name.
			string line = screen.Split ('\n').First (l => l.StartsWith (list) && l.EndsWith ("/name: \"" + heroName + "\""));
			return line.Substring (0, line.LastIndexOf ("/name: "));
		}

		/// <summary> The names a hero list on the screen shows, in its order. </summary>
		static string[] Names (string screen, string list)
		{
			// The 8 skipped characters are /name: " ; lines whose name is "" are left out, so
			// empty cells add nothing. For example, .../Hero/name: "EXP Slime" gives EXP Slime.
			return screen.Split ('\n').Where (l => l.StartsWith (list) && l.Contains ("/name: \"") && !l.EndsWith ("\"\""))
				.Select (l => l.Substring (l.IndexOf ("/name: \"") + 8).TrimEnd ('"')).ToArray ();
		}

		/// <summary> Sends a request through the game's network as its UIs do and waits for the answer. </summary>
		static TRecv Send<TSend, TRecv> (TSend request) where TSend : class where TRecv : class
		{
			// The callback stores the answer, and the wait ends once it is non-null, so a null
			// answer counts the same as none.
			TRecv answer = null;
			Singleton<Network>.Instance.SendPacketAsync<TSend, TRecv> (request, (q, r) => answer = r);
			// RunUntil keeps the game running for up to ten seconds; on a timeout the failure
			// names the request type.
			Assert.True (GameFixture.RunUntil (() => answer != null, 10f), "no answer to " + typeof (TSend).Name);
			return answer;
		}

		[Fact]
		public void HeroIsLockedAndLevelledUpWithMaterialHeroes ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click HeroInfoButton");
			// The level label reading 1 / 10 shows that the hero info has loaded before anything
			// on it is clicked.
			GameFixture.RunUntilShown ("HeroInfoUI(Clone)/uiHeroInfo/levelLabel: \"1 / 10\"");

			GameFixture.Do ("click HeroInfoUI(Clone)/LockUp");
			GameFixture.RunUntilShown ("\"Hero locked.\"");
			// The lock is checked on the server's hero, not only through the message on screen.
			Assert.True (ServerHero ("Immortal").lockUp);

			GameFixture.Do ("click uiHeroInfo/HeroLevelUp");
			// Waits until the row's first cell shows EXP Slime and checks the cell named
			// Hero(Clone)#2 as well; the cells Hero and Hero(Clone) are then picked as material.
			string screen = GameFixture.RunUntilShown (LevelUpList + "Hero/name: \"EXP Slime\"");
			Assert.Contains (LevelUpList + "Hero(Clone)#2/name: \"EXP Slime\"", screen);
			GameFixture.Do ("click " + LevelUpList + "Hero");
			screen = GameFixture.Do ("click " + LevelUpList + "Hero(Clone)");
			// With both picks made, the label shows the 1000 exp to be gained against the 120
			// needed for level 2.
			Assert.Contains ("HeroLevelUpUI(Clone)/expLabel: \"1000 / 120 [9cff00](+1000)[-]\"", screen);
			GameFixture.Do ("click HeroLevelUpUI(Clone)/levelUpButton");

			// 1000 exp: 120 to level 2, 280 to 3, 480 to 4, and 120 of the 720 to level 5.
			screen = GameFixture.RunUntilShown ("HeroLevelUpUI(Clone)/levelLabel: \"Lv. 4 / 10\"");
			Assert.Contains ("HeroLevelUpUI(Clone)/expLabel: \"120 / 720\"", screen);
			PM_Hero hero = ServerHero ("Immortal");
			Assert.Equal ((4, 120, 1000L), (hero.level, hero.expNextLevel, hero.expTotal));
			// After the level-up, one EXP Slime is left on the server and the client's hero cache
			// holds four heroes.
			lock (GameFixture.Server.State) Assert.Equal (1, Player ().heroes.Count (h => h.dataId == "ExpSlime"));
			Assert.Equal (4, Inventory.heroCaches.Count);
		}

		[Fact]
		public void ACellOfTheHeroListsSecondRowActsOnItsOwnHero ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click HeroInfoButton");
			GameFixture.RunUntilShown ("HeroInfoUI(Clone)/uiHeroInfo/levelLabel: \"1 / 10\"");

			// Below 'Medic' Sana, an EXP Slime: a material hero, which the hero info refuses.
			GameFixture.Do ("click uiHeroList/wrapContent/goRow(Clone)/Hero(Clone)");
			string screen = GameFixture.RunUntilShown ("\"Material heroes cannot be chosen.\"");
			// The name label still shows Brann, the hero the info already had, so the refused cell
			// changed nothing.
			Assert.Contains ("HeroInfoUI(Clone)/heroNameLabel: \"'Warrior' Brann\"", screen);
		}

		[Fact]
		public void SkillAndMinionLevelUpSpendScrollsAndCandy ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			// Scrolls earned (shop, campaign, mail): a new player starts with none, and 500 candy.
			lock (GameFixture.Server.State)
			{
				// Sets scrolls in the server state and saves it; the restart and the wait for the
				// town come after this, so the client enters the town again only after the change.
				Player ().avatar.scroll = 1000;
				GameFixture.Server.State.Save ();
			}
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click HeroInfoButton");
			GameFixture.RunUntilShown ("HeroInfoUI(Clone)/uiHeroInfo/SkillLevelUp");

			GameFixture.Do ("click uiHeroInfo/SkillLevelUp");
			// The first skill level-up costs 500 scrolls; at level 2 the price reads 1,000, with a
			// thousands separator.
			GameFixture.RunUntilShown ("SkillLevelUpUI(Clone)/priceLabel: \"500\"");
			GameFixture.Do ("click SkillLevelUpUI(Clone)/levelUpButton");
			string screen = GameFixture.RunUntilShown ("SkillLevelUpUI(Clone)/actSkillLevelLabel: \"Lv. 2/10\"");
			Assert.Contains ("SkillLevelUpUI(Clone)/priceLabel: \"1,000\"", screen);
			GameFixture.Do ("click BackButton");

			GameFixture.Do ("click categoryGrid/categoryObj(Clone)");
			// The minion level-up costs 100 candy at level 1 and 400 at level 2.
			GameFixture.RunUntilShown ("uiMinionInfo/minionPriceLabel: \"100\"");
			GameFixture.Do ("click uiMinionInfo/levelUpButton");
			screen = GameFixture.RunUntilShown ("uiMinionInfo/minionLevelLabel: \"Lv. 2/10\"");
			Assert.Contains ("uiMinionInfo/minionPriceLabel: \"400\"", screen);

			PM_Hero hero = ServerHero ("Valkyrie");
			Assert.Equal ((2, 2), (hero.activeSkill.level, hero.minion.level));
			// Worked through: 1000 − 500 = 500 scrolls and 500 − 100 = 400 candy, with both the
			// skill and the minion at level 2 on the server.
			lock (GameFixture.Server.State) Assert.Equal ((500, 400), (Player ().avatar.scroll, Player ().avatar.candy));
			// Polls until the town's candy label reads 400, and gives the current screen as the
			// failure message.
			Assert.True (GameFixture.RunUntil (() => GameFixture.Screen ().Contains ("Candy/resourceInfo1_label: \"400\"")), GameFixture.Screen ());
		}

		[Fact]
		public void LevelUpWithoutMaterialOrWithLockedOrDefendingMaterialIsRefused ()
		{
			GameFixture.EnterTownAsNewPlayer ("Abyss");
			// The slime is taken from the client's hero cache, and its uid is what the lock
			// request names.
			HeroCache slime = Inventory.heroCaches.First (h => h.dataId == "ExpSlime");
			// Locks the slime through Send rather than through a screen; the test then marks the
			// client's cached copy as locked itself.
			Assert.True (Send<HeroLockUpRequest, HeroLockUpResponse> (new HeroLockUpRequest { uid = slime.uid, lockUp = true }).result);
			slime.lockUp = true;

			// The level-up screen offers no locked or defending hero, and refuses to start without material.
			GameFixture.Do ("click HeroInfoButton");
			GameFixture.RunUntilShown ("HeroInfoUI(Clone)/uiHeroInfo/HeroLevelUp");
			GameFixture.Do ("click uiHeroInfo/HeroLevelUp");
			string screen = GameFixture.RunUntilShown ("HeroLevelUpUI(Clone)/uiHeroList/heroCountLabel: \"4 / 10\"");
			// Names reads the whole list under uiHeroList/, and two of the names it shows are EXP
			// Slime.
			Assert.Equal (2, Names (screen, "HeroLevelUpUI(Clone)/uiHeroList/").Count (n => n == "EXP Slime"));
			GameFixture.Do ("click HeroLevelUpUI(Clone)/levelUpButton");
			GameFixture.RunUntilShown ("\"Not enough material heroes.\"");
			// Nothing was spent: the server still holds six heroes, and AbyssWitch has gained no
			// exp.
			lock (GameFixture.Server.State) Assert.Equal (6, Player ().heroes.Count);
			Assert.Equal (0, ServerHero ("AbyssWitch").expTotal);
		}

		[Fact]
		public void FormationIsSentOnLeavingTheMenuAndComesBackAfterARestart ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			// These uids come from the client cache and are compared later with the server's
			// formation and with the client's own copy.
			string gunner = Inventory.heroCaches.First (h => h.dataId == "UnionGunner").uid;
			string brann = Inventory.heroCaches.First (h => h.dataId == "Immortal").uid;
			GameFixture.Do ("click FormationButton");
			GameFixture.RunUntilShown ("HeroFormationUI(Clone)/locationGrid/locationObj(Clone)/label: \"Campaign and raids\"");

			// Opens the Campaign and raids location, which is the CampaignAndPlayerBattle group
			// checked below.
			GameFixture.Do ("click locationGrid/locationObj(Clone)");
			GameFixture.Do ("click HeroFormationUI(Clone)/FormationHeroSlot");
			string screen = GameFixture.RunUntilShown ("PopupHeroInventory(Clone)/titleLabel: \"Choose a main hero.\"");
			// Cell finds the popup's cell by the hero's shown name, whatever its position in the
			// list.
			GameFixture.Do ("click " + Cell (screen, "PopupHeroInventory(Clone)/", "'Gunner' Vex"));
			GameFixture.RunUntilShown ("goFormationSlot(Clone)/heroView/nameLabel: \"'Gunner' Vex\"");
			GameFixture.Do ("click goFormationSlot(Clone)/aidHeroViews0/HeroSlot");
			screen = GameFixture.RunUntilShown ("PopupHeroInventory(Clone)/titleLabel: \"Choose a support hero.\"");
			GameFixture.Do ("click " + Cell (screen, "PopupHeroInventory(Clone)/", "'Warrior' Brann"));
			GameFixture.RunUntilShown ("goFormationSlot(Clone)/aidHeroViews0/heroVIew/nameLabel: \"'Warrior' Brann\"");
			// Picking the heroes sends nothing yet: the server has no formation for this group
			// until the menu is left.
			lock (GameFixture.Server.State) Assert.False (Player ().avatar.formations.ContainsKey (eFormationGroup.CampaignAndPlayerBattle));

			GameFixture.Do ("click BackButton");
			// Polls for up to ten seconds, taking the state lock on each poll, until the group
			// holds exactly one formation.
			Assert.True (GameFixture.RunUntil (() =>
			{
				lock (GameFixture.Server.State)
					return Player ().avatar.formations.TryGetValue (eFormationGroup.CampaignAndPlayerBattle, out PM_FormationInfo f) && f.Count == 1;
			}, 10f));
			// Formation 0 lists the main hero first and the support hero second.
			lock (GameFixture.Server.State) Assert.Equal (new[] { gunner, brann }, Player ().avatar.formations[eFormationGroup.CampaignAndPlayerBattle][0]);

			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			// After the restart, the client's avatar reports the same two ids.
			Assert.Equal (new[] { gunner, brann }, Avatar.Instance.GetFormationHeroIds (eFormationGroup.CampaignAndPlayerBattle, 0));
			GameFixture.Do ("click FormationButton");
			GameFixture.RunUntilShown ("HeroFormationUI(Clone)/locationGrid/locationObj(Clone)");
			GameFixture.Do ("click locationGrid/locationObj(Clone)");
			GameFixture.RunUntilShown ("goFormationSlot(Clone)/aidHeroViews0/heroVIew/nameLabel: \"'Warrior' Brann\"");

			// A support hero of the empty second slot needs that slot's main hero, not the first slot's.
			Assert.Contains ("\"Choose a main hero first.\"", GameFixture.Do ("click goFormationSlot(Clone)#2/aidHeroViews0/HeroSlot"));
			// Leaving takes the support hero out and keeps the main hero.
			GameFixture.Do ("click goFormationSlot(Clone)/aidHeroViews0/HeroSlot");
			GameFixture.RunUntilShown ("PopupHeroInventory(Clone)/titleLabel: \"Choose a support hero.\"");
			GameFixture.Do ("click PopupHeroInventory(Clone)/Leave");
			// The support slot now reads null, while the main hero stays.
			Assert.Equal (new[] { gunner, null }, Avatar.Instance.GetFormationHeroIds (eFormationGroup.CampaignAndPlayerBattle, 0));
			// The hero info opened from the team acts on the hero picked in its list.
			GameFixture.Do ("click goFormationSlot(Clone)/heroView/Slot");
			GameFixture.Do ("click HeroInfoUI(Clone)/showButton");
			screen = GameFixture.Do ("click " + Cell (GameFixture.Screen (), "HeroInfoUI(Clone)/uiHeroList/", "'Warrior' Brann"));
			// The info now shows Brann, and it offers no leave button for him.
			Assert.DoesNotContain ("HeroInfoUI(Clone)/leaveButton", screen);
			GameFixture.Do ("click HeroInfoUI(Clone)/TeamOut");
			// TeamOut with Brann picked leaves the slot's main hero, the Gunner, where it was.
			Assert.Equal (gunner, Avatar.Instance.GetFormationHeroId (eFormationGroup.CampaignAndPlayerBattle, 0));
		}

		[Fact]
		public void TheCampaignTeamIsTurnedOnByItsToggleAndStaysOnAfterARestart ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click FormationButton");
			GameFixture.RunUntilShown ("HeroFormationUI(Clone)/locationGrid/locationObj(Clone)/label: \"Campaign and raids\"");
			GameFixture.Do ("click locationGrid/locationObj(Clone)");
			// [ ] marks the toggle as off.
			Assert.Contains ("HeroFormationUI(Clone)/formationActToggle: [button] [ ]", GameFixture.Screen ());

			// The click asks for confirmation before the team is turned on.
			Assert.Contains ("messageLabel: \"Turn this team on?\"", GameFixture.Do ("click HeroFormationUI(Clone)/formationActToggle"));
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			// The poll comes after the back click and waits up to ten seconds for the server's
			// flag for this group to be true.
			GameFixture.Do ("click BackButton");
			Assert.True (GameFixture.RunUntil (() =>
			{
				lock (GameFixture.Server.State) return Player ().avatar.bFormationActive.TryGetValue (eFormationGroup.CampaignAndPlayerBattle, out bool on) && on;
			}, 10f));

			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click FormationButton");
			GameFixture.RunUntilShown ("HeroFormationUI(Clone)/locationGrid/locationObj(Clone)");
			GameFixture.Do ("click locationGrid/locationObj(Clone)");
			// After the restart, the toggle shows [x], on.
			Assert.Contains ("HeroFormationUI(Clone)/formationActToggle: [button] [x]", GameFixture.Screen ());
		}

		[Fact]
		public void HeroHallAssignsItsDefender ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			string gunner = Inventory.heroCaches.First (h => h.dataId == "UnionGunner").uid;
			// As a tap on the hall picks it (TownMain.Pick).
			TownMain.Instance.SelectBuilding (Ground.Instance.GetBuilding (Avatar.Instance.heroHallIds[0]));
			// Selecting the hall puts Assign hero on the command bar.
			GameFixture.RunUntilShown ("UICommandBar(Clone)/Assign hero/button");

			GameFixture.Do ("click UICommandBar(Clone)/Assign hero/button");
			// The formation opens with the hall's location already selected and Brann as its main
			// hero.
			string screen = GameFixture.RunUntilShown ("HeroFormationUI(Clone)/formationGrid/goFormationSlot(Clone)/heroView/nameLabel: \"'Warrior' Brann\"");
			Assert.Contains ("HeroFormationUI(Clone)/locationGrid/locationObj: [x]", screen);
			GameFixture.Do ("click HeroFormationUI(Clone)/FormationHeroSlot");
			screen = GameFixture.RunUntilShown ("PopupHeroInventory(Clone)/titleLabel: \"Choose a main hero.\"");
			GameFixture.Do ("click " + Cell (screen, "PopupHeroInventory(Clone)/", "'Gunner' Vex"));
			GameFixture.RunUntilShown ("goFormationSlot(Clone)/heroView/nameLabel: \"'Gunner' Vex\"");
			GameFixture.Do ("click BackButton");

			Assert.True (GameFixture.RunUntil (() =>
			{
				// TownDefense formation 0, slot 0, holds the main hero, which the Gunner now
				// replaces Brann as.
				lock (GameFixture.Server.State) return Player ().avatar.formations[eFormationGroup.TownDefense][0][0] == gunner;
			}, 10f));
		}

		[Fact]
		public void HeroSlotsAreExtendedForGemsAndTheListIsSortedByEachOrder ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			lock (GameFixture.Server.State)
			{
				// Gunner at level 3 with 400 total exp, and Medic with 100 exp, all of it toward
				// the next level; these make the level and exp orders differ from the rank order.
				PM_Hero gunner = Player ().heroes.First (h => h.dataId == "UnionGunner"), medic = Player ().heroes.First (h => h.dataId == "UnionMedic");
				(gunner.level, gunner.expTotal) = (3, 400);
				(medic.expNextLevel, medic.expTotal) = (100, 100);
				GameFixture.Server.State.Save ();
			}
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("click HeroInfoButton");
			const string list = "HeroInfoUI(Clone)/uiHeroList/";
			// Rank is the order the list opens with.
			string screen = GameFixture.RunUntilShown (list + "sortLabel: \"Rank\"");

			// The defender first, then by grade (Rare, Elite), by level, or by the exp each gives as material (450, 400).
			string[] heroes = { "'Warrior' Brann", "'Medic' Sana", "'Gunner' Vex" };
			// Take(3) compares only the first three names shown.
			Assert.Equal (heroes, Names (screen, list).Take (3));
			// Each pass opens the sort popup, picks an order, waits for its label and checks the
			// first three names: by level Brann, Vex, Sana; by exp the same order as rank.
			foreach ((string order, string label, string[] names) in new[] { ("Level", "Lv.", new[] { heroes[0], heroes[2], heroes[1] }), ("Exp", "EXP", heroes) })
			{
				GameFixture.Do ("click " + list + "SortButton");
				GameFixture.Do ("click PopupSortHeroInventory(Clone)/" + order);
				screen = GameFixture.RunUntilShown (list + "sortLabel: \"" + label + "\"");
				Assert.Equal (names, Names (screen, list).Take (3));
			}

			GameFixture.Do ("click " + list + "InventoryAdd");
			GameFixture.Do ("click PopupExtendHeroInventory(Clone)/Right");
			GameFixture.Do ("click PopupExtendHeroInventory(Clone)/Apply");
			// The label reads 6 / 18, six heroes in 18 slots, after one step right and Apply.
			screen = GameFixture.RunUntilShown (list + "heroCountLabel: \"6 / 18\"");
			// The server holds 90 gems and 18 hero slots once the extension is paid.
			lock (GameFixture.Server.State) Assert.Equal ((90, 18), (Player ().avatar.gem, Player ().avatar.heroSlotNum));
		}
	}
}
