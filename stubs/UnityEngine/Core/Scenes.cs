// Stand-in for the engine's scene management: scenes are not written; a registry (filled by the start program) builds each
// scene's root objects by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool mDone;
		public bool isDone { get { return mDone; } }
		/// <summary>
		/// Only 0 or 1 here, unlike Unity, which reports progress while a scene loads.
		/// </summary>
		public float progress { get { return mDone ? 1f : 0f; } }
		public event Action<AsyncOperation> completed;
		internal void Complete () { mDone = true; completed?.Invoke (this); }
		internal static AsyncOperation Done () { var op = new AsyncOperation (); op.Complete (); return op; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		internal SceneManager.Loaded Data { get { return SceneManager.Find (handle); } }
		public string name { get { return Data?.name; } }
		public GameObject[] GetRootGameObjects ()
		{
			int h = handle;
			return Engine.Roots ().Where (g => !g.persistent && g.sceneRef.handle == h).ToArray ();
		}
		public static bool operator == (Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator != (Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals (object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode () { return handle; }
	}

	public static class SceneManager
	{
		internal class Loaded { public string name; public int handle; }

		/// <summary> Scene name to the builder of its root objects (registered by the start program). </summary>
		public static readonly Dictionary<string, Action> Registry = new Dictionary<string, Action> ();
		static readonly List<Loaded> sLoaded = new List<Loaded> ();
		static readonly List<KeyValuePair<string, AsyncOperation>> sPending = new List<KeyValuePair<string, AsyncOperation>> ();
		static readonly List<LoadSceneMode> sPendingModes = new List<LoadSceneMode> ();
		static Loaded sActive;
		static int sNextHandle = 1;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static void Reset () { sLoaded.Clear (); sPending.Clear (); sPendingModes.Clear (); sActive = null; }
		internal static Loaded Find (int handle) { return sLoaded.FirstOrDefault (l => l.handle == handle); }
		static Scene Of (Loaded l) { return new Scene { handle = l?.handle ?? 0 }; }

		public static int sceneCount { get { return sLoaded.Count; } }
		public static Scene GetActiveScene ()
		{
			if (sActive == null) { sActive = new Loaded { name = "Boot", handle = sNextHandle++ }; sLoaded.Add (sActive); }
			return Of (sActive);
		}
		public static bool SetActiveScene (Scene scene) { Loaded l = scene.Data; if (l == null) return false; sActive = l; return true; }
		public static Scene GetSceneAt (int index) { return Of (sLoaded[index]); }
		public static Scene GetSceneByName (string name) { return Of (sLoaded.FirstOrDefault (l => l.name == name)); }
		public static void MoveGameObjectToScene (GameObject go, Scene scene) { go.transform.root.gameObject.sceneRef = scene; }

		/// <summary> Loads the scene at the start of the next frame, as the engine does. </summary>
		public static void LoadScene (string sceneName) { LoadScene (sceneName, LoadSceneMode.Single); }
		public static void LoadScene (string sceneName, LoadSceneMode mode) { Queue (sceneName, mode); }
		public static AsyncOperation LoadSceneAsync (string sceneName) { return Queue (sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync (string sceneName, LoadSceneMode mode) { return Queue (sceneName, mode); }
		static AsyncOperation Queue (string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation ();
			sPending.Add (new KeyValuePair<string, AsyncOperation> (name, op));
			sPendingModes.Add (mode);
			return op;
		}
		/// <summary>
		/// Destroys the scene's roots and drops the scene at once, then returns a finished
		/// operation, unlike Unity, which unloads over later frames.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync (Scene scene)
		{
			Loaded l = scene.Data;
			if (l != null)
			{
				foreach (GameObject go in scene.GetRootGameObjects ()) Engine.DestroyNow (go);
				sLoaded.Remove (l);
				if (sActive == l) sActive = sLoaded.FirstOrDefault ();
			}
			return AsyncOperation.Done ();
		}

		internal static void ProcessPending ()
		{
			while (sPending.Count > 0)
			{
				var p = sPending[0]; LoadSceneMode mode = sPendingModes[0];
				sPending.RemoveAt (0); sPendingModes.RemoveAt (0);
				var loaded = new Loaded { name = p.Key, handle = sNextHandle++ };
				if (mode == LoadSceneMode.Single)
				{
					foreach (GameObject go in Engine.Roots ())
						if (!go.persistent) Engine.DestroyNow (go);
					sLoaded.Clear ();
				}
				sLoaded.Add (loaded);
				Loaded previous = sActive;
				sActive = loaded;
				// A name missing from the registry still loads an empty scene with a warning,
				// unlike Unity, which logs an error and loads nothing for a scene not in the
				// build.
				if (Registry.TryGetValue (p.Key, out Action build)) build ();
				else Debug.LogWarning ("Scene '" + p.Key + "' is not in the scene registry: loaded empty");
				if (mode == LoadSceneMode.Additive && previous != null && sLoaded.Contains (previous)) sActive = previous;
				p.Value.Complete ();
				sceneLoaded?.Invoke (Of (loaded), mode);
			}
		}
	}
}
