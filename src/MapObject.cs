/*
 * Gives a map entity a clickable trigger box, a footprint on the pathfinding grid, and
 * squash-and-stretch scale tweens. The first Init call puts the object in a shared
 * ActivationQueue. One static coroutine drains that queue a few objects per frame, building
 * colliders through InitColliders or SetCollider, which then registers the footprint via
 * ApplyToMap. Later Init calls skip the queue and just clear the node lists and reapply the
 * footprint. The Nodes, SafetyNodes and BonusNodes lists hold the grid nodes the object claims,
 * and OnDisable releases them. Selection plays a lazily added fade tweener, and when it finishes
 * in reverse it calls data.Pump.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Pathfinding;

public class MapObject : MonoBehaviour
{
	/// <summary>
	/// Depth the collider box reaches below the pivot. PlayAppearance also uses it as a shrink
	/// factor.
	/// </summary>
	public const float ColliderSinkHeight = 0.2f;
	/// <summary>
	/// Every enabled MapObject, maintained by OnEnable and OnDisable.
	/// </summary>
	public static readonly List<MapObject> objectList = new List<MapObject>();
	BoxCollider[] colliders;
	BoxCollider collider;
	[NonSerialized]
	public Mimenia.SDK.Entities.ComponentMapObjectData data;
	[NonSerialized]
	public EntityView View;
	public bool Draggable = true;
	public uint GroupMask = 1;

	public int Penalty = 500;

	[HideInInspector]
	public GraphNode node;

	public GameObject ScalingRoot;
	Vector3 baseScale;

	/// <summary>
	/// initialized becomes true once the activation queue has processed this object. isInitialized
	/// marks that Init has run at least once.
	/// </summary>
	bool initialized;
	bool isInitialized;

	/// <summary>
	/// Dampens tween deformation for large footprints; set in Init, where 1 means the full bounce.
	/// </summary>
	float animationKoef = 1;


	public delegate bool EventHandler(MapObject mapObject );
	public static EventHandler onMapObjectSelect;
	public static EventHandler onMapObjectLongPress;
	public static event Action OnAllCollidersActivated;

	public Func<MapObject, EntityData, GraphNode, bool> NodeIsAvailable;

	public Vector3 MapSize
	{
		get;
		private set;
	}

	public Type ObjectType
	{
		get { return (data != null)? data.ObjectType : Type.FreeWalker; }
	}

	public enum Type : int
	{
		Normal,
		YardUnit,
		Yard,
		FreeWalker,
		NormalWithSafety,
	}

	/// <summary>
	/// Objects waiting for colliders, drained front-first by ActQueue. routine is non-null while
	/// that coroutine runs.
	/// </summary>
	static List<MapObject> ActivationQueue = new List<MapObject>(150);
	static Coroutine routine;

	public BoxCollider Collider
	{
		get
		{
			// Creating the collider here means the object does not wait for the activation queue.
			if (collider == null) {
				SetCollider();
			}
			return collider;
		}
	}

	bool _isClickable = false;
	public bool IsClickable
	{
		get { return _isClickable; }
		set
		{
			if (_isClickable == value)
				return;
			_isClickable = value;

			// Before the queue reaches this object, only the flag is stored; InitColliders applies
			// it later.
			if (collider == null)
			{
				if (!initialized)
					return;
				SetCollider();
			}

			foreach (BoxCollider bc in colliders)
			{
				bc.enabled = value;
			}
		}
	}

	public Transform BubbleNode { get { return View.BubbleNode; } }

	///////////////
	/// Region ///
	/////////////
	#region RegionControl

	[Obsolete("Use Draggable instead")]
	public bool draggable
	{
		set {
			Draggable = value;
		}
		get { return Draggable; }
	}

	[Obsolete("Use IsClickable instead")]
	public bool isClickable
	{
		set {
			IsClickable = value;
		}
		get { return IsClickable; }
	}

	public Bounds BoundingBox
	{
		get
		{
			return BoundingBoxCeiled;
		}
	}

	public Bounds BoundingBoxCeiled
	{
		get
		{
			return BoundingBoxCeiledFor(transform.position);
		}
	}

	public Bounds BoundingBoxCeiledFor(Vector3 _position)
	{
		// The box spans from ColliderSinkHeight below the position up to MapSize.y. For example,
		// height 2 gives a center 0.9 up and a size of 2.2, so the bottom is at -0.2 and the top
		// at 2.0.
		return new Bounds(_position + Vector3.up * ((-ColliderSinkHeight + MapSize.y) * 0.5f), MapSize + Vector3.up * ColliderSinkHeight);
	}

	[Obsolete("Use BoundingBox instead")]
	public Bounds boundingBox
	{
		get
		{
			return this.BoundingBox;
		}
	}

	[Obsolete("Use BubbleNode instead")]
	public Transform bubbleNode
	{
		get
		{
			return this.BubbleNode;
		}
	}

	#endregion

	protected virtual void Awake()
	{
		// For rays

		gameObject.layer = LayersManager.clickableLayer;

		// Without an explicit ScalingRoot, a Billboard child is used. baseScale keeps the absolute
		// scale, and Init reapplies the current signs.
		if (ScalingRoot == null) {
			Billboard bb = GetComponentInChildren<Billboard>();
			if (bb != null) {
				ScalingRoot = bb.gameObject;
				baseScale = ScalingRoot.transform.localScale.Abs();
			} else {
				baseScale = Vector3.one;
			}
		} else {
			baseScale = ScalingRoot.transform.localScale.Abs();
		}
	}

	public void Init()
	{
		if (isInitialized)
		{
			// On a repeat Init, this restores the scaling root's size while keeping each axis's
			// sign, so a mirrored root stays mirrored. It then re-registers the footprint on the
			// grid.
			if (ScalingRoot != null)
			{
				ScalingRoot.transform.localScale = Vector3.Scale(baseScale, ScalingRoot.transform.localScale.Sign());
			}
			Nodes.Clear();
			SafetyNodes.Clear();
			BonusNodes.Clear();
			ApplyToMap();
			PlayAppearance();
			return;
		}

		View = data.Entity.ViewObject;
		
		isInitialized = true;

		data.Entity.OnThisEntityDestroy += OnBeforeDestroy;

		// Fix for rotations

		MapSize = data.MapSize.CeilXZ();
		// For example, a 2x2 footprint gives 3/2, capped to 1, while a 6x6 footprint gives 0.5,
		// which halves the deformation in AnimKoef.
		animationKoef = Mathf.Min(1, 3 / (0.5f * MapSize.x + 0.5f * MapSize.z));

		// Capacities are the area for Nodes, the perimeter plus corners for SafetyNodes, and a
		// wider ring on top of that for BonusNodes. A 3x2 footprint gives 6, 14 and 32.
		Nodes = new List<GraphNode>((int)MapSize.x * (int)MapSize.z);
		SafetyNodes = new List<GraphNode>(((int)MapSize.x + (int)MapSize.z) * 2 + 4);
		BonusNodes = new List<GraphNode>(SafetyNodes.Capacity + ((int)MapSize.x + (int)MapSize.z + 4) * 2);

		// Default entities with a category wait at the back; all others jump to the front and get
		// colliders first.
		if (data.Entity.IsDefault & data.Entity.EntityData.Category != Mimenia.SDK.Entities.EntityCategory.None) {
			ActivationQueue.Add( this );
		} else {
			ActivationQueue.Insert( 0, this );
		}
		
		if (routine == null)
		{
			// The coroutine runs on Map.instance, so it belongs to that component rather than to
			// this object.
			routine = Map.instance.StartCoroutine (ActQueue());
		}

		PlayAppearance();
	}
	
	private void OnBeforeDestroy(bool _b)
	{
		// True skips teardown. Otherwise every BoxCollider gathered by SetCollider or
		// InitColliders is destroyed, and then this component.
		if (_b)
		{
			return;
		}

		if (colliders != null) {
			foreach (BoxCollider col in colliders) {
				Destroy(col);
			}
		}
		Destroy(this);
	}

	static IEnumerator ActQueue()
	{

		yield return new WaitForSeconds(0.15f);
		
		// Handles four live objects per frame, because i++ >= 3 yields on the fourth. Destroyed
		// entries compare equal to null through Unity's overload and are dropped. Each
		// InitColliders call must remove its object from the queue, or the loop keeps picking the
		// same entry.
		int i = 0;
		while (ActivationQueue.Count > 0)
		{
			MapObject obj = ActivationQueue[0];
			
			if (obj != null) {
				obj.InitColliders();
				if (i++ >= 3) {
					i = 0;
					yield return null;
				}
			} else {
				ActivationQueue.RemoveAt(0);
			}
		}


		OnAllCollidersActivated.Execute();
		routine = null;
	}

	/// <summary>
	/// Non-clickable objects only have their existing BoxColliders disabled. No collider is added
	/// here, and ApplyToMap is not called.
	/// </summary>
	void InitColliders() {
		initialized = true;
		if (IsClickable) {
			SetCollider();
		} else {
			colliders = gameObject.GetComponents<BoxCollider>();
			
			foreach (BoxCollider bc in colliders) {
				bc.enabled = false;
			}
			ActivationQueue.Remove( this );
		}
	}


	public void RequestColliders() {
		if (collider == null) {
			SetCollider();
		}
	}

	void SetCollider() {
		if (collider == null) {
			collider = gameObject.AddComponent<BoxCollider>();
		}
		collider.isTrigger = true;

		// colliders were messed up due to rotations

		Vector3 size = data.MapSize;
		// Uses data.MapSize rather than the ceiled MapSize, so on X and Z the trigger can be
		// smaller than BoundingBox.
		collider.center = Vector3.up * ((-ColliderSinkHeight + size.y) * 0.5f);
		collider.size = size + Vector3.up * ColliderSinkHeight;

		// Includes any BoxColliders already on the object, not only the one just added.
		colliders = gameObject.GetComponents<BoxCollider>();
		foreach (BoxCollider bc in colliders) {
			bc.enabled = this.IsClickable;
		}

		ActivationQueue.Remove( this );
		ApplyToMap();
	}

	public void ApplyToMap( bool _forceClear = false )
	{
		Map.ApplyNavArea(BoundingBox, this, false, _forceClear);
	}

	protected virtual void OnEnable()
	{
		objectList.Add(this);
	}

	protected virtual void OnDisable()
	{
		objectList.Remove(this);

		// Releases the grid: drops this object from neighbouring safety zones, then clears the
		// penalty and owner on the nodes it occupies.
		if (SafetyNodes != null) {
			foreach (GraphNode node in SafetyNodes) {
				if (node == null)
					continue;
				if (node.SafetyZones == null)
					continue;
				node.SafetyZones.Remove(this);
			}
		}

		if (Nodes != null) {
			foreach( GraphNode node in Nodes ) {
				node.Penalty = 0;
				node.mapObject = null;
			}
		}

		ActivationQueue.Remove( this );
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void OnTap()
	{
		if (data != null)
		{
			data.OnObjectSelect();
		}
	}

	protected virtual void OnLongPress()
	{
		// Non-draggable objects ignore long presses entirely, including the select animation.
		if (!this.Draggable)
			return;

		if (onMapObjectLongPress != null) {
			onMapObjectLongPress( this );
		}

		Select();
	}

	public void StartDrag(Action _onDragConfirm = null, Action _onDragCancel = null)
	{
		Map.instance.StartDrag (this, _onDragConfirm, _onDragCancel);
	}

	public List<GraphNode> Nodes;
	public List<GraphNode> SafetyNodes;
	public List<GraphNode> BonusNodes;

	#region SELECTION&TWEENSTUFF

	private FloatLinearTweener tweener;

	public virtual void Select()
	{
		Pump();

		SelectionHighlight.instance.Hide();
        RoadHighlight.instance.Hide();

		// The tweener is created once and kept until a reverse play finishes.
		SetupSelectionTweener();

		if (tweener)
			tweener.PlayForward();
	}
	
	public virtual void Deselect()
	{
        SelectionHighlight.instance.Hide();

		if (tweener)
			tweener.PlayReverse();
	}

	public void SelectSkipToEnd()
	{
		// Jumps the fade to its end value without playing it.
		if (tweener != null)
			tweener.value = tweener.to;
	}

	#endregion

	#region DEBUG

	public void OnDrawGizmos()
	{
		if (data == null)
		{
			return;
		}

		Color c = Color.green;
		c.a = 0.5f;
		Gizmos.color = c;
		foreach (GraphNode node in Nodes)
		{
			Vector3 pos = (Vector3)node.position;
			Gizmos.DrawCube(pos, new Vector3(1, 0.05f, 1));
		}

		c = Color.yellow;
		c.a = 0.5f;
		Gizmos.color = c;
		foreach (GraphNode node in BonusNodes)
		{
			Vector3 pos = (Vector3)node.position;
			Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
		}

		c = Color.red;
		c.a = 0.5f;
		Gizmos.color = c;
		foreach (GraphNode node in SafetyNodes)
		{
			Vector3 pos = (Vector3)node.position;
			Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
		}
	}

	public void OnDrawGizmosSelected()
	{
		if (data == null)
		{
			return;
		}

		// Strips the sink part, so the green box runs from the pivot to the top. The white
		// rectangle marks the footprint at pivot height.
		Vector3 size = BoundingBox.size - Vector3.up * ColliderSinkHeight;
		Vector3 center = BoundingBox.center + Vector3.up * ColliderSinkHeight * 0.5f;

		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(center, size);
		
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(center - new Vector3(0, size.y * 0.5f, 0), new Vector3(BoundingBox.size.x, 0, BoundingBox.size.z));
	}

	#endregion
	

	#region ANIMATION

	private Vector3 AnimKoef(Vector3 _vec)
	{
		// Scales the deviation from one. With animationKoef 0.5, (1.1, 0.8, 1.1) becomes (1.05,
		// 0.9, 1.05).
		return Vector3.one + (_vec - Vector3.one) * animationKoef;
	}
	
	public void Pump()
	{
		// The ScalingRoot branch starts from baseScale and keeps Z at 1 in every deformation
		// vector.
		if (ScalingRoot == null)
		{
			TweenScaleMulti.Begin (gameObject, 0.3f, Vector3.one, 
			                       Vector3.one,
			                       this.AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
			                       this.AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
			                       Vector3.one);
		}
		else
		{
			TweenScaleMulti.Begin (ScalingRoot, 0.3f, baseScale, 
			                       Vector3.one,
			                       this.AnimKoef(new Vector3(1.1f, 0.8f, 1f)),
			                       this.AnimKoef(new Vector3(0.95f, 1.1f, 1f)),
			                       Vector3.one);
		}
	}

	public void PlayAppearance()
	{
		// Same as Pump, except the second vector uses ColliderSinkHeight on the scaled axes
		// instead of one.
		if (ScalingRoot == null)
		{
			TweenScaleMulti.Begin (gameObject, 0.3f, Vector3.one, 
			                       Vector3.one * ColliderSinkHeight,
			                       this.AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
			                       this.AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
			                       Vector3.one);
		}
		else
		{
			TweenScaleMulti.Begin (ScalingRoot, 0.3f, baseScale, 
			                       new Vector3(ColliderSinkHeight, ColliderSinkHeight, 1f),
			                       this.AnimKoef(new Vector3(1.1f, 0.8f, 1f)),
			                       this.AnimKoef(new Vector3(0.95f, 1.1f, 1f)),
			                       Vector3.one);
		}
	}

	private void SetupSelectionTweener()
	{
		if(tweener)
			return;

		tweener = gameObject.AddComponent<FloatLinearTweener>();
		
		// Without children, the added tweener is left unconfigured.
		if(transform.childCount > 0)
		{
			SpriteRenderer[] srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			Transform t = transform.GetChild(0);
			
			Vector3 op = t.localPosition;
			Vector3 tp = op + Vector3.up;
			
			// The value callback sets every sprite's alpha to value and lifts the first child.
			// Interpolation uses value squared, so value 1 leaves the child at its original
			// position and 0.5 puts it 0.75 units above.
			tweener.Set(1, 1, 0.6f, 2.5f, 2.5f, value =>
			            {
				                    foreach (var sr in srs)
									{
			                        	if (sr == null)
			                            	continue;
			                       		Color col = sr.color;
			                        	col.a = value;
					                	sr.color = col;
				            		}			
					            	t.localPosition = Vector3.Lerp(tp, op, value * value);

					               
		            			},
			            b => 
		            {
						// The finished callback acts only when playing in reverse. It calls
						// data.Pump and removes the tweener, so the next Select builds a fresh
						// one.
						if(!tweener.direction)
						{
							data.Pump();
							Destroy(tweener);
						}
		            }
			);
		}
	}
	#endregion
}
