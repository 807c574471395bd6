/*
 * Represents one purchasable map zone: it gathers the box colliders under it, claims the
 * pathfinding grid nodes inside them by writing its index into each node's area field, and enables
 * or disables those colliders and their tap handlers. AreaManager calls ToggleArea and then Set,
 * so Set works with the colliders collected in Awake. Each ToggleArea raises the per-instance
 * OnUnlocked and the static OnGlobalUnlocked. The static constructor hooks OnGlobalUnlocked, so
 * the entities in OwnedEntities get their availability and clickability refreshed on every toggle
 * of any area.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Modeling;
using Pathfinding;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Area on Map
/// </summary>
[ExecuteInEditMode]
public class Area : MonoBehaviour
{
      /// <summary>
      /// Raised at the end of every ToggleArea with the current Unlocked value; AreaBorder
      /// re-evaluates its visibility from it.
      /// </summary>
      public event Action<bool> OnUnlocked;

	private int index;

	[SerializeField]
	[HideInInspector]
	private BoxCollider zoneBorder;

	/// <summary>
	/// Occurs when unlocked.
	/// </summary>
	public static event Action<Area,bool> OnGlobalUnlocked;

	static Area()
	{
		// Because this subscription is made in the static constructor, it exists before any other
		// code can touch the event, so ReenableEntities runs first for every area's toggle.
		OnGlobalUnlocked += ReenableEntities;
	}

	public BoxCollider ZoneBorder
	{
		get
		{
			// When no collider was serialized, this falls back to the BoxCollider on this
			// GameObject and caches it.
			return zoneBorder ?? (zoneBorder = GetComponent<BoxCollider>());
		}
		set
		{
			zoneBorder = value;
		}
	}

	#region BorderType

	[SerializeField]
	[Candlelight.PropertyBackingField("BorderType")]
	private ZoneBorderElement borderType;

	public ZoneBorderElement BorderType
	{
		get
		{
			return borderType;
		}
		set
		{
			if (borderType != value)
			{
				borderType = value;
			}
			else
			{
				borderType = value;
			}
		}
	}

	#endregion

	/// <summary>
	/// Set assigns this value, and ApplyAreasToMap passes each area's position in
	/// AreaManager.Areas.
	/// </summary>
	public int GetIndex { get { return index; } }

	/// <summary>
	/// These are the entity IDs that ReenableEntities updates; the array is read without a null
	/// check, so it must be assigned before any area toggles.
	/// </summary>
	[SerializeField]
	public ushort[] OwnedEntities;

	[NonSerialized]
	public bool Unlocked = false;

	/// <summary>
	/// Awake fills this once with every BoxCollider returned for this hierarchy, including one on
	/// this object. It drives node lookup, neighbour search and tap handling.
	/// </summary>
	private List<BoxCollider> colliders = new List<BoxCollider>();

	public readonly List<GraphNode> nodes = new List<GraphNode>();

	[NonSerialized]
	public AreaManager.AreaData Data;

	private void Awake()
	{
		IEnumerator enumerator = GetComponentsInChildren<BoxCollider>().GetEnumerator();
		while (enumerator.MoveNext())
		{
			colliders.Add(enumerator.Current as BoxCollider);
		}
	}

	private static void ReenableEntities(Area _area, bool _b)
	{
		EntitiesController entities = Player.Current.Entities;
		// An entity is available while the area is unlocked or while it is currently offered for
		// purchase.
		bool available = _area.CanBuy || _area.Unlocked;

		for (int i = _area.OwnedEntities.Length - 1; i >= 0; i--)
		{
			EntityBase e = entities.GetEntityByID(_area.OwnedEntities[i]);

			// IDs with no matching entity in the current player's controller are skipped.
			if (e == null)
			{
				continue;
			}

			EntityClicker ec = e as EntityClicker;
			if (ec != null)
			{
				ec.IsAvailable = available;
			}

			ComponentMapObjectData data = e.GetData<ComponentMapObjectData>();
			// Entities without map-object data get only the availability update above.
			if (data != null)
			{
				data.IsClickableSet(_area, _b, 1);
			}
		}
	}

	public void Set(int index, bool unlocked)
	{
		this.index = index;
		Unlocked = unlocked;
		// Nodes are collected and stamped with the index only while the list is empty, so later
		// calls update just the stored index and the Unlocked flag.
		if (nodes.Count == 0)
		{
			GetNodes();
			ApplyNavArea(index);
		}
	}

	public void ToggleHighlight(bool show)
	{
		if (show)
		{
			AreaHighlight.instance.ShowHighlight(this.nodes);
		}
		else
		{
			AreaHighlight.instance.HideHighlight();
		}
	}

	/// <summary>
	/// Only ToggleArea sets this; it holds the purchasability that AreaManager computed on its last
	/// refresh.
	/// </summary>
	public bool CanBuy
	{
		get;
		private set;
	}

	public void ToggleArea(bool _colliderEnabled, bool _canBuy)
	{
		CanBuy = _canBuy;
		{
			OnTapListener y;
			// A listener is added only when enabling a collider that has none and is destroyed
			// only when disabling, so repeated calls never stack tap handlers.
			for (int i = 0; i < colliders.Count; i++)
			{
				colliders[i].enabled = _colliderEnabled;

				y = colliders[i].GetComponent<OnTapListener>();
				if (!y && _colliderEnabled)
				{
					y = colliders[i].gameObject.AddComponent<OnTapListener>();
					y.onTap = () =>
					{
						// Taps are ignored unless the active player is the current one.
						if(!Player.Active.IsCurrent())
						{
							return;
						}

						// AreaManager selects the area on the first tap and fires onActivate only
						// on a tap on the area that is already selected; the GUI is notified
						// either way.
						AreaManager.instance.Activate(index);

						Mimenia.SDK.GUI.GUIManager.Instanse.OnAreaSelect(this);
					};
				}
				else 
				if (y && !_colliderEnabled)
				{
					Destroy(y);
				}
			}
		}

		gameObject.SetActive(_colliderEnabled);

		// Both events report Unlocked as the last Set left it, not the collider flag passed to
		// this method.
		OnUnlocked.Execute(Unlocked);

		OnGlobalUnlocked.Execute(this, Unlocked);
	}

	private void GetNodes()
	{
		GridGraph _graph = AstarPath.active.astarData.gridGraph;
		foreach (BoxCollider c in colliders)
		{
			if (c != null)
			{
				nodes.AddRange(_graph.GetNodesInArea(c.bounds));
			}
		}
	}

	/// <summary>
	/// Widening each bound by 4 units on X and Z adds 2 on every side. The method then returns the
	/// distinct node area values found, minus this area's index. For example, node values 3, 3, 5,
	/// 7 for area 3 give [5, 7]. The result is only meaningful after every area has stamped its
	/// nodes through Set.
	/// </summary>
	public List<int> GetNeighborsIndices()
	{
		Bounds[] bounds = new Bounds[colliders.Count];

		// Увеличиваем размер коллайдера, чтобы не натыкаться на 0.3 отступы
		for (int i = 0; i < bounds.Length; i++)
		{
			Bounds b = colliders[i].bounds;
			b.size = new Vector3(b.size.x + 4, b.size.y, b.size.z + 4);
			bounds[i] = b;
		}

		List<GraphNode> nodes = new List<GraphNode>();
		GridGraph _graph = AstarPath.active.astarData.gridGraph;
		for (int i = 0; i < bounds.Length; i++)
		{
			nodes.AddRange(_graph.GetNodesInArea(bounds[i]));
		}
		List<int> neighborIndices = new List<int>();
		for (int i = 0; i < nodes.Count; i++)
		{
			if (!neighborIndices.Contains(nodes[i].area))
			{
				neighborIndices.Add(nodes[i].area);
			}
		}

		neighborIndices.Remove(index);

		return neighborIndices;
	}

	private void ApplyNavArea(int index)
	{
		foreach (GraphNode n in nodes)
		{
			n.area = index;
		}
	}

	/// <summary>
	/// Returns true if area has this object inside it's border
	/// </summary>
	/// <param name="_position">Position in world space</param>
	public bool IsInside(Vector3 _position)
	{
		BoxCollider bc = ZoneBorder;

		if (bc == null)
		{
			return false;
		}

		// The bounds use the collider's unscaled size and its center offset by this transform's
		// position, so the object's rotation and scale are ignored.
		Bounds b = new Bounds(transform.position + bc.center, bc.size);

		return _position.IsInside(b);
	}
}
