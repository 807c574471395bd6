/*
 * Forwards animation events to OnAnimationEvent; with singleUse set, the callback clears after its
 * first call.
 */
using System;
using UnityEngine;


public class AnimationEventPasser : MonoBehaviour
{
	[SerializeField]
	protected bool singleUse;
	public Action OnAnimationEvent;

	

	public void SendAnimationEvent()
	{
		OnAnimationEvent.Execute();
		if(singleUse)
			OnAnimationEvent = null;
	}
}
