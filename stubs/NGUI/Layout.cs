// Stand-in for NGUI's layout parts (UIGrid, UITable, UIScrollView, UIWrapContent): children are ordered and placed, no scrolling motion.
using System.Collections.Generic;
using UnityEngine;

public abstract class UILayout : UIWidgetContainer
{
	public delegate void OnReposition ();

	public bool sorted;
	public bool repositionNow;
	public OnReposition onReposition;

	// The active children in sibling order, or by name when sorted.
	public List<Transform> GetChildList ()
	{
		var list = new List<Transform> ();
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild (i);
			if (c.gameObject.activeSelf) list.Add (c);
		}
		if (sorted) list.Sort ((a, b) => string.CompareOrdinal (a.name, b.name));
		return list;
	}

	public Transform GetChild (int index)
	{
		List<Transform> list = GetChildList ();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public void Reposition ()
	{
		repositionNow = false;
		Place (GetChildList ());
		if (onReposition != null) onReposition ();
	}

	protected abstract void Place (List<Transform> list);

	protected virtual void Start () { Reposition (); }

	protected virtual void Update () { if (repositionNow) Reposition (); }
}

// Cells of a fixed size, left to right, wrapping after maxPerLine.
public class UIGrid : UILayout
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;

	protected override void Place (List<Transform> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			float z = list[i].localPosition.z;
			list[i].localPosition = new Vector3 (x * cellWidth, -y * cellHeight, z);
		}
	}
}

// Rows of the given column count (0: one row), each cell as large as the child's widget plus padding.
public class UITable : UILayout
{
	public int columns;
	public Vector2 padding = Vector2.zero;

	protected override void Place (List<Transform> list)
	{
		float x = 0f, y = 0f, rowHeight = 0f;
		for (int i = 0; i < list.Count; ++i)
		{
			if (columns > 0 && i > 0 && i % columns == 0) { x = 0f; y -= rowHeight; rowHeight = 0f; }
			UIWidget w = list[i].GetComponent<UIWidget> ();
			float cw = (w != null ? w.width : 0) + padding.x * 2f;
			float ch = (w != null ? w.height : 0) + padding.y * 2f;
			list[i].localPosition = new Vector3 (x + padding.x, y - padding.y, list[i].localPosition.z);
			x += cw;
			rowHeight = Mathf.Max (rowHeight, ch);
		}
	}
}

// Scrolling is not simulated: the view keeps the place it had when it woke, and ResetPosition returns to it.
public class UIScrollView : MonoBehaviour
{
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel mPanel;
	Vector3 mStartPos;
	Vector2 mStartClip;

	public UIPanel panel
	{
		get { if (mPanel == null) mPanel = GetComponent<UIPanel> (); return mPanel; }
	}

	void Awake ()
	{
		mStartPos = transform.localPosition;
		if (panel != null) mStartClip = panel.clipOffset;
	}

	public void ResetPosition ()
	{
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPos;
		if (panel != null) panel.clipOffset = mStartClip;
	}

	// No spring motion runs here, so there is none to stop.
	public void DisableSpring () { }
}

// A vertical pool of rows: child i is row realIndex -i, placed itemSize apart; rows in [minIndex, maxIndex]
// (any row when the two are equal) are handed to onInitializeItem.
public class UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem (GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;
	public int minIndex;
	public int maxIndex;
	public OnInitializeItem onInitializeItem;
	readonly HashSet<Transform> mLaidOut = new HashSet<Transform> ();

	void Start () { SortBasedOnScrollMovement (); }

	List<Transform> Children ()
	{
		var list = new List<Transform> ();
		for (int i = 0; i < transform.childCount; ++i) list.Add (transform.GetChild (i));
		return list;
	}

	public void SortBasedOnScrollMovement ()
	{
		List<Transform> list = Children ();
		for (int i = 0; i < list.Count; ++i)
		{
			list[i].localPosition = new Vector3 (0f, -i * itemSize, list[i].localPosition.z);
			mLaidOut.Add (list[i]);
		}
		WrapContent (true);
	}

	// No row moves here, so every laid-out row in range is handed over whether or not all were asked for.
	public void WrapContent (bool updateAll = false)
	{
		List<Transform> list = Children ();
		for (int i = 0; i < list.Count; ++i)
		{
			if (!mLaidOut.Contains (list[i])) continue;
			int realIndex = Mathf.RoundToInt (list[i].localPosition.y / itemSize);
			if (minIndex != maxIndex && (realIndex < minIndex || realIndex > maxIndex)) continue;
			if (onInitializeItem != null) onInitializeItem (list[i].gameObject, i, realIndex);
		}
	}
}
