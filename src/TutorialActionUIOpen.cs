/*
 * Instant tutorial stage that opens a window chosen by its serialized type.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionUIOpen : TutorialAction
{
    public const string Name = "Windows/OpenWindow";

    [TypeSerialisedFilter(typeof (WindowBase), false)]
    public TypeSerialized   Target;
    public bool             OpenForTarget;
    #region Tutorial action

    protected override void Begin()
    {
        // With no Target nothing opens and the stage just completes.
        if (Target != null)
        {
            WindowBase window   = GUIManager.Instance.GetWindow(Target);
            // OpenForTarget passes the owner's first target to the window's Open.
            if (OpenForTarget)
            {
                window.Open(Owner.Targets.First());
            }
            else
            {
                window.Open();
            }
        }
        Complete();
    }
    #endregion
}
