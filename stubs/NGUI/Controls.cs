// Stand-in for NGUI's controls (buttons, toggles, inputs, bars, event triggers): they hold their state and run their delegates when clicked.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	[SerializeField] protected State mState;

	public virtual State state { get { return mState; } set { mState = value; } }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate> ();

	// Stands for the collider that NGUI switches on and off.
	[SerializeField] bool mCanClick = true;
	[SerializeField] string mNormalSprite;

	public bool isEnabled
	{
		// As in NGUI, a button whose collider is switched off reads as disabled.
		get { return enabled && mCanClick && System.Array.TrueForAll (GetComponents<Collider2D> (), c => c.enabled); }
		set
		{
			if (mCanClick == value) return;
			mCanClick = value;
			state = value ? State.Normal : State.Disabled;
		}
	}

	public override State state
	{
		get { return mState; }
		set { mState = value; if (value == State.Normal && mNormalSprite != null) SetSprite (mNormalSprite); }
	}

	public string normalSprite
	{
		get
		{
			if (mNormalSprite == null) { UISprite sp = GetComponent<UISprite> (); if (sp != null) mNormalSprite = sp.spriteName; }
			return mNormalSprite;
		}
		set { mNormalSprite = value; if (mState == State.Normal) SetSprite (value); }
	}

	void SetSprite (string name)
	{
		UISprite sp = GetComponent<UISprite> ();
		if (sp != null) sp.spriteName = name;
	}

	void OnClick ()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute (onClick); }
		finally { current = null; }
	}
}

public class UIToggle : UIWidgetContainer
{
	static readonly List<UIToggle> sActive = new List<UIToggle> ();

	public static UIToggle current;

	public int group;
	public bool optionCanBeNone;
	public bool instantTween;
	public List<EventDelegate> onChange = new List<EventDelegate> ();

	[SerializeField] bool mIsActive;

	public bool value { get { return mIsActive; } set { Set (value); } }

	void OnEnable () { sActive.Add (this); }
	void OnDisable () { sActive.Remove (this); }

	// In a group one toggle stays on: clicking the active one does nothing unless none may be on.
	void OnClick ()
	{
		if (!enabled) return;
		if (mIsActive && group != 0 && !optionCanBeNone) return;
		value = !mIsActive;
	}

	public void Set (bool state, bool notify = true)
	{
		if (mIsActive == state) return;
		if (state && group != 0)
			foreach (UIToggle t in sActive.ToArray ())
				if (t != this && t.group == group && t.mIsActive) t.Set (false, notify);
		mIsActive = state;
		if (!notify) return;
		UIToggle prev = current;
		current = this;
		try { EventDelegate.Execute (onChange); }
		finally { current = prev; }
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public string defaultText;
	public List<EventDelegate> onSubmit = new List<EventDelegate> ();
	public List<EventDelegate> onChange = new List<EventDelegate> ();

	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			Run (onChange);
		}
	}

	public void Submit () { Run (onSubmit); }

	void Run (List<EventDelegate> list)
	{
		UIInput prev = current;
		current = this;
		try { EventDelegate.Execute (list); }
		finally { current = prev; }
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget foregroundWidget;

	[SerializeField] float mValue = 1f;

	/// <summary>
	/// Setting the value only clamps it to 0..1 in this stub; NGUI's bar also redraws its
	/// foreground and runs its onChange delegates.
	/// </summary>
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01 (value); } }
}

public class UIScrollBar : UIProgressBar
{
}

/// <summary>
/// Empty in this stub, unlike NGUI's popup list, which holds items and a selected value.
/// </summary>
public class UIPopupList : UIWidgetContainer
{
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate> ();
	public List<EventDelegate> onPress = new List<EventDelegate> ();
	public List<EventDelegate> onRelease = new List<EventDelegate> ();

	void OnClick () { Run (onClick); }
	void OnPress (bool pressed) { Run (pressed ? onPress : onRelease); }

	void Run (List<EventDelegate> list)
	{
		if (current != null || !enabled) return;
		current = this;
		try { EventDelegate.Execute (list); }
		finally { current = null; }
	}
}

/// <summary>
/// Does nothing here; NGUI's passes drags on to a scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
}

/// <summary>
/// Plays no frames in this stub; NGUI's cycles through sprite names.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
}
