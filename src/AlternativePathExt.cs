using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Adds penalty to the nodes of this character's last path so that the next paths of others (and its own)
	/// spread out: the first penalty on the path, the next ones on each ring of nodes around it. Nodes are skipped
	/// at random, with a seeded random so replays give the same paths. The penalty of the previous path is taken
	/// back first.
	/// </summary>
	public class AlternativePathExt : MonoModifier
	{
		private const int RANDOM_STEP = 2;

		/// <summary>
		/// Bit mask of the node tags that may receive penalty (1 = basic ground only).
		/// </summary>
		public int enableTags = -1;

		protected System.Random mRandom = new System.Random(0);
		protected int[] mPenalties = new int[] { Const.ASTAR_MINION_PATH_ADD_PENALTY };
		protected Dictionary<GraphNode, uint> mAddedPenalties = new Dictionary<GraphNode, uint>();

		public override int Order
		{
			get { return 10; }
		}

		public void Init(int seed, int[] penalties)
		{
			Reset();
			mRandom = new System.Random(seed);
			if (penalties != null && penalties.Length > 0)
			{
				mPenalties = penalties;
			}
		}

		public override void Apply(Path p)
		{
			Reset();

			if (p.path == null || p.path.Count == 0 || AstarPath.active == null || AstarPath.active.astarData.gridGraph == null)
			{
				return;
			}

			var pathNodes = new HashSet<GraphNode>(p.path);
			for (int i = 0; i < p.path.Count; i += mRandom.Next(1, RANDOM_STEP + 1))
			{
				GraphNode node = p.path[i];
				AddPenalty(node, mPenalties[0]);

				// Each further level covers one more node spacing around the node.
				for (int level = 1; level < mPenalties.Length; level++)
				{
					float size = (2 * level + 0.5f) * GetNodeSpacing();
					var bounds = new Bounds((Vector3)node.position, new Vector3(size, 1f, size));
					foreach (GraphNode near in AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds))
					{
						if (!pathNodes.Contains(near) && !mAddedPenalties.ContainsKey(near))
						{
							AddPenalty(near, mPenalties[level]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes back all penalty this character added.
		/// </summary>
		public void Reset()
		{
			foreach (var pair in mAddedPenalties)
			{
				pair.Key.Penalty = pair.Key.Penalty > pair.Value ? pair.Key.Penalty - pair.Value : 0;
			}
			mAddedPenalties.Clear();
		}

		protected virtual void OnDestroy()
		{
			Reset();
		}

		protected void AddPenalty(GraphNode node, int penalty)
		{
			if (penalty <= 0 || ((enableTags >> (int)node.Tag) & 1) == 0)
			{
				return;
			}

			uint added;
			mAddedPenalties.TryGetValue(node, out added);
			mAddedPenalties[node] = added + (uint)penalty;
			node.Penalty += (uint)penalty;
		}

		protected float GetNodeSpacing()
		{
			GridNode[] nodes = AstarPath.active.astarData.gridGraph.nodes;
			if (nodes.Length < 2)
			{
				return 1f;
			}
			return System.Math.Abs(nodes[1].position.x - nodes[0].position.x) * 0.001f;
		}
	}
}
