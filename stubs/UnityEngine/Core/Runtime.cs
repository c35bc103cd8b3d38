// Stand-in for the engine's Time, Debug, Application and PlayerPrefs: game time by a fixed step, logs to standard error,
// persistent data in the "files" folder of the app's data folder, which the GAME_DATA_DIR setting chooses (as on Android).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Game time advanced by the fixed steps, not the wall clock that Unity reports here.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedTime { get { return time; } }
		/// <summary>
		/// The setter ignores its value and the getter follows the frame step times timeScale,
		/// unlike Unity, which keeps the value that is set.
		/// </summary>
		public static float fixedDeltaTime { get { return Engine.FrameStep * timeScale; } set { } }
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }

		internal static void Reset () { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; timeScale = 1f; frameCount = 0; }
		internal static void Advance (float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
	}

	public static class Debug
	{
		/// <summary> Info and warnings are printed only when the GAME_VERBOSE setting is set; errors always, one a line. </summary>
		public static bool verbose = Environment.GetEnvironmentVariable ("GAME_VERBOSE") != null;
		public static event Action<string> onError;

		static string OneLine (object message) { return (message ?? "Null").ToString ().Replace ("\r", " ").Replace ("\n", " | "); }
		static void Info (string level, object message) { if (verbose) Console.Error.WriteLine (level + OneLine (message)); }
		public static void Log (object message) { Info ("[log] ", message); }
		public static void LogFormat (string format, params object[] args) { Log (string.Format (format, args)); }
		public static void LogWarning (object message) { Info ("[warning] ", message); }
		public static void LogWarningFormat (string format, params object[] args) { LogWarning (string.Format (format, args)); }
		public static void LogError (object message)
		{
			string line = OneLine (message);
			Console.Error.WriteLine ("[error] " + line);
			onError?.Invoke (line);
		}
		public static void LogErrorFormat (string format, params object[] args) { LogError (string.Format (format, args)); }
		public static void LogException (Exception e) { LogError (e.GetType ().Name + ": " + e.Message + " " + e.StackTrace); }
	}

	public static class Application
	{
		static string sDataPath;
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable ("GAME_DATA_DIR");
				if (string.IsNullOrEmpty (dir)) dir = Path.Combine (Directory.GetCurrentDirectory (), "PersistentData");
				dir = Path.Combine (dir, "files");
				Directory.CreateDirectory (dir);
				return dir;
			}
		}
		public static string temporaryCachePath { get { string d = Path.Combine (persistentDataPath, "cache"); Directory.CreateDirectory (d); return d; } }
		/// <summary> The shipped Assets folder: the GAME_ASSETS setting, else the nearest Assets folder above the program. </summary>
		public static string dataPath
		{
			get
			{
				if (sDataPath != null) return sDataPath;
				sDataPath = Environment.GetEnvironmentVariable ("GAME_ASSETS");
				for (string d = AppContext.BaseDirectory; string.IsNullOrEmpty (sDataPath) && d != null; d = Path.GetDirectoryName (d))
					if (Directory.Exists (Path.Combine (d, "Assets", "Resources"))) sDataPath = Path.Combine (d, "Assets");
				return sDataPath ?? "Assets";
			}
		}
		public static string version = "1.0.0";
		public static string bundleIdentifier = "com.talvovia.game";
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Fixed at Android in this stub, unlike Unity, which reports the platform it runs on.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate = -1;
		public static bool quitRequested;
		/// <summary>
		/// Never raised in this stub, unlike Unity, which raises it for each logged message; Debug
		/// here writes only to standard error.
		/// </summary>
		public static event Action<string, string, LogType> logMessageReceived;
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues = new Dictionary<string, string> ();
		static string FilePath { get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.json"); } }
		internal static void Load ()
		{
			sValues = File.Exists (FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>> (File.ReadAllText (FilePath)) : new Dictionary<string, string> ();
		}
		public static void Save () { File.WriteAllText (FilePath, JsonConvert.SerializeObject (sValues)); }
		public static string GetString (string key, string defaultValue = "") { return sValues.TryGetValue (key, out string v) ? v : defaultValue; }
		public static void SetString (string key, string value) { sValues[key] = value; }
	}
}
