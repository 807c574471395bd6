/*
 * Window that lists the items an upgrade costs. Pressing the upgrade button pays for them, then
 * runs the stored upgrade action and closes the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIRepairableInterface : Mimenia.SDK.GUI.WindowBase
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button upgradeButton;
    [SerializeField]
    private GUIList needsPrefab;

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Text Text;

    private IList<Mimenia.SDK.Items.Item> needs;
    private Action onUpgrade;

    GameObject myObject;
    Mimenia.SDK.Plugins.StatisticTag myTag;

    public void Open(IList<Mimenia.SDK.Items.Item> needs, Action onUpgrade, GameObject pObject, Mimenia.SDK.Plugins.StatisticTag pStatisticTag, string titleTag = "", string textTag = "")
    {
        // The object and tag are kept for the payment made from the upgrade button.
        myObject = pObject;
        myTag = pStatisticTag;
        Open();
        this.needs = needs;
        this.onUpgrade = onUpgrade;
        titleText.text = Language.Get(titleTag);
        Text.text = Language.Get(textTag);
        // The list is cleared, then one BuyItemPrefab is filled for each need, by index.
        needsPrefab.Clear();
        var itemNumber = 0;
        foreach (var item in needs)
        {
            (needsPrefab.getElement(itemNumber) as BuyItemPrefab).Init(item, Init, pObject, pStatisticTag);
            itemNumber++;
        }
    }


    protected override void Awake()
    {
        closeButton.onClick.AddListener(Close);

        // The listener reads needs, myTag and myObject at click time, so it uses the values from
        // the latest Open. onUpgrade runs and the window closes from the callback handed to
        // Payment.Pay.
        upgradeButton.onClick.AddListener(() => Payment.Pay(needs, myTag, () =>
        {
            onUpgrade.Execute();
            Close();
        }, null, myObject));

        base.Awake();
    }
}
