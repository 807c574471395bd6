using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Marks every navigation node of an area with a flat cell. Made on first use when the scene has
/// none.
/// </summary>
public class AreaHighlight : MonoBehaviour
{
	private static AreaHighlight _instance;

	public static AreaHighlight instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("AreaHighlight").AddComponent<AreaHighlight>();
			}
			return _instance;
		}
	}

	private readonly List<Transform> cells = new List<Transform>();

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Cells are reused between calls; those beyond the node count are switched off.
	/// </summary>
	public void ShowHighlight(List<GraphNode> _nodes)
	{
		int count = _nodes != null ? _nodes.Count : 0;
		for (int i = 0; i < count; i++)
		{
			if (i == cells.Count)
			{
				var cell = new GameObject("cell");
				cell.AddComponent<SpriteRenderer>();
				cell.transform.SetParent(transform, false);
				cell.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
				cells.Add(cell.transform);
			}
			Vector3 pos = (Vector3)_nodes[i].position;
			cells[i].position = new Vector3(pos.x, 0.01f, pos.z);
			cells[i].gameObject.SetActive(true);
		}
		for (int i = count; i < cells.Count; i++)
		{
			cells[i].gameObject.SetActive(false);
		}
	}

	public void HideHighlight()
	{
		ShowHighlight(null);
	}
}
