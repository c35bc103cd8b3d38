/*
 * Runs guild flows with up to two players sharing one server. NewPlayerWithGuildHall enters a
 * player, on a fresh server or, with sameServer, from a new data folder against the running one,
 * then gives the account gems, gold and a GuildHall in the server's state. It returns that data
 * folder so Play can later switch the game back to that player. Account finds the server account
 * of whichever device is in play, and checks compare screen text with the live Avatar or the
 * server state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TalvoVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GuildTests
	{
		[Fact]
		public void APlayerAsksToJoinTheGuildTheMasterAcceptsAndPromotesAndTheMemberLeaves ()
		{
			// The master starts with 1,000 gems and has 500 after creating the guild, so creating
			// costs 500.
			string master = NewPlayerWithGuildHall ("Union", 1000);
			CreateGuild ("Wolves");
			Assert.Equal (500, (int)Avatar.Instance.gem);

			// A second device on the same server, with 0 gems; from here the test moves between
			// the two players with Play.
			string member = NewPlayerWithGuildHall ("Lucia", 0, sameServer: true);
			OpenGuild ();
			GameFixture.Do ("click Tab1");
			// The lowercase "wol" still finds Wolves.
			GameFixture.Do ("type searchObj/guildNameInput wol");
			string screen = GameFixture.Do ("click searchObj/Search");
			Assert.Contains ("searchObj/guildTable/Guild0/guildNameLabel: \"Wolves\"", screen);
			Assert.Contains ("searchObj/guildTable/Guild0/guildJoinRoleLabel: \"Approval needed\"", screen);
			GameFixture.Do ("click Guild0/JoinRequest");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"Request sent.\"", screen);
			Assert.Contains ("joinObj/waitObj/waitGuildSlot/guildNameLabel: \"Wolves\"", screen);

			// Play reconnects the master's device, so the screens below show the master's view of
			// the pending request.
			Play (master);
			OpenGuild ();
			screen = GameFixture.Do ("click WaitList");
			Assert.Contains ("waitMemberTable/Wait0/requestTimeLabel: \"Request : Just now\"", screen);
			GameFixture.Do ("click Wait0/OK");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"You joined the guild.\"", screen);
			// Accepting raises the count to 2 of 50, and the new member is listed second as
			// Member1.
			Assert.Contains ("guildSlot/guildCountLabel: \"Members 2/50\"", screen);
			Assert.Contains ("memberTable/Member1/rankLabel: \"Member\"", screen);
			GameFixture.Do ("click Member1/RankUp");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("memberTable/Member1/rankLabel: \"Elder\"", screen);
			// The master leaves only as the last member.
			GameFixture.Do ("click Member0/DropOut");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"The guild master cannot leave.\"", screen);

			Play (member);
			Assert.Equal ("Wolves", Avatar.Instance.guildName);
			// As an Elder the member sees no Setting button, and the mark button is disabled.
			screen = OpenGuild ();
			Assert.Contains ("memberTable/Member1/rankLabel: \"Elder\"", screen);
			Assert.DoesNotContain ("guildObj/Setting", screen);
			Assert.Contains ("guildObj/GuildMark: [button, disabled]", screen);
			GameFixture.Do ("click Member1/DropOut");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"You left the guild.\"", screen);
			// After the member leaves, Wolves shows again among the recommended guilds with 1 of
			// 50.
			Assert.Contains ("joinObj/recommendObj/guildTable/Guild0/guildCountLabel: \"1/50\"", screen);
			// The lock keeps the server from changing the account while it is read.
			lock (GameFixture.Server.State)
				Assert.Equal (eGuildJoinState.Out, Account ().avatar.guildJoinState);
		}

		[Fact]
		public void DonationsRaiseTheGuildsLevelAndGoldDonationsStopAtTheDaysCount ()
		{
			// 1,500 gems and 50,000 gold.
			NewPlayerWithGuildHall ("Abyss", 1500, 50000);
			CreateGuild ("Ravens");
			GameFixture.Do ("click guildObj/Upgrade");
			string screen = GameFixture.Do ("click DonateGold");
			screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			Assert.Contains ("PopupGuildUpgrade(Clone)/guildExpLabel: \"6/1,000 (1%)\"", screen);
			Assert.Contains ("PopupGuildUpgrade(Clone)/donateGoldLabel: \"5,000\"", screen);
			// The first gold donation takes 1,000: 50,000 → 49,000.
			Assert.Equal (49000, (int)Avatar.Instance.gold);
			for (int i = 0; i < 5; i++)
			{
				GameFixture.Do ("click DonateGem");
				screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			}
			Assert.Contains ("PopupGuildUpgrade(Clone)/guildLevelLabel: \"2/5\"", screen);
			Assert.Contains ("PopupGuildUpgrade(Clone)/guildExpLabel: \"6/4,000 (0%)\"", screen);
			// The five gem donations spend all 1,500 gems and take the guild to level 2.
			Assert.Equal (0, (int)Avatar.Instance.gem);
			for (int i = 0; i < 3; i++)
			{
				GameFixture.Do ("click DonateGold");
				screen = GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			}
			Assert.Contains ("SystemMessageUI(Clone)/textLabel: \"You cannot donate more today.\"", screen);
			// Of the three clicks the last is refused, so the two accepted ones take 25,000 in
			// all: 49,000 → 24,000.
			Assert.Equal (24000, (int)Avatar.Instance.gold);
			GameFixture.Do ("click PopupGuildUpgrade(Clone)/CloseButton");
			// Closing the popup refreshes the member list; the wait is for the new donation total
			// to show.
			screen = GameFixture.RunUntilShown ("memberTable/Member0/donateLabel: \"Donation points : 1,018\"");
			Assert.Contains ("guildSlot/guildLevelLabel: \"Lv.2\"", screen);
		}

		[Fact]
		public void TheMasterChangesTheMarkAndTheJoinSettings ()
		{
			NewPlayerWithGuildHall ("Union", 1000);
			CreateGuild ("Owls");
			GameFixture.Do ("click guildObj/GuildMark");
			GameFixture.Do ("click Mark3");
			string screen = GameFixture.Do ("click Bg2");
			Assert.Contains ("PopupGuildMark(Clone)/markSelectLabel: \"Mark 3\"", screen);
			Assert.Contains ("PopupGuildMark(Clone)/bgSelectLabel: \"Background 2\"", screen);
			GameFixture.Do ("click Apply");
			GameFixture.Do ("click guildObj/Setting");
			GameFixture.Do ("click joinRoleToggle");
			// The guild is created needing approval and with limit index 0; the toggle makes
			// joining instant and the right arrow moves the limit to index 1.
			GameFixture.Do ("click PopupGuildSetting(Clone)/JoinLimit_Right");
			screen = GameFixture.Do ("click PopupGuildSetting(Clone)/Setting");
			Assert.Contains ("guildSlot/guildJoinRoleLabel: \"Join at once\"", screen);
			Assert.Contains ("guildSlot/guildJoinLimitLabel: \"100 and over\"", screen);
			// The mark chosen as Mark 3 on Background 2 is checked as the same stored value on the
			// guild and on the master's avatar.
			lock (GameFixture.Server.State)
			{
				PM_Guild guild = GameFixture.Server.State.guilds.Single ();
				Assert.Equal (23, guild.mark);
				Assert.True (guild.joinRoleInstant);
				Assert.Equal (1, guild.joinLimitIndex);
				Assert.Equal (23, Account ().avatar.guildMark);
			}
		}

		[Fact]
		public void ACreatedGuildsNameMustBeGivenAndFree ()
		{
			NewPlayerWithGuildHall ("Union", 1000);
			CreateGuild ("Wolves");

			NewPlayerWithGuildHall ("Lucia", 1000, sameServer: true);
			OpenGuild ();
			GameFixture.Do ("click Tab2");
			string screen = GameFixture.Do ("click createObj/Create");
			// An empty name is refused with the length rule before any name check.
			Assert.Contains ("createObj/statusLabel: \"Use 2 to 12 characters.\"", screen);
			GameFixture.Do ("type createObj/guildNameInput wolves");
			// "wolves" is refused as taken by "Wolves", so case does not make a name free; no gems
			// are spent and the player stays out of any guild.
			screen = GameFixture.Do ("click createObj/Create");
			Assert.Contains ("createObj/statusLabel: \"This name is taken.\"", screen);
			Assert.Equal (1000, (int)Avatar.Instance.gem);
			Assert.Equal (eGuildJoinState.Out, Avatar.Instance.guildJoinState);
		}

		/// <summary> Creates a guild from the guild hall's Create tab (approval needed, no trophy limit) and opens it. </summary>
		static string CreateGuild (string name)
		{
			OpenGuild ();
			GameFixture.Do ("click Tab2");
			GameFixture.Do ("type createObj/guildNameInput " + name);
			GameFixture.Do ("click createObj/Create");
			// The text has no closing quote, so it matches a message that begins this way whatever
			// follows.
			GameFixture.RunUntilShown ("PopupMessageBox(Clone)/messageLabel: \"Guild created.");
			GameFixture.Do ("click PopupMessageBox(Clone)/okButton");
			return GameFixture.RunUntilShown ("guildSlot/guildNameLabel: \"" + name + "\"");
		}

		// ------------------------------------------------------------------ two devices on one server

		/// <summary>
		/// A new player on a new server, or on a new device on the running one, given (on the server) a guild hall, gems and gold,
		/// then back in the town; returns its device.
		/// </summary>
		static string NewPlayerWithGuildHall (string race, int gems, int gold = 1000, bool sameServer = false)
		{
			GameFixture.EnterTownAsNewPlayer (race, sameServer);
			// The data folder is the device; Play and UseDevice later return to this player by it.
			string device = Environment.GetEnvironmentVariable ("GAME_DATA_DIR");
			// No Save or Restart is needed, unlike the arena setup, because Play reconnects to the
			// same running server, which reads the edited state in memory.
			lock (GameFixture.Server.State)
			{
				GameServer.Account account = Account ();
				account.avatar.gem = gems;
				account.avatar.gold = gold;
				account.buildings.Add (new PM_Building { uid = GameFixture.Server.State.NewId ("b"), dataId = "GuildHall", level = 1, x = 10, z = 10, updateTime = DateTime.UtcNow });
			}
			Play (device);
			return device;
		}

		/// <summary> The player of that device enters the town (again), and the camera settles (taps on the town wait for it). </summary>
		static void Play (string device)
		{
			GameFixture.UseDevice (device);
			GameFixture.RunUntilInTown ();
			GameFixture.Do ("wait 3");
		}

		static GameServer.Account Account ()
		{
			// Finds the account by the identity of the device now in play, so after Play it gives
			// the other player's account.
			return GameFixture.Server.State.ByIdentity (GameSetting.Instance.identityId);
		}

		/// <summary> Taps the guild hall and its Guild command. </summary>
		static string OpenGuild ()
		{
			// First throws if the town has no GuildHall, which NewPlayerWithGuildHall adds.
			Building hall = Ground.Instance.Buildings.First (b => b.dataId == "GuildHall");
			Vector3 p = RtsCamera.Instance.cachedCamera.WorldToScreenPoint (hall.transform.position);
			// The invariant culture keeps a '.' decimal point in the coordinates whatever the
			// machine's locale.
			GameFixture.Do (string.Format (System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y));
			GameFixture.Do ("click Guild/button");
			return GameFixture.RunUntilShown ("GuildUI(Clone)");
		}
	}
}
