// Stands in for the game's modified copy of A* Pathfinding's GraphNode: a cell of the grid graph,
// with the stock members (position, Walkable, Tag, Penalty, NodeIndex) plus the game's own: a
// writable area index (-1 when the node is in no area) and the map object standing on it and the
// map objects whose safety zone covers it (built with the game, which they name).
using System.Collections.Generic;

namespace Pathfinding
{
	public class GraphNode
	{
		/// <summary>Centre of the cell (world position × 1000).</summary>
		public Int3 position;

		/// <summary>Index of the game's area the node belongs to; -1 for none.</summary>
		public int area = -1;

		/// <summary>The map object standing on the node, or null.</summary>
		public MapObject mapObject;

		/// <summary>The map objects whose safety zone covers the node, or null.</summary>
		public List<MapObject> SafetyZones;

		internal readonly int gridX;
		internal readonly int gridZ;

		internal GraphNode(int gridX, int gridZ, int index)
		{
			this.gridX = gridX;
			this.gridZ = gridZ;
			NodeIndex = index;
			Walkable = true;
		}

		/// <summary>Searches only pass through walkable nodes.</summary>
		public bool Walkable { get; set; }

		/// <summary>A free label (0..31); the game marks road and path cells with it.</summary>
		public uint Tag { get; set; }

		/// <summary>Extra cost of entering the node (1000 = one node's length).</summary>
		public uint Penalty { get; set; }

		/// <summary>The node's index in its grid: z * width + x.</summary>
		public int NodeIndex { get; private set; }
	}
}
