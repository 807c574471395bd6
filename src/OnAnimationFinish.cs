using System;
using UnityEngine;

/// <summary>
/// Sits on an animated object and passes the end of its animation on: the clip's event at its end
/// calls AnimationFinish, which runs OnAnimationFinishAction.
/// </summary>
public class OnAnimationFinish : MonoBehaviour
{
	public Action OnAnimationFinishAction;

	public void AnimationFinish()
	{
		if (OnAnimationFinishAction != null)
			OnAnimationFinishAction();
	}
}
