/*
 * Shows one required item as a have/need row and, when the player has too few, offers to buy the
 * shortfall for its hard-currency price. Init stores the caller's refresh callback and the full
 * requirement, then CheckEnough compares it with storage and prices the gap. BuyItem pays for that
 * gap, rechecks, and runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;

public class BuyItemPrefab : ItemPrefab
{
    [SerializeField]
    protected Text price;

    [SerializeField]
    protected Button buyItemButton;

    [SerializeField]
    protected Image okImage;

    private Item myItem;
    private Item needItem;
    private GameObject myObject;
    private StatisticTag myTag;
    private int gemPrice;

    /// <summary>
    /// Callback passed to Init; RefreshParent runs it once after a purchase and then clears it.
    /// </summary>
    private System.Action refreshParent;

    private void BuyItem()
    {
        Payment.PurchaseExact(myItem, myTag, delegate
        {
            CheckEnough();
            RefreshParent();
        }, null, myObject);
    }
    private void CheckEnough()
    {
        int needCount = (int)needItem.Count;
        int storageCount = Player.Current.Items.ItemCount(myItem.id);
        bool enoughItem = needCount <= storageCount;

        countText.color = enoughItem ? GUIItem.goodColor : GUIItem.badColor;
        countText.text = storageCount + "/" + needCount;
        okImage.enabled = enoughItem;
        buyItemButton.transform.parent.gameObject.SetActive(!enoughItem);

        if (!enoughItem)
        {
            // Removing the listener before adding it keeps a single BuyItem listener when
            // CheckEnough runs again after a purchase.
            buyItemButton.onClick.RemoveListener(BuyItem);
            buyItemButton.onClick.AddListener(BuyItem);
            // myItem becomes the shortfall. For example, need 10 and have 4 means 6 is priced.
            // Later checks compare against the full need kept in needItem.
            myItem = new Item(myItem.id, needCount - storageCount);
            gemPrice = Payment.GetHardPrice(myItem);
            price.text = gemPrice.ToString();
        }
    }

    private void RefreshParent()
    {
        refreshParent.Execute();
        refreshParent = null;
    }

    public void Init(Item item, System.Action refresh, GameObject pObject, StatisticTag pStatisticTag)
    {
        myObject = pObject;
        myTag = pStatisticTag;

        refreshParent = refresh;

        myItem = item;
        // needItem keeps the full requirement, while myItem may later be replaced by the
        // shortfall.
        needItem = item;

        Init(item.id);
        CheckEnough();
    }
}
