// Stands in for A* Pathfinding's AstarPath (global namespace) and Seeker: the scene component that
// holds the grid graph (scanned on Awake) and works off path requests in its Update, one frame
// after they are made, as the original does asynchronously.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	/// <summary>The AstarPath of the scene (the last one awoken).</summary>
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	public bool scanOnStartup = true;

	readonly Queue<Path> queue = new Queue<Path>();

	void Awake()
	{
		active = this;
		if (scanOnStartup)
			Scan();
	}

	void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	/// <summary>Rebuilds the grid's nodes.</summary>
	public void Scan()
	{
		astarData.gridGraph.Scan();
	}

	public NNInfo GetNearest(Vector3 position)
	{
		return astarData.gridGraph.GetNearest(position);
	}

	internal void Enqueue(Path p)
	{
		queue.Enqueue(p);
	}

	void Update()
	{
		// Requests made while these run wait for the next frame.
		int n = queue.Count;
		for (int i = 0; i < n; i++)
		{
			Path p = queue.Dequeue();
			astarData.gridGraph.Search(p);
			p.Complete();
		}
	}
}

/// <summary>Asks the scene's AstarPath for a path; the callback gets it once searched.</summary>
public class Seeker : MonoBehaviour
{
	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
	{
		var p = new Path { startPoint = start, endPoint = end, callback = callback };
		if (AstarPath.active == null)
		{
			p.Fail("There is no AstarPath in the scene");
			p.Complete();
			return p;
		}
		AstarPath.active.Enqueue(p);
		return p;
	}
}
