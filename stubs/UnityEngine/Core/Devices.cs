// Stand-in for the engine's Animator, Camera, Input and Physics: no rendering; the console's taps reach the game
// through Input, Camera rays and ray casts against colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int shortHash, pathHash, tag;
		internal float normalized, len;
		/// <summary> A state of the controller that loops or holds (an unknown state ends with its clip). </summary>
		internal bool held;
		public int fullPathHash { get { return pathHash; } }
		public int tagHash { get { return normalized < 1f || held ? tag : 0; } }
	}

	/// <summary>
	/// Keeps parameters and the current state. A state of the controller's state machine plays its clip: the clip's events
	/// are sent to this object's scripts as its time passes them, and at its end the state goes on to its next state. Triggers
	/// and bools enter the states of the controller's transitions. Any other state lasts a fixed placeholder clip length.
	/// </summary>
	public class Animator : Behaviour
	{
		/// <summary> The length of every placeholder clip, in seconds. </summary>
		public static float ClipLength = 1f;
		readonly Dictionary<int, object> mParams = new Dictionary<int, object> ();
		AnimatorStateInfo mState;
		AnimatorState mCurrent;
		AnimationClip mClip;
		AnimatorState mPending;
		public float speed = 1f;
		RuntimeAnimatorController mController;
		/// <summary> A placeholder model's animator has the placeholder art's controller (Placeholders.AnimatorController) unless one is set. </summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get
			{
				if (mController == null && gameObject != null && gameObject.isPlaceholder && Placeholders.AnimatorController != null)
					mController = Placeholders.AnimatorController ();
				return mController;
			}
			set { mController = value; }
		}
		public AnimatorUpdateMode updateMode;
		public AnimatorCullingMode cullingMode;
		static readonly List<Animator> sAll = new List<Animator> ();
		public Animator () { sAll.Add (this); }
		internal static void Tick (float dt)
		{
			sAll.RemoveAll (a => a.destroyed);
			foreach (Animator a in sAll.ToArray ()) if (a.isActiveAndEnabled) a.Update (dt);
		}

		public static int StringToHash (string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes (name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public void Play (string stateName, int layer = -1, float normalizedTime = 0f) { Play (StringToHash (stateName), layer, normalizedTime); }
		public void Play (int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			AnimatorState known = runtimeAnimatorController?.states.Find (st => StringToHash (st.path) == stateNameHash || StringToHash (ShortName (st.path)) == stateNameHash);
			if (known != null) { Enter (known, normalizedTime); return; }
			mCurrent = null;
			mClip = null;
			mState = new AnimatorStateInfo { shortHash = stateNameHash, pathHash = stateNameHash, tag = stateNameHash, normalized = Math.Max (0f, normalizedTime), len = ClipLength };
		}

		static string ShortName (string path) { return path.Substring (path.LastIndexOf ('.') + 1); }

		void Enter (AnimatorState st, float normalizedTime = 0f)
		{
			RuntimeAnimatorController c = runtimeAnimatorController;
			mCurrent = st;
			mPending = null;
			mClip = st.clip == null ? null : c is AnimatorOverrideController o ? o[st.clip] : c.animationClips.FirstOrDefault (x => x != null && x.name == st.clip);
			mState = new AnimatorStateInfo
			{
				shortHash = StringToHash (ShortName (st.path)), pathHash = StringToHash (st.path), tag = st.tag == null ? 0 : StringToHash (st.tag),
				normalized = Math.Max (0f, normalizedTime), len = mClip != null ? mClip.length : ClipLength, held = st.next == null,
			};
		}

		/// <summary> The controller's transition on that parameter and value is taken at the next update. </summary>
		bool Transit (int id, bool value)
		{
			RuntimeAnimatorController c = runtimeAnimatorController;
			AnimatorTransition t = c?.transitions.Find (x => StringToHash (x.parameter) == id && x.value == value);
			AnimatorState st = t == null ? null : c.states.Find (x => x.path == t.state);
			if (st != null) mPending = st;
			return st != null;
		}
		public void CrossFade (int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = 0f) { Play (stateNameHash, layer, normalizedTime); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) { return mState; }
		public void SetTrigger (string name) { SetTrigger (StringToHash (name)); }
		public void SetTrigger (int id) { if (!Transit (id, true)) mParams[id] = true; }
		public void SetBool (string name, bool value) { SetBool (StringToHash (name), value); }
		public void SetBool (int id, bool value) { mParams[id] = value; Transit (id, value); }
		public void SetFloat (string name, float value) { mParams[StringToHash (name)] = value; }
		public void Stop () { mState.normalized = 1f; }
		/// <summary> Takes a pending transition, advances the current state by that much time, sends the clip's events passed and ends the clip. </summary>
		public void Update (float deltaTime)
		{
			if (mPending != null) Enter (mPending);
			if (mState.len <= 0f) return;
			float from = mState.normalized * mState.len;
			mState.normalized += deltaTime * speed / mState.len;
			float to = mState.normalized * mState.len;
			AnimatorState playing = mCurrent;
			if (mClip != null)
				foreach (AnimationEvent e in mClip.events.ToArray ())
					if (e.time >= from && e.time < to && mCurrent == playing) gameObject.SendMessage (e.functionName, e, SendMessageOptions.DontRequireReceiver);
			if (mCurrent != null && mCurrent == playing && mPending == null && mState.normalized >= 1f && mCurrent.next != null)
			{
				AnimatorState next = runtimeAnimatorController.states.Find (x => x.path == mCurrent.next);
				if (next != null) Enter (next);
			}
		}
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> sAll = new List<Camera> ();
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 1f;
		public RenderTexture targetTexture;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public Camera () { sAll.Add (this); }
		static IEnumerable<Camera> Live { get { sAll.RemoveAll (c => c.destroyed); return sAll.Where (c => c.isActiveAndEnabled); } }
		public static Camera main { get { return Live.FirstOrDefault (c => c.CompareTag ("MainCamera")); } }

		public Ray ScreenPointToRay (Vector3 p) { return ViewportPointToRay (new Vector3 (p.x / Screen.width, p.y / Screen.height, p.z)); }
		public Ray ViewportPointToRay (Vector3 v)
		{
			float x = v.x * 2f - 1f, y = v.y * 2f - 1f;
			Transform t = transform;
			if (orthographic)
				return new Ray (t.position + t.right * (x * orthographicSize * aspect) + t.up * (y * orthographicSize), t.forward);
			float tan = Mathf.Tan (fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = t.rotation * new Vector3 (x * tan * aspect, y * tan, 1f);
			return new Ray (t.position, dir.normalized);
		}
		public Vector3 ScreenToWorldPoint (Vector3 p)
		{
			Ray r = ScreenPointToRay (p);
			return r.origin + r.direction * p.z;
		}
		public Vector3 ViewportToWorldPoint (Vector3 v) { return ScreenToWorldPoint (new Vector3 (v.x * Screen.width, v.y * Screen.height, v.z)); }
		public Vector3 WorldToViewportPoint (Vector3 w)
		{
			Vector3 local = Quaternion.Inverse (transform.rotation) * (w - transform.position);
			if (orthographic) return new Vector3 ((local.x / (orthographicSize * aspect) + 1f) / 2f, (local.y / orthographicSize + 1f) / 2f, local.z);
			float tan = Mathf.Tan (fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = Mathf.Approximately (local.z, 0f) ? 1e-5f : local.z;
			return new Vector3 ((local.x / (z * tan * aspect) + 1f) / 2f, (local.y / (z * tan) + 1f) / 2f, local.z);
		}
		public Vector3 WorldToScreenPoint (Vector3 w)
		{
			Vector3 v = WorldToViewportPoint (w);
			return new Vector3 (v.x * Screen.width, v.y * Screen.height, v.z);
		}
	}

	/// <summary> The player's hands: the console sets the pointer and keys; a press lasts until released. </summary>
	public static class Input
	{
		static Vector3 sMouse;
		static bool sHeld, sDown, sUp;
		static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode> (), sKeysDown = new HashSet<KeyCode> ();
		public static Vector3 mousePosition { get { return sMouse; } }
		public static readonly LocationService location = new LocationService ();
		public static bool GetMouseButton (int button) { return button == 0 && sHeld; }
		public static bool GetMouseButtonDown (int button) { return button == 0 && sDown; }
		public static bool GetMouseButtonUp (int button) { return button == 0 && sUp; }
		public static bool GetKey (KeyCode key) { return sKeys.Contains (key); }
		public static bool GetKeyDown (KeyCode key) { return sKeysDown.Contains (key); }

		internal static void Reset () { sHeld = sDown = sUp = false; sKeys.Clear (); sKeysDown.Clear (); }
		/// <summary> Moves the pointer, pressing or releasing the button (for the frames that follow). </summary>
		public static void SetPointer (Vector3 position, bool pressed)
		{
			sMouse = position;
			if (pressed && !sHeld) sDown = true;
			if (!pressed && sHeld) sUp = true;
			sHeld = pressed;
		}
		/// <summary> Ends the frame's one-frame flags (down and up). </summary>
		internal static void EndFrame () { sDown = sUp = false; sKeysDown.Clear (); sKeys.Clear (); }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast (Ray ray, out RaycastHit hit) { return Raycast (ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast (Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			RaycastHit[] all = RaycastAll (ray, maxDistance, layerMask);
			hit = all.Length > 0 ? all[0] : default (RaycastHit);
			return all.Length > 0;
		}

		/// <summary> Hits, nearest first, of the ray against the world boxes of the live colliders. </summary>
		public static RaycastHit[] RaycastAll (Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit> ();
			foreach (GameObject go in Engine.AllLiveObjects ())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider> ())
				{
					if (!c.enabled) continue;
					Bounds b = WorldBox (c);
					if (b.IntersectRay (ray, out float d) && d <= maxDistance)
						hits.Add (new RaycastHit { collider = c, distance = d, point = ray.GetPoint (d), normal = -ray.direction });
				}
			}
			return hits.OrderBy (h => h.distance).ToArray ();
		}

		static Bounds WorldBox (Collider c)
		{
			Vector3 center = Vector3.zero, size = Vector3.one;
			if (c is BoxCollider box) { center = box.center; size = box.size; }
			Transform t = c.transform;
			var b = new Bounds (t.TransformPoint (center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				var corner = new Vector3 ((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				b.Encapsulate (t.TransformPoint (center + Vector3.Scale (corner, size)));
			}
			return b;
		}
	}
}
