/*
 * Tutorial stage that waits for the current animation on a target to finish. Only the first
 * Animator found is used, searching entity targets before UI targets; with none it completes at
 * once.
 */
using System.Collections;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionWaitForAnim : TutorialAction
{
    public const string	Name = "Visual/WaitForAnim";

    public float Offset;

    #region Tutorial action

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
	    {
            Animator    anim    = target.GetViewComponentInChildren<Animator>();

            if (anim != null)
            {
                StartCoroutine(WaitForAnim(anim));
                return;
            }
	    }

        foreach (var target in Owner.UITargets)
        {
            Animator    anim    = target.GetComponentInChildren<Animator>();

            if (anim != null)
            {
                StartCoroutine(WaitForAnim(anim));
                return;
            }
        }
        Complete();
    }

    private IEnumerator WaitForAnim(Animator _anim)
    {
        // Waits one frame before reading the state of layer 0.
        yield return null;
        AnimatorStateInfo   state   = _anim.GetCurrentAnimatorStateInfo(0);
        // Remaining time plus Offset: length 2 s at normalizedTime 0.25 with Offset 0.5 waits 2 ×
        // 0.75 + 0.5 = 2 s.
        yield return new WaitForSeconds(state.length * (1- state.normalizedTime) + Offset);
        Complete();
    }
	
    #endregion
}
