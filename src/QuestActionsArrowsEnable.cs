/*
 * Sets FloatingGUI visibility for Root to IsVisible and completes at once.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class QuestActionsArrowsEnable : TutorialAction
{
    public const string Name = "Misc/ArrowsEnable";

    public bool IsVisible = true;
    
    protected override void Begin()
    {
        FloatingGUI.SetVisible(Root, IsVisible);
        Complete();
    }
}
