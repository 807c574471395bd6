/*
 * Animator variant driven by triggers: each request first resets the trigger of Move and of every
 * custom state, then sets the requested one, so only the latest request stays queued. Moving
 * triggers Move toward the target, and stopping triggers a random idle state.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (Billboard))]
public class UnitAppearance2DPuppetMecanim : UnitAppearance
{
    public override void TriggerState(int activeStateID)
    {
        if (animator == null)
        {
            return;
        }
        IEnumerator<int> all = AllAnimationStates();
        while (all.MoveNext())
        {
            int state = all.Current;
            if (animator.isInitialized)
            {
                animator.ResetTrigger(state);
            }
        }
        animator.SetTrigger(activeStateID);
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        TriggerState(Hash.idMove);
    }

    public override void OnStop()
    {
        // An empty idle list does nothing, as Random.Range(0, 0) gives index 0.
        if (idleAnimationStates.Count == 0)
        {
            return;
        }
        // The int overload of Random.Range excludes its maximum, so the index stays within the
        // list.
        TriggerState(customStateToHash[idleAnimationStates[Random.Range(0, idleAnimationStates.Count)]]);
    }

    public override void OnDeath()
    {
    }

    public override void OnAttack(Vector3 position)
    {
    }

    public override void OnPause()
    {
    }

    public override void TurnToPlayer()
    {
    }

    public override void Flash()
    {
    }
}
