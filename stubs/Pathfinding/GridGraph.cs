// Stands in for A* Pathfinding's GridGraph, AstarData and NNInfo: a flat grid of width × depth
// square nodes of nodeSize, centred on center, built by Scan(), with the node lookups the game
// uses and the A* search behind Seeker.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public enum NumNeighbours
	{
		Four,
		Eight,
	}

	/// <summary>Result of a nearest-node lookup.</summary>
	public struct NNInfo
	{
		public GraphNode node;
		/// <summary>The queried point clamped onto the node's cell.</summary>
		public Vector3 clampedPosition;

		public NNInfo(GraphNode node, Vector3 clampedPosition)
		{
			this.node = node;
			this.clampedPosition = clampedPosition;
		}
	}

	[Serializable]
	public class AstarData
	{
		public GridGraph gridGraph = new GridGraph();
	}

	[Serializable]
	public class GridGraph
	{
		public int width = 100;
		public int depth = 100;
		public float nodeSize = 1f;
		public Vector3 center;
		/// <summary>Eight: diagonal steps are allowed where both side cells are walkable too.</summary>
		public NumNeighbours neighbours = NumNeighbours.Eight;

		/// <summary>The nodes, row by row: nodes[z * width + x]; null until Scan.</summary>
		[NonSerialized]
		public GraphNode[] nodes;

		/// <summary>Builds fresh nodes: all walkable, no tag, no penalty, area -1.</summary>
		public void Scan()
		{
			if (width < 1 || depth < 1 || nodeSize <= 0f)
				throw new InvalidOperationException("GridGraph.Scan: width, depth and nodeSize must be positive");

			nodes = new GraphNode[width * depth];
			for (int z = 0; z < depth; z++)
			{
				for (int x = 0; x < width; x++)
				{
					int index = z * width + x;
					var node = new GraphNode(x, z, index);
					node.position = (Int3)CellCenter(x, z);
					nodes[index] = node;
				}
			}
		}

		Vector3 Origin
		{
			get { return center - new Vector3(width * nodeSize * 0.5f, 0f, depth * nodeSize * 0.5f); }
		}

		Vector3 CellCenter(int x, int z)
		{
			return Origin + new Vector3((x + 0.5f) * nodeSize, 0f, (z + 0.5f) * nodeSize);
		}

		/// <summary>Every node whose centre lies inside the bounds on X and Z (height is not
		/// compared: the grid is flat), column by column: x ascending, then z ascending.</summary>
		public List<GraphNode> GetNodesInArea(Bounds b)
		{
			var result = new List<GraphNode>();
			if (nodes == null)
				return result;

			Vector3 origin = Origin;
			Vector3 min = b.min, max = b.max;
			int minX = Math.Max(0, Mathf.CeilToInt((min.x - origin.x) / nodeSize - 0.5f));
			int maxX = Math.Min(width - 1, Mathf.FloorToInt((max.x - origin.x) / nodeSize - 0.5f));
			int minZ = Math.Max(0, Mathf.CeilToInt((min.z - origin.z) / nodeSize - 0.5f));
			int maxZ = Math.Min(depth - 1, Mathf.FloorToInt((max.z - origin.z) / nodeSize - 0.5f));

			for (int x = minX; x <= maxX; x++)
			{
				for (int z = minZ; z <= maxZ; z++)
				{
					GraphNode node = nodes[z * width + x];
					Vector3 p = (Vector3)node.position;
					if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z)
						result.Add(node);
				}
			}
			return result;
		}

		/// <summary>The node whose cell holds the point (the nearest edge cell for a point off the
		/// grid); a null node before Scan.</summary>
		public NNInfo GetNearest(Vector3 position)
		{
			if (nodes == null)
				return new NNInfo(null, position);

			Vector3 local = position - Origin;
			int x = Mathf.Clamp(Mathf.FloorToInt(local.x / nodeSize), 0, width - 1);
			int z = Mathf.Clamp(Mathf.FloorToInt(local.z / nodeSize), 0, depth - 1);
			GraphNode node = nodes[z * width + x];

			Vector3 c = CellCenter(x, z);
			float half = nodeSize * 0.5f;
			var clamped = new Vector3(Mathf.Clamp(position.x, c.x - half, c.x + half), c.y, Mathf.Clamp(position.z, c.z - half, c.z + half));
			return new NNInfo(node, clamped);
		}

		/// <summary>The walkable node nearest to the point, or null when none is walkable.</summary>
		GraphNode GetNearestWalkable(Vector3 position)
		{
			GraphNode node = GetNearest(position).node;
			if (node == null || node.Walkable)
				return node;

			GraphNode best = null;
			float bestDistance = float.MaxValue;
			foreach (GraphNode n in nodes)
			{
				if (!n.Walkable)
					continue;
				float d = ((Vector3)n.position - position).sqrMagnitude;
				if (d < bestDistance)
				{
					bestDistance = d;
					best = n;
				}
			}
			return best;
		}

		static readonly int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 };
		static readonly int[] dz = { 0, 0, 1, -1, 1, -1, 1, -1 };

		/// <summary>A* search over walkable nodes from the node nearest p.startPoint to the node
		/// nearest p.endPoint. Step cost is the distance (1000 per node length, 1414 diagonally)
		/// plus the entered node's Penalty; fills p.path and p.vectorPath, or sets p.error.</summary>
		internal void Search(Path p)
		{
			p.path.Clear();
			p.vectorPath.Clear();

			if (nodes == null)
			{
				p.Fail("The grid graph has not been scanned");
				return;
			}

			GraphNode start = GetNearestWalkable(p.startPoint);
			GraphNode end = GetNearestWalkable(p.endPoint);
			if (start == null || end == null)
			{
				p.Fail("No walkable node near the start or the end");
				return;
			}

			int count = nodes.Length;
			var g = new double[count];
			var parent = new int[count];
			var closed = new bool[count];
			for (int i = 0; i < count; i++)
			{
				g[i] = double.PositiveInfinity;
				parent[i] = -1;
			}

			var open = new PriorityQueue<int, double>();
			g[start.NodeIndex] = 0;
			open.Enqueue(start.NodeIndex, Heuristic(start, end));
			int directions = neighbours == NumNeighbours.Eight ? 8 : 4;
			bool found = false;

			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (closed[current])
					continue;
				closed[current] = true;
				if (current == end.NodeIndex)
				{
					found = true;
					break;
				}

				GraphNode cn = nodes[current];
				for (int d = 0; d < directions; d++)
				{
					int nx = cn.gridX + dx[d];
					int nz = cn.gridZ + dz[d];
					if (nx < 0 || nz < 0 || nx >= width || nz >= depth)
						continue;
					GraphNode nn = nodes[nz * width + nx];
					if (!nn.Walkable || closed[nn.NodeIndex])
						continue;
					if (d >= 4 && (!nodes[cn.gridZ * width + nx].Walkable || !nodes[nz * width + cn.gridX].Walkable))
						continue; // no cutting corners

					double cost = g[current] + (d < 4 ? 1000.0 : 1414.0) + nn.Penalty;
					if (cost < g[nn.NodeIndex])
					{
						g[nn.NodeIndex] = cost;
						parent[nn.NodeIndex] = current;
						open.Enqueue(nn.NodeIndex, cost + Heuristic(nn, end));
					}
				}
			}

			if (!found)
			{
				p.Fail("Searched the whole reachable area but could not find the target");
				return;
			}

			for (int i = end.NodeIndex; i != -1; i = parent[i])
				p.path.Add(nodes[i]);
			p.path.Reverse();
			foreach (GraphNode n in p.path)
				p.vectorPath.Add((Vector3)n.position);
		}

		double Heuristic(GraphNode a, GraphNode b)
		{
			int ax = Math.Abs(a.gridX - b.gridX);
			int az = Math.Abs(a.gridZ - b.gridZ);
			if (neighbours == NumNeighbours.Four)
				return 1000.0 * (ax + az);
			return 1000.0 * Math.Max(ax, az) + 414.0 * Math.Min(ax, az);
		}
	}
}
