// Stand-in for the A* Pathfinding Project's GridGraph: a flat grid of nodes searched with 8-neighbour A*.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class GridGraph
	{
		private static readonly int[] sDx = { 1, 0, -1, 0, 1, -1, -1, 1 };
		private static readonly int[] sDz = { 0, 1, 0, -1, 1, 1, -1, -1 };

		public GridNode[] nodes;

		private readonly int mWidth;
		private readonly int mDepth;
		private readonly float mNodeSize;
		private readonly Vector3 mCenter;
		private readonly int mStraightCost;
		private readonly int mDiagonalCost;

		private readonly long[] mCost;
		private readonly int[] mParent;
		private readonly bool[] mClosed;
		private readonly int[] mStamp;
		private readonly PriorityQueue<int, long> mOpen = new PriorityQueue<int, long>();
		private int mSearchId;

		internal GridGraph(int width, int depth, float nodeSize, Vector3 center)
		{
			mWidth = Math.Max(1, width);
			mDepth = Math.Max(1, depth);
			mNodeSize = nodeSize > 0f ? nodeSize : 1f;
			mCenter = center;
			mStraightCost = Mathf.RoundToInt(mNodeSize * Int3.Precision);
			mDiagonalCost = Mathf.RoundToInt(mNodeSize * Int3.Precision * 1.41421356f);

			nodes = new GridNode[mWidth * mDepth];
			mCost = new long[nodes.Length];
			mParent = new int[nodes.Length];
			mClosed = new bool[nodes.Length];
			mStamp = new int[nodes.Length];
			for (int z = 0; z < mDepth; z++)
			{
				for (int x = 0; x < mWidth; x++)
				{
					Vector3 p = new Vector3(mCenter.x + (x + 0.5f - mWidth * 0.5f) * mNodeSize, mCenter.y, mCenter.z + (z + 0.5f - mDepth * 0.5f) * mNodeSize);
					nodes[z * mWidth + x] = new GridNode(z * mWidth + x, x, z, (Int3)p);
				}
			}
		}

		/// <summary>Nodes whose centre lies inside the bounds, seen from above.</summary>
		public List<GraphNode> GetNodesInArea(Bounds bounds)
		{
			const float epsilon = 0.0005f;
			var result = new List<GraphNode>();
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			int x0 = Math.Max(0, CellX(min.x));
			int x1 = Math.Min(mWidth - 1, CellX(max.x));
			int z0 = Math.Max(0, CellZ(min.z));
			int z1 = Math.Min(mDepth - 1, CellZ(max.z));
			for (int z = z0; z <= z1; z++)
			{
				for (int x = x0; x <= x1; x++)
				{
					GridNode node = nodes[z * mWidth + x];
					Vector3 p = (Vector3)node.position;
					if (p.x >= min.x - epsilon && p.x <= max.x + epsilon && p.z >= min.z - epsilon && p.z <= max.z + epsilon)
						result.Add(node);
				}
			}
			return result;
		}

		/// <summary>The walkable node closest to the position.</summary>
		public NNInfo GetNearest(Vector3 position)
		{
			return new NNInfo(GetNearest(position, -1));
		}

		/// <summary>The closest walkable node whose tag is in the tag mask, or null.</summary>
		internal GridNode GetNearest(Vector3 position, int tags)
		{
			int cx = Mathf.Clamp(CellX(position.x), 0, mWidth - 1);
			int cz = Mathf.Clamp(CellZ(position.z), 0, mDepth - 1);
			GridNode best = null;
			float bestDistance = float.MaxValue;
			int maxRing = Math.Max(mWidth, mDepth);
			for (int r = 0; r <= maxRing; r++)
			{
				if (best != null && (r - 1) * mNodeSize > bestDistance)
					break;

				for (int z = cz - r; z <= cz + r; z++)
				{
					int step = (z == cz - r || z == cz + r) ? 1 : 2 * r;
					for (int x = cx - r; x <= cx + r; x += step)
					{
						if (x < 0 || z < 0 || x >= mWidth || z >= mDepth)
							continue;
						GridNode node = nodes[z * mWidth + x];
						if (!IsTraversable(node, tags))
							continue;
						Vector3 p = (Vector3)node.position;
						float d = Mathf.Sqrt((p.x - position.x) * (p.x - position.x) + (p.z - position.z) * (p.z - position.z));
						if (d < bestDistance)
						{
							bestDistance = d;
							best = node;
						}
					}
				}
			}
			return best;
		}

		internal static bool IsTraversable(GraphNode node, int tags)
		{
			return node.Walkable && ((tags >> (int)node.Tag) & 1) != 0;
		}

		/// <summary>
		/// A* from start over the nodes the tag mask lets through; a step costs its length in millimetres plus the
		/// penalty of the node entered. With goals it stops at the first goal taken from the open list and returns it,
		/// or, when none can be reached, the searched node closest to a goal. Without goals it takes every node whose
		/// cost stays within maxCost. Nodes are added to visited in the order they are taken.
		/// </summary>
		internal GridNode Search(GridNode start, List<GridNode> goals, int tags, long maxCost, List<GraphNode> visited, out bool reachedGoal)
		{
			// Per-node search state is reused between searches; a node counts as unseen until stamped by this one.
			mSearchId++;
			mOpen.Clear();
			Touch(start.index);
			mCost[start.index] = 0;
			mOpen.Enqueue(start.index, Priority(0, Heuristic(start, goals)));

			GridNode best = start;
			long bestH = Heuristic(start, goals);
			reachedGoal = false;

			int index;
			long priority;
			while (mOpen.TryDequeue(out index, out priority))
			{
				if (mClosed[index])
					continue;
				mClosed[index] = true;

				GridNode node = nodes[index];
				if (visited != null)
					visited.Add(node);

				if (goals != null)
				{
					if (goals.Contains(node))
					{
						reachedGoal = true;
						return node;
					}

					long h = Heuristic(node, goals);
					if (h < bestH)
					{
						bestH = h;
						best = node;
					}
				}

				for (int d = 0; d < 8; d++)
				{
					GridNode next = Neighbour(node, d, tags);
					if (next == null)
						continue;

					Touch(next.index);
					if (mClosed[next.index])
						continue;

					long c = mCost[index] + (d < 4 ? mStraightCost : mDiagonalCost) + next.Penalty;
					if (c > maxCost || c >= mCost[next.index])
						continue;

					mCost[next.index] = c;
					mParent[next.index] = index;
					mOpen.Enqueue(next.index, Priority(c, Heuristic(next, goals)));
				}
			}

			return best;
		}

		/// <summary>The nodes from the start of the last search to end.</summary>
		internal List<GraphNode> Trace(GridNode end)
		{
			var result = new List<GraphNode>();
			for (int i = end.index; i >= 0; i = mParent[i])
				result.Add(nodes[i]);
			result.Reverse();
			return result;
		}

		/// <summary>Lowest estimated total first; among equals the one nearer a goal.</summary>
		private static long Priority(long cost, long heuristic)
		{
			return ((cost + heuristic) << 20) + Math.Min(heuristic, (1 << 20) - 1);
		}

		private void Touch(int index)
		{
			if (mStamp[index] == mSearchId)
				return;
			mStamp[index] = mSearchId;
			mCost[index] = long.MaxValue;
			mParent[index] = -1;
			mClosed[index] = false;
		}

		private GridNode Neighbour(GridNode node, int direction, int tags)
		{
			int x = node.x + sDx[direction];
			int z = node.z + sDz[direction];
			if (x < 0 || z < 0 || x >= mWidth || z >= mDepth)
				return null;

			GridNode next = nodes[z * mWidth + x];
			if (!IsTraversable(next, tags))
				return null;

			// A diagonal step may not cut the corner of a blocked node.
			if (direction >= 4 && (!IsTraversable(nodes[node.z * mWidth + x], tags) || !IsTraversable(nodes[z * mWidth + node.x], tags)))
				return null;

			return next;
		}

		private long Heuristic(GridNode node, List<GridNode> goals)
		{
			if (goals == null)
				return 0;

			long best = long.MaxValue;
			foreach (GridNode goal in goals)
			{
				int dx = Math.Abs(goal.x - node.x);
				int dz = Math.Abs(goal.z - node.z);
				long h = (long)mStraightCost * Math.Abs(dx - dz) + (long)mDiagonalCost * Math.Min(dx, dz);
				if (h < best)
					best = h;
			}
			return best;
		}

		private int CellX(float x)
		{
			return Mathf.FloorToInt((x - mCenter.x) / mNodeSize + mWidth * 0.5f);
		}

		private int CellZ(float z)
		{
			return Mathf.FloorToInt((z - mCenter.z) / mNodeSize + mDepth * 0.5f);
		}
	}
}
