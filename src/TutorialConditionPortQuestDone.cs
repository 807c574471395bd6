/*
 * Completes a tutorial step once the player's quest manager of type ManagerType has any active
 * quest marked ready. Begin hooks Check to item updates and new board quests. If the manager is
 * not ready, Begin also hooks OnReady; otherwise it checks at once only when ContinueIfAlreadyDone
 * is set. Every Check overload leads to the three-argument form. With AddLackingItems on, a check
 * that finds nothing ready may generate a quest and grant the missing items one time, then check
 * again. End removes all three handlers.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionPortQuestDone : TutorialCondition {
    public const string Name = "Conditions/QuestDonePort";

    [TypeSerialisedFilter(typeof(QuestManagerBasic))]
    public TypeSerialized ManagerType;

    [Tooltip("Добавляет игроку предметы для выполнения квеста если нету ни одного квеста, который он бы мог выполнить")]
    public bool AddLackingItems;
    public bool ContinueIfAlreadyDone = true;

    private QuestManagerBasic mng;
    /// <summary>
    /// Run-time copy of AddLackingItems, cleared after one grant so items are given at most once
    /// per run.
    /// </summary>
    private bool addLacking;

    protected override void Begin() {

        mng = (QuestManagerBasic)Player.Current.GetComponent(ManagerType);
        Player.Current.Items.ItemsUpdatedEvent += Check;
        Player.Current.BoardQuests.OnQuestNew += Check;

        addLacking = AddLackingItems;
        if (!mng.isReady) {
            // The deferred check on OnReady runs whether or not ContinueIfAlreadyDone is set.
            mng.OnReady += Check;
            return;
        }
        if (ContinueIfAlreadyDone)
            Check(0, 0, 0);
    }

    private void Check(QuestInfo q) {
        Check(0, 0, 0);
    }

    private void Check() {
        Check(0, 0, 0);
    }

    /// <summary>
    /// The arguments are ignored; only the manager's current state matters.
    /// </summary>
    private void Check(int _pId, int _pCount, StatisticTag pStatisticTag) {
        if (!mng.isReady)
            return;

        foreach (var activeQuest in mng.ActiveQuests) {
            if (!activeQuest.ready)
                continue;

            Complete();
            return;
        }
        if (addLacking) {
            if (mng.ActiveQuests.Count == 0) {
                var _all = TaskDatabase.instance.GetByCategory(mng.GetQuestType());
                // An empty category ends the step with an error instead of waiting forever.
                if (_all.Count == 0) {
                    Debug.LogError("No quests found! Aborting!");
                    Complete();
                    return;
                }
                mng.GenerateQuest((TaskData)_all[0], -1);
                // If generation added no quest, addLacking stays set, so a later event tries
                // again.
                if (mng.ActiveQuests.Count == 0)
                    return;
            }
            var quest = mng.ActiveQuests[0];
            var _items = new Item[quest.tasks.Count];
            for (int i = _items.Length - 1; i >= 0; i--) {
                _items[i] = (Item)quest.tasks[i];
            }
            // Each task of the first active quest is cast to an Item, and only what NotEnought
            // reports as lacking is added.
            var _toAdd = Player.Current.Items.NotEnought(_items);
            Player.Current.Items.AddItems(_toAdd, null, StatisticTag.TUTORIAL, ProcessMethod.NoCheck, DisplayType.Normal);
            addLacking = false;
            // addLacking is already false, so this re-check cannot grant items again.
            Check(0, 0, 0);
        }
    }

    protected override void End() {
        Player.Current.Items.ItemsUpdatedEvent -= Check;
        Player.Current.BoardQuests.OnQuestNew -= Check;
        // OnReady is removed even if Begin never added it; removing an unattached handler has no
        // effect.
        mng.OnReady -= Check;
    }
}
