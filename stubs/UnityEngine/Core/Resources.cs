// Stand-in for the engine's Resources, TextAsset, Instantiate and blank placeholders for art: text assets come from the
// shipped Assets/Resources folder; a GameObject asset is a blank placeholder named after the asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;
		public TextAsset () : this (string.Empty) { }
		public TextAsset (string text) { mBytes = System.Text.Encoding.UTF8.GetBytes (text ?? string.Empty); }
		public TextAsset (byte[] bytes, string name) { mBytes = bytes; this.name = name; }
		public string text { get { return System.Text.Encoding.UTF8.GetString (mBytes).TrimStart ('\uFEFF'); } }
		public override string ToString () { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object> ();

		internal static void Clear () { sCache.Clear (); }
		public static T Load<T> (string path) where T : Object { return Load (path, typeof (T)) as T; }
		public static Object Load (string path) { return Load (path, typeof (Object)); }
		public static Object Load (string path, Type type)
		{
			string key = type.Name + ":" + path;
			if (sCache.TryGetValue (key, out Object cached) && cached) return cached;
			Object asset = Assets.Make (Path.Combine (Application.dataPath, "Resources"), path, type);
			if (asset != null) sCache[key] = asset;
			return asset;
		}
		/// <summary> Done at the next frame, as the engine's unload is. </summary>
		public static AsyncOperation UnloadUnusedAssets () { var op = new AsyncOperation (); MainThread.Post (op.Complete); return op; }
		public static void UnloadAsset (Object asset) { }
	}

	/// <summary> Makes the asset of a name: a text asset from a file, a blank placeholder for a GameObject, a blank object otherwise. </summary>
	public static class Assets
	{
		static readonly string[] sTextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", "" };

		/// <summary> A shipped text may name a setting as ${NAME:-default}: the environment variable's value, else the default. </summary>
		static byte[] Settings (byte[] bytes)
		{
			string text = System.Text.Encoding.UTF8.GetString (bytes);
			if (!text.Contains ("${")) return bytes;
			text = System.Text.RegularExpressions.Regex.Replace (text, @"\$\{([A-Z0-9_]+):-([^}]*)\}", m =>
			{
				string v = Environment.GetEnvironmentVariable (m.Groups[1].Value);
				return string.IsNullOrEmpty (v) ? m.Groups[2].Value : v;
			});
			return System.Text.Encoding.UTF8.GetBytes (text);
		}

		public static Object Make (string folder, string path, Type type)
		{
			if (type == typeof (TextAsset) || type == typeof (Object))
			{
				foreach (string ext in sTextExtensions)
				{
					string file = Path.Combine (folder, path + ext);
					if (File.Exists (file)) return new TextAsset (Settings (File.ReadAllBytes (file)), Path.GetFileName (path));
				}
				if (type == typeof (TextAsset)) return null;
				type = typeof (GameObject);
			}
			string name = Path.GetFileName (path);
			if (type == typeof (GameObject) || typeof (Component).IsAssignableFrom (type))
			{
				GameObject go = Placeholders.Create (name);
				return type == typeof (GameObject) ? (Object)go : go.GetComponent (type);
			}
			if (type.IsAbstract || type.GetConstructor (Type.EmptyTypes) == null) return null;
			var o = (Object)Activator.CreateInstance (type);
			o.name = name;
			return o;
		}
	}

	/// <summary> Blank placeholders for missing art and prefabs. </summary>
	public static class Placeholders
	{
		/// <summary> How many placeholders an array or list field gets ("Type.field"); set beside the scene registry. </summary>
		public static readonly Dictionary<string, int> Counts = new Dictionary<string, int> ();
		/// <summary> Called after a game component on a placeholder has its fields filled (the prefab's wiring, set by the start program). </summary>
		public static Action<Component> Filled;
		/// <summary> Called on each new placeholder asset, by its name (the parts of a prefab that no component names, set by the start program). </summary>
		public static Action<GameObject> Created;
		/// <summary> Makes the controller of a placeholder model's animator (its states, transitions and clips with their events). </summary>
		public static Func<RuntimeAnimatorController> AnimatorController;
		static int sDepth;
		static Dictionary<string, Type> sTypes;

		static Type FindComponentType (string name)
		{
			if (sTypes == null)
			{
				sTypes = new Dictionary<string, Type> ();
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies ().OrderBy (a => a == typeof (Object).Assembly ? 1 : 0))
				{
					Type[] types;
					try { types = asm.GetTypes (); } catch (ReflectionTypeLoadException e) { types = e.Types.Where (t => t != null).ToArray (); }
					foreach (Type t in types)
						if (typeof (Component).IsAssignableFrom (t) && !t.IsAbstract && !t.IsGenericTypeDefinition && !sTypes.ContainsKey (t.Name))
							sTypes[t.Name] = t;
				}
			}
			return sTypes.TryGetValue (name, out Type found) ? found : null;
		}

		/// <summary> A placeholder asset named after the asset, carrying the game's component of that name. </summary>
		public static GameObject Create (string name)
		{
			bool was = Engine.creatingAsset;
			Engine.creatingAsset = true;
			try
			{
				var go = new GameObject (name) { isPlaceholder = true };
				Type t = FindComponentType (name);
				if (t != null) go.AddComponent (t);
				Created?.Invoke (go);
				return go;
			}
			finally { Engine.creatingAsset = was; }
		}

		static bool IsGameType (Type t) { return t.Assembly != typeof (Object).Assembly; }

		/// <summary> Fills the unset serialized fields of component or GameObject type of the game's own component. </summary>
		internal static void Fill (Component c)
		{
			if (!IsGameType (c.GetType ()) || sDepth > 4) return;
			sDepth++;
			try
			{
				foreach (FieldInfo f in SerializedFields (c.GetType ()))
				{
					Type ft = f.FieldType;
					if (IsObjectType (ft))
					{
						if ((f.GetValue (c) as Object) == null) f.SetValue (c, Child (c, f.Name, ft));
					}
					else if (ft.IsArray && (IsObjectType (ft.GetElementType ()) || IsPlainSerializable (ft.GetElementType ())))
					{
						var arr = f.GetValue (c) as Array;
						if (arr != null && arr.Length > 0) continue;
						int n = CountOf (c.GetType (), f.Name);
						Type et = ft.GetElementType ();
						Array a = Array.CreateInstance (et, n);
						for (int i = 0; i < n; i++) a.SetValue (IsObjectType (et) ? Child (c, f.Name + i, et) : Plain (c, f.Name + i, et), i);
						f.SetValue (c, a);
					}
					else if (IsPlainSerializable (ft) && f.GetValue (c) == null)
						f.SetValue (c, Plain (c, f.Name, ft));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition () == typeof (List<>) && IsObjectType (ft.GetGenericArguments ()[0]))
					{
						var list = f.GetValue (c) as IList;
						if (list == null) { list = (IList)Activator.CreateInstance (ft); f.SetValue (c, list); }
						if (list.Count > 0) continue;
						int n = CountOf (c.GetType (), f.Name);
						for (int i = 0; i < n; i++) list.Add (Child (c, f.Name + i, ft.GetGenericArguments ()[0]));
					}
				}
				Filled?.Invoke (c);
			}
			finally { sDepth--; }
		}

		/// <summary> A class the engine serializes inline (not an asset): it is never null, and its object fields get placeholders. </summary>
		internal static bool IsPlainSerializable (Type t)
		{
			return t.IsClass && t.IsSerializable && !typeof (Object).IsAssignableFrom (t) && t != typeof (string) && !t.IsArray
				&& !typeof (IEnumerable).IsAssignableFrom (t) && !typeof (Delegate).IsAssignableFrom (t) && t.GetConstructor (Type.EmptyTypes) != null;
		}

		static object Plain (Component owner, string name, Type type)
		{
			object o = Activator.CreateInstance (type);
			foreach (FieldInfo f in type.GetFields (BindingFlags.Instance | BindingFlags.Public))
				if (IsObjectType (f.FieldType) && f.GetValue (o) == null) f.SetValue (o, Child (owner, name + "_" + f.Name, f.FieldType));
			return o;
		}

		static int CountOf (Type t, string field)
		{
			for (; t != null; t = t.BaseType)
				if (Counts.TryGetValue (t.Name + "." + field, out int n)) return n;
			return 0;
		}

		static bool IsObjectType (Type t) { return t == typeof (GameObject) || (typeof (Component).IsAssignableFrom (t) && (!t.IsAbstract || t == typeof (Transform))); }

		internal static IEnumerable<FieldInfo> SerializedFields (Type type)
		{
			for (Type t = type; t != null && IsGameType (t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined (typeof (SerializeField), true)))
						yield return f;
		}

		/// <summary> A blank placeholder child of the component's object, carrying a component of that type. </summary>
		public static Object Child (Component owner, string name, Type type)
		{
			var go = new GameObject (name) { isPlaceholder = true };
			go.transform.SetParent (owner.transform, false);
			if (type == typeof (GameObject)) return go;
			if (type == typeof (Transform)) return go.transform;
			return go.AddComponent (type);
		}
	}

	/// <summary> Instantiate: clones an object's hierarchy, remapping references inside it. </summary>
	static class Cloner
	{
		static readonly MethodInfo sMemberwise = typeof (object).GetMethod ("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone (Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException ("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				var copy = (Object)sMemberwise.Invoke (original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object> ();
			bool was = Engine.creatingAsset;
			Engine.creatingAsset = true;
			GameObject root;
			try { root = Build (srcRoot, map); }
			finally { Engine.creatingAsset = was; }
			foreach (var pair in map.ToArray ())
				if (pair.Key is Component sc && !(sc is Transform)) CopyFields (sc, (Component)pair.Value, map);
			root.name = srcRoot.name + "(Clone)";
			root.transform.localPosition = pos ?? srcRoot.transform.localPosition;
			root.transform.localRotation = rot ?? srcRoot.transform.localRotation;
			// Under a parent, SetParent makes the clone live (Awake, OnEnable) as it leaves the assets.
			if (parent != null)
				root.transform.SetParent (parent, worldStays);
			else
			{
				Engine.SetAsset (root, false);
				root.sceneRef = SceneManagement.SceneManager.GetActiveScene ();
				Engine.AddRoot (root);
				if (root.activeInHierarchy) Engine.OnActivation (root, true);
			}
			return map[original];
		}

		static GameObject Build (GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject (src.name) { layer = src.layer, tag = src.tag, isPlaceholder = src.isPlaceholder };
			dst.activeSelfFlag = src.activeSelfFlag;
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance (c.GetType (), true);
				nc.gameObject = dst;
				if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
				dst.components.Add (nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform.children)
				Build (child.gameObject, map).transform.SetParent (dst.transform, false);
			return dst;
		}

		static void CopyFields (Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType (); t != typeof (MonoBehaviour) && t != typeof (Behaviour) && t != typeof (Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof (Delegate).IsAssignableFrom (f.FieldType)) continue;
					object v = f.GetValue (src);
					if (v != null && !Copied (v.GetType ())) continue;
					f.SetValue (dst, Remap (v, f.FieldType, map));
				}
		}

		static bool Copied (Type t)
		{
			return t.IsValueType || t == typeof (string) || t.IsArray || typeof (Object).IsAssignableFrom (t) || t.IsSerializable
				|| (t.IsGenericType && t.GetGenericTypeDefinition () == typeof (List<>));
		}

		static object Remap (object v, Type type, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue (o, out Object m) ? m : o;
			// A delegate bound to a component inside the original is bound to the copy's counterpart. A closure that holds
			// an object is not serialized, so the copy goes without it; one that holds none (a prefab's wiring) stays.
			if (v is Delegate d)
			{
				if (d.Target is Object t) return Delegate.CreateDelegate (d.GetType (), Remap (t, null, map), d.Method);
				return d.Target != null && d.Target.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any (f => f.GetValue (d.Target) is Object) ? null : d;
			}
			if (v is Array arr && !(v is string))
			{
				Array a = Array.CreateInstance (arr.GetType ().GetElementType (), arr.Length);
				for (int i = 0; i < arr.Length; i++) a.SetValue (Remap (arr.GetValue (i), null, map), i);
				return a;
			}
			Type vt = v.GetType ();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition () == typeof (List<>))
			{
				var list = (IList)Activator.CreateInstance (vt);
				foreach (object e in (IList)v) list.Add (Remap (e, null, map));
				return list;
			}
			// A class the engine serializes inline is copied, its references remapped (each copy has its own).
			if (Placeholders.IsPlainSerializable (vt))
			{
				object copy = Activator.CreateInstance (vt);
				foreach (FieldInfo f in vt.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue (copy, Remap (f.GetValue (v), f.FieldType, map));
				return copy;
			}
			return v;
		}
	}
}
