/*
 * Animator variant that jumps straight to states by hash instead of setting bool parameters,
 * ignoring calls made before the Animator is initialized or for states missing on layer 0. Moving
 * plays Move toward the target.
 */
using UnityEngine;

[RequireComponent(typeof (Billboard))]
public class UnitAppearance2DPuppet : UnitAppearance
{
    public override void TriggerState(int activeStateID)
    {
        if (animator == null || !animator.isInitialized)
        {
            return;
        }
        if (animator.HasState(0, activeStateID))
        {
            animator.Play(activeStateID, 0);
        }
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        TriggerState(Hash.idMove);
    }

    public override void OnStop()
    {
        if (idleAnimationStates.Count > 0)
        {
            // Picks a random idle name, which must be registered in customStateToHash.
            TriggerState(customStateToHash[idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)]]);
        }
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
