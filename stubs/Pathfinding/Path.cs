// Stands in for A* Pathfinding's Path and OnPathDelegate: one path request and its result.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		/// <summary>The nodes of the found path, start to end; empty when it failed.</summary>
		public List<GraphNode> path = new List<GraphNode>();

		/// <summary>The centres of those nodes, in world space.</summary>
		public List<Vector3> vectorPath = new List<Vector3>();

		public bool error;
		public string errorLog = string.Empty;

		public OnPathDelegate callback;

		internal void Fail(string message)
		{
			error = true;
			errorLog = message;
			path.Clear();
			vectorPath.Clear();
		}

		internal void Complete()
		{
			if (error)
				Debug.LogWarning("Path failed: " + errorLog);
			if (callback != null)
				callback(this);
		}
	}
}
