/*
 * Base for sprite pieces placed along a zone border. Subclasses set each piece up per Side in Init
 * and return a float to the caller.
 */
using UnityEngine;

public abstract class ZoneBorderElement : MonoBehaviour {
	[SerializeField, HideInInspector] protected Transform Trans;
	[SerializeField, HideInInspector] public SpriteRenderer Renderer;

    /// <summary>
    /// Order matters: subclasses compare sides and use the parity of their index.
    /// </summary>
    public enum Side
    {
        BackLeft,
        BackRight, 
        FrontRight,
        FrontLeft
    }

    public enum Arrange
    {
        NotChanged,
        Stretch,
        Fit
    }

    public Arrange ArrangeType;

    public abstract float Init(Side _side);

    protected virtual void Reset()
    {
        Trans = transform;
        Renderer = GetComponentInChildren<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
    }

    protected T Choose<T>(params T[] _values)
    {
        return _values.GetRandom();
    }
}
