/*
 * Removes the owning stage's target entities and world-space target objects, with or without an
 * animated shrink. Begin takes a snapshot of the targets. Without animation it destroys them and
 * completes at once. With animation it starts a coroutine on the current player that tweens each
 * chosen transform, waits, then calls DestroyTargets and Complete. WaitForAnimation decides
 * whether Begin also completes right away or leaves completion to that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Простое действие для уничтожения сущностей.
/// </summary>
public class TutorialActionDestroy : Mimenia.SDK.Tutorial.TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/Destroy";
    /// <summary>
    /// Уничтожить только первую найденную сущность
    /// </summary>
    public bool FirstTargetOnly = true;
    /// <summary>
    /// Ждать ли окончания анимации уничтожения
    /// </summary>
    public bool WaitForAnimation;
    /// <summary>
    /// Анимировать уничтожение
    /// </summary>
    public bool UseAnimation = true;
    /// <summary>
    /// Создать системный эффект при уничтожении
    /// </summary>
    public bool UsePuffEffect;
    /// <summary>
    /// Список объектов, которые будут уничтожены
    /// </summary>
    private EntityBase[] startTargets;
    /// <summary>
    /// Snapshots taken in Begin. DestroyTargets works from these arrays, not the owner's live
    /// lists, and clears them when done.
    /// </summary>
    private GameObject[] startUITarget;

    protected override void Begin()
    {
        // Copying here fixes the set to destroy, even if the owner's lists change while the
        // animation plays.
        startTargets = Owner.Targets.ToArray();
        startUITarget = Owner.UITargets.ToArray();
        if (!UseAnimation)
        {
            DestroyTargets();
            Complete();
        }
        else
        {
            List<Transform> targets = new List<Transform>(Owner.Targets.Count + Owner.UITargets.Count);
            foreach (EntityBase entity in Owner.Targets)
            {
                if (entity == null || entity.ViewObject == null) continue;
                targets.Add(entity.ViewObjectTransform);
                if (FirstTargetOnly) break;
            }
            // UI objects are looked at only when all targets are wanted or no entity qualified, so
            // a single-target run never animates both an entity and a UI object.
            if (!FirstTargetOnly || targets.Count == 0)
            {
                foreach (GameObject go in Owner.UITargets)
                {
                    // Objects with a RectTransform are skipped here and in DestroyTargets, so only
                    // world-space objects are animated and removed.
                    if (go == null || go.transform is RectTransform ) continue;
                    targets.Add(go.transform);
                    if (FirstTargetOnly) break;
                }
            }
             
            if (targets.Count >=0)
            {
                Mimenia.SDK.Player.Current.StartCoroutine(routine(targets));
                if (!WaitForAnimation)
                {
                    Complete();
                }
            }
            else
            {
                Complete();
            }
        }
    }

    private IEnumerator routine(List<Transform> _targets)
    {
        yield return null;
        foreach (Transform target in _targets)
        {
            // Each tween starts 0.1 s after the previous one. With two targets, destruction comes
            // at about 0.1 + 0.1 + 0.4 = 0.6 s, which is when the second target's 0.5 s tween,
            // started at 0.1 s, ends.
            StartCoroutine(KillIt(target));
            yield return new WaitForSeconds(.1f);
        }
        yield return new WaitForSeconds(.4f);
        DestroyTargets();
        Complete();
    }

    private IEnumerator KillIt(Transform _target)
    {
        yield return null;

        // Keeps the sign of the horizontal scale so mirrored objects stay mirrored. For example, a
        // localScale.x of -2 gives -1, and every keyframe x is negated.
        float xRot = _target.localScale.x > 0f ? 1f : -1f;
        // Taken before the tween so the puff appears where the object stood.
        Vector3 pos = _target.position;

        // Over 0.5 s the scale goes through a squash-and-stretch sequence and ends at zero.
        TweenScaleMulti.Begin(_target.gameObject, 0.5f, _target.localScale,
            new[]
                { 
                    new Vector3(xRot, 1f, 1f), 
                    new Vector3(xRot * 1.2f, 0.9f, 1.2f), 
                    new Vector3(xRot * 1.15f, 0.95f, 1.15f), 
                    new Vector3(xRot * 1.1f, 1.1f, 1.1f), 
                    new Vector3(xRot, 1f, 1f), 
                    Vector3.zero 
                });

        if (UsePuffEffect)
        {
            // The delay matches the 0.5 s tween, so the puff shows as the object vanishes.
            yield return new WaitForSeconds(.5f);
            ClickerObjectBase.PlayPuff(pos, "Puff");
        }
    }

    private void DestroyTargets() {
        // Set only when an entity was destroyed under FirstTargetOnly. In that case the UI objects
        // are left untouched.
        bool stopped = false;
        foreach (EntityBase entity in startTargets)
        {
            if (entity == null) continue;
            entity.Destroy();
            if (FirstTargetOnly)
            {
                stopped = true;
                break;
            }
        }
        if (!stopped)
        {
            foreach (GameObject go in startUITarget)
            {
                if (go == null || go.transform is RectTransform) continue;
                Object.Destroy(go);
                if (FirstTargetOnly) break;
            }
        }
        startTargets = null;
        startUITarget = null;
    }
}
