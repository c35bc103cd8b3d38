// Stand-in for the engine's player loop: life cycle, coroutines, Invoke, destroy and game time, run headless by a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary> The frame loop that the start program (or a test) drives. </summary>
	public static class Engine
	{
		/// <summary> Game time that one frame advances. </summary>
		public static float FrameStep = 0.05f;
		/// <summary> Frames run no faster than the wall clock, as on a device; a test may run them unpaced. </summary>
		public static bool Paced = true;
		static readonly System.Diagnostics.Stopwatch sClock = System.Diagnostics.Stopwatch.StartNew ();
		static double sNextFrame;
		internal static bool creatingAsset;
		static readonly List<GameObject> sRoots = new List<GameObject> ();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour> ();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine> ();
		static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry> ();
		static readonly List<KeyValuePair<float, Action>> sScheduled = new List<KeyValuePair<float, Action>> ();
		static readonly HashSet<Object> sToDestroy = new HashSet<Object> ();
		static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo> ();
		internal static Thread mainThread;

		class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }

		/// <summary> Ends every object and starts an empty world with time at zero. </summary>
		public static void Reset ()
		{
			foreach (GameObject go in sRoots.ToArray ()) DestroyNow (go);
			sRoots.Clear (); sBehaviours.Clear (); sCoroutines.Clear (); sInvokes.Clear (); sScheduled.Clear (); sToDestroy.Clear ();
			MainThread.Clear ();
			Resources.Clear ();
			// Random is seeded with 0 on every reset, so each run draws the same numbers; Unity
			// instead seeds it from an arbitrary value at startup.
			Random.InitState (0);
			Time.Reset ();
			Input.Reset ();
			mainThread = Thread.CurrentThread;
			SceneManagement.SceneManager.Reset ();
			PlayerPrefs.Load ();
		}

		internal static void AddRoot (GameObject go) { if (!go.isAsset && !sRoots.Contains (go)) sRoots.Add (go); }
		internal static void RemoveRoot (GameObject go) { sRoots.Remove (go); }
		internal static IEnumerable<GameObject> Roots () { return sRoots.Where (r => !r.destroyed).ToArray (); }
		internal static IEnumerable<GameObject> AllLiveObjects ()
		{
			var list = new List<GameObject> ();
			foreach (GameObject r in sRoots.ToArray ()) Walk (r.transform, list);
			return list;
		}
		static void Walk (Transform t, List<GameObject> list)
		{
			if (t.gameObject.destroyed) return;
			list.Add (t.gameObject);
			foreach (Transform c in t.children) Walk (c, list);
		}

		internal static void SetAsset (GameObject go, bool asset)
		{
			go.isAsset = asset;
			if (asset) sRoots.Remove (go);
			foreach (Transform c in go.transform.children) SetAsset (c.gameObject, asset);
		}

		// ---- life cycle ----
		internal static MethodInfo FindMethod (Type type, string name)
		{
			string key = type.FullName + ":" + name;
			if (sMethods.TryGetValue (key, out MethodInfo m)) return m;
			for (Type t = type; t != null && t != typeof (MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where (x => x.Name == name && x.GetParameters ().Length <= 1 && !x.IsGenericMethodDefinition)
					.OrderBy (x => x.GetParameters ().Length).FirstOrDefault ();
			sMethods[key] = m;
			return m;
		}

		internal static object Call (MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = FindMethod (mb.GetType (), name);
			if (m == null) return null;
			try
			{
				return m.Invoke (mb, m.GetParameters ().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e) { Debug.LogException (e.InnerException ?? e); }
			return null;
		}

		internal static bool CallMessage (MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod (mb.GetType (), name);
			if (m == null) return false;
			try
			{
				object r = m.Invoke (mb, m.GetParameters ().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e && mb.gameObject.activeInHierarchy) StartCoroutine (mb, e);
			}
			catch (TargetInvocationException e) { Debug.LogException (e.InnerException ?? e); }
			return true;
		}

		/// <summary> Awake then OnEnable, as the engine does when a component becomes live. </summary>
		internal static void Awaken (Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			sBehaviours.Add (mb);
			Call (mb, "Awake");
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.enabledCalled = true; Call (mb, "OnEnable"); }
		}

		internal static void OnActivation (GameObject go, bool live)
		{
			var list = new List<Component> ();
			Gather (go, list);
			foreach (Component c in list)
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (live)
				{
					if (!mb.awoken) Awaken (mb);
					else if (mb.enabled && mb.gameObject.activeInHierarchy) Call (mb, "OnEnable");
				}
				else if (mb.awoken && mb.enabled)
				{
					StopCoroutines (mb, x => true);
					Call (mb, "OnDisable");
				}
			}
		}
		static void Gather (GameObject go, List<Component> list)
		{
			if (go.destroyed) return;
			list.AddRange (go.components);
			foreach (Transform c in go.transform.children.ToArray ())
				if (c.gameObject.activeSelf) Gather (c.gameObject, list);
		}

		// ---- destroy ----
		internal static void MarkDestroy (Object obj) { sToDestroy.Add (obj); }
		internal static void DestroyNow (Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform c in go.transform.children.ToArray ()) DestroyNow (c.gameObject);
				bool live = go.activeInHierarchy;
				foreach (Component c in go.components.ToArray ()) EndComponent (c, live);
				go.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove (go.transform);
				sRoots.Remove (go);
			}
			else if (obj is Transform tr) DestroyNow (tr.gameObject);
			else if (obj is Component comp)
			{
				EndComponent (comp, comp.gameObject != null && comp.gameObject.activeInHierarchy);
				comp.gameObject?.components.Remove (comp);
			}
			else obj.destroyed = true;
		}
		static void EndComponent (Component c, bool live)
		{
			if (c is MonoBehaviour mb && mb.awoken)
			{
				if (live && mb.enabled) Call (mb, "OnDisable");
				StopCoroutines (mb, x => true);
				CancelInvoke (mb, null);
				Call (mb, "OnDestroy");
				sBehaviours.Remove (mb);
			}
			c.destroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine (MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine (owner, routine);
			sCoroutines.Add (co);
			co.Step ();
			return co;
		}
		internal static void StopCoroutines (MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in sCoroutines.ToArray ())
				if (c.owner == owner && which (c)) { c.done = true; sCoroutines.Remove (c); }
		}

		// ---- Invoke ----
		internal static void AddInvoke (MonoBehaviour mb, string method, float time, float repeat)
		{ sInvokes.Add (new InvokeEntry { owner = mb, method = method, at = Time.time + time, repeat = repeat }); }
		internal static void CancelInvoke (MonoBehaviour mb, string method) { sInvokes.RemoveAll (e => e.owner == mb && (method == null || e.method == method)); }
		internal static void Schedule (float at, Action action) { sScheduled.Add (new KeyValuePair<float, Action> (at, action)); }

		// ---- the frame ----
		/// <summary> Runs one frame: posted work, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destroys. </summary>
		public static void Step ()
		{
			if (mainThread == null) mainThread = Thread.CurrentThread;
			MainThread.WaitForPending ();
			if (Paced)
			{
				double early = sNextFrame - sClock.Elapsed.TotalSeconds;
				if (early > 0) Thread.Sleep (TimeSpan.FromSeconds (early));
				sNextFrame = Math.Max (sNextFrame, sClock.Elapsed.TotalSeconds) + FrameStep;
			}
			Time.Advance (FrameStep);
			SceneManagement.SceneManager.ProcessPending ();
			MainThread.RunPosted ();
			RunStarts ();
			// FixedUpdate runs exactly once per frame here, on the same FrameStep as Update,
			// whereas Unity runs it zero or more times per frame, as many fixed timesteps as fit
			// into the time that passed.
			ForEachLive (mb => Call (mb, "FixedUpdate"), "FixedUpdate");
			// Coroutines waiting on the fixed step therefore also resume exactly once per frame,
			// unlike Unity, where they follow the fixed-step count of that frame.
			ResumeCoroutines (Coroutine.Wait.FixedUpdate);
			ForEachLive (mb => Call (mb, "Update"), "Update");
			ResumeCoroutines (Coroutine.Wait.Frame);
			RunInvokes ();
			Animator.Tick (Time.deltaTime);
			ForEachLive (mb => Call (mb, "LateUpdate"), "LateUpdate");
			ResumeCoroutines (Coroutine.Wait.EndOfFrame);
			FlushDestroy ();
			Input.EndFrame ();
		}

		/// <summary> Lets that much game time pass. </summary>
		public static void Run (float seconds)
		{
			int frames = Mathf.Max (1, Mathf.RoundToInt (seconds / FrameStep));
			for (int i = 0; i < frames; i++) Step ();
		}

		static void RunStarts ()
		{
			for (int guard = 0; guard < 10; guard++)
			{
				var pending = Ordered ().Where (mb => !mb.started && mb.awoken && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy).ToArray ();
				if (pending.Length == 0) return;
				foreach (MonoBehaviour mb in pending)
				{
					if (mb.started || mb.destroyed) continue;
					mb.started = true;
					object r = Call (mb, "Start");
					if (r is IEnumerator e && mb.gameObject.activeInHierarchy) StartCoroutine (mb, e);
				}
			}
		}

		/// <summary> A class's place in the update order, from the game's ScriptExecutionOrder attribute (lower runs earlier). </summary>
		static int OrderOf (Type type)
		{
			if (sOrders.TryGetValue (type, out int order)) return order;
			object attr = type.GetCustomAttributes (false).FirstOrDefault (a => a.GetType ().Name == "ScriptExecutionOrderAttribute");
			FieldInfo f = attr?.GetType ().GetField ("order");
			order = f != null ? Convert.ToInt32 (f.GetValue (attr)) : 0;
			sOrders[type] = order;
			return order;
		}
		static readonly Dictionary<Type, int> sOrders = new Dictionary<Type, int> ();
		static MonoBehaviour[] Ordered () { return sBehaviours.OrderBy (mb => OrderOf (mb.GetType ())).ToArray (); }

		static void ForEachLive (Action<MonoBehaviour> action, string method)
		{
			foreach (MonoBehaviour mb in Ordered ())
				if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && FindMethod (mb.GetType (), method) != null)
					action (mb);
		}

		static void ResumeCoroutines (Coroutine.Wait kind)
		{
			foreach (Coroutine c in sCoroutines.ToArray ())
			{
				if (c.done) { sCoroutines.Remove (c); continue; }
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; sCoroutines.Remove (c); continue; }
				if (c.Ready (kind)) c.Step ();
				if (c.done) sCoroutines.Remove (c);
			}
		}

		static void RunInvokes ()
		{
			foreach (InvokeEntry e in sInvokes.ToArray ())
			{
				if (e.at > Time.time || !sInvokes.Contains (e)) continue;
				if (e.owner.destroyed) { sInvokes.Remove (e); continue; }
				if (e.repeat > 0f) e.at += e.repeat; else sInvokes.Remove (e);
				if (e.owner.gameObject.activeInHierarchy) Call (e.owner, e.method);
			}
			foreach (var s in sScheduled.ToArray ())
				if (s.Key <= Time.time) { sScheduled.Remove (s); s.Value (); }
		}

		static void FlushDestroy ()
		{
			foreach (Object o in sToDestroy.ToArray ()) DestroyNow (o);
			sToDestroy.Clear ();
		}
	}

	/// <summary> Work handed to the frame loop from other threads (network callbacks), run on the loop's thread. </summary>
	public static class MainThread
	{
		static readonly Queue<Action> sQueue = new Queue<Action> ();
		static int sPending;
		/// <summary> Longest real time that a frame waits for outstanding network work. </summary>
		public static int MaxWaitMs = 15000;

		public static void Post (Action action) { lock (sQueue) sQueue.Enqueue (action); }
		/// <summary> Marks work (an HTTP request) whose answer the game waits for: the loop does not advance game time past it. </summary>
		public static void BeginWork () { Interlocked.Increment (ref sPending); }
		public static void EndWork (Action action) { lock (sQueue) { sQueue.Enqueue (action); Interlocked.Decrement (ref sPending); } }
		internal static void Clear () { lock (sQueue) sQueue.Clear (); sPending = 0; }
		internal static void WaitForPending ()
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (Volatile.Read (ref sPending) > 0 && sw.ElapsedMilliseconds < MaxWaitMs) Thread.Sleep (2);
		}
		/// <summary> Runs the work posted before this frame; work posted while it runs waits for the next frame. </summary>
		internal static void RunPosted ()
		{
			int count;
			lock (sQueue) count = sQueue.Count;
			for (int i = 0; i < count; i++)
			{
				Action a;
				lock (sQueue) a = sQueue.Dequeue ();
				try { a (); } catch (Exception e) { Debug.LogException (e); }
			}
		}
	}
}
