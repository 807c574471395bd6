/*
 * One row of the kiosk list, filled from a quest: the first task item with its count and icon, and
 * the first reward with its count and icon. A tick marks the item the stall currently sells.
 * Clicking the row makes it the owner window's selection, whose setter calls Select or Deselect to
 * color the background.
 */
using System;
using System.Linq;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIKioskLine : GUIItem, IPointerClickHandler
{
    public ItemData TargetItem { get; private set; }

    [SerializeField] private Text itemCount;
    [SerializeField] private Text itemPrice;
    [SerializeField] private Image itemImage;
    [SerializeField] private Image priceImage;
    [SerializeField] private Image Bg;
    [SerializeField] private Image tick;

    private UIKiosk owner;



    public void Init(QuestInfo _info, UIKiosk _owner)
    {
        owner = _owner;
        var item = _info.tasks.First();
        var reward = _info.rewards.First();

        TargetItem = item.Data;

        // Compares item ids rather than ItemData references.
        tick.gameObject.SetActive(item.itemID == _owner.stall.SellingItem.id);

        itemCount.text = "x" + item.itemCount;
        itemImage.sprite = TargetItem.icon;
        itemPrice.text = "x" + reward.itemCount;
        priceImage.sprite = reward.Data.icon;

        // Clears any highlight left from an earlier use of this row.
        Deselect();
    }

    public void Select()
    {
        // The highlight color is built from RGB bytes 255, 208 and 3 divided by 255.
        Bg.color = new Color(1f, 208 / 255f, 3 / 255f);
    }

    public void Deselect()
    {
        Bg.color = Color.white;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        owner.Selected = this;
    }
}
