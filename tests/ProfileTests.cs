/*
 * Exercises the client's profile, options, daily quest, recording menu and ranking screens against
 * the server state. Player finds the account by the client's identity id, and Quest reads one of
 * its quests under the state lock. Tests that need a given state write it into the server state,
 * save it and restart, then wait for the town. Screen checks use the text GameFixture returns, and
 * server checks take the lock.
 */
using System;
using System.Linq;
using TalvoVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary> The profile's nickname, the daily quests and their rewards, and a visit to another player's town from the ranking. </summary>
	public class ProfileTests
	{
		/// <summary>
		/// Matches the account by the client's identity id rather than by having an avatar, because
		/// the tests here add or meet other accounts; Single throws unless exactly one account
		/// matches.
		/// </summary>
		static GameServer.Account Player { get { return GameFixture.Server.State.accounts.Single (a => a.identityId == GameSetting.Instance.identityId); } }

		/// <summary>
		/// Single throws unless the player has exactly one quest of that group.
		/// </summary>
		static PM_Quest Quest (string id) { lock (GameFixture.Server.State) return Player.quests.Single (q => q.questGroupID == id); }

		[Fact]
		public void TheNicknameIsSetAndShownWhileAnEmptyOrTakenOneIsRefused ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			// A second account named Aldric makes that name already taken for the checks below.
			lock (GameFixture.Server.State)
				GameFixture.Server.State.accounts.Add (new GameServer.Account { identityId = "other", avatar = new PM_Avatar { uid = "p-other", name = "Aldric", race = eRaceType.Union, level = 1 } });
			GameFixture.Do ("click TownUI(Clone)/Profile");
			GameFixture.Do ("click PopupProfile(Clone)/NickNameButton");
			GameFixture.RunUntilShown ("PopupNickname(Clone)/nicknameInput");
			// The wait lets the popup settle before text is typed into it.
			GameFixture.Do ("wait 1");

			// Types nothing after the field name, so submitting an empty name gives the length
			// message.
			GameFixture.Do ("type nicknameInput ");
			string screen = GameFixture.Do ("click PopupNickname(Clone)/submitButton");
			Assert.Contains ("PopupNickname(Clone)/statusLabel: \"Use 2 to 12 characters.\"", screen);

			// The lower-case aldric is refused against the existing Aldric, so the taken-name
			// check ignores case.
			GameFixture.Do ("type nicknameInput aldric");
			GameFixture.Do ("click PopupNickname(Clone)/submitButton");
			GameFixture.RunUntilShown ("PopupNickname(Clone)/statusLabel: \"This name is taken.\"");
			// After the refusal, the server's name is still the empty string.
			lock (GameFixture.Server.State) Assert.Equal (string.Empty, Player.avatar.name);

			GameFixture.Do ("type nicknameInput Kinglet");
			GameFixture.Do ("click PopupNickname(Clone)/submitButton");
			screen = GameFixture.RunUntilShown ("PopupProfile(Clone)/profile/nameLabel: \"Kinglet\"");
			Assert.DoesNotContain ("PopupNickname(Clone)", screen);
			Assert.Contains ("TownUI(Clone)/playerProfile/nameLabel: \"Kinglet\"", screen);
			lock (GameFixture.Server.State) Assert.Equal ("Kinglet", Player.avatar.name);
		}

		[Fact]
		public void MusicTurnedOffInTheOptionsIsStillOffAfterARestart ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			GameFixture.Do ("click TownUI(Clone)/OptionButton");
			// One click on the sound toggle turns it off, and the screen shows [ ].
			string screen = GameFixture.Do ("click PopupOption(Clone)/tabs0_contents/soundToggle");
			Assert.Contains ("PopupOption(Clone)/tabs0_contents/soundToggle: [ ]", screen);

			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			// After the restart, the setting reads a music volume of 0, while the effect toggle
			// stays on.
			Assert.Equal (0, GameSetting.Instance.musicVolume);
			screen = GameFixture.Do ("click TownUI(Clone)/OptionButton");
			Assert.Contains ("PopupOption(Clone)/tabs0_contents/soundToggle: [ ]", screen);
			Assert.Contains ("PopupOption(Clone)/tabs0_contents/effectToggle: [x]", screen);
		}

		[Fact]
		public void TheAccountInfoTabShowsTheIdentityAndItsLogoutGoesBackToTheTitle ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			GameFixture.Do ("click TownUI(Clone)/OptionButton");
			string screen = GameFixture.Do ("click PopupOption(Clone)/tabs2_toggle");
			// The label shows the part of the identity id after its first colon, upper-cased: for
			// an id x:ab12 it reads ID AB12.
			Assert.Contains ("PopupOption(Clone)/tabs2_contents/identityIdLabel: \"ID " + GameSetting.Instance.identityId.Split (':')[1].ToUpper () + "\"", screen);
			Assert.DoesNotContain ("tabs0_contents/", screen);

			GameFixture.Do ("click PopupOption(Clone)/tabs2_contents/LogoutButton");
			GameFixture.RunUntilShown ("TitleUI(Clone)/gameStartObj/GameStartButton");
			// Logging out clears autoLogin, and it is still clear after the restart.
			Assert.False (GameSetting.Instance.autoLogin);
			// The logout holds over a restart: the title waits for the start button again.
			GameFixture.Restart ();
			GameFixture.RunUntilShown ("TitleUI(Clone)/gameStartObj/GameStartButton");
			Assert.False (GameSetting.Instance.autoLogin);
		}

		[Fact]
		public void AHeroChosenAsThumbnailShowsInTheProfileAndTheTownHeader ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			GameFixture.Do ("click TownUI(Clone)/Profile");
			GameFixture.Do ("click PopupProfile(Clone)/profile/ThumbnailButton");
			GameFixture.RunUntilShown ("PopupThumbnailSelect(Clone)/uiHeroList/wrapContent/goRow/Hero/name: \"'Medic' Sana\"");
			GameFixture.Do ("click PopupThumbnailSelect(Clone)/uiHeroList/wrapContent/goRow/Hero");

			string screen = GameFixture.RunUntilShown ("PopupProfile(Clone)/profile/thumbnailName: \"'Medic' Sana\"");
			Assert.DoesNotContain ("PopupThumbnailSelect(Clone)", screen);
			Assert.Contains ("TownUI(Clone)/playerProfile/thumbnailName: \"'Medic' Sana\"", screen);
			// The server stores the choice as a thumbnail id, which the hero data resolves to the
			// name shown.
			lock (GameFixture.Server.State) Assert.Equal ("'Medic' Sana", DataManager.GetHeroData (Player.avatar.thumbnailId).fullName);
		}

		[Fact]
		public void TheAccountLinksTabShowsEachProviderDisconnectedAndKeepsTheGuestLogin ()
		{
			GameFixture.EnterTownAsNewPlayer ("Lucia");
			GameFixture.Do ("click TownUI(Clone)/OptionButton");
			string screen = GameFixture.Do ("click PopupOption(Clone)/tabs1_toggle");
			// Each of the three providers starts out shown as disconnected.
			foreach (string provider in new[] { "google", "facebook", "kakao" })
				Assert.Contains ("PopupOption(Clone)/tabs1_contents/" + provider + "_go: \"Disconnected\"", screen);

			// A click on google changes nothing on screen, and the logins still hold only Guest.
			screen = GameFixture.Do ("click tabs1_contents/google_go");
			Assert.Contains ("PopupOption(Clone)/tabs1_contents/google_go: \"Disconnected\"", screen);
			Assert.Equal (new[] { eIdentityProvider.Guest }, GameSetting.Instance.logins);
		}

		[Fact]
		public void TheRecordingMenuOpensWithItsStartButtonDisabledAndCloses ()
		{
			string screen = GameFixture.EnterTownAsNewPlayer ("Union");
			// The start button exists only while the menu is open; the same button both opens and
			// closes the menu.
			Assert.DoesNotContain ("startRecordingButton", screen);

			screen = GameFixture.Do ("click EveryplayUI(Clone)/openMenuButton");
			Assert.Contains ("EveryplayUI(Clone)/menuSprite/menuTable/startRecordingButton: [button, disabled]", screen);
			screen = GameFixture.Do ("click EveryplayUI(Clone)/openMenuButton");
			Assert.DoesNotContain ("startRecordingButton", screen);
		}

		[Fact]
		public void AQuestsTaskIsDoneAndItsRewardTakenFromTheQuestList ()
		{
			// Four gold collections done today; the mine last emptied ten minutes ago.
			GameFixture.EnterTownAsNewPlayer ("Union");
			// The candy count before the reward is kept as the base for the +50 check.
			int candy;
			lock (GameFixture.Server.State)
			{
				candy = Player.avatar.candy;
				// Four collections are counted, so one more tap on the mine completes the task of
				// five.
				Player.quests.Single (q => q.questGroupID == "QUEST_DAILY_COLLECT").iAcquire = 4;
				// Backdates the mine by 600 seconds so that it has gold to collect once the game
				// is back in the town.
				Player.buildings.First (b => b.dataId == "MakeGold").updateTime = DateTime.UtcNow.AddSeconds (-600);
				GameFixture.Server.State.Save ();
			}
			GameFixture.Restart ();
			GameFixture.RunUntilInTown ();
			// Waits three seconds before the mine's position is read and tapped.
			GameFixture.Do ("wait 3");

			// Turns the mine's world position into screen coordinates for the tap.
			Vector3 mine = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (Ground.Instance.GetBuildingByDataId ("MakeGold").cachedTransform.position);
			// Invariant formatting keeps a dot as the decimal point in the tap command, whatever
			// the culture.
			GameFixture.Do (FormattableString.Invariant ($"tap {mine.x} {mine.y}"));
			Assert.True (GameFixture.RunUntil (() => Quest ("QUEST_DAILY_COLLECT").iAcquire == 5, 10f));

			GameFixture.Do ("click TownUI(Clone)/Event");
			string screen = GameFixture.RunUntilShown ("\"Collect gold 5 times\"");
			Assert.Contains ("\"Win 3 campaign battles\"", screen);
			// 0/3 is the campaign task's progress, none of its three wins done.
			Assert.Contains ("remainTimeLabel: \"0/3\"", screen);
			GameFixture.Do ("click QuestReceiveRequest");
			screen = GameFixture.RunUntilShown ("SystemMessageUI(Clone)/textLabel: \"Received\"");

			Assert.DoesNotContain ("QuestReceiveRequest", screen);
			// The format "#,##0" adds thousands separators, so a base of 1,000 candy would be
			// shown as 1,050.
			GameFixture.RunUntilShown ("resourceTable/Candy/resourceInfo1_label: \"" + (candy + 50).ToString ("#,##0") + "\"");
			lock (GameFixture.Server.State) Assert.Equal (candy + 50, Player.avatar.candy);
			// The quest is marked as received on the server.
			Assert.True (Quest ("QUEST_DAILY_COLLECT").bReceives);
		}

		[Fact]
		public void AnotherPlayersTownIsVisitedFromTheRankingAndLeft ()
		{
			GameFixture.EnterTownAsNewPlayer ("Union");
			int myBuildings = Ground.Instance.Buildings.Count;

			GameFixture.Do ("click TownUI(Clone)/Ranking");
			GameFixture.RunUntilShown ("playerProfile/nameLabel: \"Lord Ashmaw\"");
			GameServer.Account bot;
			// The bot account is found by its avatar name; the null-conditional skips accounts
			// without an avatar.
			lock (GameFixture.Server.State) bot = GameFixture.Server.State.accounts.Single (a => a.avatar?.name == "Lord Ashmaw");
			// Only a profile whose parent is wrapContent counts, so a profile showing the same
			// name anywhere else is not clicked.
			GameObject row = UnityEngine.Object.FindObjectsOfType<UIRankingProfile> ().First (p => p.playerProfile.nameLabel.text == "Lord Ashmaw" && p.transform.parent.name == "wrapContent").gameObject;
			UICamera.Click (row);
			string screen = GameFixture.RunUntilShown ("PopupArenaOpponentDetail(Clone)/featureLabel: \"Visit town\"");
			Assert.Contains ("rankingProfile/playerProfile/levelLabel: \"Lv.5\"", screen);

			GameFixture.Do ("click PopupArenaOpponentDetail(Clone)/featureButton");
			screen = GameFixture.RunUntilShown ("OtherTownUI(Clone)/playerProfiles1/nameLabel: \"Lord Ashmaw\"");
			// Waits until the town is in other-town mode and shows exactly as many buildings as
			// the bot's account has.
			Assert.True (GameFixture.RunUntil (() => TownMain.Instance != null && TownMain.Instance.townMode == eTownMode.OtherTown && Ground.Instance.Buildings.Count == bot.buildings.Count));
			Assert.Contains (Ground.Instance.Buildings, b => b.dataId == "MagicTower");

			GameFixture.Do ("click OtherTownUI(Clone)/Exit");
			GameFixture.RunUntilInTown ();
			Assert.Equal (eTownMode.My, TownMain.Instance.townMode);
			// After leaving, the player's own town is back with its earlier building count and no
			// MagicTower.
			Assert.Equal (myBuildings, Ground.Instance.Buildings.Count);
			Assert.DoesNotContain (Ground.Instance.Buildings, b => b.dataId == "MagicTower");
		}
	}
}
