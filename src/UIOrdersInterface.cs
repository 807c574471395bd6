/*
 * Runs the order board window: it lists the current player's active board quests, lets the player
 * pick one, shows its required items and rewards, and sends or rejects it. Open checks the unlock
 * level and any pending reward. It then starts Refresh, which builds one row per quest and selects
 * a quest at the end. A row's index in orderList is used as the same index into questList
 * throughout, and selected holds that index. Selecting a quest whose wait is over fades the detail
 * panel out and fills it in ShowQuestInfo when the fade ends. ShowQuestInfo also stores the send
 * and delete actions that the two buttons run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class UIOrdersInterface : WindowBase
{
    /// <summary>
    /// Pairs a row widget with the quest it shows, as returned by GetQuestObject(bool).
    /// </summary>
    public class QuestItem
    {
        public UIOrderItem Item;
        public QuestInfo Quest;

        public QuestItem(UIOrderItem _item, QuestInfo _info)
        {
            Item = _item;
            Quest = _info;
        }
    }

    private delegate void EventHandler();

    [SerializeField] private UnityEngine.UI.Button closeButton;
    [SerializeField] private UnityEngine.UI.Button deleteButton;
    [SerializeField] private UnityEngine.UI.Button sendButton;
    [SerializeField] private GUIList orderList;

    [Header("Description"), SerializeField] private TweenAlpha tweenAlpha;
    [SerializeField] UnityEngine.UI.Text titleLabel;
    [SerializeField] private GUIList requiredItemsList;
    [SerializeField] private UnityEngine.UI.Text[] rewardLabels;
    [SerializeField] private UnityEngine.UI.Image[] rewardIcons;

    [SerializeField] private UIQuestProgressBar progressBar;

    [SerializeField] GameObject detailPanel;

    private static UIOrdersInterface instance;

    private EventHandler onSendOrder;
    private EventHandler onDeleteOrder;

    /// <summary>
    /// Both properties read through Player.Current on every access, so they follow whichever player
    /// is current. They are static so the static Selected and Select members can reach them.
    /// </summary>
    private static QuestManagerBoard questManager { get { return Player.Current.BoardQuests; } }
    private static List<QuestInfo> questList { get { return questManager.ActiveQuests; } }

    public static event Action<QuestReward[]> OnGotReward;
    public static event Action<QuestInfo> OnSelected;
    public static event Action<QuestInfo> OnSend;
    public static event Action<QuestInfo> OnReject;

    public static event Action OnAllItemsLoad;

    /// <summary>
    /// Reads the index from the window that GUIManager returns, and gives null when that index is
    /// -1 or past the end of the list.
    /// </summary>
    public static QuestInfo Selected
    {
        get
        {
            int index = GUIManager.Instanse.GetWindow<UIOrdersInterface>().selected;
            return questList.IsInRange(index) ? questList[index] : null;
        }
    }

    /// <summary>
    /// -1 means nothing is selected; otherwise this is an index into both questList and orderList.
    /// </summary>
    private int selected = -1;

    /// <summary>
    /// A quest that is not in the list gives IndexOf -1, which Select(int) replaces with
    /// CurrentOrder.
    /// </summary>
    public static void Select(QuestInfo _quest)
    {
        UIOrdersInterface window = GUIManager.Instanse.GetWindow<UIOrdersInterface>();
        window.Select(questList.IndexOf(_quest));
    }

    /// <summary>
    /// Scans rows from last to first and compares by reference with the quest at the same index.
    /// Returns null when no row shows the quest.
    /// </summary>
    public UIOrderItem GetQuestObject(QuestInfo _quest)
    {
        for (int i = orderList.count - 1; i >= 0; --i)
        {
            QuestInfo q = questList.Get(i);
            if (q != null && q == _quest)
            {
                return (UIOrderItem)orderList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// With _availableOnly false, returns the first row and the first quest, or null if there are
    /// no rows. Otherwise it scans backwards and returns the ready quest with the highest index.
    /// The quest index is clamped to the last quest, so extra rows all read that last quest.
    /// </summary>
    public QuestItem GetQuestObject(bool _availableOnly = true)
    {
        if (!_availableOnly)
        {
            if (orderList.count > 0)
            {
                return new QuestItem((UIOrderItem)orderList[0], questList[0]);
            }
        }
        else
        {
            for (int i = orderList.count - 1; i >= 0; --i)
            {
                QuestInfo q = questList[Mathf.Clamp(i, 0, questList.Count - 1)];

                if (q.ready)
                {
                    return new QuestItem((UIOrderItem)orderList[i], q);
                }
            }
        }

        return null;
    }

    protected override void Awake()
    {
        base.Awake();

        // Open and the refresh coroutine run through this static reference.
        instance = this;

        closeButton.onClick.AddListener(Close);

        // Raises OnReject for the selected quest before running the delete action that
        // ShowQuestInfo stored.
        deleteButton.onClick.AddListener(() =>
        {
            OnReject.Execute(questList[selected]);

            if (onDeleteOrder != null) onDeleteOrder();
        });

        // When the quest manager is ready and a quest's details have been shown, this raises
        // OnSend and then runs the stored send action. When it is not ready, it shows the busy
        // text and waits for the airplane to return.
        sendButton.onClick.AddListener(() =>
        {
            if (questManager.isReady)
            {
                if (onSendOrder != null)
                {
                    OnSend.Execute(questList[selected]);

                    onSendOrder();
                }
            }
            else
            {
                SoaringText.instance.Init(Language.Get("Plane_busy"));

                // Removing the handler before adding it keeps a single subscription, however often
                // the button is pressed while the plane is away.
                Airplane.instance.onReturn -= OnButtonReactivate;
                Airplane.instance.onReturn += OnButtonReactivate;
            }
        });

        tweenAlpha.duration = 0.2f;
    }

    private void OnButtonReactivate()
    {
        SoaringText.instance.Hide();
        SoaringText.instance.Init(Language.Get("Plane_ready"));
    }

    public override void Open()
    {
        // Below the unlock level, the window shows the required level as floating text and stays
        // closed.
        int level = questManager.appearLevel;

        if (Player.Current.level < level)
        {
            SoaringText.instance.Init(level);
            return;
        }

        // When DropPendingReward returns true, the window is not opened.
        if (!questManager.DropPendingReward())
        {
            orderList.RestoreOrder();

            instance.gameObject.SetActive(true);

            instance.StartCoroutine(Refresh());

            base.Open();
        }
    }

    public override void OnShow()
    {
        // Clearing onFinished first stops a ShowQuestInfo callback from an earlier Select from
        // firing during this fade.
        tweenAlpha.onFinished = null;
        tweenAlpha.PlayForward();
        tweenAlpha.ResetToBeginning();

        // OnHide removes this subscription, so a hidden window ignores new quests.
        questManager.OnQuestNew += OnQuestNew;
    }

    public override void OnHide()
    {
        questManager.OnQuestNew -= OnQuestNew;
        Airplane.instance.onReturn -= OnButtonReactivate;

    }

    /// <summary>
    /// Rebuilds the rows and selects the new quest. If the new quest is not found, the index is -1,
    /// and Select falls back to CurrentOrder.
    /// </summary>
    void OnQuestNew(QuestInfo newQuest)
    {
        selected = -1;

        int index = questList.IndexOf(newQuest);

        StartCoroutine(Refresh(index));
    }

    /// <summary>
    /// Sets isLoading, clears the list down to one slot per quest, then fills each row. A quest
    /// whose time is &lt;= 0 shows its rewards and selects on click. A waiting quest shows "Quest"
    /// and opens its timer on click. Each row waits AnimationTime / count, so all rows together
    /// take about AnimationTime; for example, 0.5 s with 5 quests waits 0.1 s per row. With no
    /// quests the loop never runs, so there is no division by zero.
    /// </summary>
    IEnumerator Refresh(int pSelect = -1)
    {
        isLoading = true;

        orderList.Clear(questList.Count);

        for (int i = 0; i < questList.Count; ++i)
        {
            UIOrderItem item = (UIOrderItem)orderList.getElement(i, true);
            QuestInfo quest = questList.Get(i);

            bool active = quest != null && quest.time <= 0;

            if (active)
            {
                item.Set(active, string.Empty, quest.rewards, Select, quest.ready);
            }
            else
            {
                item.Set(active, "Quest", null, ShowTimer, false);
            }

            yield return new WaitForSeconds(AnimationTime / questList.Count);
        }

        // The load-finished event fires before the final selection is made.
        LoadAll();

        Select(pSelect);
    }

    void LoadAll()
    {
        isLoading = false;
        OnAllItemsLoad.Execute();
    }

    /// <summary>
    /// Turns on the animation only for the row at index; -1 turns it off for all rows.
    /// </summary>
    void SetAnimation(int index)
    {
        for (int i = 0; i < orderList.count; ++i)
        {
            ((UIOrderItem)orderList[i]).SetAnimation(i == index);
        }
        orderList.RestoreOrder();
    }

    /// <summary>
    /// A second click on the row already selected is ignored. Otherwise the progress bar replaces
    /// the detail panel for this waiting quest.
    /// </summary>
    void ShowTimer(int index)
    {
        if (index == selected && index != -1) return;

        selected = index;

        QuestInfo q = questList[index];

        progressBar.Active = true;
        detailPanel.SetActive(false);
        progressBar.Init(q, index, Airplane.instance.gameObject, StatisticTag.REFRESH);
    }

    /// <summary>
    /// Returns the index of the first quest that is ready and whose time is &lt;= 0. If there is
    /// none it returns 0, so Select falls back to the first quest.
    /// </summary>
    int CurrentOrder()
    {
        int reruturn = 0;

        foreach (QuestInfo item in questList)
        {
            if (item.ready && item.time <= 0)
            {
                reruturn = questList.IndexOf(item);
                return reruturn;
            }
        }

        return reruturn;
    }

    /// <summary>
    /// A negative index is replaced by CurrentOrder. A quest still waiting shows its timer. Any
    /// other quest becomes the selection, and the panel fades out and is filled when the fade ends.
    /// </summary>
    void Select(int index)
    {
        if (index < 0)
            index = CurrentOrder();

        // Bails when the index is out of range.
        if (!questList.IsInRange(index))
        {
            return;
        }

        // An empty list never reaches here, since index 0 is then out of range.
        if (questList[index].time > 0)
        {
            ShowTimer(index);
        }
        else
        {
            selected = index;
            // The old actions are dropped, so send and delete do nothing until ShowQuestInfo sets
            // new ones for this quest.
            onSendOrder = onDeleteOrder = null;

            progressBar.Active = false;
            detailPanel.SetActive(true);

            SetAnimation(index);

            // The lambda captures index, so the panel is filled for the quest chosen now, even if
            // selected changes during the fade.
            tweenAlpha.onFinished = new List<EventDelegate> { new EventDelegate(() => { ShowQuestInfo(index); }) };

            tweenAlpha.PlayReverse();
        }
    }

    /// <summary>
    /// Fills the title, the rewards and one task row per task, each showing the owned count against
    /// the required count. It then binds the send and delete actions to this quest and fades the
    /// panel back in.
    /// </summary>
    private void ShowQuestInfo(int index)
    {
        if (index == -1) return;

        QuestInfo quest = questList[index];

        OnSelected.Execute(quest);

        titleLabel.text = questManager.GetQuestName(quest).Localize();

        GUIManager.SetupRewardList(rewardLabels, rewardIcons, quest.rewards);

        requiredItemsList.Clear(0);

        for (int i = 0; i < quest.tasks.Count; ++i)
        {
            QuestTask task = quest.tasks[i];
            ItemData itemData = DataManager.items[task.itemID];

            (requiredItemsList.getElement(i, true) as UIOrderTaskItem).Set(i, task.itemID, Player.Current.Items.ItemCount(task.itemID), task.itemCount, itemData.icon);
        }

        // Checks readiness again when run. Once the task items are paid for, it sends the
        // airplane, completes the quest and closes the window.
        onSendOrder = delegate
        {
            if (!questManager.isReady)
                return;

            Payment.Pay(quest.tasks, StatisticTag.QUEST_DONE, delegate
            {
                Airplane.instance.Send();
                questManager.complete(quest);

                Close();
            }, null, Airplane.instance.gameObject);
        };

        // Skippable quests go through tryReject, others through forceReject. Selection is then
        // redone by the quest's current index, which is -1 and so becomes CurrentOrder if the
        // quest is gone, and Refresh rebuilds the rows.
        onDeleteOrder = delegate
        {
            if (quest.IsSkipable)
                questManager.tryReject(quest);
            else
                questManager.forceReject(quest);

            selected = -1;
            Select(questList.IndexOf(quest));

            StartCoroutine(Refresh());
        };

        tweenAlpha.PlayForward();
    }
}
