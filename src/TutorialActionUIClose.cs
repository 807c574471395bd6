/*
 * Instant tutorial stage that closes windows.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionUIClose : TutorialAction
{
    public const string Name = "Windows/CloseWindow";

    public WindowBase Target;

    #region Tutorial action

    protected override void Begin()
    {
        // With no Target every window is closed; otherwise the Target is closed only if open, and
        // the stage completes in all cases.
        if (Target == null)
        {
            GUIManager.Instance.CloseAllWindows(true);
        }
        else if (Target.IsOpened)
        {
            Target.Close();
        }
        Complete();
    }
    #endregion
}
