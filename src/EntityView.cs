/*
 * Unity component on each entity's view object that links back to its entity. It lazily builds a
 * bubble anchor and a child container node. Awake caches the transform and its starting scale, and
 * the bubble node uses that scale.
 */
using System;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

[SelectionBase]
public class EntityView : MonoBehaviour, IEntityView
{
	[NonSerialized]
	public EntityBase Entity;
	[NonSerialized]
	public Transform Transform;
	[NonSerialized]
	private Transform bubbleNode = null;
	[NonSerialized]
	private Transform childNode = null;

	private IEntityView[] viewInterfaces = null;
	

	public Transform BubbleNode
	{
		get
		{
			if (bubbleNode == null)
			{
				// With map-object settings, the bubble sits 0.5 above the tent height; otherwise
				// the position is left null.
				Vector3? position = null;
				var entityData = Entity.EntityData.GetSettings<ComponentMapObjectSettings>();
				if (entityData != null) position = new Vector3(0, entityData.TentHeight + 0.5f, 0);
				bubbleNode = Bubbles.GetBubbleNode(Transform, position, BaseScale);
			}
			return bubbleNode;
		}
	}

	public Transform ChildNode
	{
		get
		{
			if (childNode == null)
			{
				var parent = new GameObject("childs");
				childNode = parent.transform;
				var t = Transform;
				childNode.SetParent(t, false);
				childNode.transform.localScale = Vector3.one;
				childNode.transform.localRotation = Quaternion.identity;
				// The container starts under the root with identity local rotation and scale. It
				// is then moved under the first child while keeping its world pose.
				if (Transform.childCount > 0)
				{
					childNode.SetParent(Transform.GetChild(0), true);
				}
			}
			return childNode;
		}
	}

	public IEntityView[] ViewInterfaces
	{
		// Collected once, including this component itself, and then reused.
		get { return viewInterfaces ?? (viewInterfaces = GetComponentsInChildren<IEntityView>()); }
	}

	public Vector3 BaseScale { get; private set; }

	protected virtual void Awake()
	{
		Transform = gameObject.transform;
		BaseScale = Transform.localScale;
	}

	protected virtual void Start()
	{

	}

	public virtual void Init(EntityBase _base, EntityData _data)
	{

	}
}
