/*
 * Shows one trade slot in one of three states: empty, holding an item to sell, or holding a coin
 * reward. Each Show method sets the price panel, icons, box sprite and count text, then stores the
 * item in _myItem, which the click handler reads. Clicking a coin slot claims it through the
 * trader and empties the slot. Any other click, including on an empty slot, opens the storage
 * picker, whose callbacks feed UIAborigeneShip.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AborigeneBox : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private Sprite[] boxSprite = new Sprite[2];
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Text emptyText;
    [SerializeField]
    private Text itemCountText;
    [SerializeField]
    private Text gemPriceText;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private Image okIcon;
    [SerializeField]
    private Image boxIcon;

    private Item _myItem;

    public void ShowEmpty()
    {
        priceText.transform.parent.gameObject.SetActive(false);
        gemPriceText.transform.parent.gameObject.SetActive(false);
        emptyText.enabled = true;
        itemIcon.enabled = false;
        boxIcon.sprite = boxSprite[0];
        okIcon.enabled = false;
        itemCountText.enabled = false;
        // With _myItem cleared, the next click opens the storage picker with a placeholder item.
        _myItem = null;
    }

    public void ShowItem(Item item)
    {
        priceText.transform.parent.gameObject.SetActive(true);
        // The price is 90% of basicPrice per unit, times Count, rounded, and never below 1 or
        // below Count. For example, basicPrice 2 and Count 1 gives 1.8, which rounds to 2;
        // basicPrice 0 and Count 3 gives 3.
        priceText.text = Mathf.Max(1, Mathf.RoundToInt(item.Data.basicPrice * 0.9f * item.Count), item.Count).ToString();
        gemPriceText.transform.parent.gameObject.SetActive(false);
        emptyText.enabled = false;
        itemIcon.enabled = true;
        itemIcon.sprite = item.Data.icon;
        boxIcon.sprite = boxSprite[0];
        itemCountText.enabled = true;
        itemCountText.text = "x" + item.Count;
        _myItem = item;
    }

    public void ShowCoin(Item item)
    {
        priceText.transform.parent.gameObject.SetActive(true);
        priceText.text = Mathf.Max(1, Mathf.RoundToInt(item.Data.basicPrice * 0.9f * item.Count), item.Count).ToString();
        gemPriceText.transform.parent.gameObject.SetActive(false);
        emptyText.enabled = false;
        itemIcon.enabled = true;
        itemIcon.sprite = item.Data.icon;
        // The second box sprite and the ok mark set a coin slot apart from a plain item slot.
        boxIcon.sprite = boxSprite[1];
        okIcon.enabled = true;
        itemCountText.enabled = false;
        _myItem = item;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A slot counts as coins only when its item id matches the player's coin item id.
        if (_myItem != null && _myItem.id == Player.Current.Items.Coins.id)
        {
            Trader.Current.GetReward(_myItem);
            ShowEmpty();
        }
        else
        {
            // An empty slot passes an Item with null data and count 0, so the picker always
            // receives an object.
            Item tempItem = _myItem ?? new Item(null, 0);
            // The first callback hands tempItem and index to the ship window's AddItem, and the
            // second reopens that window. The next two ask the trader for the maximum buy count
            // and the sell price, and the last reports how many of the item are already in the
            // ship's list.
            UIStorageInterface.GetItem(tempItem, () =>
            {
                UIAborigeneShip.Instance.AddItem(tempItem, index);
            }, () =>
            {
                UIAborigeneShip.Instance.Open();
            }, _data =>
            {
                return Trader.Current.GetMaxBuyCount(_data);
            }, _item =>
            {
                return Trader.Current.GetSellPrice(_item);
            }, (_data, _item) => UIAborigeneShip.Instance.ItemInListCount(_item));
        }
    }
}
