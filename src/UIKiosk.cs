/*
 * Window for a stall entity. The right side shows the stall's current trade: its first task item,
 * its first reward and the time to the next reset. A left list lets the player pick another item.
 * Open ignores entities that are not an EntityStall. Init rebuilds everything from the stall and
 * starts a coroutine that refreshes the countdown every 30 seconds, then at reset time saves the
 * player and calls Init again. Replace switches the stall to the selected line's item, paying the
 * reset price when the free switch is refused.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIKiosk : WindowBase
{
    public UIKioskLine Selected
    {
        get { return selected; }
        set
        {
            // Reselecting the same line is skipped. Otherwise the previous line is unhighlighted,
            // and the replace button is shown only when the picked item differs from the item on
            // sale.
            if (selected == value) return;

            if (selected != null)
                selected.Deselect();

            replaceButton.gameObject.SetActive(value.TargetItem != stall.SellingItem);
            selected = value;
            value.Select();
        }
    }

    [Header("Left Window")] [SerializeField]
    private FakeWindow itemListWindow;
    [SerializeField] private Button replaceButton;
    [SerializeField] private GUIList items;
    [SerializeField] private Text priceText;

    [Header("Right Window")] [SerializeField]
    private Text titleText;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button listButton;
    [SerializeField] private Text itemName;
    [SerializeField] private Text itemCount;
    [SerializeField] private Text itemPrice;
    [SerializeField] private Image priceImage;
    [SerializeField] private Image itemImage;
    [SerializeField] private Text timeText;

    [System.NonSerialized]
    public EntityStall stall;
    private UIKioskLine selected;




    public override void Open(EntityBase _entity)
    {
        stall = _entity as EntityStall;
        if (stall == null) return;
        Open();
        Init(stall);
    }

    void Init(EntityStall _stall)
    {
        var task = _stall.GetTask();

        var item = task.tasks.First();
        var reward = task.rewards.First();

        titleText.text = _stall.EntityData.name.CapitalLocalize();

        itemName.text = item.Data.name.CapitalLocalize();
        itemCount.text = "x" + item.itemCount;
        itemPrice.text = "x" + reward.itemCount;
        itemImage.sprite = item.Data.icon;
        priceImage.sprite = reward.Data.icon;
        timeText.text = string.Empty;

        // selected is cleared without calling Deselect because each line's Init resets its own
        // highlight. The line matching SellingItem is then selected through the property.
        selected = null;
        items.Clear();
        int i = 0;
        foreach (var possibleItem in _stall.GetPossibleItems())
        {
            var quest = _stall.GetTask(possibleItem);
            // Possible items without a task get no line. i advances only for lines that are added,
            // so the list elements stay contiguous.
            if (quest == null) continue;
            var line = items.getElement(i++, true) as UIKioskLine;
            line.Init(quest, this);

            if (possibleItem == _stall.SellingItem)
                Selected = line;
        }

        priceText.text = _stall.GetResetPrice().Count.ToString();
        itemListWindow.Hide();

        StartCoroutine(updateRoutine());
    }

    public override void OnHide()
    {
        base.OnHide();
        StopAllCoroutines();
    }

    public override void AnimatorFinish()
    {
        base.AnimatorFinish();
        // Deactivates the item list panel once the window's animator finishes.
        itemListWindow.gameObject.SetActive(false);
    }

    IEnumerator updateRoutine()
    {
        // One WaitForSeconds is reused for every 30-second tick.
        WaitForSeconds waiter = new WaitForSeconds(30f);
        System.DateTime now = System.DateTime.Now;
        System.DateTime targetTime = stall.NextResetTime;
        while (now < targetTime)
        {
            now = System.DateTime.Now;
            timeText.text = Clocks.SecToTime((float)(targetTime - now).TotalSeconds);
            yield return waiter;
        }

        yield return null;

        Player.Current.Save();

        Init(stall);
    }

    public void Replace()
    {
        // Does nothing when the selected item is already on sale.
        if (Selected.TargetItem == stall.SellingItem) return;
        // If ResetCurrentItem returns false, Payment.Pay charges the reset price. Its success
        // callback forces the switch by passing true and rebuilds the window.
        if (!stall.ResetCurrentItem(Selected.TargetItem))
        {
            Payment.Pay(stall.GetResetPrice(), StatisticTag.PayForItem, () =>
                                                                        {
                                                                            stall.ResetCurrentItem(Selected.TargetItem, true);
                                                                            Init(stall);
                                                                        },
                null, stall.ViewGameObject);
        }
        else
        {
            Init(stall);
        }
    }

    public void SwitchLeftWindow()
    {
        itemListWindow.IsOpen = !itemListWindow.IsOpen;
    }
}
