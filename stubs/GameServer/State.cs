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
		/// <summary> Raids on this player, newest last; raidTime is the ISO time it was recorded. </summary>
		public List<PM_RaidReport> raidReports = new List<PM_RaidReport> ();
	}

	public class State
	{
		public List<Account> accounts = new List<Account> ();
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
