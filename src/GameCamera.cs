using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// The camera over the island. It moves its rig so that a ground point (the pivot) stays in the
/// middle of the view: scripts Show, Follow, MoveTo and Zoom it, the player pans it by dragging.
/// It is also the game's tap dispatcher: a tap goes to the UI under the pointer if there is any
/// (OnClickUI may filter the hits), otherwise to the map object under it, which gets the "OnTap"
/// or "OnLongPress" message after OnClick and the OnClickEntity chain. Taps come from the pointer
/// (Input) or from Tap. Restrictions (set by Block and Allow, per owner) limit what the
/// player may do; while any Allow is active, everything it does not permit is restricted, except
/// taps on its target entities and UI objects.
/// </summary>
public class GameCamera : MonoBehaviour
{
	[Flags]
	public enum Restrictions
	{
		None = 0,
		/// <summary>The player pans the camera.</summary>
		Move = 1 << 0,
		/// <summary>The player zooms the camera.</summary>
		Zoom = 1 << 1,
		/// <summary>A camera panned out of Limits eases back in.</summary>
		MoveBack = 1 << 2,
		/// <summary>Taps on map sprites that are not entities (clickers, items, areas).</summary>
		Sprite = 1 << 3,
		/// <summary>Taps on entities.</summary>
		Clicks = 1 << 4,
		/// <summary>Taps on the UI.</summary>
		UI = 1 << 5,
		/// <summary>Read by the building drag.</summary>
		NoBuilding = 1 << 6,
		/// <summary>Read by the quest notifications.</summary>
		ClickerCameraControl = 1 << 7,
		/// <summary>Read by the drop popups.</summary>
		NoPopups = 1 << 8,
		Everything = (1 << 9) - 1,
	}

	/// <summary>
	/// Zoom presets, in hundredths of the zoom range (0 closest, 100 farthest). AlternateClamp
	/// brings a scripted close-up back into the player's range.
	/// </summary>
	public enum ZoomLevel
	{
		AlternateClamp = -1,
		Close = 25,
		HIGH = Close,
		Middle = 50,
		Normal = 75,
		NORMAL = Normal,
		DIVISION = 100,
	}

	private class Permission
	{
		public Restrictions Allowed;
		public IList<EntityBase> Targets;
		public IList<GameObject> UITargets;
	}

	public static GameCamera instance;

	public Camera camera;

	[Tooltip("Orthographic size at zoom 0 and at zoom 1")]
	public float MinSize = 3f;
	public float MaxSize = 12f;
	[Tooltip("Closest zoom the player gets; scripted close-ups may go below it")]
	public float PlayerMinZoom = 0.2f;
	[Range(0f, 1f)]
	public float zoom = 0.6f;
	[Tooltip("Pivot area (x, z) the player may pan over; an empty rect means no limit")]
	public Rect Limits;
	public float MoveSpeed = 5f;
	public float ZoomSpeed = 5f;
	public float LongPressTime = 0.6f;
	public float DragThreshold = 10f;

	/// <summary>Raised at the start of every tap, before it is dispatched.</summary>
	public event Action preClick;
	/// <summary>Raised once when the camera reaches the point given to Show.</summary>
	public event Action onCameraReach;

	/// <summary>Every map tap with the object hit, or null for the bare ground.</summary>
	public static event Action<Transform> OnClick;
	/// <summary>Each handler may redirect the tapped object (the bool tells a long press).</summary>
	public static event Func<Transform, bool, Transform> OnClickEntity;
	/// <summary>Every UI tap with the UI hits, topmost first; handlers may remove hits.</summary>
	public static event Action<List<RaycastResult>, PointerEventData> OnClickUI;

	/// <summary>The transforms the camera follows now.</summary>
	public static readonly List<Transform> CurrentZoomTargets = new List<Transform>();

	private static readonly Dictionary<Object, Restrictions> blocks = new Dictionary<Object, Restrictions>();
	private static readonly Dictionary<Object, Permission> permissions = new Dictionary<Object, Permission>();
	private static Restrictions restrictions = Restrictions.None;

	private Camera cameraActive;
	private Vector3? showTarget;

	private bool pressed, panning, longPressed, pressOverUI;
	private Vector3 pressPosition, lastPointer;
	private float pressTime;
	private float lastPinch;

	private float shakeEnd, shakeLength, shakeAmplitude;
	private bool shakeFade;
	private Vector3 shakeOffset;

	private bool dispatching;
	private Vector3 dispatchPosition;

	/// <summary>
	/// The camera taps and screen points are read through; the game camera unless a tutorial sets
	/// another.
	/// </summary>
	public Camera CameraActive
	{
		get { return cameraActive != null ? cameraActive : camera; }
		set { cameraActive = value; }
	}

	private Vector3 PointerPosition
	{
		get { return dispatching ? dispatchPosition : Input.mousePosition; }
	}

	void Awake()
	{
		instance = this;
		if (camera == null)
		{
			camera = GetComponent<Camera>() ?? GetComponentInChildren<Camera>();
		}
		if (camera == null)
		{
			camera = Camera.main;
		}
		CurrentZoomTargets.Clear();
		UpdateRestrictions();
		ApplyZoom(true);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	#region Restrictions

	/// <summary>
	/// Restricts _restrictions for as long as _owner keeps the block; a new call replaces the
	/// owner's earlier block.
	/// </summary>
	public static void Block(Object _owner, Restrictions _restrictions)
	{
		blocks[_owner] = _restrictions;
		UpdateRestrictions();
	}

	public static void Unblock(Object _owner)
	{
		blocks.Remove(_owner);
		UpdateRestrictions();
	}

	public static void Allow(Object _owner, Restrictions _allowed, IList<EntityBase> _targets, IList<GameObject> _uiTargets)
	{
		permissions[_owner] = new Permission { Allowed = _allowed, Targets = _targets, UITargets = _uiTargets };
		UpdateRestrictions();
	}

	/// <summary>
	/// Restricts everything but _allowed for as long as _owner keeps the permission; taps on
	/// _targets and on _uiTargets (and their children) stay possible. The lists are read at each
	/// tap, so changing them needs no new call. A new call replaces the owner's earlier one.
	/// </summary>
	public static void Allow(Object _owner, Restrictions _allowed, IList<EntityBase> _targets = null, params GameObject[] _uiTargets)
	{
		Allow(_owner, _allowed, _targets, (IList<GameObject>)_uiTargets);
	}

	public static void Disallow(Object _owner)
	{
		permissions.Remove(_owner);
		UpdateRestrictions();
	}

	public static Restrictions GetRestrictions()
	{
		return restrictions;
	}

	/// <summary>
	/// Recomputes the restrictions: every block, plus everything while an Allow is active, less
	/// what the Allows permit. Owners that were destroyed are dropped.
	/// </summary>
	public static void UpdateRestrictions()
	{
		DropDestroyed(blocks);
		DropDestroyed(permissions);

		Restrictions result = Restrictions.None;
		foreach (Restrictions block in blocks.Values)
		{
			result |= block;
		}
		if (permissions.Count > 0)
		{
			Restrictions allowed = Restrictions.None;
			foreach (Permission p in permissions.Values)
			{
				allowed |= p.Allowed;
			}
			result = (result | Restrictions.Everything) & ~allowed;
		}
		restrictions = result;
	}

	private static void DropDestroyed<T>(Dictionary<Object, T> _map)
	{
		List<Object> dead = null;
		foreach (Object key in _map.Keys)
		{
			if (key == null)
			{
				(dead ?? (dead = new List<Object>())).Add(key);
			}
		}
		if (dead != null)
		{
			foreach (Object key in dead)
			{
				_map.Remove(key);
			}
		}
	}

	private static bool IsRestricted(Restrictions _flag)
	{
		return (restrictions & _flag) != Restrictions.None;
	}

	private static bool IsAllowedTarget(EntityBase _entity)
	{
		foreach (Permission p in permissions.Values)
		{
			if (p.Targets != null && p.Targets.Contains(_entity))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsAllowedUITarget(Transform _object)
	{
		foreach (Permission p in permissions.Values)
		{
			if (p.UITargets == null)
			{
				continue;
			}
			foreach (GameObject go in p.UITargets)
			{
				if (go != null && _object.IsChildOf(go.transform))
				{
					return true;
				}
			}
		}
		return false;
	}

	#endregion

	#region Taps

	/// <summary>
	/// Delivers a tap (or a long press) at a screen point, as the player's finger would.
	/// </summary>
	public void Tap(Vector3 _screenPosition, bool _longPress = false)
	{
		BeginDispatch(_screenPosition);
		try
		{
			preClick.Execute();

			if (TapUI(_screenPosition))
			{
				return;
			}

			Transform hit = null;
			RaycastHit info;
			if (Physics.Raycast(CameraActive.ScreenPointToRay(_screenPosition), out info))
			{
				hit = info.transform;
			}
			TapMap(hit, _longPress);
		}
		finally
		{
			dispatching = false;
		}
	}

	private void BeginDispatch(Vector3 _screenPosition)
	{
		dispatching = true;
		dispatchPosition = _screenPosition;
	}

	/// <summary>
	/// Returns false when no UI is under the point.
	/// </summary>
	private bool TapUI(Vector3 _screenPosition)
	{
		EventSystem eventSystem = EventSystem.current;
		var data = new PointerEventData(eventSystem)
		{
			position = _screenPosition,
			pressPosition = _screenPosition,
			clickCount = 1,
		};
		var results = new List<RaycastResult>();
		if (eventSystem != null)
		{
			eventSystem.RaycastAll(data, results);
		}
		if (results.Count == 0)
		{
			return false;
		}

		if (IsRestricted(Restrictions.UI))
		{
			results.RemoveAll(r => r.gameObject == null || !IsAllowedUITarget(r.gameObject.transform));
		}
		if (OnClickUI != null)
		{
			OnClickUI(results, data);
		}

		if (results.Count > 0)
		{
			GameObject target = results[0].gameObject;
			data.pointerCurrentRaycast = results[0];
			data.pointerPressRaycast = results[0];
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
		}
		return true;
	}

	private void TapMap(Transform _target, bool _longPress)
	{
		if (OnClick != null)
		{
			OnClick(_target);
		}
		if (_target == null)
		{
			return;
		}

		if (OnClickEntity != null)
		{
			foreach (Func<Transform, bool, Transform> redirect in OnClickEntity.GetInvocationList())
			{
				_target = redirect(_target, _longPress);
			}
			if (_target == null)
			{
				return;
			}
		}

		EntityView view = _target.GetComponentInParent<EntityView>();
		if (view != null && view.Entity != null)
		{
			if (IsRestricted(Restrictions.Clicks) && !IsAllowedTarget(view.Entity) && !IsAllowedUITarget(_target))
			{
				return;
			}
		}
		else if (IsRestricted(Restrictions.Sprite) && !IsAllowedUITarget(_target))
		{
			return;
		}

		_target.gameObject.SendMessage(_longPress ? "OnLongPress" : "OnTap", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// The nearest object under the pointer, or null.
	/// </summary>
	public GameObject GetScreenPointObject()
	{
		RaycastHit info;
		return Physics.Raycast(CameraActive.ScreenPointToRay(PointerPosition), out info) ? info.transform.gameObject : null;
	}

	/// <summary>
	/// Every object under the pointer, nearest first.
	/// </summary>
	public GameObject[] GetScreenPointObjects()
	{
		RaycastHit[] hits = Physics.RaycastAll(CameraActive.ScreenPointToRay(PointerPosition));
		Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		var result = new GameObject[hits.Length];
		for (int i = 0; i < hits.Length; i++)
		{
			result[i] = hits[i].transform.gameObject;
		}
		return result;
	}

	#endregion

	#region Pointer

	void Update()
	{
		Vector3 pointer = Input.mousePosition;

		if (Input.GetMouseButtonDown(0))
		{
			pressed = true;
			panning = false;
			longPressed = false;
			pressPosition = pointer;
			lastPointer = pointer;
			pressTime = Time.time;
			pressOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
		}

		if (pressed && Input.GetMouseButton(0))
		{
			if (!panning && !longPressed && (pointer - pressPosition).magnitude > DragThreshold)
			{
				panning = !pressOverUI;
			}
			if (panning)
			{
				Pan(lastPointer, pointer);
			}
			else if (!longPressed && !pressOverUI && Time.time - pressTime >= LongPressTime)
			{
				longPressed = true;
				Tap(pressPosition, true);
			}
			lastPointer = pointer;
		}

		// A press that began over the UI belongs to the UI: its release taps no map object.
		if (pressed && Input.GetMouseButtonUp(0))
		{
			pressed = false;
			if (!panning && !longPressed && !pressOverUI)
			{
				Tap(pointer);
			}
		}

		UpdatePlayerZoom();
	}

	/// <summary>
	/// Keeps the ground point under the finger under it, unless moving is restricted or a map
	/// object is being dragged.
	/// </summary>
	private void Pan(Vector3 _from, Vector3 _to)
	{
		if (IsRestricted(Restrictions.Move) || (Map.instance != null && Map.instance.DraggedObject != null))
		{
			return;
		}
		Vector3 delta = ScreenPointToNavCoord(_from) - ScreenPointToNavCoord(_to);
		delta.y = 0;
		if (delta == Vector3.zero)
		{
			return;
		}
		showTarget = null;
		CurrentZoomTargets.Clear();
		transform.position += delta;
	}

	private void UpdatePlayerZoom()
	{
		if (IsRestricted(Restrictions.Zoom))
		{
			return;
		}
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel != 0)
		{
			Zoom(Mathf.Clamp(zoom - wheel, PlayerMinZoom, 1f));
		}
		if (Input.touchCount == 2)
		{
			float pinch = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
			if (lastPinch > 0 && pinch > 0)
			{
				Zoom(Mathf.Clamp(zoom * lastPinch / pinch, PlayerMinZoom, 1f));
			}
			lastPinch = pinch;
		}
		else
		{
			lastPinch = 0;
		}
	}

	#endregion

	#region Movement

	void LateUpdate()
	{
		transform.position -= shakeOffset;
		shakeOffset = Vector3.zero;

		if (CurrentZoomTargets.Count > 0)
		{
			Vector3 sum = Vector3.zero;
			int count = 0;
			foreach (Transform target in CurrentZoomTargets)
			{
				if (target != null)
				{
					sum += target.position;
					count++;
				}
			}
			if (count > 0)
			{
				MoveTowards(ToGround(sum / count));
			}
		}
		else if (showTarget.HasValue)
		{
			if (MoveTowards(showTarget.Value))
			{
				showTarget = null;
				Action reach = onCameraReach;
				onCameraReach = null;
				reach.Execute();
			}
		}
		else if (!pressed && !IsRestricted(Restrictions.MoveBack) && Limits.width > 0 && Limits.height > 0)
		{
			Vector3 pivot = GetPivot();
			var inside = new Vector3(Mathf.Clamp(pivot.x, Limits.xMin, Limits.xMax), 0f, Mathf.Clamp(pivot.z, Limits.yMin, Limits.yMax));
			if (inside != pivot.SetY(0f))
			{
				MoveTowards(inside);
			}
		}

		ApplyZoom(false);

		if (Time.time < shakeEnd)
		{
			float power = shakeFade ? (shakeEnd - Time.time) / shakeLength : 1f;
			shakeOffset = UnityEngine.Random.insideUnitSphere * shakeAmplitude * power;
			transform.position += shakeOffset;
		}
	}

	/// <summary>
	/// Eases the pivot toward _point; true once it is there.
	/// </summary>
	private bool MoveTowards(Vector3 _point)
	{
		Vector3 delta = _point - GetPivot();
		delta.y = 0;
		if (delta.sqrMagnitude < 0.0025f)
		{
			transform.position += delta;
			return true;
		}
		transform.position += delta * Mathf.Min(1f, Time.deltaTime * MoveSpeed);
		return false;
	}

	private void ApplyZoom(bool _instant)
	{
		if (camera == null)
		{
			return;
		}
		float size = Mathf.Lerp(MinSize, MaxSize, zoom);
		camera.orthographicSize = _instant ? size : Mathf.Lerp(camera.orthographicSize, size, Mathf.Min(1f, Time.deltaTime * ZoomSpeed));
	}

	/// <summary>
	/// The ground point seen through _point: a raised point is moved down along the view.
	/// </summary>
	private Vector3 ToGround(Vector3 _point)
	{
		Vector3 forward = camera != null ? camera.transform.forward : transform.forward;
		if (Mathf.Abs(forward.y) < 0.0001f)
		{
			return _point.SetY(0f);
		}
		return _point - forward * (_point.y / forward.y);
	}

	/// <summary>
	/// The ground point in the middle of the view.
	/// </summary>
	public Vector3 GetPivot()
	{
		Transform view = camera != null ? camera.transform : transform;
		return ToGround(view.position);
	}

	public static Vector3 GetGroundPoint()
	{
		return instance.GetPivot();
	}

	/// <summary>
	/// Where a map object's middle lies from its position.
	/// </summary>
	public Vector3 GetCenterOffset(MapObject _object)
	{
		return _object.BoundingBox.center - _object.transform.position;
	}

	/// <summary>
	/// Moves the view smoothly to _point; onCameraReach is raised on arrival.
	/// </summary>
	public void Show(Vector3 _point)
	{
		CurrentZoomTargets.Clear();
		showTarget = ToGround(_point);
	}

	public void ShowInstant(Vector3 _point)
	{
		CurrentZoomTargets.Clear();
		showTarget = null;
		Vector3 delta = ToGround(_point) - GetPivot();
		delta.y = 0;
		transform.position += delta;
	}

	/// <summary>
	/// Shows the object and gives focus to _owner's floating pointer.
	/// </summary>
	public void ShowObject(Transform _target, object _owner)
	{
		if (_target == null)
		{
			return;
		}
		Show(_target.position);
		if (_owner != null)
		{
			FloatingGUI.SetActive(_owner);
		}
	}

	public void Follow(Transform _target)
	{
		Follow(new[] { _target });
	}

	/// <summary>
	/// Keeps the middle of the targets in view until StopFollow, Show or a pan.
	/// </summary>
	public void Follow(IList<Transform> _targets)
	{
		showTarget = null;
		var targets = new List<Transform>(_targets);
		CurrentZoomTargets.Clear();
		CurrentZoomTargets.AddRange(targets);
	}

	public void StopFollow()
	{
		CurrentZoomTargets.Clear();
	}

	/// <summary>
	/// Puts the camera rig at _position at once.
	/// </summary>
	public void MoveTo(Vector3 _position)
	{
		showTarget = null;
		CurrentZoomTargets.Clear();
		transform.position = _position;
	}

	/// <summary>
	/// Sets the zoom (0 closest, 1 farthest); the view eases to it.
	/// </summary>
	public void Zoom(float _zoom)
	{
		zoom = Mathf.Clamp01(_zoom);
	}

	public void Zoom(ZoomLevel _level)
	{
		if (_level == ZoomLevel.AlternateClamp)
		{
			Zoom(Mathf.Clamp(zoom, PlayerMinZoom, 1f));
		}
		else
		{
			Zoom((int)_level / 100f);
		}
	}

	/// <summary>
	/// Shakes the view for _milliseconds by up to _amplitude, dying away when _fade is set.
	/// </summary>
	public static void SetCameraShake(int _milliseconds, bool _fade, float _amplitude)
	{
		if (instance == null)
		{
			return;
		}
		instance.shakeLength = Mathf.Max(0.001f, _milliseconds / 1000f);
		instance.shakeEnd = Time.time + instance.shakeLength;
		instance.shakeFade = _fade;
		instance.shakeAmplitude = _amplitude;
	}

	#endregion

	#region Screen and map points

	/// <summary>
	/// The ground point under the pointer.
	/// </summary>
	public Vector3 ScreenPointToNavCoord()
	{
		return ScreenPointToNavCoord(PointerPosition);
	}

	/// <summary>
	/// The ground point (y 0) seen at a screen point.
	/// </summary>
	public Vector3 ScreenPointToNavCoord(Vector3 _screenPoint, Camera _camera = null)
	{
		Ray ray = (_camera != null ? _camera : CameraActive).ScreenPointToRay(_screenPoint);
		if (Mathf.Abs(ray.direction.y) < 0.0001f)
		{
			return ray.origin.SetY(0f);
		}
		return ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
	}

	/// <summary>
	/// The entity nearest to the middle of the view, or null.
	/// </summary>
	public T FindNearest<T>(IList<T> _entities) where T : EntityBase
	{
		Vector3 pivot = GetPivot();
		T nearest = null;
		float best = float.MaxValue;
		foreach (T entity in _entities)
		{
			if (entity == null)
			{
				continue;
			}
			float dist = (entity.ViewObjectWorldPosition - pivot).SetY(0f).sqrMagnitude;
			if (dist < best)
			{
				best = dist;
				nearest = entity;
			}
		}
		return nearest;
	}

	public GameObject FindNearest(IList<GameObject> _objects)
	{
		Vector3 pivot = GetPivot();
		GameObject nearest = null;
		float best = float.MaxValue;
		foreach (GameObject go in _objects)
		{
			if (go == null)
			{
				continue;
			}
			float dist = (go.transform.position - pivot).SetY(0f).sqrMagnitude;
			if (dist < best)
			{
				best = dist;
				nearest = go;
			}
		}
		return nearest;
	}

	#endregion
}
