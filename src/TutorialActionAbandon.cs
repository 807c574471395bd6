/*
 * When the stage root is a QuestActions, marks its Orders complete and stops them, then stops the
 * quest; any other root is left alone, and the action completes at once either way.
 */
using Mimenia.SDK.Tutorial;

/// <summary>
/// Removes quests.
/// </summary>
public class TutorialActionAbandon : TutorialAction
{
    #region — Constants —

    public const string Name = "Quests/Abandon";

    #endregion

    protected override void Begin()
    {
        var quest = Root as QuestActions;
        if (quest != null)
        {
            if (quest.Orders)
            {
                quest.Orders.IsComplete = true;
                quest.Orders.Stop();
            }

            quest.Stop();
        }

        Complete();
    }
}
