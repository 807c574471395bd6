/*
 * Confirmation window for unlocking a map area. Show calls Init. If the player's level reaches the
 * area's minimum, Init builds a buyable row for each unlock price item, marks the upgrade button
 * by whether all of them are in storage, and opens. Otherwise it shows the minimum level as
 * floating text and unhighlights the area when that text hides. Buying a missing item from a row
 * calls Refresh to recheck, and Upgrade pays the price through Payment.Pay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;

public class UIExtendAreaInterface : WindowBase
{
    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Button upgradeButton;
    [SerializeField]
    protected GUIList needsPrefab;

    protected Area myArea;
    protected int minLevel;

    /// <summary>
    /// True only when every unlock price item is in storage in the needed amount.
    /// </summary>
    private bool enough = true;

    protected IList<Item> needs;

    private void Init(Area area)
    {
        needsPrefab.Clear();

        myArea = area;
        enough = true;

        minLevel = AreaManager.instance.Areas[myArea.GetIndex].minLevel;
        if (Player.Current.level >= minLevel)
        {
            upgradeButton.gameObject.SetActive(true);
            needs = AreaManager.instance.Areas[myArea.GetIndex].unlockPrice;
            int index = 0;
            foreach (Item need in needs)
            {
                int needCount = (int)need.Count;
                int storageCount = Player.Current.Items.ItemCount(need.id);
                // Once one item falls short, enough stays false for the rest of the loop.
                enough = enough && needCount <= storageCount;

                BuyItemPrefab item = needsPrefab.getElement(index) as BuyItemPrefab;
                // Each row gets Refresh as its callback, so a purchase there rechecks the whole
                // price.
                item.Init(need, Refresh, AreaManager.instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.RECIPE);
                index++;
            }

            upgradeButton.GetComponent<SpriteToggle>().SwitchImage(enough);
            Open();
        }
        else
        {
            SoaringText.instance.Init(minLevel, 1);
            SoaringText.instance.hideMessage += instance_hideMessage;
        }
    }

    private void instance_hideMessage()
    {
        myArea.ToggleHighlight(false);
    }

    private void Refresh()
    {
        enough = true;
        upgradeButton.gameObject.SetActive(true);
        needs = AreaManager.instance.Areas[myArea.GetIndex].unlockPrice;
        foreach (Item need in needs)
        {
            int needCount = (int)need.Count;
            int storageCount = Player.Current.Items.ItemCount(need.id);
            Debug.Log(needCount + " " + storageCount);
            enough = enough && needCount <= storageCount;
        }

        upgradeButton.GetComponent<SpriteToggle>().SwitchImage(enough);
        Open();
    }

    private void ExtendStorage()
    {
        AreaManager.unlockedAreas[myArea.GetIndex] = true;
        AreaManager.instance.ApplyAreasToMap(true);

        myArea.ToggleHighlight(false);
        Close();
    }

    public void Upgrade()
    {
        // ExtendStorage is passed as the callback that marks the area unlocked, updates the map
        // and closes the window.
        Payment.Pay(needs, Mimenia.SDK.Plugins.StatisticTag.AREA_UNLOCK, ExtendStorage, null, AreaManager.instance.gameObject, true);
    }

    public override void OnHide()
    {
        myArea.ToggleHighlight(false);
        closeButton.onClick.RemoveAllListeners();
        upgradeButton.onClick.RemoveAllListeners();
    }

    public override void OnShow()
    {
        closeButton.onClick.AddListener(Close);
        upgradeButton.onClick.AddListener(Upgrade);
    }

    public static void Show(Area area)
    {
        GUIManager.Instanse.GetWindow<UIExtendAreaInterface>().Init(area);
    }
}
