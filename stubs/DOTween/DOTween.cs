// Stand-in for DOTween's core: tweens run on the game clock by a hidden manager object, with the eases, loops, delays and callbacks src uses.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T> ();
	public delegate void DOSetter<in T> (T pNewValue);
}

namespace DG.Tweening
{
	public enum Ease { Linear, OutQuad, OutBack }
	public enum LoopType { Restart, Yoyo }
	public enum UpdateType { Normal, Fixed }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Full3D }

	public delegate void TweenCallback ();
	public delegate void TweenCallback<in T> (T value);

	public static class DOTween
	{
		public static UpdateType defaultUpdateType = UpdateType.Normal;
		static readonly System.Random sRandom = new System.Random ();

		public static Tweener To (DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Tweener.Float (null, duration, () => getter (), v => setter (v), endValue, false);
		}

		// Moves the value through vibrato random offsets (in x and y) that shrink to nothing, then back to where it started.
		public static Tweener Shake (DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3f, int vibrato = 10)
		{
			return new Tweener (null, duration, tw => {
				Vector3 from = getter ();
				var offsets = new Vector3[vibrato + 1];
				for (int k = 1; k < vibrato; k++) {
					double angle = sRandom.NextDouble () * 2 * Math.PI;
					float size = strength * (1f - (float)k / vibrato);
					offsets[k] = new Vector3 ((float)Math.Cos (angle) * size, (float)Math.Sin (angle) * size, 0f);
				}
				return e => {
					float f = Math.Clamp (e, 0f, 1f) * vibrato;
					int k = Math.Min ((int)f, vibrato - 1);
					setter (from + Vector3.Lerp (offsets[k], offsets[k + 1], f - k));
				};
			}).SetEase (Ease.Linear);
		}

		public static void Kill (object target, bool complete = false)
		{
			foreach (var tw in TweenManager.All ())
				if (tw.target == target)
					tw.Kill (complete);
		}
	}

	public class Tweener
	{
		internal readonly object target;
		internal readonly UpdateType updateType = DOTween.defaultUpdateType;
		internal bool active = true;
		internal float length;     // distance the tween covers, set at start-up; a speed-based tween divides it by its speed
		internal float lookAhead;  // path tweens: how far ahead on the path (0..1) the target looks; 0 leaves its rotation alone
		internal TweenCallback<int> onWaypointChange;
		public float timeScale = 1f;

		readonly Func<Tweener, Action<float>> setup;
		Action<float> apply;
		float duration, delay, position;
		bool started, speedBased;
		int loops = 1;
		LoopType loopType;
		Ease ease = Ease.OutQuad;
		TweenCallback onStart, onUpdate, onComplete, onKill;

		// setup runs when the tween starts (after its delay): it reads the start values and returns what applies an eased 0..1 progress.
		internal Tweener (object target, float duration, Func<Tweener, Action<float>> setup)
		{
			this.target = target;
			this.duration = duration;
			this.setup = setup;
			TweenManager.Add (this);
		}

		internal static Tweener Float (object target, float duration, Func<float> getter, Action<float> setter, float endValue, bool snapping)
		{
			return new Tweener (target, duration, tw => {
				float from = getter ();
				tw.length = Math.Abs (endValue - from);
				return e => {
					float v = from + (endValue - from) * e;
					setter (snapping ? (float)Math.Round (v) : v);
				};
			});
		}

		internal static Tweener Vector (object target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue)
		{
			return new Tweener (target, duration, tw => {
				Vector3 from = getter ();
				tw.length = Vector3.Distance (from, endValue);
				return e => setter (from + (endValue - from) * e);
			});
		}

		internal static Tweener Rotation (object target, float duration, Func<Quaternion> getter, Action<Quaternion> setter, Quaternion endValue)
		{
			return new Tweener (target, duration, tw => {
				Quaternion from = getter ();
				return e => setter (Quaternion.Slerp (from, endValue, e));
			});
		}

		public Tweener SetEase (Ease ease) { this.ease = ease; return this; }
		public Tweener SetDelay (float delay) { this.delay = delay; return this; }
		public Tweener SetLoops (int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
		public Tweener SetSpeedBased (bool isSpeedBased = true) { speedBased = isSpeedBased; return this; }
		public Tweener SetLookAt (float lookAhead) { this.lookAhead = lookAhead; return this; }
		public Tweener OnStart (TweenCallback action) { onStart = action; return this; }
		public Tweener OnUpdate (TweenCallback action) { onUpdate = action; return this; }
		public Tweener OnComplete (TweenCallback action) { onComplete = action; return this; }
		public Tweener OnKill (TweenCallback action) { onKill = action; return this; }
		public Tweener OnWaypointChange (TweenCallback<int> action) { onWaypointChange = action; return this; }

		public bool IsPlaying () { return active; }

		// Stops the tween; with complete it first jumps to its end and runs OnComplete. OnKill always runs.
		public void Kill (bool complete = false)
		{
			if (!active)
				return;
			if (complete) {
				Startup ();
				delay = 0f;
				if (loops >= 0)
					position = duration * loops;
				Apply ();
				RunComplete ();
			}
			End ();
		}

		internal void Step (float dt)
		{
			if (target is UnityEngine.Object o && o == null) {
				active = false;   // the target was destroyed: the tween goes quietly, as DOTween's safe mode does
				return;
			}
			dt *= timeScale;
			if (delay > 0f) {
				delay -= dt;
				if (delay > 0f)
					return;
				dt = -delay;
				delay = 0f;
			}
			Startup ();
			if (!active)
				return;
			position += dt;
			Apply ();
			if (active)
				onUpdate?.Invoke ();
			if (active && loops >= 0 && position >= duration * loops) {
				RunComplete ();
				End ();
			}
		}

		void Startup ()
		{
			if (started)
				return;
			started = true;
			apply = setup (this);
			if (speedBased)
				duration = duration > 0f ? length / duration : 0f;
			onStart?.Invoke ();
		}

		void Apply ()
		{
			int count = loops < 0 ? int.MaxValue : Math.Max (loops, 1);
			int loop;
			float t;
			if (duration <= 0f) {
				loop = loops < 0 ? 0 : count - 1;
				t = 1f;
			} else {
				loop = (int)Math.Min (position / duration, count - 1);
				t = Math.Min ((position - loop * duration) / duration, 1f);
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				t = 1f - t;
			apply (Evaluate (ease, t));
		}

		static float Evaluate (Ease ease, float t)
		{
			switch (ease) {
			case Ease.Linear:
				return t;
			case Ease.OutBack:
				t -= 1f;
				return t * t * (2.70158f * t + 1.70158f) + 1f;
			default:
				return -t * (t - 2f);
			}
		}

		void RunComplete ()
		{
			var callback = onComplete;
			onComplete = null;
			callback?.Invoke ();
		}

		void End ()
		{
			if (!active)
				return;
			active = false;
			onKill?.Invoke ();
		}
	}

	// The hidden object that runs every tween from the frame loop: Normal tweens in Update, Fixed ones in FixedUpdate.
	internal class TweenManager : MonoBehaviour
	{
		static TweenManager sInstance;
		readonly List<Tweener> mTweens = new List<Tweener> ();

		internal static void Add (Tweener tween)
		{
			if (sInstance == null) {
				var go = new GameObject ("[DOTween]");
				DontDestroyOnLoad (go);
				sInstance = go.AddComponent<TweenManager> ();
			}
			sInstance.mTweens.Add (tween);
		}

		internal static Tweener[] All ()
		{
			return sInstance == null ? new Tweener[0] : sInstance.mTweens.ToArray ();
		}

		void Update () { Run (UpdateType.Normal, Time.deltaTime); }
		void FixedUpdate () { Run (UpdateType.Fixed, Time.fixedDeltaTime); }

		void Run (UpdateType type, float dt)
		{
			int count = mTweens.Count;   // tweens made during this pass start on the next one
			for (int i = 0; i < count; i++) {
				var tween = mTweens[i];
				if (!tween.active || tween.updateType != type)
					continue;
				try {
					tween.Step (dt);
				} catch (Exception e) {
					tween.active = false;
					Debug.LogException (e);
				}
			}
			mTweens.RemoveAll (t => !t.active);
		}
	}
}
