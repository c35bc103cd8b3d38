// Stand-in for NGUI's EventDelegate: a callback kept in a list, run by Execute.
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	Callback mCallback;

	public EventDelegate () { }
	public EventDelegate (Callback call) { mCallback = call; }

	public bool Execute ()
	{
		if (mCallback == null) return false;
		mCallback ();
		return true;
	}

	// Runs each delegate in order; a callback may change the list while it runs.
	public static void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null) del.Execute ();
		}
	}

	public static void Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return;
		list.Clear ();
		if (callback != null) list.Add (new EventDelegate (callback));
	}

	public static void Set (List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear ();
		if (del != null) list.Add (del);
	}

	public static EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.mCallback == callback) return d;
		EventDelegate del = new EventDelegate (callback);
		list.Add (del);
		return del;
	}

	public static void Add (List<EventDelegate> list, EventDelegate del)
	{
		if (list == null || del == null || list.Contains (del)) return;
		list.Add (del);
	}
}
