/*
 * Trader window where the player fills up to four export slots with goods, sends them, browses the
 * trader's offered items and can pay to reroll them. exportItemArray is the shared state: AddItem
 * fills it, ItemUpdate trims it when the player's stock drops, Refresh reconciles it with reward
 * coins and stock before drawing, and SendOrder sells its non-null entries. Open routes to a level
 * notice, this window or the speed-up window depending on level and trader availability. OnShow
 * and OnHide pair up the button listeners, the item event subscription and the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIAborigeneShip : WindowBase
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private GUIList itemsExport;

    [SerializeField]
    private Text timeExport;

    [SerializeField]
    private GameObject textExport;

    [SerializeField]
    private GUIList itemsImport;

    [SerializeField]
    private Text timeImport;

    [SerializeField]
    private Button sendOrder;

    [SerializeField]
    private Button reRollItems;

    [SerializeField]
    private Item reRollPrice;

    [SerializeField]
    private SkeletonAnimation spine;

    [SerializeField]
    private List<string> idleAnimationStates;

    /// <summary>
    /// Fixed four slots, where null marks an empty slot.
    /// </summary>
    private Item[] exportItemArray = new Item[4];

    public static UIAborigeneShip Instance;

    public float animDelay = 8f;

    private void StartClickerAnim()
    {
        // This stops every coroutine on the window, including RefreshImportTime, which is why
        // OnShow starts the import timer after this call.
        this.StopAllCoroutines();
        if (this.spine != null)
        {
            base.StartCoroutine(this.UpdateClickerAnimation(this.spine, this.idleAnimationStates));
        }
    }

    private IEnumerator UpdateClickerAnimation(SkeletonAnimation spine, List<string> idleAnimationStates)
    {
        // Loops forever, playing the greeting animation for 2.5 seconds and then the standing
        // animation for animDelay seconds; it ends only when coroutines are stopped.
        while (true)
        {
            spine.AnimationName = "earth_hello";
            yield return new WaitForSeconds(2.5f);
            spine.AnimationName = "earth_stay";
            yield return new WaitForSeconds(animDelay);
        }
    }

    /// <summary>
    /// Builds a new list on each read, skipping empty slots, so entries follow slot order.
    /// </summary>
    private List<Item> exportItemList
    {
        get
        {
            List<Item> list = new List<Item>();
            foreach (Item item in this.exportItemArray)
            {
                if (item != null)
                {
                    list.Add(item);
                }
            }
            return list;
        }
    }

    private void SendOrder()
    {
        List<Item> exportItemList = this.exportItemList;
        // The array is reset only when the sale succeeds; on failure the window stays open with
        // the same slots.
        if (Trader.Current.Sell(exportItemList, false))
        {
            this.Close();
            this.exportItemArray = new Item[4];
        }
    }

    private void TryReRoll()
    {
        // DoReRoll runs only through the payment handler, so the trader's items regenerate only
        // after the payment goes through.
        Payment.Pay(this.reRollPrice, StatisticTag.REROLL_TRADER, new Payment.EventHandler(this.DoReRoll), null, Trader.Current.gameObject);
    }

    private void DoReRoll()
    {
        Trader.Current.GenerateItems();
        this.Refresh();
    }

    public void AddItem(Item item, int index)
    {
        // A zero-count item is stored as null, so passing one clears the slot.
        if (item != null && item.Count == 0)
        {
            item = null;
        }
        // An out-of-range index puts the item in the first empty slot; with all four slots full,
        // the item is not stored. Either way Open runs and redraws through its checks.
        if (this.exportItemArray.IsInRange(index))
        {
            this.exportItemArray[index] = item;
        }
        else
        {
            for (int i = 0; i < this.exportItemArray.Length; i++)
            {
                if (this.exportItemArray[i] == null)
                {
                    this.exportItemArray[i] = item;
                    break;
                }
            }
        }
        this.Open();
    }

    /// <summary>
    /// Sums the counts of the same id in the other slots, skipping the very same instance; with
    /// slots A:3 and A:2, a query with the A:3 object gives 2.
    /// </summary>
    public int ItemInListCount(Item _item)
    {
        if (_item == null)
        {
            return 0;
        }
        int total = 0;
        foreach (Item item in this.exportItemArray)
        {
            if (item != null && !object.ReferenceEquals(item, _item) && _item.id == item.id)
            {
                total += item.Count;
            }
        }
        return total;
    }

    public override void Open()
    {
        // Below the trader's level only a floating notice with that level appears, and an
        // unavailable trader opens the speed-up window instead.
        if (Player.Current.level < Trader.Current.Level)
        {
            SoaringText.instance.Init(Trader.Current.Level, 1f);
        }
        else if (Trader.Current.IsAvailable)
        {
            this.Refresh();
            base.Open();
        }
        else
        {
            GUIManager.Instanse.OpenWindow<UISpeedUpAborigebe>();
        }
    }

    /// <summary>
    /// Shows the nearest restock hour each second, and runs until coroutines are stopped.
    /// </summary>
    public IEnumerator RefreshImportTime()
    {
        WaitForSeconds sec = new WaitForSeconds(1f);
        while (true)
        {
            int closestHour = Clocks.GetClosestHour(Trader.Current.RestockHours);
            this.timeImport.text = Clocks.HourToString(closestHour);
            yield return sec;
        }
    }

    /// <summary>
    /// Reward coins take the first element positions, and export slots are only drawn from that
    /// index on. Slots under that index are emptied here.
    /// </summary>
    private void Refresh()
    {
        List<Item> reward = Trader.Current.Reward;
        int coinSlots = 0;
        if (reward != null && reward.Count > 0)
        {
            foreach (Item item in reward)
            {
                AborigeneBox coinBox = (AborigeneBox)this.itemsExport.getElement(coinSlots, true);
                coinBox.ShowCoin(item);
                coinSlots++;
            }
        }
        for (int i = 0; i < coinSlots && i < this.exportItemArray.Length; i++)
        {
            this.exportItemArray[i] = null;
        }
        for (int i = coinSlots; i < this.exportItemArray.Length; i++)
        {
            int itemId = (this.exportItemArray[i] != null) ? this.exportItemArray[i].id : -1;
            // Ids of 0 or below count as no stock, so such a slot is shown empty.
            int inStock = (itemId > 0) ? Player.Current.Items.ItemCount(itemId) : 0;
            AborigeneBox box = (AborigeneBox)this.itemsExport.getElement(i, true);
            if (this.exportItemArray[i] == null || inStock <= 0)
            {
                box.ShowEmpty();
                this.exportItemArray[i] = null;
            }
            else
            {
                // A slot asking for more than the player owns is cut down to the owned count; for
                // example, 5 requested with 3 in stock becomes 3.
                if (this.exportItemArray[i].Count > inStock)
                {
                    this.exportItemArray[i] = new Item(itemId, inStock);
                }
                box.ShowItem(this.exportItemArray[i]);
            }
        }
        // Import rows are cleared and rebuilt in the trader's item order.
        this.itemsImport.Clear(0);
        int index = 0;
        foreach (Trader.ItemFlagged itemFlagged in Trader.Current.Items)
        {
            SaleAborigeneBox saleBox = (SaleAborigeneBox)this.itemsImport.getElement(index, true);
            saleBox.ShowItem(itemFlagged);
            index++;
        }
        // Wait time and the departure text use the list after the slots above were cleaned.
        float waitTime = Trader.Current.GetWaitTime(this.exportItemList);
        this.timeExport.text = Clocks.SecToTime(waitTime);
        this.textExport.SetActive(Trader.Current.CanDepart(this.exportItemList));
    }

    public override void OnShow()
    {
        this.closeButton.onClick.AddListener(new UnityAction(this.Close));
        this.sendOrder.onClick.AddListener(new UnityAction(this.SendOrder));
        this.reRollItems.onClick.AddListener(new UnityAction(this.TryReRoll));
        this.StartClickerAnim();
        Player.Current.Items.ItemsUpdatedEvent += this.ItemUpdate;
        // The import timer runs only if the trader is available at show time.
        if (Trader.Current.IsAvailable)
        {
            base.StartCoroutine(this.RefreshImportTime());
        }
    }

    private void ItemUpdate(int pId, int change, StatisticTag pStatisticTag)
    {
        // Only decreases matter, and gains leave slots untouched. Slots are trimmed in order: with
        // slots A:3 and A:2 and a loss of 4, slot 0 holds 3, which is not more than 4, so it is
        // emptied and 1 remains; slot 1 then becomes A:1. No redraw happens here.
        if (change < 0)
        {
            int toRemove = -1 * change;
            for (int i = 0; i < this.exportItemArray.Length; i++)
            {
                Item item = this.exportItemArray[i];
                if (item != null && item.id == pId && toRemove > 0)
                {
                    if (item.Count > toRemove)
                    {
                        int count = item.Count;
                        this.exportItemArray[i] = new Item(item.id, count - toRemove);
                        // Here toRemove drops by the whole original count, which makes it zero or
                        // negative, so no later slot is reduced.
                        toRemove -= count;
                    }
                    else
                    {
                        toRemove -= item.Count;
                        this.exportItemArray[i] = null;
                    }
                }
            }
        }
    }

    public override void OnHide()
    {
        this.StopAllCoroutines();
        // Unsubscribing here matches the subscription made in OnShow, so a hidden window stops
        // trimming slots.
        Player.Current.Items.ItemsUpdatedEvent -= this.ItemUpdate;
        this.sendOrder.onClick.RemoveAllListeners();
        this.closeButton.onClick.RemoveAllListeners();
        this.reRollItems.onClick.RemoveAllListeners();
    }

    protected override void Awake()
    {
        UIAborigeneShip.Instance = this;
        base.Awake();
    }

    private void Start()
    {
        // A change in availability triggers a redraw only while the window is open.
        Trader.Current.OnAvailable += delegate ()
        {
            if (this.IsOpened)
            {
                this.Refresh();
            }
        };
    }
}
