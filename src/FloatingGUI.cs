/*
 * Keeps at most one tutorial pointer, a hand or an arrow, per owner object, and decides which
 * pointers are drawn. Spawns maps each owner to its element, and Visibility keeps a per-owner show
 * flag that outlives the element. Shown groups elements by the transform they point at, and each
 * Anchor draws only its first element that is both active and visible. HandBegin and ArrowShow
 * hide the owner's old element and register the new one through Show, which also makes it the
 * active element; Hide removes it from Spawns and from its Anchor again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public class FloatingGUI : MonoBehaviour
{
    public static FloatingGUI instance;

    /// <summary>
    /// Keyed by owner, which may be any object; the public Hand and Arrow calls replace a null
    /// owner with GameCamera.instance.
    /// </summary>
    private static readonly Dictionary<object, FloatingElement> Spawns = new Dictionary<object, FloatingElement>();
    private static readonly Dictionary<object, bool> Visibility = new Dictionary<object, bool>();
    private static readonly Dictionary<Transform, Anchor> Shown = new Dictionary<Transform, Anchor>();
    /// <summary>
    /// The element last chosen by SetActive(FloatingElement); SetActive() sets it back to null and
    /// makes every element eligible again.
    /// </summary>
    private static FloatingElement active;

    public static event Action<FloatingElement, bool> OnVisibility;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Linear search over the registered elements; returns the first owner whose element compares
    /// equal, or null when the element is not registered.
    /// </summary>
    public static object FindOwner(FloatingElement _element)
    {
        foreach (var pair in Spawns)
        {
            if (pair.Value == _element)
            {
                return pair.Key;
            }
        }

        return null;
    }

    public static void SetActive(object _owner)
    {
        FloatingElement element = Spawns.GetOrDefault(_owner);

        if (element != null)
        {
            SetActive(element);
        }
    }

    /// <summary>
    /// A hand keeps priority: while the active element is a TutorialHand, a non-hand element passed
    /// here is only marked inactive and the hand stays active. Otherwise every registered element
    /// is marked inactive, the new one is marked active, and the anchors are redrawn.
    /// </summary>
    private static void SetActive(FloatingElement _elem)
    {
        if (active == _elem)
        {
            return;
        }

        if (active is TutorialHand && !(_elem is TutorialHand))
        {
            _elem.IsActive = false;

            foreach (Anchor anchor in Shown.Values)
            {
                anchor.Refresh();
            }

            return;
        }

        foreach (FloatingElement element in Spawns.Values)
        {
            element.IsActive = false;
        }

        _elem.IsActive = true;

        // Refresh must come after the IsActive changes, because Anchor.Refresh reads IsActive to
        // choose which element each target draws.
        foreach (Anchor anchor in Shown.Values)
        {
            anchor.Refresh();
        }

        active = _elem;
    }

    /// <summary>
    /// Marks every element active, so each anchor falls back to drawing its first visible element;
    /// Hide calls this when the active element is removed.
    /// </summary>
    public static void SetActive()
    {
        active = null;

        foreach (FloatingElement element in Spawns.Values)
        {
            element.IsActive = true;
        }

        foreach (Anchor anchor in Shown.Values)
        {
            anchor.Refresh();
        }
    }

    /// <summary>
    /// Replaces whatever the owner showed with a pooled hand at half scale that points at _target;
    /// a null target only hides the old element and returns.
    /// </summary>
    public static void HandBegin(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if (_owner == null)
        {
            _owner = GameCamera.instance;
        }

        // Hide must run before Show, because Show registers the owner with Dictionary.Add, which
        // throws on a key that is already present.
        Hide(_owner);

        if (_target == null)
        {
            return;
        }

        var hand = PoolManager.Pools["gui"].Spawn("FT2Arrow").GetComponent<TutorialHand>();
        hand.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        hand.Show();
        hand.Set(_target, _offset, _easer);

        Show(_owner, _target, hand);

        // Set already gave the hand its first target, so only the visibility is announced, as
        // HandAppend does for the targets added after it.
        OnVisibility.Execute(hand, true);
    }

    /// <summary>
    /// Adds one more target to the owner's existing element, or starts a new hand when the owner
    /// has none; with an existing element, a null target changes nothing.
    /// </summary>
    public static void HandAppend(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if (_owner == null)
        {
            _owner = GameCamera.instance;
        }

        var element = Get(_owner);

        if (element != null)
        {
            if (_target == null)
            {
                return;
            }

            element.Add(_target, _offset, _easer);

            OnVisibility.Execute(element, true);
        }
        else
        {
            HandBegin(_owner, _target, _easer, _offset);
        }
    }

    public static void HandAppend(object _owner, EntityBase _entity, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if (_entity == null)
        {
            // A null entity is forwarded as a null transform, without the easer or offset, so an
            // existing element is left unchanged; otherwise HandBegin hides the old element and
            // returns without showing anything.
            HandAppend(_owner, (Transform)null);
            return;
        }

        ComponentMapObjectData data = _entity.GetData<ComponentMapObjectData>();
        // Scales the offset per axis by the larger of map size and world size, keeping the
        // original where that is larger: offset (0,1,0) with sizes (2,3,1) and (1,2,4) gives
        // (2,3,4) and so (0,3,0); a component of -1 scaled by 3 gives -3, and Max keeps -1.
        HandAppend(_owner, _entity.ViewObjectTransform, _easer, data == null ? _offset : Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(data.MapSize, data.Settings.WorldSize))));
    }

    /// <summary>
    /// Replaces the owner's element with a pooled arrow that points at _target and is turned
    /// _rotation degrees about z; a null target only hides the old element.
    /// </summary>
    public static void ArrowShow(object _owner, Transform _target, Vector3 _offset = default(Vector3), float _rotation = 0)
    {
        if (_owner == null)
        {
            _owner = GameCamera.instance;
        }

        Hide(_owner);

        if (_target == null)
        {
            return;
        }

        var arrow = PoolManager.Pools["gui"].Spawn("TutorialArrow").GetComponent<TutorialArrow>();
        arrow.Show();
        arrow.Set(_target, _offset);
        // Transform.Rotate adds to the arrow's current rotation rather than setting it.
        arrow.transform.Rotate(0, 0, _rotation);

        Show(_owner, _target, arrow);
    }

    public static void ArrowShow(object _owner, EntityBase _entity, Vector3 _offset = default(Vector3), float _rotation = 0)
    {
        if (_entity == null)
        {
            ArrowShow(_owner, (Transform)null);
            return;
        }

        ComponentMapObjectData data = _entity.GetData<ComponentMapObjectData>();
        // Uses the same per-axis offset scaling as the entity overload of HandAppend.
        ArrowShow(_owner, _entity.ViewObjectTransform, data == null ? _offset : Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(data.MapSize, data.Settings.WorldSize))), _rotation);
    }

    private static FloatingElement Get(object _owner)
    {
        return Spawns.GetOrDefault(_owner);
    }

    /// <summary>
    /// Registers the element under the owner and applies the owner's stored visibility. It then
    /// files the element under the anchor of _parent, creating that anchor on first use, and makes
    /// the element active. With a null _parent the element stays in Spawns but outside every
    /// anchor, so no Refresh toggles it.
    /// </summary>
    private static void Show(object _owner, Transform _parent, FloatingElement _arrow)
    {
        Spawns.Add(_owner, _arrow);

        _arrow.IsVisible = IsVisible(_owner);

        if (_parent != null)
        {
            Anchor anchor;

            if (!Shown.TryGetValue(_parent, out anchor))
            {
                anchor = new Anchor();

                Shown.Add(_parent, anchor);
            }

            anchor.Add(_arrow);
        }

        SetActive(_arrow);
    }

    /// <summary>
    /// Does nothing for an owner that has no element.
    /// </summary>
    public static void Hide(object _owner)
    {
        var element = Get(_owner);

        if (!ReferenceEquals(element, null))
        {
            Hide(_owner, element.Target, element);
        }
    }

    /// <summary>
    /// Drops the anchor once it is empty, so Shown never holds an empty anchor. Listeners hear
    /// false before the element is hidden, and losing the active element makes all elements active
    /// again.
    /// </summary>
    private static void Hide(object _owner, Transform _parent, FloatingElement _arrow)
    {
        Spawns.Remove(_owner);

        Anchor anchor;

        if (_parent != null && Shown.TryGetValue(_parent, out anchor))
        {
            anchor.Remove(_arrow);

            if (anchor.Count == 0)
            {
                Shown.Remove(_parent);
            }
        }

        OnVisibility.Execute(_arrow, false);
        _arrow.Hide();

        if (active == _arrow)
        {
            SetActive();
        }
    }

    /// <summary>
    /// Prunes entries whose Unity objects have been destroyed. An owner counts as gone when it is a
    /// UnityEngine.Object that compares equal to null. A target counts as gone when its transform
    /// compares equal to null while the reference itself is not null, which is how a destroyed
    /// Unity object appears. Owner entries are dropped without hiding their elements, whereas
    /// elements under a gone target are hidden.
    /// </summary>
    public static void CheckUnused()
    {
        var spawns = Spawns.ToArray();
        for (var i = spawns.Length - 1; i >= 0; i--)
        {
            // Removes the entry by its key.
            if (spawns[i].Key is UnityEngine.Object && (UnityEngine.Object)spawns[i].Key == null)
            {
                Spawns.Remove(spawns[i].Key);
            }
        }

        var shown = Shown.ToArray();
        for (var i = shown.Length - 1; i >= 0; i--)
        {
            var pair = shown[i];
            if (pair.Key == null && !ReferenceEquals(pair.Key, null))
            {
                foreach (FloatingElement arrow in pair.Value)
                {
                    arrow.Hide();
                }

                Shown.Remove(pair.Key);
            }
        }
    }

    /// <summary>
    /// Stores the flag even for an owner with no element yet, so a later Show picks it up; a
    /// spawned element is updated at once and every anchor is redrawn.
    /// </summary>
    public static void SetVisible(object _owner, bool _isVisible)
    {
        Visibility.Replace(_owner, _isVisible);

        FloatingElement element = Spawns.GetOrDefault(_owner);

        if (!ReferenceEquals(element, null))
        {
            element.IsVisible = _isVisible;
        }

        foreach (Anchor anchor in Shown.Values)
        {
            anchor.Refresh();
        }
    }

    /// <summary>
    /// Forgets the stored flag without touching a spawned element's IsVisible or redrawing any
    /// anchor.
    /// </summary>
    public static void ClearVisible(object _owner)
    {
        Visibility.Remove(_owner);
    }

    public static bool DoesExists(object _owner)
    {
        return Spawns.ContainsKey(_owner);
    }

    public static Transform GetTarget(object _owner)
    {
        FloatingElement element = Spawns.GetOrDefault(_owner);

        return !ReferenceEquals(element, null) ? element.Target : null;
    }

    /// <summary>
    /// An owner never given a flag by SetVisible counts as visible, through the true fallback.
    /// </summary>
    public static bool IsVisible(object _owner)
    {
        return Visibility.GetOrDefault(_owner, true);
    }

    /// <summary>
    /// Holds the elements that point at one target transform, in the order they were added; at most
    /// one of them is drawn at a time.
    /// </summary>
    private class Anchor : IEnumerable<FloatingElement>
    {
        private List<FloatingElement> Items = new List<FloatingElement>();

        public void Add(FloatingElement _element)
        {
            Items.Add(_element);

            Refresh();
        }

        public void Remove(FloatingElement _element)
        {
            Items.Remove(_element);

            Refresh();
        }

        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Walks the items in order and shows only the first one that is both active and visible,
        /// hiding all the others and raising OnVisibility for every item. For example, with A
        /// inactive and B and C both active and visible, A and C end hidden and B is shown.
        /// </summary>
        public void Refresh()
        {
            if (Items.Count == 0)
            {
                return;
            }

            bool isFirst = true;

            for (int i = 0; i < Items.Count; i++)
            {
                FloatingElement item = Items[i];

                if (item.IsActive && item.IsVisible)
                {
                    item.gameObject.SetActive(isFirst);

                    OnVisibility.Execute(item, isFirst);

                    isFirst = false;
                }
                else
                {
                    item.gameObject.SetActive(false);

                    OnVisibility.Execute(item, false);
                }
            }
        }

        /// <summary>
        /// An empty anchor enumerates as one null entry rather than as nothing, so callers looping
        /// over it receive null.
        /// </summary>
        public IEnumerator<FloatingElement> GetEnumerator()
        {
            if (Items.Count == 0)
            {
                yield return null;
            }

            foreach (var item in Items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
