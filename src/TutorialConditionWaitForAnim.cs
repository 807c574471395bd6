/*
 * Waits until the target units finish their current animation. Begin collects Unit components from
 * entity view objects and, when needed, from UI targets. It completes at once if none is found,
 * otherwise a coroutine waits for the longest animation time.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionWaitForAnim : TutorialCondition
{
    public const string Name = "Conditions/WaitForAnim";

    /// <summary>
    /// Stops at the first unit found; UI targets are then searched only when no entity had one.
    /// </summary>
    public bool FirstTargetOnly = true;

    private List<Unit> targets = new List<Unit>();

    protected override void Begin()
    {
        foreach (EntityBase target in this.Owner.Targets)
        {
            Unit unit = target.ViewObject != null ? target.ViewObject.GetComponent<Unit>() : null;
            if (unit != null)
            {
                this.targets.Add(unit);
                if (this.FirstTargetOnly) break;
            }
        }

        if (this.FirstTargetOnly == false || this.targets.Count == 0)
        {
            foreach (GameObject target in this.Owner.UITargets)
            {
                Unit unit = target.GetComponent<Unit>();
                if (unit != null)
                {
                    this.targets.Add(unit);
                    if (this.FirstTargetOnly) break;
                }
            }
        }

        if (this.targets.Count == 0)
        {
            this.Complete();
        }
        else
        {
            this.StartCoroutine(this.waitRoutine());
        }
    }

    private IEnumerator waitRoutine()
    {
        // Waits one frame and subtracts that frame's time. For example, a largest animation time
        // of 1.5 s after a 0.02 s frame gives a 1.48 s wait, and any result of zero or less
        // completes at once.
        yield return null;
        float time = 0f;
        foreach (Unit target in this.targets)
        {
            time = Mathf.Max(time, target.appearance.CurrentAnimationTime());
        }
        time -= Time.deltaTime;

        if (time > 0f) yield return new WaitForSeconds(time);
        this.Complete();
    }

    protected override void End()
    {
        // Emptied so the next Begin starts with no units.
        this.targets.Clear();
    }
}
