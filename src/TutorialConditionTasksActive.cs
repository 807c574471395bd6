/*
 * Completes the step when the number of the current player's active citizen quests matching TaskID
 * compares to value as checkType demands. Begin checks at once and otherwise rechecks on each
 * CitizenQuests.OnUpdate until End unsubscribes.
 */
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionTasksActive : TutorialCondition {
    public const string Name = "Conditions/TasksActive";

    [SerializeField] private int value;

    [SerializeField, Id(typeof(TaskDatabase))]
    private int TaskID = -1;

    [SerializeField]
    private Kind checkType = Kind.Equal;

    /// <summary>
    /// Unity stores this serialized field by the enum's number, so reordering members changes saved
    /// choices.
    /// </summary>
    private enum Kind {
        Less,
        More,
        Equal,
        LessEqual,
        MoreEqual,
    }

    protected override void Begin() {
        if (CheckComplete()) {
            Complete();
            return;
        }
        Mimenia.SDK.Player.Current.CitizenQuests.OnUpdate += TasksChanged;
    }

    protected override void End() {
        Mimenia.SDK.Player.Current.CitizenQuests.OnUpdate -= TasksChanged;
    }

    private void TasksChanged() {
        if (CheckComplete())
            Complete();
    }

    /// <summary>
    /// For example, with TaskID 3, Kind.LessEqual and value 0, the step passes once no active quest
    /// has OwnerID 3. A negative TaskID counts every active quest.
    /// </summary>
    private bool CheckComplete() {
        int _compared = Mimenia.SDK.Player.Current.CitizenQuests.ActiveQuests.FindAll(SelectCondition).Count;
        switch (checkType) {
            case Kind.Equal:
                return _compared == value;
            case Kind.Less:
                return _compared < value;
            case Kind.LessEqual:
                return _compared <= value;
            case Kind.More:
                return _compared > value;
            case Kind.MoreEqual:
                return _compared >= value;
            default:
                return false;
        }
    }

    private bool SelectCondition(QuestInfo _questInfo) {
        return TaskID < 0 || _questInfo.OwnerID == TaskID;
    }
}
