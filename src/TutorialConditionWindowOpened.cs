/*
 * Completes when a window of Target's type is open; with no Target, any window opening completes
 * it. Begin checks Target and any open window of the same type before waiting on
 * GUIManager.OnWindowOpened.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionWindowOpened : TutorialCondition
{
    public const string Name = "Conditions/WindowOpen";

    public WindowBase Target;

    protected override void Begin()
    {
        if (this.Target == null)
        {
            GUIManager.OnWindowOpened += this.Check;
            return;
        }
        // A window that is closing does not count as open.
        if (this.Target.IsOpened && !this.Target.isClosing)
        {
            this.Complete();
            return;
        }
        WindowBase opened = GUIManager.GetOpened(Target.GetType());
        if (opened != null && opened.IsOpened && !opened.isClosing)
        {
            this.Complete();
            return;
        }
        GUIManager.OnWindowOpened += this.Check;
    }

    protected override void End()
    {
        GUIManager.OnWindowOpened -= this.Check;
    }

    private void Check(WindowBase _windowBase)
    {
        // Compares exact runtime types, so a subclass window does not match.
        if (this.Target == null || _windowBase.GetType() == this.Target.GetType())
        {
            this.Complete();
        }
    }
}
