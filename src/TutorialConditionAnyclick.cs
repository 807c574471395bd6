/*
 * Completes the condition on the first click reported by GameCamera.OnClick, whatever transform
 * was clicked; the handler lives from Begin to End.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionAnyclick : TutorialCondition
{
    public new const string Name = "Conditions/AnyClick";
    public const string Description = "Срабатывает при любом клике";
    protected override void Begin()
    {
        GameCamera.OnClick += OnClick;
    }

    private void OnClick(Transform obj)
    {
        Complete();
    }

    protected override void End()
    {
        GameCamera.OnClick -= OnClick;
    }
}
