using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameStart;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary> Boots the game as the start program does, with the server stand-in on a free port and a fresh data folder. </summary>
	public static class GameFixture
	{
		public static GameServer.Host Server { get; private set; }

		/// <summary> A fresh data folder (a new device), then the server and the game. </summary>
		public static void Boot ()
		{
			string dir = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			Environment.SetEnvironmentVariable ("GAME_DATA_DIR", dir);
			Restart ();
		}

		/// <summary> Quits and starts again on the same device, as the start program does. </summary>
		public static void Restart ()
		{
			Server?.Stop ();
			FreshStatics ();
			Environment.SetEnvironmentVariable ("GAME_SERVER_PORT", "0");
			Server = GameStart.Boot.StartServer (Path.Combine (Environment.GetEnvironmentVariable ("GAME_DATA_DIR"), "GameServerState.json"));
			GameStart.Boot.Start ();
		}

		/// <summary>
		/// Another device on the running server: the game quits (its SignalR connection closed as on quitting) and starts again
		/// with that data folder, as a second start program joining the server would.
		/// </summary>
		public static void UseDevice (string dir)
		{
			TalvoVia.SignalRClient.Instance?.Close ();
			Directory.CreateDirectory (dir);
			Environment.SetEnvironmentVariable ("GAME_DATA_DIR", dir);
			FreshStatics ();
			GameStart.Boot.Start ();
		}

		static List<KeyValuePair<FieldInfo, object>> sInitial;

		/// <summary> The game and the engine start with their static state as a new process has it (taken before the first boot). </summary>
		static void FreshStatics ()
		{
			Engine.Reset ();
			Engine.Paced = false;
			if (sInitial == null)
			{
				sInitial = new List<KeyValuePair<FieldInfo, object>> ();
				foreach (Assembly asm in new[] { typeof (TalvoVia.GameMain).Assembly, typeof (Engine).Assembly })
					foreach (Type t in asm.GetTypes ())
						if (!t.IsGenericTypeDefinition && !t.IsInterface && !t.IsEnum)
							foreach (FieldInfo f in t.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
								if (!f.IsLiteral) sInitial.Add (new KeyValuePair<FieldInfo, object> (f, Items (f.GetValue (null))));
				return;
			}
			foreach (var pair in sInitial)
			{
				object now = pair.Key.GetValue (null);
				if (now is IList list && !(now is Array) && pair.Value is object[] items) { list.Clear (); foreach (object o in items) list.Add (o); }
				else if (now is IDictionary dict && pair.Value is DictionaryEntry[] entries) { dict.Clear (); foreach (DictionaryEntry e in entries) dict[e.Key] = e.Value; }
				else if (!pair.Key.IsInitOnly && !(pair.Value is object[]) && !(pair.Value is DictionaryEntry[])) pair.Key.SetValue (null, pair.Value);
			}
		}

		/// <summary> A collection's items at the time of the snapshot; any other value as it is. </summary>
		static object Items (object value)
		{
			if (value is IList list && !(value is Array)) { var a = new object[list.Count]; list.CopyTo (a, 0); return a; }
			if (value is IDictionary dict) { var a = new DictionaryEntry[dict.Count]; dict.CopyTo (a, 0); return a; }
			return value;
		}

		/// <summary> Runs a console command and returns the screen after it. </summary>
		public static string Do (string command)
		{
			string error = Program.Command (command);
			Assert.True (error == null, command + ": " + error);
			return Program.Screen ();
		}

		public static string Screen () { return Program.Screen (); }

		/// <summary> Lets game time pass until the condition holds; network answers come in real time, so it waits for them too. </summary>
		public static bool RunUntil (Func<bool> condition, float maxSeconds = 30f)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew ();
			for (float t = 0f; t < maxSeconds && clock.Elapsed.TotalSeconds < maxSeconds; t += Engine.FrameStep)
			{
				if (condition ()) return true;
				Engine.Step ();
				System.Threading.Thread.Sleep (1);
			}
			return condition ();
		}

		/// <summary> Runs until the town screen shows, its loading screen gone. </summary>
		public static string RunUntilInTown ()
		{
			Assert.True (RunUntil (() => Screen ().Contains ("TownUI(Clone)/goldLabel") && !Screen ().Contains ("LoadingUI(Clone)/")), Screen ());
			return Screen ();
		}

		/// <summary> Runs until the screen shows that text. </summary>
		public static string RunUntilShown (string text, float maxSeconds = 30f)
		{
			Assert.True (RunUntil (() => Screen ().Contains (text), maxSeconds), "not shown: " + text + "\n" + Screen ());
			return Screen ();
		}

		/// <summary> Runs until the title offers the login (the guest button). </summary>
		public static string RunUntilLoginOffered ()
		{
			Assert.True (RunUntil (() => Screen ().Contains ("/guestButton")), Screen ());
			return Screen ();
		}

		/// <summary>
		/// A new device (on a new server, or on the running one): the title's guest login, a race chosen on the player creation
		/// screen, then the town.
		/// </summary>
		public static string EnterTownAsNewPlayer (string race, bool sameServer = false)
		{
			if (sameServer) UseDevice (Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N")));
			else Boot ();
			RunUntilLoginOffered ();
			Do ("click guestButton");
			RunUntilShown ("PlayerCreationUI");
			Do ("click " + race);
			Do ("wait 3");
			Do ("click selectButton");
			Do ("click PopupMessageBoxEx(Clone)/okButton");
			return RunUntilInTown ();
		}
	}
}
