using UnityEngine;

/// <summary>
/// A training animation of UITraningAnim and the animator that plays it.
/// </summary>
[System.Serializable]
public class TraningAnimation
{
	public TraningAnimationEnum State;
	public Animator Animation;
}
