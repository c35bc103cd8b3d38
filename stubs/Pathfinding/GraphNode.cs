// Stand-in for the A* Pathfinding Project's nodes and integer positions (millimetres).
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		public const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
		}

		public static explicit operator Vector3(Int3 v)
		{
			return new Vector3(v.x / (float)Precision, v.y / (float)Precision, v.z / (float)Precision);
		}
	}

	public abstract class GraphNode
	{
		public Int3 position;

		public bool Walkable { get; set; }
		public uint Tag { get; set; }
		public uint Penalty { get; set; }
	}

	public class GridNode : GraphNode
	{
		internal readonly int index;
		internal readonly int x;
		internal readonly int z;

		internal GridNode(int index, int x, int z, Int3 position)
		{
			this.index = index;
			this.x = x;
			this.z = z;
			this.position = position;
			// Each node starts walkable, whereas a GridGraph scan in the A* Pathfinding Project
			// marks nodes unwalkable where it finds obstacles.
			Walkable = true;
		}
	}

	public struct NNInfo
	{
		public GraphNode node;

		public NNInfo(GraphNode node)
		{
			this.node = node;
		}
	}
}
