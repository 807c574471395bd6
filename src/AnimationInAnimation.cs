/*
 * Plays the named state on the assigned Animator when SwitchAnimation runs.
 */
using UnityEngine;

public class AnimationInAnimation : MonoBehaviour
{
	[SerializeField]
	private Animator anim;
	
	private void SwitchAnimation(string _animName)
	{
		anim.Play(_animName);
	}
}
