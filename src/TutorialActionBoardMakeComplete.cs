/*
 * Tutorial stage that completes the first active board quest right away and then finishes.
 */
using UnityEngine;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;


public class TutorialActionBoardMakeComplete : TutorialAction
{

    public const string Name = "Board/MakeComplete";

    #region Tutorial action

    protected override void Begin()
    {
        QuestInfo   quest   = Current.BoardQuests.ActiveQuests.First();
        // With no active quest an error is logged instead, and the stage still completes.
        if (quest != null)
        {
			Current.BoardQuests.complete(quest);
        }
        else
        {
            Debug.LogError("Board doesn't have any active quests");
        }
        Complete();
    }


    #endregion
}
