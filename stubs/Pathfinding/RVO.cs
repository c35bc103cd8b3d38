// Stand-in for the A* Pathfinding Project's RVO local avoidance: agents on layers, pushed apart from the agents they collide with.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.RVO
{
	[Flags]
	public enum RVOLayer
	{
		DefaultAgent = 1 << 0,
		Layer2 = 1 << 2,
		Layer3 = 1 << 3,
	}

	public class RVOController : MonoBehaviour
	{
		private static readonly List<RVOController> sAgents = new List<RVOController>();

		public RVOLayer layer = RVOLayer.DefaultAgent;
		public RVOLayer collidesWith = (RVOLayer)(-1);
		public float radius = 0.5f;

		protected virtual void OnEnable()
		{
			if (!sAgents.Contains(this))
				sAgents.Add(this);
		}

		protected virtual void OnDisable()
		{
			sAgents.Remove(this);
		}

		/// <summary>How far to move, seen from above, to get clear of the overlapping agents on the layers this one collides with.</summary>
		internal Vector3 GetSeparation(Vector3 position)
		{
			Vector3 push = Vector3.zero;
			foreach (RVOController other in sAgents)
			{
				if (other == this || (other.layer & collidesWith) == 0)
					continue;

				Vector3 d = position - other.transform.position;
				d.y = 0f;
				float distance = d.magnitude;
				float overlap = radius + other.radius - distance;
				if (overlap > 0f && distance > 0.0001f)
					push += d * (overlap * 0.5f / distance);
			}
			return push;
		}
	}
}
