/*
 * Drives a 3D unit's animator and renderer in response to the move, stop, attack, pause and death
 * events of the base appearance class. Awake adds two tweener components: one eases the inherited
 * speed value, the other flashes the material color. Each event handler returns early when no
 * animator is set. Otherwise it triggers a state hash, and it may start a yaw-only turn. Turns run
 * as a coroutine started by name, so a new turn or a stop cancels the previous one.
 */
using System.Collections;
using UnityEngine;

public class UnitAppearance3D : UnitAppearance 
{
    [SerializeField]
    private Renderer shape;
    /// <summary>
    /// Eases the inherited speed value; its callback writes each step back into speed.
    /// </summary>
    private FloatLinearTweener speedTweener;
    private const float angularSpeed = 4f;

    private FloatLinearTweener flashTweener;
    private readonly Color flashColor = Color.white;
    private readonly Color tintColor = Color.black;

    public UnitAppearance3D()
    {
    }

    protected override void Awake() 
    {
        base.Awake();
        SetToFlash();
        SetSpeedControl();
    }

    void SetSpeedControl()
    {
        speedTweener = gameObject.AddComponent<FloatLinearTweener>();
        speedTweener.Set(0f, 0f, 1f, 1.5f, 1f,
            value => speed = value,
            null);

        // Starts the tweener at the current speed, so the first OnMove compares against the real
        // value.
        speedTweener.value = speed;
    }

    public override void OnMove(Vector3 position, float targetSpeed = 1f) 
    {
        if (!animator)
        {
            return;
        }

        // Retargets and replays only when the speed differs, so repeated moves at the same speed
        // do not restart the tween.
        if (speedTweener.value != targetSpeed)
        {
            speedTweener.to = targetSpeed;
            speedTweener.PlayForward();
        }

        Turn(position);
        TriggerState(Hash.idMove);
    }

    public override void OnStop() 
    {
        if (!animator)
        {
            return;
        }
        if (speedTweener.value != 0)
        {
            speedTweener.PlayReverse();
        }
        // Random.Range with int bounds excludes the upper bound, so it picks an index from 0 to
        // Count - 1; the list needs at least one idle state.
        TriggerState(customStateToHash[idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)]]);
    }

    public override void OnDeath() 
    {
        if (!animator)
        {
            return;
        }
        StopTurning();
        TriggerState(Hash.idDead);
        // Disables the animator 2.5 seconds after the death state is triggered.
        StartCoroutine(DisposeRoutine());
    }

    public override void OnPause() 
    {
        if (!animator)
        {
            return;
        }
        StopTurning();
        TriggerState(0);
    }

    IEnumerator DisposeRoutine() 
    {
        yield return new WaitForSeconds(2.5f);
        animator.enabled = false;
    }

    public override void OnAttack(Vector3 position) 
    {
        if (!animator)
        {
            return;
        }
        Turn(position);
        TriggerState(Hash.idAttack);
    }

    public void Turn(Vector3 target) 
    {
        // Stopping the coroutine by name before starting it lets a new target cancel a turn that
        // is still in progress.
        StopCoroutine("TurnRoutine");
        StartCoroutine("TurnRoutine", target);
    }

    public void StopTurning()
    {
        StopCoroutine("TurnRoutine");
    }
    
    IEnumerator TurnRoutine(Vector3 target)
    {
        var targetRotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
        // Keeps only the yaw, so the unit turns without tilting toward targets above or below it.
        targetRotation.eulerAngles = new Vector3(0f, targetRotation.eulerAngles.y, 0f);
        while (targetRotation != transform.rotation) 
        {
            // Each frame covers a deltaTime * 4 fraction of the remaining angle, so the turn slows
            // as it nears the target. The loop ends once Unity's approximate quaternion equality
            // holds.
            transform.rotation = Quaternion.Lerp(transform.rotation,
                targetRotation,
                Time.deltaTime * angularSpeed);
            yield return null;
        }
    }
    
    public override void TurnToPlayer()
    {
        Turn(new Vector3(1000, 0, 1000));
    }

    void SetToFlash() 
    {
        flashTweener = gameObject.AddComponent<FloatLinearTweener>();
        flashTweener.Set(0f, 0f, .4f, 2.5f, 1.5f,
            value => shape.material.color = Color.Lerp(tintColor, flashColor, value),
            direction =>
            {
                // When the forward run ends (direction true), the tween plays back so the color
                // returns to the tint.
                if (direction) {
                    flashTweener.PlayReverse();
                }
            });
        flashTweener.ResetToBeginning();
    }

    public override void Flash() 
    {
        flashTweener.PlayForward();
    }
}
