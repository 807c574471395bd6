/*
 * Completes the step when the static EntityCollectable.OnCollected event reports an entity that is
 * one of the owner's targets; End detaches the handler.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEntityCollected : TutorialCondition
{
    public const string Name = "Conditions/OnEntityCollected";

    protected override void Begin()
    {
        EntityCollectable.OnCollected += Collected;
    }

    protected override void End()
    {
        EntityCollectable.OnCollected -= Collected;
    }

    /// <summary>
    /// Matching is by reference, and the return stops the scan so Complete runs at most once per
    /// event.
    /// </summary>
    private void Collected(EntityCollectable _entityCollectable)
    {
        foreach (var entityBase in Owner.Targets)
        {
            if (entityBase != _entityCollectable)
                continue;

            Complete();
            return;
        }
    }
}
