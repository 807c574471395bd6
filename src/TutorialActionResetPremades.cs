/*
 * Tutorial step that clears the citizen-quest completion flag of every premade quest in Data, then
 * completes at once.
 */
using UnityEngine;
using Mimenia.SDK.Quests;

public class TutorialActionResetPremades : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/ResetPremades";

    public TaskData Data;


    protected override void Begin()
    {
        foreach (PremadeQuest qd in Data.PremadeQuests)
        {
            Mimenia.SDK.Player.Current.CitizenQuests.ResetCompletionFlag(qd.ComplexID);
        }

        Complete();
    }
}
