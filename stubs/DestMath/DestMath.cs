// Stand-in for Dest.Math's 2D shapes: boxes, circles and triangles that answer whether they contain a point.
using UnityEngine;

namespace Dest.Math
{
	public struct Box2
	{
		public Vector2 Center, Axis0, Axis1, Extents;

		public Box2 (Vector2 center, Vector2 axis0, Vector2 axis1, Vector2 extents)
		{
			Center = center;
			Axis0 = axis0;
			Axis1 = axis1;
			Extents = extents;
		}

		public bool Contains (Vector2 point)
		{
			float dx = point.x - Center.x, dy = point.y - Center.y;
			return System.Math.Abs (dx * Axis0.x + dy * Axis0.y) <= Extents.x
				&& System.Math.Abs (dx * Axis1.x + dy * Axis1.y) <= Extents.y;
		}
	}

	public struct Circle2
	{
		public Vector2 Center;
		public float Radius;

		public Circle2 (Vector2 center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		public bool Contains (Vector2 point)
		{
			float dx = point.x - Center.x, dy = point.y - Center.y;
			return dx * dx + dy * dy <= Radius * Radius;
		}
	}

	public struct Triangle2
	{
		public Vector2 V0, V1, V2;

		public Triangle2 (Vector2 v0, Vector2 v1, Vector2 v2)
		{
			V0 = v0;
			V1 = v1;
			V2 = v2;
		}

		// Inside (or on an edge) when the point is on the same side of all three edges, whichever way the corners wind.
		public bool Contains (Vector2 point)
		{
			float a = Side (V0, V1, point), b = Side (V1, V2, point), c = Side (V2, V0, point);
			return (a >= 0f && b >= 0f && c >= 0f) || (a <= 0f && b <= 0f && c <= 0f);
		}

		static float Side (Vector2 from, Vector2 to, Vector2 p)
		{
			return (to.x - from.x) * (p.y - from.y) - (to.y - from.y) * (p.x - from.x);
		}
	}
}

// Src imports this namespace and uses nothing from it.
namespace DestMath
{
	internal class ImportOnly { }
}
