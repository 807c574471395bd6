/*
 * Tutorial stage that waits for the boat quest to be fully loaded.
 */
using UnityEngine;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Tutorial;

public class TutorialActionBoatSend : TutorialAction
{
    public const string Name = "Ancient/LoadBoatPath";
    public const string Description = "Выполнить квест корабля";

    #region Tutorial action

    protected override void Begin()
    {
        // More than one active boat quest or any queued bonus counts as already done, so the stage
        // completes without waiting.
        if (Current.BoatQuests.ActiveQuests.Count > 1 || Current.BoatQuests.BonusList.Count > 0)
        {
			Complete();
            return;
        }
		
        // The handler completes on the first full load and then unsubscribes itself.
        Current.BoatQuests.onFullLoad += OnFullLoad;
    }


    private void OnFullLoad()
    {
        Complete();
        Current.BoatQuests.onFullLoad -= OnFullLoad;
    }

    #endregion
}
