/*
 * Saves the current player's game, then completes at once so the tutorial goes on.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionSave : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/SaveGame";

    protected override void Begin()
    {
        Player.Current.Save();
        Complete();
    }
}
