/*
 * Shows one item the trader offers for sale, with its buy price, or a greyed-out bought state.
 * ShowItem sends items already bought to ShowEmpty. A click buys the item through the trader, and
 * only a successful purchase switches the slot to the bought look.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using File = System.IO.File;

public class SaleAborigeneBox : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private Sprite[] boxSprite = new Sprite[2];
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Text itemCountText;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private Image okIcon;
    [SerializeField]
    private Image boxIcon;

    private Trader.ItemFlagged _myItem;

    public void ShowEmpty(Sprite itemSprite)
    {
        priceText.transform.parent.gameObject.SetActive(false);
        itemIcon.sprite = itemSprite;
        // The grayscale material and the ok mark show the item as already bought.
        itemIcon.material = Materials.Get(MaterialType.Grayscale);
        boxIcon.sprite = boxSprite[0];
        okIcon.enabled = true;
        itemCountText.enabled = false;
        // With _myItem null, OnPointerClick returns at once, so a bought slot cannot be bought
        // again.
        _myItem = null;
    }

    public void ShowItem(Trader.ItemFlagged item)
    {
        if (item.IsBought)
        {
            ShowEmpty(item.Data.icon);
            return;
        }
        priceText.transform.parent.gameObject.SetActive(true);
        priceText.text = Trader.Current.GetBuyPrice(item).Count.ToString();
        // The material is reset because a slot reused after ShowEmpty would otherwise stay grey.
        itemIcon.material = null;
        itemIcon.sprite = item.Data.icon;
        boxIcon.sprite = boxSprite[1];
        okIcon.enabled = false;
        _myItem = item;
        itemCountText.enabled = true;
        itemCountText.text = "x" + item.Count;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_myItem == null)
            return;
        // Buy reports success; on failure the slot keeps its item and price.
        if (Trader.Current.Buy(_myItem, false, Trader.Current.gameObject))
        {
            ShowEmpty(_myItem.Data.icon);
        }
    }
}
