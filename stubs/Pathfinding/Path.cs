// Stand-in for the A* Pathfinding Project's path types: point to point, to the nearest of several targets, and all nodes within a cost.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public enum PathCompleteState
	{
		NotCalculated,
		Error,
		Complete,
		Partial,
	}

	public abstract class Path
	{
		public OnPathDelegate callback;

		/// <summary>Bit mask of the node tags the search may enter.</summary>
		public int enabledTags = -1;

		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();

		public PathCompleteState CompleteState { get; protected set; }

		public bool error { get { return CompleteState == PathCompleteState.Error; } }

		internal abstract void Calculate(GridGraph graph);

		internal void Fail()
		{
			CompleteState = PathCompleteState.Error;
		}

		/// <summary>
		/// Searches from the node nearest the start point to the goals and fills path and vectorPath (which begins at
		/// the start point itself). A path that stops short of every goal is Partial. Returns the last node, or null.
		/// </summary>
		protected GridNode SearchTo(GridGraph graph, Vector3 startPoint, List<GridNode> goals)
		{
			GridNode start = graph.GetNearest(startPoint, enabledTags);
			if (start == null || goals.Count == 0)
			{
				Fail();
				return null;
			}

			bool reached;
			GridNode end = graph.Search(start, goals, enabledTags, long.MaxValue, null, out reached);

			path = graph.Trace(end);
			vectorPath = new List<Vector3>(path.Count + 1);
			vectorPath.Add(startPoint);
			for (int i = path.Count > 1 ? 1 : 0; i < path.Count; i++)
				vectorPath.Add((Vector3)path[i].position);

			CompleteState = reached ? PathCompleteState.Complete : PathCompleteState.Partial;
			return end;
		}
	}

	public class ABPath : Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			return new ABPath { startPoint = start, endPoint = end, callback = callback };
		}

		internal override void Calculate(GridGraph graph)
		{
			GridNode end = graph.GetNearest(endPoint, enabledTags);
			if (end == null)
			{
				Fail();
				return;
			}
			SearchTo(graph, startPoint, new List<GridNode> { end });
		}
	}

	public class MultiTargetPath : ABPath
	{
		public Vector3[] targetPoints;

		/// <summary>Index of the target the path leads to, or -1.</summary>
		public int chosenTarget = -1;

		public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate callback = null)
		{
			return new MultiTargetPath { startPoint = start, targetPoints = targets, callback = callback };
		}

		internal override void Calculate(GridGraph graph)
		{
			var targetNodes = new GridNode[targetPoints.Length];
			var goals = new List<GridNode>();
			for (int i = 0; i < targetPoints.Length; i++)
			{
				targetNodes[i] = graph.GetNearest(targetPoints[i], enabledTags);
				if (targetNodes[i] != null)
					goals.Add(targetNodes[i]);
			}

			GridNode end = SearchTo(graph, startPoint, goals);
			if (end == null)
				return;

			// The target whose node was reached, else the one closest to where the search got.
			float best = float.MaxValue;
			Vector3 endPosition = (Vector3)end.position;
			for (int i = 0; i < targetNodes.Length; i++)
			{
				if (targetNodes[i] == null)
					continue;
				float d = targetNodes[i] == end ? -1f : Vector3.Distance((Vector3)targetNodes[i].position, endPosition);
				if (d < best)
				{
					best = d;
					chosenTarget = i;
				}
			}
			endPoint = targetPoints[chosenTarget];
		}
	}

	public class ConstantPath : Path
	{
		public Vector3 startPoint;
		public int maxGScore;

		/// <summary>Every node within maxGScore of the start, the start node first, nearer ones before farther ones.</summary>
		public List<GraphNode> allNodes = new List<GraphNode>();

		public static ConstantPath Construct(Vector3 start, int maxGScore, OnPathDelegate callback = null)
		{
			return new ConstantPath { startPoint = start, maxGScore = maxGScore, callback = callback };
		}

		internal override void Calculate(GridGraph graph)
		{
			GridNode start = graph.GetNearest(startPoint, enabledTags);
			if (start == null)
			{
				Fail();
				return;
			}

			bool reached;
			allNodes.Clear();
			graph.Search(start, null, enabledTags, maxGScore, allNodes, out reached);
			CompleteState = PathCompleteState.Complete;
		}
	}
}
