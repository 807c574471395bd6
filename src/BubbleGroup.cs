using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bubbles shown together over one object; Bubbles keeps the groups of an object stacked under
/// its bubble node.
/// </summary>
public class BubbleGroup : MonoBehaviour {
	public Bubble[] bubbles = new Bubble[0];

	// A timed hide cancelled while the group was pushed down starts again when it is shown.
	internal float pendingHide;

	void OnEnable() {
		if(pendingHide > 0)
			Hide(pendingHide);
	}

	/// <summary>
	/// Removes the group after _time seconds (at once for 0), showing the one below it again.
	/// </summary>
	public void Hide(float _time = 0) {
		Bubbles.Hide(this, _time);
	}

	/// <summary>
	/// The group's bubbles that are a T, in order.
	/// </summary>
	public List<T> GetBubbles<T>() where T : Bubble {
		var result = new List<T>();
		if(bubbles == null)
			return result;
		foreach(var bubble in bubbles) {
			var found = bubble as T;
			if(found != null)
				result.Add(found);
		}
		return result;
	}
}
