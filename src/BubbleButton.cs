using System;

/// <summary>
/// A bubble that runs onClick when tapped.
/// </summary>
public class BubbleButton : Bubble {
	[NonSerialized]
	public Action onClick;

	/// <summary>
	/// Sent by the camera when the bubble is tapped.
	/// </summary>
	public virtual void OnTap() {
		if(onClick != null)
			onClick();
	}
}
