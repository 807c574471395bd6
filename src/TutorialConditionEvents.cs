/*
 * Completes the step on one of several fixed game events chosen by the Event field. Begin attaches
 * a Complete handler to the matching event source, and End must detach from the same source, so
 * the two switches mirror each other case for case. A new EventType needs a case in both. The
 * private Complete overloads adapt events that carry arguments to the parameterless Complete.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;

public class TutorialConditionEvents : TutorialCondition {
    public const string Name = "Conditions/EventsHardcoded";

    public EventType Event;

    /// <summary>
    /// Runs the action for each owner target whose type is T; targets of other types are skipped
    /// without error.
    /// </summary>
    private void ForEachTarget<T>(System.Action<T> _act) where T : EntityBase {
        foreach (var entityBase in Owner.Targets) {
            var _t = entityBase as T;
            if (_t != null) {
                _act(_t);
            }
        }
    }

    protected override void Begin() {

        // Only OnPlaneGotReward checks the current state first; every other event waits for its
        // next occurrence even if it has already happened.
        switch (Event) {
            case EventType.OnCustomerSell:
                // The lambda subscribes the method group, so End can remove the same handler
                // through another lambda, because delegates with the same target and method
                // compare equal.
                ForEachTarget<EntityNPC>(t => { t.OnSold += Complete; });
                break;
            case EventType.OnPlaneGotReward:
                if (Player.Current.BoardQuests.IsRewardReady) {
                    Complete();
                    return;
                }
                Player.Current.BoardQuests.OnGotReward += Complete;
                break;
            case EventType.OnPlaneCollectReward:
                Player.Current.BoardQuests.OnCollect += Complete;
                break;
            case EventType.OnPlaneInterfaceLoaded:
                UIOrdersInterface.OnAllItemsLoad += Complete;
                break;
            case EventType.OnPlaneSent:
                UIOrdersInterface.OnSend += Complete;
                break;
            case EventType.OnMobSelect:
                UIAncient.OnMobSelect += Complete;
                break;
            case EventType.OnQuestShow:
                QuestLine.OnShowClicked += Complete;
                break;
        }
    }

    protected override void End() {
        switch (Event) {
            case EventType.OnCustomerSell:
                ForEachTarget<EntityNPC>(t => { t.OnSold -= Complete; });
                break;
            case EventType.OnPlaneGotReward:
                Player.Current.BoardQuests.OnGotReward -= Complete;
                break;
            case EventType.OnPlaneCollectReward:
                Player.Current.BoardQuests.OnCollect -= Complete;
                break;
            case EventType.OnPlaneInterfaceLoaded:
                UIOrdersInterface.OnAllItemsLoad -= Complete;
                break;
            case EventType.OnPlaneSent:
                UIOrdersInterface.OnSend -= Complete;
                break;
            case EventType.OnMobSelect:
                UIAncient.OnMobSelect -= Complete;
                break;
            case EventType.OnQuestShow:
                QuestLine.OnShowClicked -= Complete;
                break;
        }
    }

    /// <summary>
    /// Overload resolution picks whichever of these matches each event's delegate type, and their
    /// arguments are discarded.
    /// </summary>
    private void Complete(QuestInfo _questInfo) {
        Complete();
    }

    private void Complete(EntityNPC _entityCustomer, QuestInfo _questInfo) {
        Complete();
    }

    /// <summary>
    /// Unity stores enum fields by their underlying number, so inserting a member before existing
    /// ones changes the event that saved assets select.
    /// </summary>
    public enum EventType {
        OnCustomerSell,
        OnPlaneInterfaceLoaded,
        OnPlaneSent,
        OnPlaneGotReward,
        OnPlaneCollectReward,
        OnMobSelect,
        OnQuestShow,
    }
}
