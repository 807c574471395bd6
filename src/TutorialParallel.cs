/*
 * Starts all its linear child branches at once and completes when all of them, or with AnyIsFine
 * any one of them, are complete. Because currentStage is always null, each child's Complete
 * reaches this TryContinue. End stops unfinished children and releases camera locks keyed by this
 * branch.
 */
using System;
using UnityEngine;

public sealed class TutorialParallel : TutorialBranch<TutorialPrefab>
{
    public override event Action<ITutorialStageController> OnStartEvent;
    public override event Action<ITutorialStageController> OnStopEvent;

    public override Mimenia.SDK.Tutorial.TutorialStage currentStage { get { return null; } }

    public const string Name = "Branch/Parallel";

    [Tooltip("Если истина, то достаточно завершения одной из веток для перехода к следующему этапу")]
    public bool AnyIsFine = false;

    protected override void Begin()
    {
        // The start event fires even for an empty branch, which completes right after.
        this.OnStartEvent.Execute(this);
        if (this.Stages.Count == 0)
        {
            this.Complete();
            return;
        }

        foreach (TutorialPrefab stage in this.Stages)
        {
            stage.StageBegin();

            // With AnyIsFine, a child that completes during its own StageBegin completes this
            // branch, and the remaining children are not started.
            if (this.IsComplete) break;
        }
    }

    protected override void End()
    {
        GameCamera.Disallow(this);
        GameCamera.Unblock(this);
        foreach (TutorialPrefab stage in this.Stages)
        {
            if (!stage.IsComplete)
            {
                stage.StageEnd();
            }
        }
        this.OnStopEvent.Execute(this);
    }

    public override void StateChange(Mimenia.SDK.Tutorial.TutorialStage _stage)
    {
    }

    public override void TryContinue()
    {
        // For example, with three children of which two are complete, this returns without
        // AnyIsFine and completes with it.
        if (!this.AnyIsFine)
        {
            foreach (TutorialPrefab stage in this.Stages)
            {
                if (!stage.IsComplete)
                {
                    return;
                }
            }
            this.Complete();
        }
        else
        {
            foreach (TutorialPrefab stage in this.Stages)
            {
                if (stage.IsComplete)
                {
                    this.Complete();
                    return;
                }
            }
        }
    }

    public override Mimenia.SDK.Tutorial.TutorialStage AddStage(Type _type, int _position = -1)
    {
        var t = base.AddStage(_type, _position);
        // Every child is renamed substage_0, substage_1 and so on by its list position.
        this.RefreshStageNames();
        return t;
    }

    private void RefreshStageNames()
    {
        for (var i = this.Stages.Count - 1; i >= 0; i--)
        {
            this.Stages[i].customName = "substage_" + i;
        }
    }
}
