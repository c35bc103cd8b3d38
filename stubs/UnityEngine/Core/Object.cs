// Stand-in for the engine's Object, GameObject, Component, Behaviour and MonoBehaviour: headless, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int sNextId = 1;
		readonly int mId = sNextId++;
		string mName;
		internal bool destroyed;

		public virtual string name { get { return mName; } set { mName = value; } }
		public override int GetHashCode () { return mId; }
		public override bool Equals (object other) { return ReferenceEquals (this, other); }
		public override string ToString () { return name + " (" + GetType ().Name + ")"; }

		static bool IsNull (Object o) { return ReferenceEquals (o, null) || o.destroyed; }
		public static implicit operator bool (Object o) { return !IsNull (o); }
		public static bool operator == (Object a, Object b)
		{
			if (IsNull (a) || IsNull (b)) return IsNull (a) && IsNull (b);
			return ReferenceEquals (a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }

		public static T Instantiate<T> (T original) where T : Object { return (T)Cloner.Clone (original, null, false, null, null); }
		public static T Instantiate<T> (T original, Transform parent) where T : Object { return Instantiate (original, parent, false); }
		public static T Instantiate<T> (T original, Transform parent, bool worldPositionStays) where T : Object
		{ return (T)Cloner.Clone (original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{ return (T)Cloner.Clone (original, null, false, position, rotation); }

		public static void Destroy (Object obj) { Destroy (obj, 0f); }
		public static void Destroy (Object obj, float t)
		{
			if (IsNull (obj)) return;
			if (t > 0f) Engine.Schedule (Time.time + t, () => Destroy (obj));
			else Engine.MarkDestroy (obj);
		}
		public static void DestroyImmediate (Object obj) { DestroyImmediate (obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored and assets are destroyed like any other object, while
		/// Unity refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate (Object obj, bool allowDestroyingAssets) { if (!IsNull (obj)) Engine.DestroyNow (obj); }
		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.persistent = true;
		}
		public static T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType (typeof (T)); }
		public static Object FindObjectOfType (Type type) { return FindObjectsOfType (type).FirstOrDefault (); }
		public static T[] FindObjectsOfType<T> () where T : Object { return FindObjectsOfType (typeof (T)).Cast<T> ().ToArray (); }
		public static Object[] FindObjectsOfType (Type type)
		{
			var list = new List<Object> ();
			foreach (GameObject go in Engine.AllLiveObjects ())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom (typeof (GameObject))) list.Add (go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType (c)) list.Add (c);
			}
			return list.ToArray ();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component> ();
		internal bool activeSelfFlag = true;
		internal bool persistent;
		/// <summary> An asset (a prefab or a placeholder loaded from Resources or a bundle): not live, no life cycle. </summary>
		internal bool isAsset;
		/// <summary> A blank placeholder for missing art: gives any component that code asks of it. </summary>
		internal bool isPlaceholder;
		internal Scene sceneRef;
		Transform mTransform;
		public int layer;
		string mTag = "Untagged";
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get { return mTag; } set { mTag = value; } }

		public GameObject () : this ("New Game Object") { }
		public GameObject (string name) : this (name, null) { }
		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			// Objects built while Engine.creatingAsset is set become assets: they join no scene
			// and no root list, so they get no life cycle until cloned.
			isAsset = Engine.creatingAsset;
			mTransform = new Transform ();
			mTransform.gameObject = this;
			this.components.Add (mTransform);
			if (!isAsset) { sceneRef = SceneManager.GetActiveScene (); Engine.AddRoot (this); }
			if (components != null) foreach (Type t in components) AddComponent (t);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset) return false;
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.gameObject.activeSelfFlag) return false;
				return true;
			}
		}

		public void SetActive (bool value)
		{
			if (activeSelfFlag == value) return;
			bool wasLive = activeInHierarchy;
			activeSelfFlag = value;
			bool isLive = activeInHierarchy;
			if (wasLive != isLive) Engine.OnActivation (this, isLive);
		}

		public bool CompareTag (string t) { return mTag == t; }

		public T AddComponent<T> () where T : Component { return (T)AddComponent (typeof (T)); }
		public Component AddComponent (Type type)
		{
			if (type == typeof (Transform)) return transform;
			var c = (Component)Activator.CreateInstance (type, true);
			c.gameObject = this;
			components.Add (c);
			foreach (var req in type.GetCustomAttributes<RequireComponent> (true))
				foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && GetComponent (rt) == null && !rt.IsAbstract) AddComponent (rt);
			if (isPlaceholder) Placeholders.Fill (c);
			if (activeInHierarchy) Engine.Awaken (c);
			return c;
		}

		public T GetComponent<T> () { return (T)(object)GetComponent (typeof (T)); }
		public Component GetComponent (Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType (c)) return c;
			// A placeholder object never answers null: a missing concrete component is created on
			// demand, which Unity never does for GetComponent.
			if (isPlaceholder && typeof (Component).IsAssignableFrom (type) && !type.IsAbstract) return AddComponent (type);
			return null;
		}
		public T[] GetComponents<T> () { return components.Where (c => !c.destroyed && c is T).Cast<T> ().ToArray (); }
		public T GetComponentInChildren<T> () { return GetComponentInChildren<T> (false); }
		public T GetComponentInChildren<T> (bool includeInactive)
		{
			T found = GetComponentsInChildren<T> (includeInactive).FirstOrDefault ();
			return found != null || !isPlaceholder ? found : GetComponent<T> ();
		}
		public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T> (false); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return GetComponentsInChildren (typeof (T), includeInactive).Cast<T> ().ToArray (); }
		public Component[] GetComponentsInChildren (Type type, bool includeInactive = false)
		{
			var list = new List<Component> ();
			Collect (this, type, includeInactive, list);
			return list.ToArray ();
		}
		static void Collect (GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeSelfFlag) return;
			foreach (Component c in go.components)
				if (!c.destroyed && type.IsInstanceOfType (c)) list.Add (c);
			foreach (Transform child in go.transform.children.ToArray ())
				Collect (child.gameObject, type, includeInactive, list);
		}
		public T GetComponentInParent<T> () { return (T)(object)GetComponentInParent (typeof (T)); }
		public Component GetComponentInParent (Type type)
		{
			// Inactive objects in the parent chain are searched too, while Unity's
			// GetComponentInParent skips inactive objects by default.
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.components.FirstOrDefault (x => !x.destroyed && type.IsInstanceOfType (x));
				if (c != null) return c;
			}
			return null;
		}

		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			// Messages go to every live MonoBehaviour here, even when this object is inactive,
			// whereas Unity does not send messages to inactive objects.
			bool received = false;
			foreach (Component c in components.ToArray ())
				if (c is MonoBehaviour mb && !c.destroyed) received |= Engine.CallMessage (mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError ("SendMessage " + methodName + " has no receiver on " + name);
		}

		public static GameObject Find (string name)
		{
			if (name.Contains ("/"))
			{
				string[] parts = name.TrimStart ('/').Split (new[] { '/' }, 2);
				// Any name containing a slash is read as a path from a root object, with the first
				// segment matched against live active roots and the rest resolved by
				// Transform.Find.
				GameObject root = Engine.Roots ().FirstOrDefault (r => r.name == parts[0] && r.activeInHierarchy);
				Transform t = root == null ? null : root.transform.Find (parts[1]);
				return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
			}
			return Engine.AllLiveObjects ().FirstOrDefault (g => g.name == name && g.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public Transform transform { get { return go?.transform; } }
		public override string name { get { return go?.name; } set { if (go != null) go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag (string t) { return go.CompareTag (t); }
		public T GetComponent<T> () { return go.GetComponent<T> (); }
		public T[] GetComponents<T> () { return go.GetComponents<T> (); }
		public T GetComponentInChildren<T> () { return go.GetComponentInChildren<T> (); }
		public T[] GetComponentsInChildren<T> () { return go.GetComponentsInChildren<T> (); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return go.GetComponentsInChildren<T> (includeInactive); }
		public T GetComponentInParent<T> () { return go.GetComponentInParent<T> (); }
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && mb.awoken)
					Engine.Call (mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enabledCalled;

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError ("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine (this, routine);
		}
		public void StopCoroutine (IEnumerator routine) { Engine.StopCoroutines (this, c => c.Holds (routine)); }
		public void StopCoroutine (Coroutine routine) { Engine.StopCoroutines (this, c => c == routine); }
		public void StopAllCoroutines () { Engine.StopCoroutines (this, c => true); }

		/// <summary>
		/// Invoke only schedules a single call; the entry is placed at Time.time plus the delay,
		/// and -1 as repeat makes RunInvokes drop it after firing.
		/// </summary>
		public void Invoke (string methodName, float time) { Engine.AddInvoke (this, methodName, time, -1f); }
	}
}
