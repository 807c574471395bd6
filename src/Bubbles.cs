/*
 * Static factory and layout service for bubble popups over scene objects: the factories
 * instantiate prefabs held on the shared instance, and ShowCustom lays bubbles out on an arc
 * inside a new BubbleGroup under a lazily created "bubble node" child of the target. Groups under
 * one node form a stack. The front group is child 0 and normally the only active one. Showing a
 * new group deactivates the old front, and hiding the front destroys it and reactivates the next.
 * Timed hides and exit animations run as coroutines on the group, the node's BubbleNode or the
 * shared instance.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;


[ExecuteInEditMode]
public class Bubbles : MonoBehaviour {
	
	/// <summary>
	/// Default arc radius used by the ShowCustom overloads that take no spacing.
	/// </summary>
	const float	bubbleRadius = 3f;
	/// <summary>
	/// Angle in radians between neighbouring bubbles on the arc.
	/// </summary>
	const float	bubbleSpacing = 0.34906587f;
	
	/// <summary>
	/// Set by the constructor; every static factory reads prefabs and Icons through it, so a
	/// Bubbles component must exist before any of them is called.
	/// </summary>
	static Bubbles instance;
	
	[Tooltip("Префаб типа IconBubble, содержащий иконку внутри кнопки")]
	public Transform BubbleIconPrefab;

	[Tooltip("Префаб типа ProgressBubble, содержащий прогрессбар")]
	public Transform BubbleProgressPrefab;
	
	[Tooltip("Префаб типа IconBubble, содержащий иконку в качестве кнопки")]
	public Transform BubbleCustomButtonPrefab;

	[Tooltip("Префаб Zzz")]
	public Transform BubbleZzzPrefab;
	
	[Tooltip("Префаб бабла для руин")]
	public Transform BubbleAncientPrefab;
	
	public Transform BubbleSmile;
	
	public Transform BubbleShiningIconPrefab;

	[Tooltip("Бабл для животных")]
	public Transform AnimalBubble;

	[Tooltip("Префаб с дропом производства")]
	public Transform BubbleDropPrefab;



	/// <summary>
	/// GetSprite uses an Icons enum member's numeric value as the index, so this array's order must
	/// match the enum; it starts empty rather than null.
	/// </summary>
	public Sprite[] Icons = new Sprite[0];

	
	/// <summary>
	/// Each constructed component overwrites the shared instance, so with several Bubbles objects
	/// the last one created wins.
	/// </summary>
	public Bubbles() { instance = this; }

	
	public static Bubble BZzz(float period = 2f, float scale = 2f) {
		var bubble = MakeBubble<Bubble>(instance.BubbleZzzPrefab);
		// Searches inactive children too; without a RandomAnimator the prefab's own interval and
		// scale remain.
		var animator = bubble.GetComponentInChildren<RandomAnimator>(true);
		if(animator != null) {
			animator.TriggerInterval = period;
			animator.transform.localScale = Vector3.one * scale;
		}
		return bubble;
	}


	public static Bubble BAncient(EntityAncient ancient) {
		var bubble =  MakeBubble<AncientBubble>(instance.BubbleAncientPrefab);
		bubble.Init(ancient);
		return bubble;
	}

	
	public static IconBubble BIcon(Sprite _icon = null, [CanBeNull] System.Action _onClick = null) {
		var bubble = MakeBubble<IconBubble>(instance.BubbleIconPrefab);
		bubble.Set(_icon, _onClick);
		return bubble;
	}

	
	public static IconBubble BIcon(Icons _icon = global::Icons.noone, [CanBeNull] System.Action _onClick = null) {
		return BIcon(GetSprite(_icon), _onClick);
	}
	
	
	public static IconBubble BShiningIcon(Sprite _icon = null, [CanBeNull] System.Action _onClick = null) {
		var bubble = MakeBubble<IconBubble>(instance.BubbleShiningIconPrefab);
		bubble.Set(_icon, _onClick);
		return bubble;
	}
	

	public static IconBubble BShiningIcon(Icons _icon = global::Icons.noone, [CanBeNull] System.Action _onClick = null) {
		return BShiningIcon(GetSprite(_icon), _onClick);
	}
	
	
	public static ProgressBubble BProgress(Sprite _icon, float _progress = 0) {
		var bubble = MakeBubble<ProgressBubble>(instance.BubbleProgressPrefab);
		bubble.Set(_progress, _icon);
		return bubble;
	}
	
	
	public static ProgressBubble BProgress(Icons _icon = global::Icons.noone, float _progress = 0) {
		return BProgress(GetSprite(_icon), _progress);
	}


	
	/// <summary>
	/// ref is needed because += creates a new delegate that must be stored back into the caller's
	/// variable; each later invocation of it sets this bubble's fill to the passed value.
	/// </summary>
	public static ProgressBubble BProgress(Sprite _icon, ref System.Action<float> _onProgressUpdate) {
		var pb = BProgress(_icon);
		_onProgressUpdate += _f => { pb.curPorgress = _f; };
		return pb;
	}
	
	public static ProgressBubble BProgress(Icons _icon, ref System.Action<float> _onProgressUpdate) {
		return BProgress(GetSprite(_icon), ref _onProgressUpdate);
	}

	
	public static IconBubble BCustom(Sprite _icon, System.Action _onClick = null) {
		var bubble = MakeBubble<IconBubble>(instance.BubbleCustomButtonPrefab);
		bubble.Set(_icon, _onClick);
		return bubble;
	}

	public static Bubble BAnimal(EntityYard yard) {
		GameObject bubbleObject = GameObject.Instantiate(instance.AnimalBubble.gameObject);
		var bubble = bubbleObject.GetComponent<AnimalBubble>();
		bubble.Init(yard);
		return bubble;
	}


	public static IconBubble BCustom(Icons _icon, System.Action _onClick = null) {
		return BCustom(GetSprite(_icon), _onClick);
	}

	public static Bubble BSmile() {
		return BPrefab(instance.BubbleSmile.gameObject);
	} 

	public static Bubble BPrefab(GameObject _prefab) {
		var b = GameObject.Instantiate(_prefab);
		// Reuses a Bubble already on the prefab root, otherwise adds a plain one so ShowCustom can
		// place the result.
		return b.GetComponent<Bubble>() ?? b.AddComponent<Bubble>();
	}

	public static IconBubble BDrop(Sprite _icon = null, System.Action _onClick = null){
		var bubble = MakeBubble<IconBubble>(instance.BubbleDropPrefab);
		bubble.Set(_icon, _onClick);
		var a = bubble.GetComponent<Animator>();
		if (a != null) {
			// Snaps to the start state at once; the coroutine, which runs on the bubble and stops
			// with it, switches to on after a random 0 to 1 second delay, so several drops do not
			// animate in step.
			a.CrossFade("start", 0);
			bubble.StartCoroutine(StartAnimation(a, "on"));
		}
		return bubble;
	}

	static IEnumerator StartAnimation(Animator animator, string animationName) {
		yield return new WaitForSeconds(Random.Range(0, 1f));
		animator.CrossFade(animationName, 0);
	}


	public static BubbleGroup ShowConfirm([NotNull] Transform _root, System.Action _onCancel = null) {
		// An existing Confirm group is returned unchanged, so repeated calls never stack a second
		// one; a new one uses an arc radius of 5 and is lifted 1.15 units in its local space.
		var node = Get(_root, "Confirm");
		if(node != null)
			return node;
		
		var group = ShowCustom(_root, "Confirm", 5f, BCustom(global::Icons.tick, _onCancel));
		group.transform.Translate(0f, 1.15f, 0f, Space.Self);
		return group;
	}


	public static void HideConfirm([NotNull] Transform _root) {
		Hide(_root, "Confirm");
	}


	public static BubbleGroup ShowIcon([NotNull] Transform _root, Sprite _icon, System.Action _onConfirm = null) {
		// All icon groups share the name _icon, which HideIcon and Get look up.
		return ShowCustom(_root, "_icon", BIcon(_icon, _onConfirm));
	}
	
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Icons _icon, System.Action _onConfirm = null) {
		return ShowCustom(_root, "_icon", BIcon(_icon, _onConfirm));
	}

	
	/// <summary>
	/// The group's own Hide is given _destroyIn to remove the group later.
	/// </summary>
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Sprite _icon, float _destroyIn = 2f, System.Action _onConfirm = null) {
		var group = ShowIcon(_root, _icon, _onConfirm);
		group.Hide(_destroyIn);
		return group;
	}

	
	public static BubbleGroup ShowIcon([NotNull] Transform _root, Icons _icon, float _destroyIn = 2f, System.Action _onConfirm = null) {
		var group = ShowIcon(_root, _icon, _onConfirm);
		group.Hide(_destroyIn);
		return group;
	}

	public static void HideIcon([NotNull] Transform _root) {
		Hide(_root, "_icon");
	}

	
	public static BubbleGroup ShowCustom(Transform _root, string _name, float _spacing, params Bubble[] _bubbles) {
		// Checked here because GetBubbleNode would dereference a null root.
		if(_root == null)
			return null;
		
		var group = ShowCustom(_root, _spacing, _bubbles);
		if(group == null)
			return null;
		group.gameObject.name = _name;
		return group;
	}


	public static BubbleGroup ShowCustom([NotNull] Transform _root, float _spacing, params Bubble[] _bubbles) {
		if(_bubbles == null)
			return null;
		
		var node = GetBubbleNode(_root);
		if(node == null)
			return null;
		
		// GetComponentInChildren skips inactive objects, so this finds the visible front group;
		// stopping its coroutines cancels any timed hide that HideGroup started on it before it is
		// pushed down.
		var	group = node.GetComponentInChildren<BubbleGroup>();
		if(group != null && group.isActiveAndEnabled)
			group.StopAllCoroutines();
		
		// Must run before the new group is added, because afterwards child 0 would be the new
		// group itself.
		DisableGroup(node);
		
		var newGroup = new GameObject("__unnamed").transform;
		BubbleSetParent(newGroup, node);
		// Makes the new group child 0, the front of the stack that Hide, DisableGroup and
		// EnableGroup address.
		newGroup.SetAsFirstSibling();
		
		var bubbleGroup = newGroup.gameObject.AddComponent<BubbleGroup>();
				
		// Centres the fan on the vertical: three bubbles get angles of about -0.349, 0 and 0.349.
		float	angle = -(_bubbles.Length - 1) * 0.5f * bubbleSpacing;
		for(var i = 0; i < _bubbles.Length; i++) {
			if(_bubbles[i] != null) {
				var t = _bubbles[i].transform;
				BubbleSetParent(t, newGroup);
				// Places each bubble on a circle of radius _spacing whose top point is the group
				// origin; with spacing 3, angle 0 gives (0, 0) and angle 0.349 about (1.03,
				// -0.18).
				t.localPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle) - 1f) * _spacing;
				_bubbles[i].Owner = bubbleGroup;
				// The same angle in degrees lets each bubble tilt to follow the arc.
				_bubbles[i].SetRotation(Mathf.Rad2Deg * angle);
			}

			// Null entries are skipped but still take a slot, so the other bubbles keep their
			// places.
			angle += bubbleSpacing;
		}
		
		// The array is stored as given, null entries included.
		bubbleGroup.bubbles = _bubbles;
		return bubbleGroup;
	}
	
	
	public static BubbleGroup ShowCustom([NotNull] Transform _root, string _name, params Bubble[] _bubbles) {
		return ShowCustom(_root, _name, bubbleRadius, _bubbles);
	}


	public static BubbleGroup ShowCustom([NotNull] Transform _root, params Bubble[] _bubbles) {
		return ShowCustom(_root, bubbleRadius, _bubbles);
	}
	
	
	public static void Hide([NotNull] Transform _root) {
		var node = GetBubbleNode(_root);
		
		// DestroyImmediate removes the child at once, so the group behind it is already child 0
		// when EnableGroup runs; with a deferred Destroy the old front would still sit at index 0.
		if(node.childCount > 0) {
			DestroyImmediate(node.GetChild(0).gameObject);
			EnableGroup(node);
		}
	}


	public static void Hide(BubbleGroup _group, float _time = 0) {
		if(_group != null)
			HideGroup(_group.transform, _time);
	}

	
	public static void Hide([NotNull] Transform _root, string _name, float _time = 0) {
		var group = Get(_root, _name);
		if(group != null)
			Hide(group, _time);
	}

	
	public static BubbleNode GetBubbleNodeMono([NotNull] Transform _root) {
		var node = GetBubbleNode(_root);
		// Adds a BubbleNode when the node lacks one; the node itself is created if missing.
		return node != null ? node.GetComponent<BubbleNode>() ?? node.gameObject.AddComponent<BubbleNode>() : null;
	}

	
	public static void StopNodeRoutines([NotNull] Transform _root) {
		var node = GetBubbleNode(_root);
		
		if (node != null) {
			// Stopping the node's coroutines cancels a delayed HideAll that is still waiting.
			var nodeComponent = node.GetComponent<BubbleNode>() ?? node.gameObject.AddComponent<BubbleNode>();
			nodeComponent.StopAllCoroutines();
		}
	}


	public static void HideAll([NotNull] Transform _root, bool _useDelay = false) {
		var node = GetBubbleNode(_root);
		
		if (node != null) {
			var nodeComponent = node.GetComponent<BubbleNode>();
			// The delayed path first stops an earlier HideBubble so that only one runs; the other
			// path destroys every group at once.
			if (_useDelay && nodeComponent.isActiveAndEnabled) {
				nodeComponent.StopAllCoroutines();
				nodeComponent.StartCoroutine(HideBubble(node));
			} else {
				while(node.childCount > 0)
					DestroyImmediate(node.GetChild(0).gameObject);
			}
		}
	}


	static IEnumerator HideBubble(Transform node) {
		// Plays off on every active animator under the node and waits one second before
		// destroying; with no animators the groups go at once.
		var animators = node.GetComponentsInChildren<Animator>();
		if(animators != null && animators.Length > 0) {
			foreach(Animator animator in animators) {
				animator.CrossFade("off", 0);
			}
			yield return new WaitForSeconds(1);
		}
		
		while(node.childCount > 0)
			DestroyImmediate(node.GetChild(0).gameObject);
	}

	
	public static BubbleGroup Get([NotNull] Transform _root, string _name) {
		var node = GetBubbleNode(_root);
		if(node == null)
			return null;
		
		// Transform.Find looks at direct children and returns the first match, so with duplicate
		// names the frontmost such group wins.
		var group = node.Find(_name);
		if(group == null)
			return null;
		
		return group.GetComponent<BubbleGroup>();
	}


	[NotNull]
	public static List<T> GetBubbles<T>([NotNull] Transform _root, bool _onlyVisible = true) where T : Bubble {
		// GetBubbleNode creates the node when missing, so a root without bubbles yields an empty
		// list, not null.
		var node = GetBubbleNode(_root);
		
		// Collects from every group in stack order, hidden ones included; the visible path reads
		// only the active front group.
		if(!_onlyVisible) {
			var bubbles = new List<T>();
			foreach(Transform child in node.transform) {
				var group = child.GetComponent<BubbleGroup>();
				if(group != null)
					bubbles.AddRange(group.GetBubbles<T>());
			}
			return bubbles;
		}
		
		var bubbleGroup = node.GetComponentInChildren<BubbleGroup>();
		if(bubbleGroup != null)
			return bubbleGroup.GetBubbles<T>();
		return new List<T>();
	}
	
	
	public static Button GetConfirmBubble([NotNull] Transform _root) {
		var bubbles = GetBubbles<IconBubble>(_root);
		// Counts only a visible group of exactly two icon bubbles; index 1 sits at the positive
		// angle, on the positive x side of the arc, and index 0 on the negative side.
		if(bubbles.Count == 2)
			return bubbles[1].GetComponent<Button>();
		return null;
	}

	
	public static Button GetCancelBubble([NotNull] Transform _root) {
		var bubbles = GetBubbles<IconBubble>(_root);
		if(bubbles.Count == 2)
			return bubbles[0].GetComponent<Button>();
		return null;
	}


	/// <summary>
	/// Empty groups are left untouched. A timed hide runs on an active group itself, so pushing the
	/// group down cancels it and showing the group again starts it anew; otherwise it runs on the
	/// shared instance.
	/// </summary>
	static void HideGroup(Transform _groupTransform, float _time = 0) {
		// Also returns for a destroyed group, as destroyed objects compare equal to null, so a
		// delayed DestroyGroupIn that fires after removal does nothing.
		if(_groupTransform == null || _groupTransform.childCount == 0)
			return;
		
		var index = GetGroupIndex(_groupTransform);
		
		if(_time <= 0) {
			// Activates the sibling after this group before destroying it; for the front group
			// that is the next group down the stack, which becomes visible.
			EnableGroup(_groupTransform.parent, index + 1);
			DestroyImmediate(_groupTransform.gameObject);
		} else {
			var bubbleGroup = _groupTransform.GetComponent<BubbleGroup>();
			if(bubbleGroup != null && bubbleGroup.isActiveAndEnabled) {
				bubbleGroup.pendingHide = _time;
				bubbleGroup.StartCoroutine(DestroyGroupIn(_groupTransform, _time));
			} else
				instance.StartCoroutine(DestroyGroupIn(_groupTransform, _time));
		}
	}


	/// <summary>
	/// After the wait HideGroup is called with no time, so it takes the immediate path.
	/// </summary>
	static IEnumerator DestroyGroupIn(Transform _groupTransform, float _time) {
		yield return new WaitForSeconds(_time);
		HideGroup(_groupTransform);
	}


	static int GetGroupIndex(Transform _group) {
		// Gives -1 only when _group is not among its parent's children.
		for(var i = _group.parent.childCount - 1; i >= 0; i--)
			if(_group.parent.GetChild(i) == _group)
				return i;
		
		return -1;
	}

	
	public static Transform GetBubbleNode([NotNull] Transform _root, Vector3? _position = null, Vector3? _baseScale = null) {
		// A node passed in is returned as is; _position and _baseScale affect only a newly created
		// node.
		if(_root.name == "bubble node")
			return _root;
		
		if(!_position.HasValue) {
			_position = new Vector3(0, 2.5f, 0);
		}

		var node = _root.Find("bubble node");

		if(node == null) {
			node = new GameObject("bubble node").transform;
			node.gameObject.AddComponent<BubbleNode>();
			if(!_baseScale.HasValue) {
				// The node takes the inverse of the root's scale so bubbles keep their size on
				// scaled objects: with root scale 2 the node scale is 0.5 and (0, 2.5, 0) becomes
				// (0, 1.25, 0), which lands 2.5 world units above the root.
				if(_root.localScale.sqrMagnitude > 0.0001f) {
					var scaleVector = new Vector3(1f / _root.localScale.x, 1f / _root.localScale.y, 1f / _root.localScale.z);
					node.position = Vector3.Scale(_position.Value, scaleVector);
					node.localScale = scaleVector;
				} else {
					node.localPosition = _position.Value;
					node.localScale = Vector3.one;
				}
			} else {
				var scaleVector = new Vector3(1f / _baseScale.Value.x, 1f / _baseScale.Value.y, 1f / _baseScale.Value.z);
				node.position = Vector3.Scale(_position.Value, scaleVector);
				node.localScale = scaleVector;
			}
			// worldPositionStays is false, so the position and scale set while the node had no
			// parent become its local values under the root.
			node.SetParent(_root, false);
			node.gameObject.AddComponent<Billboard>();
		}
		return node;
	}


	static void DisableGroup(Transform _nodeRoot, int _index = 0) {
		// Out-of-range indexes are ignored, so an empty node needs no check.
		if(_nodeRoot.childCount > _index)
			_nodeRoot.GetChild(_index).gameObject.SetActive(false);
	}
	
	
	static void EnableGroup(Transform _nodeRoot, int _index = 0) {
		if(_nodeRoot.childCount > _index)
			_nodeRoot.GetChild(_index).gameObject.SetActive(true);
	}
	
	
	static void BubbleSetParent(Transform _bubbleTransform, Transform _targetNode) {
		// Drops the prefab's transform values: the bubble starts at its new parent's origin with
		// no rotation and unit scale.
		_bubbleTransform.SetParent(_targetNode);
		_bubbleTransform.localPosition = Vector3.zero;
		_bubbleTransform.localRotation = Quaternion.identity;
		_bubbleTransform.localScale = Vector3.one;
	}


	static T MakeBubble<T>(Transform _prefab) where T : Bubble {
		// GetComponent gives null when the prefab root has no T.
		var bubble = Instantiate(_prefab);
		return bubble.GetComponent<T>();
	}


	public static Sprite GetSprite(Icons _icon) {
		return instance.Icons[(byte)_icon];
	}
}
