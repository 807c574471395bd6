/*
 * Keeps a UI element positioned over one or more scene or UI targets, mapping each target into the
 * parent canvas rectangle. LateUpdate drops destroyed targets, then places the element at the
 * single target or between two neighbouring targets. The fractional CurrentTarget chooses the
 * pair, and the left target's easing function does the blending. Set reparents and replaces all
 * targets, Add appends more, and subclasses react through OnUpdate, OnShow and OnHide. An alpha
 * tween fades the element in on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using System.Collections.Generic;

public class FloatingElement : SpawnableUI
{
    /// <summary>
    /// Holds one follow target. A RectTransform is treated as screen-space UI and anything else as
    /// a world-space object, which decides how GetPosition projects it.
    /// </summary>
    protected class TargetElement
    {
        public Transform Target;
        public Vector3 Offset;
        public UISpace Space;
        public Easing.EaseFunction Tweener;

        public TargetElement(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
        {
            Target  = _target;
            Offset  = _offset;
            Space   = _target as RectTransform == null ? UISpace.WorldSpace : UISpace.ScreenSpace;
            Tweener = _tweener ?? (Easing.EaseFunction)Easing.linear;
            if(Space == UISpace.ScreenSpace) {
                var	_rectTransform = (RectTransform)Target;
                var _size = (Vector3)_rectTransform.sizeDelta;
                // For UI targets, the offset is given in half-sizes of the rect from its centre
                // and converted to local units. With sizeDelta (100,50), pivot (0,0) and offset
                // (1,0,0), the pivot-to-centre shift (50,25,0) plus (50,0,0) gives (100,25,0), the
                // midpoint of the right edge.
                Offset = Vector3.Scale(_size, -_rectTransform.pivot + Vector2.one * 0.5f) + Vector3.Scale(Offset, _size) * 0.5f;
            }
        }

        public float Ease(float _left, float _right, float _value) 
        {
            return Tweener(_left, _right, _value);
        }

        public Vector2 Ease(Vector2 _left, Vector2 _right, float _value) 
        {
            return new Vector2(Tweener(_left.x, _right.x, _value), Tweener(_left.y, _right.y, _value));
        }

        public Vector3 Ease(Vector3 _left, Vector3 _right, float _value) 
        {
            return new Vector3(Tweener(_left.x, _right.x, _value), Tweener(_left.y, _right.y, _value), Tweener(_left.z, _right.z, _value));
        }

        public Vector2 GetPosition(RectTransform _uiTarget)
        {
            if(Target == null) {
                return Vector2.zero;
            }
            return FloatingElement.GetPosition(Target.position, Offset, _uiTarget, Space);
        }
    }

    protected TweenAlpha alphaTweener;
    protected RectTransform rectTransform;
    protected RectTransform canvasRectT;
    protected List<TargetElement> Targets = new List<TargetElement>();

    [System.NonSerialized] public bool IsActive = true;
    [System.NonSerialized] public bool IsVisible = true;

    public UISpace Space    { get { return GetTarget(0).Space; } }
    public Transform Target { get { return GetTarget(0).Target; } }
    public Vector3 Offset   { get { return GetTarget(0).Offset; } }
    /// <summary>
    /// GetTarget returns this when the list is empty, so the Space, Target and Offset properties
    /// read a null world-space target instead of indexing an empty list.
    /// </summary>
    static TargetElement nullTarget = new TargetElement(null, Vector3.zero, null);

    float currentTarget;
    protected float CurrentTarget {
        get { return currentTarget; }
        set { currentTarget = Mathf.Clamp(value, 0, Targets.Count - 1); }
    }

    public Transform GetTarget(System.Func<Transform, bool> _condition)
    {
        foreach(var element in Targets)
            if(_condition(element.Target))
                return element.Target;
        return null;
    }

    /// <summary>
    /// For screen space, the position is projected with the HUD camera and the offset is added
    /// afterwards in canvas units. For world space, the offset is added before projecting with the
    /// main camera, then the screen point is mapped into _uiTarget through the HUD camera.
    /// </summary>
    public static Vector2 GetPosition(Vector3 _position, Vector3 _offset, RectTransform _uiTarget, UISpace _space = UISpace.WorldSpace)
    {
        if (_space == UISpace.ScreenSpace)
        {
            var screenPoint = RectTransformUtility.WorldToScreenPoint(HUD.camera, _position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, screenPoint, HUD.camera, out screenPoint);
            return screenPoint + (Vector2)_offset;
        }
        var pos = RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, _position + _offset);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, pos, HUD.camera, out pos);
        return pos;
    }

    protected virtual void Awake()
    {
        alphaTweener = GetComponent<TweenAlpha>();
        alphaTweener.duration = 0.2f;
        rectTransform = transform as RectTransform;
    }

    void OnTransformParentChanged()
    { 
        if(transform.parent) {    
            canvasRectT = transform.parent.GetComponent<RectTransform>();
        }
    }

    protected virtual void OnEnable()
    {
        alphaTweener.ResetToBeginning();
        alphaTweener.PlayForward();
    }

    protected virtual void OnDisable() { }

    protected virtual void OnShow() { }
    protected virtual void OnHide() { }

    public void Show()
    {
        OnShow();
        alphaTweener.PlayForward();
        alphaTweener.onFinished = null;
    }

    public void Hide()
    {
        OnHide();
        Despawn();
    }

    protected TargetElement GetTarget(int _index)
    {
        if(Targets.Count == 0) return nullTarget;
        _index = Mathf.Clamp(_index, 0, Targets.Count - 1);
        return Targets[_index];
    }

    public virtual void Set(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
    {
        var rectTarget = _target as RectTransform;
        if(rectTarget != null)
        {
            // Moves the element next to the window holding a UI target, just after it in sibling
            // order, so it draws above that window.
            var window = rectTarget.GetComponentsInParent<WindowBase>(true).First(); 
            if(window != null)
            {
                var index = window.transform.GetSiblingIndex();
                transform.SetParent(window.transform.parent, false);
                transform.SetSiblingIndex(index + 1);
            }
        }

        // A parent is required at this point; its rect becomes the space that positions are
        // computed in.
        canvasRectT = transform.parent.GetComponent<RectTransform>();

        Targets.Clear();
        Add(_target, _offset, _tweener);
    }

    public virtual void Add(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
    {
        Targets.Add(new TargetElement(_target, _offset, _tweener));
    }

    protected virtual void OnUpdate(TargetElement _left, TargetElement _right, float _mix) {}

    void LateUpdate()
    {
        // Iterates backwards so removals do not shift the indices still to visit.
        for(var i = Targets.Count-1; i >= 0; i--)
            if(Targets[i].Target == null)
                Targets.RemoveAt(i);

        if(Targets.Count == 0)
        {
            FloatingGUI.CheckUnused();
            return;
        }

        Vector2 returnValue;
        if(Targets.Count > 1) {
            // With three targets and CurrentTarget 1.25, the element sits a quarter of the way
            // from target 1 to target 2. At 2.0 both sides clamp to target 2 and the mix is 0.
            var firstIndex = Mathf.FloorToInt(CurrentTarget);
            var left  = GetTarget(firstIndex);
            var right = GetTarget(firstIndex+1);
            var value = CurrentTarget - firstIndex;
            returnValue = left.Ease(left.GetPosition(canvasRectT), right.GetPosition(canvasRectT), value);

            OnUpdate(left, right, value);
        } else {
            var left  = GetTarget(0);
            returnValue = left.GetPosition(canvasRectT);

            OnUpdate(left, left, 0);
        }

        rectTransform.localPosition = returnValue;
    }
}
