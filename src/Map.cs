using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The island map: which navigation nodes the map objects stand on, the selected map object and
/// the map object being dragged into place.
/// A drag (StartDrag) makes the object follow the pointer while it is held, snapped to the grid.
/// When it is let go, BeforeDragEnd decides whether the confirm bubble is shown (a tap on it
/// confirms); without it the drop is confirmed at once. A confirmed drop on a free place ends the drag with
/// the confirm callback. A drop on a place that is not free asks BeforeDragCancel (failed = true)
/// and is cancelled if allowed, else the object stays to be moved again. A tap elsewhere on the map
/// asks BeforeDragCancel (failed = false) and cancels if allowed: the object
/// goes back where the drag began and the cancel callback runs.
/// </summary>
public class Map : MonoBehaviour
{
	public delegate void DragEndHandler(ref bool _showConfirm);
	public delegate void DragCancelHandler(ref bool _isAllowed, bool _failedToAccept);

	public static Map instance;

	public static event DragEndHandler BeforeDragEnd;
	public static event DragCancelHandler BeforeDragCancel;

	/// <summary>Safety zone width around NormalWithSafety objects, in nodes.</summary>
	public const int SafetyRing = 1;
	/// <summary>Width of the bonus ring around the safety ring, in nodes.</summary>
	public const int BonusRing = 1;

	public MapObject DraggedObject { get; private set; }
	public MapObject SelectedObject { get; private set; }

	private Action onDragConfirm;
	private Action onDragCancel;
	private Vector3 dragStartPosition;
	private bool dragHeld;
	private bool dragDropped;

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		GameCamera.OnClick += OnMapClick;
	}

	void OnDisable()
	{
		GameCamera.OnClick -= OnMapClick;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static GridGraph Graph
	{
		get { return AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null; }
	}

	#region Navigation nodes

	/// <summary>
	/// Gives the object the nodes inside _bounds: they get it as their map object and its penalty,
	/// and its Nodes list holds them. The nodes it had before are released first. Nodes another
	/// object stands on are only taken with _forceClear. A NormalWithSafety object also covers the
	/// ring around it with its safety zone (SafetyNodes); BonusNodes are the ring beyond. Free
	/// walkers take no nodes. With _release the object only lets its nodes go.
	/// </summary>
	public static void ApplyNavArea(Bounds _bounds, MapObject _object, bool _release, bool _forceClear)
	{
		Release(_object, _forceClear);
		if (_release || _object.ObjectType == MapObject.Type.FreeWalker)
		{
			return;
		}

		GridGraph graph = Graph;
		if (graph == null)
		{
			return;
		}

		if (_object.Nodes == null) _object.Nodes = new List<GraphNode>();
		if (_object.SafetyNodes == null) _object.SafetyNodes = new List<GraphNode>();
		if (_object.BonusNodes == null) _object.BonusNodes = new List<GraphNode>();

		List<GraphNode> inner = graph.GetNodesInArea(_bounds);
		foreach (GraphNode node in inner)
		{
			if (node.mapObject == null || node.mapObject == _object || _forceClear)
			{
				node.mapObject = _object;
				node.Penalty = (uint)_object.Penalty;
			}
			_object.Nodes.Add(node);
		}

		List<GraphNode> safety = Ring(graph, _bounds, 0, SafetyRing);
		if (_object.ObjectType == MapObject.Type.NormalWithSafety)
		{
			foreach (GraphNode node in safety)
			{
				if (node.SafetyZones == null)
				{
					node.SafetyZones = new List<MapObject>();
				}
				node.SafetyZones.AddOnce(_object);
				_object.SafetyNodes.Add(node);
			}
		}
		_object.BonusNodes.AddRange(Ring(graph, _bounds, SafetyRing, SafetyRing + BonusRing));
	}

	private static void Release(MapObject _object, bool _forceClear)
	{
		if (_object.Nodes != null)
		{
			foreach (GraphNode node in _object.Nodes)
			{
				if (node.mapObject == _object || _forceClear)
				{
					node.mapObject = null;
					node.Penalty = 0;
				}
			}
			_object.Nodes.Clear();
		}
		if (_object.SafetyNodes != null)
		{
			foreach (GraphNode node in _object.SafetyNodes)
			{
				if (node.SafetyZones != null)
				{
					node.SafetyZones.Remove(_object);
				}
			}
			_object.SafetyNodes.Clear();
		}
		if (_object.BonusNodes != null)
		{
			_object.BonusNodes.Clear();
		}
	}

	/// <summary>
	/// The nodes between _from and _to node widths around the bounds.
	/// </summary>
	private static List<GraphNode> Ring(GridGraph _graph, Bounds _bounds, int _from, int _to)
	{
		var result = _graph.GetNodesInArea(Grow(_bounds, _to * _graph.nodeSize));
		List<GraphNode> hole = _graph.GetNodesInArea(Grow(_bounds, _from * _graph.nodeSize));
		result.RemoveAll(hole.Contains);
		return result;
	}

	private static Bounds Grow(Bounds _bounds, float _width)
	{
		_bounds.Expand(new Vector3(_width * 2f, 0f, _width * 2f));
		return _bounds;
	}

	/// <summary>
	/// Moves _position so that a footprint of _size centred on it covers whole grid cells.
	/// </summary>
	public static Vector3 SnapToNavGrid(Vector3 _position, Vector3 _size)
	{
		GridGraph graph = Graph;
		float cell = graph != null ? graph.nodeSize : 1f;
		Vector3 origin = graph != null ? graph.center - new Vector3(graph.width * cell * 0.5f, 0f, graph.depth * cell * 0.5f) : Vector3.zero;
		float sizeX = Mathf.Ceil(Mathf.Abs(_size.x) / cell) * cell;
		float sizeZ = Mathf.Ceil(Mathf.Abs(_size.z) / cell) * cell;

		_position.x = origin.x + Mathf.Round((_position.x - sizeX * 0.5f - origin.x) / cell) * cell + sizeX * 0.5f;
		_position.z = origin.z + Mathf.Round((_position.z - sizeZ * 0.5f - origin.z) / cell) * cell + sizeZ * 0.5f;
		return _position;
	}

	/// <summary>
	/// True when the object may stand at _position: every cell of its footprint is on the grid,
	/// walkable, in an unlocked area of its group, free of roads, and free of other objects and
	/// their safety zones (or accepted by the object's own node check).
	/// </summary>
	public static bool CheckFreeSpace(MapObject _object, Vector3 _position)
	{
		GridGraph graph = Graph;
		if (graph == null)
		{
			return false;
		}
		Bounds bounds = _object.BoundingBoxCeiledFor(_position);
		List<GraphNode> nodes = graph.GetNodesInArea(bounds);
		int cells = Mathf.RoundToInt(bounds.size.x / graph.nodeSize) * Mathf.RoundToInt(bounds.size.z / graph.nodeSize);
		if (nodes.Count == 0 || nodes.Count < cells)
		{
			return false;
		}
		foreach (GraphNode node in nodes)
		{
			if (!IsNodeFree(_object, node))
			{
				return false;
			}
		}
		return true;
	}

	private static bool IsNodeFree(MapObject _object, GraphNode _node)
	{
		if (!_node.Walkable || _node.Tag != 0 || _node.area < 0)
		{
			return false;
		}
		bool[] unlocked = AreaManager.unlockedAreas;
		if (unlocked == null || _node.area >= unlocked.Length || !unlocked[_node.area])
		{
			return false;
		}
		AreaManager.AreaData area = AreaManager.instance != null ? AreaManager.instance[_node.area] : null;
		if (area != null && (area.GroupMask & _object.GroupMask) == 0)
		{
			return false;
		}

		if (_object.NodeIsAvailable != null)
		{
			return _object.NodeIsAvailable(_object, _object.data != null ? _object.data.Entity.EntityData : null, _node);
		}
		if (_node.mapObject != null && _node.mapObject != _object)
		{
			return false;
		}
		// A node has one owner; another object standing on it holds it in its Nodes.
		foreach (MapObject other in MapObject.objectList)
		{
			if (other != _object && other.Nodes != null && other.Nodes.Contains(_node))
			{
				return false;
			}
		}
		if (_node.SafetyZones != null)
		{
			foreach (MapObject zone in _node.SafetyZones)
			{
				if (zone != null && zone != _object)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Looks for a free place for the object at _position or around it, ring by ring outward, trying
	/// at most _maxTries places.
	/// </summary>
	public static bool FindFreeSpace(MapObject _object, Vector3 _position, out Vector3 _result, int _maxTries = 200)
	{
		GridGraph graph = Graph;
		float cell = graph != null ? graph.nodeSize : 1f;
		Vector3 start = SnapToNavGrid(_position, _object.MapSize);
		int tries = 0;
		for (int radius = 0; tries < _maxTries; radius++)
		{
			for (int x = -radius; x <= radius && tries < _maxTries; x++)
			{
				for (int z = -radius; z <= radius && tries < _maxTries; z++)
				{
					// Only the ring's border; the inside was tried with smaller radii.
					if (Mathf.Abs(x) != radius && Mathf.Abs(z) != radius)
					{
						continue;
					}
					tries++;
					Vector3 candidate = start + new Vector3(x * cell, 0f, z * cell);
					if (CheckFreeSpace(_object, candidate))
					{
						_result = candidate;
						return true;
					}
				}
			}
		}
		_result = _position;
		return false;
	}

	#endregion

	#region Selection

	/// <summary>
	/// Makes the object the selected one; the one selected before is deselected.
	/// </summary>
	public void SelectMapObject(MapObject _object)
	{
		if (SelectedObject != null && SelectedObject != _object)
		{
			SelectedObject.Deselect();
		}
		SelectedObject = _object;
		if (_object == null)
		{
			return;
		}
		if (MapObject.onMapObjectSelect != null)
		{
			MapObject.onMapObjectSelect(_object);
		}
		_object.Select();
	}

	public void DeselectCurrentMapObject()
	{
		if (SelectedObject != null)
		{
			SelectedObject.Deselect();
		}
		SelectedObject = null;
	}

	private void OnMapClick(Transform _target)
	{
		if (DraggedObject != null)
		{
			if (_target == null || !_target.IsChildOf(DraggedObject.transform))
			{
				CancelDrag(false);
			}
			return;
		}
		if (_target == null)
		{
			DeselectCurrentMapObject();
		}
	}

	#endregion

	#region Drag

	/// <summary>
	/// Starts dragging the object; see the class summary. A drag already running is cancelled.
	/// </summary>
	public void StartDrag(MapObject _object, Action _onConfirm, Action _onCancel)
	{
		if (DraggedObject != null && DraggedObject != _object)
		{
			CancelDrag(false);
		}
		DeselectCurrentMapObject();

		DraggedObject = _object;
		onDragConfirm = _onConfirm;
		onDragCancel = _onCancel;
		dragStartPosition = _object.transform.position;
		dragHeld = Input.GetMouseButton(0);
		dragDropped = false;

		// The object does not block its own way while it moves.
		ApplyNavArea(_object.BoundingBox, _object, true, false);
	}

	void Update()
	{
		MapObject dragged = DraggedObject;
		if (DraggedObject == null)
		{
			if (!ReferenceEquals(dragged, null))
			{
				ClearDrag();
			}
			return;
		}

		if (!dragHeld && Input.GetMouseButtonDown(0) && GameCamera.instance != null)
		{
			foreach (GameObject hit in GameCamera.instance.GetScreenPointObjects())
			{
				// A press on a bubble over the object is the bubble's tap.
				if (hit.GetComponent<Bubble>() != null)
				{
					break;
				}
				if (hit.transform.IsChildOf(dragged.transform))
				{
					dragHeld = true;
					dragDropped = false;
					Bubbles.HideConfirm(dragged.BubbleNode);
					break;
				}
			}
		}

		if (dragHeld)
		{
			if (Input.GetMouseButton(0))
			{
				if (GameCamera.instance != null)
				{
					Vector3 point = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);
					dragged.transform.position = SnapToNavGrid(point, dragged.MapSize).SetY(dragged.transform.position.y);
				}
				return;
			}
			dragHeld = false;
		}

		if (!dragDropped)
		{
			dragDropped = true;
			Drop();
		}
	}

	/// <summary>
	/// The object was let go: confirm it at once or show the confirm bubble.
	/// </summary>
	private void Drop()
	{
		bool showConfirm = true;
		if (BeforeDragEnd != null)
		{
			BeforeDragEnd(ref showConfirm);
		}
		if (DraggedObject == null)
		{
			return;
		}

		if (!showConfirm)
		{
			ConfirmDrag();
			return;
		}

		Bubbles.ShowConfirm(DraggedObject.BubbleNode, ConfirmDrag);
	}

	/// <summary>
	/// Places the dragged object where it is, if the place is free.
	/// </summary>
	private void ConfirmDrag()
	{
		MapObject dragged = DraggedObject;
		if (dragged == null)
		{
			return;
		}

		if (!CheckFreeSpace(dragged, dragged.transform.position))
		{
			bool allowed = true;
			if (BeforeDragCancel != null)
			{
				BeforeDragCancel(ref allowed, true);
			}
			if (allowed)
			{
				EndDrag(false);
			}
			return;
		}

		EndDrag(true);
	}

	/// <summary>
	/// Cancels the drag unless a BeforeDragCancel handler forbids it; true when cancelled.
	/// </summary>
	private bool CancelDrag(bool _failedToAccept)
	{
		if (DraggedObject == null)
		{
			return false;
		}
		bool allowed = true;
		if (BeforeDragCancel != null)
		{
			BeforeDragCancel(ref allowed, _failedToAccept);
		}
		if (!allowed)
		{
			return false;
		}
		EndDrag(false);
		return true;
	}

	private void EndDrag(bool _confirmed)
	{
		MapObject dragged = DraggedObject;
		Action callback = _confirmed ? onDragConfirm : onDragCancel;

		if (dragged.View != null)
		{
			Bubbles.HideConfirm(dragged.BubbleNode);
		}
		if (!_confirmed)
		{
			dragged.transform.position = dragStartPosition;
		}
		ClearDrag();
		dragged.ApplyToMap();

		if (callback != null)
		{
			callback();
		}
	}

	private void ClearDrag()
	{
		DraggedObject = null;
		onDragConfirm = null;
		onDragCancel = null;
		dragHeld = false;
		dragDropped = false;
	}

	#endregion
}
