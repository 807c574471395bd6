/*
 * Tutorial condition that waits for the state of the current player's board quests chosen by the
 * State field. Begin checks that state once and completes at once if it already holds. Otherwise
 * it subscribes to the board or player-item event that can change it, and rechecks through small
 * helper methods. End detaches the handlers of every mode, so it does not matter which mode
 * subscribed.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;

public class TutorialConditionBoardCheck : TutorialCondition
{
    public const string Name = "Board/BoardCheck";
    public Mode State = Mode.RewardCollected;
    public enum Mode
    {
        OnAvailable,
        OrderReady,
        OrderNotReady,
        QuestDone,
        GotReward,
        RewardCollected
    }

    protected override string Autoname()
    {
        return "BoardCheck: " +State;
    }
    private QuestManagerBoard board
    {
        get { return Player.Current.BoardQuests; }
    }
    protected override void Begin()
    {
        switch (State)
        {
            case Mode.RewardCollected:
                // In RewardCollected mode the condition already holds when no reward is waiting,
                // so the step completes without subscribing to OnCollect.
                if (!board.IsRewardReady)
                {
                    Complete();
                    return;
                }
                board.OnCollect += Complete;
                break;
            case Mode.GotReward:
                CheckGotReward();
                // The immediate check may already have completed the step; subscribing only when
                // it did not keeps handlers off a finished condition.
                if (!IsComplete)
                {
                    board.OnReady += CheckGotReward;
                }
                break;
            case Mode.OrderReady:
                CheckReady();
                if (!IsComplete)
                {
                    Player.Current.Items.ItemsUpdatedEvent += CheckReady;
                }
                break;
            case Mode.OrderNotReady:
                CheckNotReady();
                if (!IsComplete)
                {
                    Player.Current.Items.ItemsUpdatedEvent += CheckNotReady;
                }
                break;
            case Mode.QuestDone:
                board.OnQuestComplete += Complete;
                break;
            case Mode.OnAvailable:
                if (board.isReady)
                {
                    Complete();
                }
                else
                {
                    board.OnReady += Complete;
                }
                break;
        }
    }

    private void CheckNotReady(int _pId, int _pCount, StatisticTag _pStatisticTag)
    {
        CheckNotReady();
    }

    private void CheckNotReady()
    {
        // Completes only when no active quest is ready. One ready quest returns early and waits
        // for the next item update, and an empty quest list completes.
        foreach (var quest in board.ActiveQuests)
        {
            if (quest.ready)
            {
                return;
            }
        }

        Complete();
    }

    private void CheckReady(int _pId, int _pCount, StatisticTag _pStatisticTag)
    {
        CheckReady();
    }

    private void CheckReady()
    {
        foreach (var quest in board.ActiveQuests)
        {
            if (quest.ready)
            {
                Complete();
                break;
            }
        }
    }
    private void CheckGotReward()
    {
        if (board.isReady && board.IsRewardReady)
        {
            Complete();
        }
    }

    protected override void End()
    {
        // Handlers for all modes are removed together. board is read through Player.Current on
        // each access, and the null check guards only the board events.
        Player.Current.Items.ItemsUpdatedEvent -= CheckNotReady;
        Player.Current.Items.ItemsUpdatedEvent -= CheckReady;
        if (board != null)
        {
            board.OnQuestComplete -= Complete;
            board.OnCollect -= Complete;
            board.OnReady -= CheckGotReward;
            board.OnReady -= Complete;
        }
    }

    /// <summary>
    /// Overload that lets board events carrying a QuestInfo call Complete; the argument is ignored.
    /// </summary>
    private void Complete(QuestInfo _quest)
    {
        Complete();
    }
}
