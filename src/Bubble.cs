using UnityEngine;

/// <summary>
/// A bubble shown over an object on the map, held with the others of its group in a fan.
/// </summary>
public class Bubble : MonoBehaviour {
	/// <summary>
	/// The group the bubble was put in.
	/// </summary>
	[System.NonSerialized]
	public BubbleGroup Owner;

	/// <summary>
	/// Turns the bubble to its place in the fan: a bubble at +20 degrees around the fan leans by
	/// -20 degrees.
	/// </summary>
	public virtual void SetRotation(float _angleDegrees) {
		transform.localRotation = Quaternion.Euler(0, 0, -_angleDegrees);
	}
}
