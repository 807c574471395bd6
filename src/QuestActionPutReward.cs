/*
 * Tutorial action that puts a quest's reward out for the player to claim, then completes the step
 * once the claim goes through. In Manual mode it waits for the claim. In the other modes it
 * completes by itself as soon as all objectives are done and the reward fits, and AutoOpen shows
 * the quest window first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;

public class QuestActionPutReward : TutorialAction
{
    public const string Name = "Quests/PUT_REWARD";
    public const string Description =
        "Выкладывает награду за квест в меню где игрок вручную должен её забрать. После действия игрока квест продолжается с этого момента.";

    [UnityEngine.Tooltip("Если FALSE, то окно квеста автоматически откроется при выполенни всех условий и заставит игрока забрать награду.")]
    public QuestActions.AutoCollectMode CollectMode;

    private QuestActions quest;
    private bool gotExp;

    protected override void Begin()
    {
        quest = Root as QuestActions;
        // Usable only inside a quest. Anywhere else the step ends at once.
        if (quest == null || quest.Orders == null)
        {
            UnityEngine.Debug.LogWarning("Can be used in quests only!");
            Complete();
            return;
        }

        // When the reward includes experience, completion also waits for the experience slider
        // animation through CheckAnim.
        gotExp = quest.GetReward().Find(t => t.id == ItemDatabase.instance.expId) != null;

        Player.Current.Quests.PutReward(quest.Orders);

        CBQuestManager.OnQuestClaimed += Waiting;
        if (gotExp)
            UICountSlider.OnAnimationEnd += CheckAnim;

        if (CollectMode != QuestActions.AutoCollectMode.Manual)
        {
            // If the conditions already hold, no progress subscription is needed.
            if (TryComplete())
                return;

            CBQuestManager.OnQuestUpdateProgress += CheckProgress;
        }
    }

    private void CheckProgress(QuestActions _questActions, QuestLogic _questLogic)
    {
        if (_questActions == quest)
            TryComplete();
    }

    bool TryComplete()
    {
        foreach (QuestActions.Objective objective in quest.GetObjectives())
        {
            if (!objective.IsComplete)
                return false;
        }

        // The reward must fit into the inventory without any item being rejected.
        if (!Player.Current.Items.CanAddItems(quest.GetReward(), ProcessMethod.Reject, false))
            return false;

        if (CollectMode == QuestActions.AutoCollectMode.AutoOpen)
        {
            GUIManager.Instanse.GetWindow<UIQuestInterface>().OnThisClosed += OnQuestClosed;
            UIQuestInterface.Show(quest.Orders);
        }
        else
        {
            OnQuestClosed();
        }

        return true;
    }

    void OnQuestClosed()
    {
        GUIManager.Instanse.GetWindow<UIQuestInterface>().OnThisClosed -= OnQuestClosed;
        // If the orders are still open, GetReward tries to pay out. When it succeeds, completion
        // waits for the claim event instead.
        if (!quest.Orders.IsComplete)
            if (Player.Current.Quests.GetReward(quest.Orders))
                return;

        StartCoroutine(CompleteTimout());
    }

    protected override void End()
    {
        // Removes every handler this step may have added, so a cancelled step leaves no listeners
        // behind.
        StopAllCoroutines();
        GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
        UICountSlider.OnAnimationEnd -= CheckAnim;
        CBQuestManager.OnQuestClaimed -= Waiting;
        CBQuestManager.OnQuestUpdateProgress -= CheckProgress;
    }

    private void Waiting(QuestData _quest, List<Item> _items)
    {
        if (quest.OwnerQuest == _quest)
            StartCoroutine(CompleteTimout());
    }

    IEnumerator CompleteTimout()
    {
        // Completion goes through the GUI queue and is skipped if the step is already complete.
        if (!IsComplete)
            GUIManager.Instanse.CallInQueue(Complete, false);
        yield return null;
    }

    private void CheckAnim(Item _item)
    {
        // When the reward includes experience, only the experience animation counts. Nothing
        // happens while these orders still have a pending reward.
        if (gotExp && _item.id != ItemDatabase.instance.expId)
            return;

        if (Player.Current.Quests.GetRewardsPending().Contains(quest.Orders))
            return;

        UICountSlider.OnAnimationEnd -= CheckAnim;
        gotExp = false;

        StopAllCoroutines();
        StartCoroutine(CompleteTimout());
    }

    private void GuiManagerOnOnWindowClosed(WindowBase _windowBase)
    {
        GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
        StartCoroutine(CompleteTimout());
    }
}
