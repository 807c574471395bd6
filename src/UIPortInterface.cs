using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Port window (Desk_ship tap): the boat's orders in UIPortOrderItem slots. A slot's click loads
/// that order once its items are paid; the send button offers to send the boat as it is. Below the
/// boat's level, while the boat is away, or with its bonus waiting, the speed-up window takes the
/// tap instead.
/// </summary>
public class UIPortInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button sendButton;
    [SerializeField] private GUIList orderList;

    private static QuestManagerBoat questManager { get { return Player.Current.BoatQuests; } }

    protected override void Awake()
    {
        base.Awake();

        closeButton.onClick.AddListener(Close);

        sendButton.onClick.AddListener(() =>
        {
            if (questManager.CanSkip)
                UISkipBoat.Show();
        });
    }

    public override void Open()
    {
        if (Player.Current.level < questManager.appearLevel || !Boat.instance.available || questManager.HaveAvaliableBonus())
        {
            UISpeedUpPortInterface.Show();
            return;
        }

        base.Open();
        Refresh();
    }

    void Refresh()
    {
        orderList.Clear(0);

        for (int i = 0; i < questManager.ActiveQuests.Count; ++i)
        {
            QuestInfo quest = questManager.ActiveQuests[i];
            QuestTask task = quest.tasks[0];

            ((UIPortOrderItem)orderList.getElement(i, true)).Set(true, quest.ready, quest.state == QuestState.Complete, false, task.Data.icon, task.itemCount, OnLoadOrder);
        }
    }

    void OnLoadOrder(int index, UIPortOrderItem item)
    {
        QuestInfo quest = questManager.ActiveQuests[index];

        // A loaded slot keeps its handler, so its order is not loaded again.
        if (quest.state == QuestState.Complete)
            return;

        // The order is loaded only after its items are paid; the last one sends the boat.
        Payment.Pay(quest.tasks, StatisticTag.QUEST_DONE, delegate
        {
            questManager.complete(quest);

            if (Boat.instance.available)
                Refresh();
            else
                Close();
        }, null, Boat.instance.gameObject);
    }
}
