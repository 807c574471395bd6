/*
 * Instant tutorial stage that hides both the speech bubble of this root and the tutorial interface
 * window.
 */
using System;
using Mimenia.SDK.Resource;
using Mimenia.SDK.Tutorial;

public class TutorialStageDialogClose : TutorialAction
{
    public const string Name = "Windows/DialogClose";
    public const string Description = "Скрывает окно диалогов.";

    [NonSerialized]
    public bool Weak;

    #region Tutorial action

    protected override void Begin()
    {
        BubbleDialog.Hide(Root);
        // Weak is not serialized, so it stays false unless set at runtime.
        UITutorialInterface.Hide(Weak);
        Complete();
    }

    #endregion
}
