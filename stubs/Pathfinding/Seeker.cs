// Stand-in for the A* Pathfinding Project's Seeker and path modifiers: searches run at once, then the modifiers on the object, then the callbacks.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
		/// <summary>Bit mask of the node tags this object's paths may enter.</summary>
		public int traversableTags = -1;

		/// <summary>Called with each finished path started without a callback of its own.</summary>
		public OnPathDelegate pathCallback;

		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			return StartPath(ABPath.Construct(start, end, null), callback);
		}

		public Path StartPath(Path p, OnPathDelegate callback = null)
		{
			p.enabledTags = traversableTags;

			AstarPath astar = AstarPath.active;
			if (astar == null || astar.astarData.gridGraph == null)
			{
				p.Fail();
			}
			else
			{
				astar.FlushGraphUpdates();
				p.Calculate(astar.astarData.gridGraph);
			}

			if (!p.error && !(p is ConstantPath))
			{
				var modifiers = new List<MonoModifier>(GetComponents<MonoModifier>());
				modifiers.Sort((a, b) => a.Order.CompareTo(b.Order));
				foreach (MonoModifier modifier in modifiers)
				{
					if (modifier.enabled)
						modifier.Apply(p);
				}
			}

			if (p.callback != null)
				p.callback(p);

			OnPathDelegate done = callback ?? pathCallback;
			if (done != null)
				done(p);

			return p;
		}
	}

	public abstract class MonoModifier : MonoBehaviour
	{
		/// <summary>Modifiers run in ascending order.</summary>
		public virtual int Order { get { return 0; } }

		public abstract void Apply(Path p);
	}

	public class SimpleSmoothModifier : MonoModifier
	{
		private const float Strength = 0.5f;

		public int iterations = 2;

		public override int Order { get { return 50; } }

		/// <summary>Each pass pulls every inner point halfway towards the middle of its two neighbours.</summary>
		public override void Apply(Path p)
		{
			List<Vector3> points = p.vectorPath;
			for (int it = 0; it < iterations; it++)
			{
				Vector3[] previous = points.ToArray();
				for (int i = 1; i < previous.Length - 1; i++)
					points[i] = Vector3.Lerp(previous[i], (previous[i - 1] + previous[i + 1]) * 0.5f, Strength);
			}
		}
	}
}
