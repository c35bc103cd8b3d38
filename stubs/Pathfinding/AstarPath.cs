// Stand-in for the A* Pathfinding Project's AstarPath: holds one grid graph, applies graph updates and serves path searches.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	/// <summary>Raised inside Awake, after active is set and before the graph is scanned.</summary>
	public static Action OnAwakeSettings;

	/// <summary>Raised each time queued graph updates have been applied.</summary>
	public static OnScanDelegate OnGraphsUpdated;

	// Grid layout: covers a ground of 40 x 40 one-unit tiles centred on the origin (Ground.GridSize x UnitSize), two nodes per tile side.
	public int width = 80;
	public int depth = 80;
	public float nodeSize = 0.5f;
	public Vector3 center = Vector3.zero;

	public ThreadCount threadCount = ThreadCount.None;

	public AstarData astarData = new AstarData();

	private readonly Queue<GraphUpdateObject> mGraphUpdates = new Queue<GraphUpdateObject>();

	protected virtual void Awake()
	{
		active = this;
		if (OnAwakeSettings != null)
			OnAwakeSettings();
		Scan();
	}

	protected virtual void Update()
	{
		FlushGraphUpdates();
	}

	protected virtual void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	/// <summary>Builds a fresh grid of walkable, untagged nodes and lets graph modifiers re-apply their changes.</summary>
	public void Scan()
	{
		mGraphUpdates.Clear();
		astarData.gridGraph = new GridGraph(width, depth, nodeSize, center);
		GraphModifier.TriggerPostScan();
	}

	public void UpdateGraphs(GraphUpdateObject ob)
	{
		if (ob != null)
			mGraphUpdates.Enqueue(ob);
	}

	/// <summary>Applies every queued graph update now.</summary>
	public void FlushGraphUpdates()
	{
		if (mGraphUpdates.Count == 0)
			return;

		while (mGraphUpdates.Count > 0)
			mGraphUpdates.Dequeue().Apply(astarData.gridGraph);

		if (OnGraphsUpdated != null)
			OnGraphsUpdated(this);
	}

	/// <summary>Searches never run on another thread here, so a safe update can run at once.</summary>
	public static void RegisterSafeUpdate(Action callback)
	{
		if (callback != null)
			callback();
	}
}

namespace Pathfinding
{
	public delegate void OnScanDelegate(AstarPath script);

	public enum ThreadCount
	{
		AutomaticLowLoad = -1,
		None = 0,
	}

	public class AstarData
	{
		public static AstarPath active { get { return AstarPath.active; } }

		public GridGraph gridGraph;
	}
}
