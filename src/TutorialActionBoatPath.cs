/*
 * Instant tutorial stage that puts the boat on its training path through SetTraningPath and
 * completes in the same call.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionBoatPath : TutorialAction
{
    public const string Name = "Ancient/SetBoatPath";
    public const string Description = "Отправить кораблик по короткому пути";

    #region Tutorial action

    protected override void Begin()
    {
        Boat.instance.SetTraningPath();
        Complete();
    }

    #endregion
}
