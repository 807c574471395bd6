/*
 * Tutorial condition that completes when Quest completes. A null Quest completes at once, and an
 * already-completed quest can complete it at Begin. Otherwise a completion listener is attached,
 * which End removes.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;


public class TutorialConditionQuestComplete : TutorialCondition
{
    public const string Name = "Conditions/OnQuestComplete";

    public QuestData Quest;

    public bool ExecuteIfAlreadyComplete = true;

    public bool ExecuteAfterComplete = true;


    protected override string Autoname()
    {
        return base.Autoname() + (Quest != null ? ": " + Quest.name : string.Empty);
    }

    protected override void Begin()
    {
        if (Quest == null)
        {
            Complete();
        }
        else
        {
            // When ExecuteIfAlreadyComplete is false, a quest that is already complete does not
            // finish the step here.
            if (ExecuteIfAlreadyComplete)
            {
                if (Player.Current.Quests.IsComplete(Quest))
                {
                    Complete();
                    return;
                }
            }
            
            // With ExecuteAfterComplete off and no early completion, nothing is attached and the
            // step stays open.
            if (ExecuteAfterComplete)
            {
                CBQuestManager.OnQuestComplete += CheckComplete;
            }
        }
    }

    protected override void End()
    {
        CBQuestManager.OnQuestComplete -= CheckComplete;
    }

    void CheckComplete(QuestActionsOrder _questActionsOrder)
    {
        // Only completions owned by the configured Quest count.
        if (_questActionsOrder.OwnerQuest == Quest) Complete();
    }
}
