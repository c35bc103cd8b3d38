// Stand-in for the A* Pathfinding Project's graph updates: tag changes over an area, scene update shapes and post-scan modifiers.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class GraphUpdateObject
	{
		public Bounds bounds;

		/// <summary>Kept for callers; no physics test is ever made, nodes keep their walkability.</summary>
		public bool updatePhysics = true;

		public bool modifyTag;
		public int setTag;

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}

		internal void Apply(GridGraph graph)
		{
			if (graph == null || !modifyTag)
				return;

			foreach (GraphNode node in graph.GetNodesInArea(bounds))
				node.Tag = (uint)setTag;
		}
	}

	/// <summary>Scene component marking an area (its collider's, else its renderer's bounds) for a tag.</summary>
	public class GraphUpdateScene : MonoBehaviour
	{
		public bool modifyTag;
		public int setTag;

		public Bounds GetBounds()
		{
			Collider coll = GetComponent<Collider>();
			if (coll != null)
				return coll.bounds;

			Renderer rend = GetComponent<Renderer>();
			if (rend != null)
				return rend.bounds;

			return new Bounds(transform.position, Vector3.zero);
		}
	}

	/// <summary>Base of components told when the graph has been scanned.</summary>
	public abstract class GraphModifier : MonoBehaviour
	{
		private static readonly List<GraphModifier> sEnabled = new List<GraphModifier>();

		protected virtual void OnEnable()
		{
			if (!sEnabled.Contains(this))
				sEnabled.Add(this);
		}

		protected virtual void OnDisable()
		{
			sEnabled.Remove(this);
		}

		public virtual void OnPostScan()
		{
		}

		internal static void TriggerPostScan()
		{
			foreach (GraphModifier modifier in sEnabled.ToArray())
				modifier.OnPostScan();
		}
	}
}
