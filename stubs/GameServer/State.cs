// The game server stand-in's state: the accounts and their players, in the game's own packet classes, saved as JSON to the
// state file after each change and loaded at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TalvoVia;

namespace GameServer
{
	/// <summary> One identity: its session tokens and, once created, its player. </summary>
	public class Account
	{
		public string identityId;
		/// <summary> The session of the last login (request header auth1, SignalR clientId) and its token (auth2). </summary>
		public string auth1;
		public string auth2;
		public DateTime lastLogin;
		/// <summary> Null until PlayerCreate. </summary>
		public PM_Avatar avatar;
		public List<PM_Building> buildings = new List<PM_Building> ();
		public List<PM_Hero> heroes = new List<PM_Hero> ();
		public List<string> lockHeroIds = new List<string> ();
		public List<PM_Item> items = new List<PM_Item> ();
		public List<PM_Mail> mails = new List<PM_Mail> ();
		public List<PM_Quest> quests = new List<PM_Quest> ();
		/// <summary> The time each fallen hero is up again, by hero uid (Api.Town.cs); a hero not named is up. </summary>
		public Dictionary<string, DateTime> heroRevivalTimes = new Dictionary<string, DateTime> ();
		/// <summary> The UTC day that the daily quests' progress counts for; a new day starts them again. </summary>
		public DateTime questDay;
		/// <summary> Arena points: the score of the Arena ranking. </summary>
		public int arenaPoint;
		/// <summary> The arena's daily challenges, offered opponents, tier rewards and layout (Api.Arena.cs). </summary>
		public ArenaState arena = new ArenaState ();
		/// <summary> The tomb raid and its shop, null until first asked for; tombDay is the UTC day its entries count for. </summary>
		public PM_TombRaid tombRaid;
		public DateTime tombDay;
		/// <summary> Per shop item: the time its free purchases count from (one more each freeChargeTime, up to freeMax). </summary>
		public Dictionary<string, DateTime> freePurchaseTimes = new Dictionary<string, DateTime> ();
		/// <summary> The level of each magic of the magic table, in table order; null until first asked. </summary>
		public int[] magicLevels;
		/// <summary> Raids on this player, newest last; raidTime is the ISO time it was recorded. </summary>
		public List<PM_RaidReport> raidReports = new List<PM_RaidReport> ();
		/// <summary> The guild the player last asked to join and when (kept once answered, till withdrawn); the day of its last donation. </summary>
		public string guildApplied;
		public DateTime guildAppliedTime;
		public DateTime guildDonateTime;
		/// <summary> Whether the welcome mail was sent (at the first mail list). </summary>
		public bool welcomeMailSent;
		/// <summary> Raids this player made, newest last, each with its report. </summary>
		public List<PM_RaidReport> attackReports = new List<PM_RaidReport> ();
		/// <summary> The raid being fought (from its request to its finish), and the raids fought, kept for their replays. </summary>
		public Raid raid;
		public List<Raid> raids = new List<Raid> ();
		/// <summary> The ranking raid opponents last offered, and the day and count of ranking raids fought. </summary>
		public List<PM_RaidPlayer> rankingOpponents = new List<PM_RaidPlayer> ();
		public DateTime rankingDay;
		public int rankingChallenges;
		/// <summary> The best stars of each campaign stage, by its index in the campaign table. </summary>
		public List<int> campaignStars = new List<int> ();
		/// <summary> The best stars of each defence stage, by its index in the defence table. </summary>
		public List<int> defenceStars = new List<int> ();
		/// <summary> The throne battle being fought, and the day and count of throne challenges (Api.Modes.cs). </summary>
		public ThroneFight throneFight;
		public DateTime throneDay;
		public int throneChallenges;
	}

	public class State
	{
		public List<Account> accounts = new List<Account> ();
		/// <summary> Every player's guilds, with their members and applicants. </summary>
		public List<PM_Guild> guilds = new List<PM_Guild> ();
		/// <summary> Whether the defence season is closed (no defence can be entered), and the thrones by their index in the throne table. </summary>
		public bool defenceClosed;
		public List<Throne> thrones = new List<Throne> ();
		/// <summary> The last number handed out in an id. </summary>
		public long lastId;

		[JsonIgnore] string mFile;

		public static State Load (string file)
		{
			State state = File.Exists (file) ? JsonConvert.DeserializeObject<State> (File.ReadAllText (file), PacketUtil.json_ops) : null;
			state = state ?? new State ();
			state.mFile = file;
			return state;
		}

		/// <summary> Writes the state file (through a temporary file, so a stop never leaves half a file). </summary>
		public void Save ()
		{
			if (string.IsNullOrEmpty (mFile)) return;
			string dir = Path.GetDirectoryName (Path.GetFullPath (mFile));
			Directory.CreateDirectory (dir);
			string temp = mFile + ".tmp";
			File.WriteAllText (temp, JsonConvert.SerializeObject (this, Formatting.Indented, PacketUtil.json_ops));
			File.Move (temp, mFile, true);
		}

		/// <summary> A new id: prefix and a number never used before. </summary>
		public string NewId (string prefix) { return prefix + (++lastId); }

		public Account ByIdentity (string identityId) { return accounts.FirstOrDefault (a => a.identityId == identityId); }
		public Account BySession (string auth1) { return auth1 == null ? null : accounts.FirstOrDefault (a => a.auth1 == auth1); }
	}
}
