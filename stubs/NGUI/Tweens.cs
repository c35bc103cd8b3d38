// Stand-in for NGUI's tweens: they run on the game clock from their start to their end values and then run onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, BounceIn }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate> ();

	bool mStarted;
	float mStartTime;
	float mFactor;
	float mDirection = 1f;

	protected void Update ()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (!mStarted) { mStarted = true; mStartTime = time + delay; }
		if (time < mStartTime) return;

		mFactor += (duration > 0f ? dt / duration : 1f) * mDirection;
		if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor (mFactor);
		else if (style == Style.PingPong && mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -1f; }
		else if (style == Style.PingPong && mFactor < 0f) { mFactor = -mFactor; mDirection = 1f; }

		if (style == Style.Once && (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f))
		{
			mFactor = Mathf.Clamp01 (mFactor);
			Sample (mFactor, true);
			enabled = false;
			EventDelegate.Execute (onFinished);
		}
		else Sample (mFactor, false);
	}

	public void Sample (float factor, bool isFinished)
	{
		float val = Mathf.Clamp01 (factor);
		if (method == Method.EaseIn) val = 1f - Mathf.Sin (0.5f * Mathf.PI * (1f - val));
		else if (method == Method.BounceIn) val = 1f - BounceOut (1f - val);
		if (animationCurve != null) val = animationCurve.Evaluate (val);
		OnUpdate (val, isFinished);
	}

	static float BounceOut (float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}

	public void PlayForward () { Play (true); }

	public void Play (bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample (mFactor, false);
	}

	protected abstract void OnUpdate (float factor, bool isFinished);

	// Gets or adds the tween on the object and restarts it from its beginning.
	public static T Begin<T> (GameObject go, float duration, float delay = 0f) where T : UITweener
	{
		T comp = go.GetComponent<T> ();
		if (comp == null) comp = go.AddComponent<T> ();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.delay = delay;
		comp.style = Style.Once;
		comp.method = Method.Linear;
		// Clearing the curve leaves a tween started by Begin strictly linear. NGUI's Begin instead
		// installs a curve from 0 to 1 with eased ends, so its tweens start and stop more gently.
		comp.animationCurve = null;
		comp.onFinished.Clear ();
		comp.enabled = true;
		return comp;
	}

	// A zero-length tween lands on its end value at once.
	protected void FinishIfInstant ()
	{
		if (duration > 0f) return;
		Sample (1f, true);
		enabled = false;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	float mAlpha = 1f;

	UIRect rect
	{
		get
		{
			if (mRect == null) mRect = GetComponent<UIRect> ();
			if (mRect == null) mRect = GetComponentInChildren<UIRect> ();
			return mRect;
		}
	}

	public float value
	{
		// With no UIRect on the object or its children, the alpha is only kept in this component
		// and shows nowhere. NGUI's TweenAlpha can also drive a SpriteRenderer or a renderer's
		// material.
		get { return rect != null ? rect.alpha : mAlpha; }
		set { if (rect != null) rect.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp (from, to, factor); }

	public static TweenAlpha Begin (GameObject go, float duration, float alpha, float delay = 0f)
	{
		TweenAlpha comp = Begin<TweenAlpha> (go, duration, delay);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant ();
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	Color mColor = Color.white;

	UIWidget widget
	{
		get
		{
			if (mWidget == null) mWidget = GetComponent<UIWidget> ();
			if (mWidget == null) mWidget = GetComponentInChildren<UIWidget> ();
			return mWidget;
		}
	}

	public Color value
	{
		// With no widget found, the colour is only kept here. NGUI's TweenColor can also colour a
		// light, a SpriteRenderer or a material.
		get { return widget != null ? widget.color : mColor; }
		set { if (widget != null) widget.color = value; else mColor = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Color.Lerp (from, to, factor); }

	public static TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor> (go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant ();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition> (go, duration);
		comp.from = comp.value;
		comp.to = pos;
		comp.FinishIfInstant ();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenScale Begin (GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale> (go, duration);
		comp.from = comp.value;
		comp.to = scale;
		comp.FinishIfInstant ();
		return comp;
	}
}

// Turns through the Euler angles from one orientation to the other.
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = Quaternion.Euler (new Vector3 (Mathf.Lerp (from.x, to.x, factor), Mathf.Lerp (from.y, to.y, factor), Mathf.Lerp (from.z, to.z, factor)));
	}

	public static TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation> (go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		comp.FinishIfInstant ();
		return comp;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	UIWidget mWidget;

	UIWidget widget { get { if (mWidget == null) mWidget = GetComponent<UIWidget> (); return mWidget; } }

	public int value
	{
		// Without a widget this reads 0 and writes nothing, where NGUI's TweenWidth uses the
		// widget directly and throws when it is missing.
		get { return widget != null ? widget.width : 0; }
		set { if (widget != null) widget.width = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.RoundToInt (Mathf.Lerp (from, to, factor)); }

	public static TweenWidth Begin (UIWidget widget, float duration, int width)
	{
		TweenWidth comp = Begin<TweenWidth> (widget.gameObject, duration);
		comp.from = widget.width;
		comp.to = width;
		comp.FinishIfInstant ();
		return comp;
	}
}

public class TweenFOV : UITweener
{
	public float from = 45f;
	public float to = 45f;

	Camera mCam;

	Camera cam { get { if (mCam == null) mCam = GetComponent<Camera> (); return mCam; } }

	public float value
	{
		// Without a camera this reads from and writes nothing, where NGUI's TweenFOV uses the
		// camera directly and throws when it is missing.
		get { return cam != null ? cam.fieldOfView : from; }
		set { if (cam != null) cam.fieldOfView = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp (from, to, factor); }

	public static TweenFOV Begin (GameObject go, float duration, float to)
	{
		TweenFOV comp = Begin<TweenFOV> (go, duration);
		comp.from = comp.value;
		comp.to = to;
		comp.FinishIfInstant ();
		return comp;
	}
}
