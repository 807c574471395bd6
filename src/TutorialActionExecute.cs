using System;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Выполняет делегат из Unity
/// </summary>
public class TutorialActionExecute : TutorialAction {
    public Action Action;

    protected override void Begin() {
        // The delegate runs before Complete, so it sees the tutorial state of this step.
        Action.Execute();
        Complete();
    }
}
