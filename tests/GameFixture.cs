using System;
using System.IO;
using GameStart;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary> Boots the game as the start program does, with a fresh persistent data folder. </summary>
	public static class GameFixture
	{
		public static void Boot ()
		{
			string dir = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			Environment.SetEnvironmentVariable ("GAME_DATA_DIR", dir);
			GameStart.Boot.Start ();
		}

		public static string Screen () { return Program.Screen (); }
	}
}
