using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Anything that runs tutorial stages: a tutorial root or a branch. Stages report to it when they
/// complete, and read the shared targets from it.
/// </summary>
public interface ITutorialStageController
{
    List<EntityBase> Targets { get; }

    List<GameObject> UITargets { get; }

    List<Func<bool>> Conditions { get; }

    ITutorialStageController Root { get; }

    bool IsWeak { get; set; }

    TutorialStage currentStage { get; }

    void TryContinue();

    void StateChange(TutorialStage _stage);

    void RefreshLinks();

    List<ITutorialStage> GetStages();

    event Action<ITutorialStageController> OnStartEvent;

    event Action<ITutorialStageController> OnStopEvent;
}
