/*
 * Sets the owning stage's IsWeak flag from this action's field and completes at once.
 */
using Mimenia.SDK.Tutorial;


public class TutorialActionSetWeak : TutorialAction
{
    public const string Name = "Misc/SetWeak";

    public const string Description =
        @"Слабые туториалы не препятствуют сохранению игры.";

    public bool IsWeak = true;


    protected override void Begin()
    {
        Owner.IsWeak = IsWeak;
        Complete();
    }
}
