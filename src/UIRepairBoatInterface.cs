/*
 * Generic window for paying a list of items. Set opens it, stores the price list and an optional
 * callback, fills one row per item and applies the localized title and question. Pressing upgrade
 * runs the callback, then the virtual Upgrade, which here just closes the window. OnHide removes
 * the listeners and clears the rows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class UIRepairBoatInterface : WindowBase
{
    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Button upgradeButton;

    [SerializeField]
    protected GUIList needsPrefab;

    [SerializeField]
    protected Text questionText;
    [SerializeField]
    protected Text titleText;

    protected IList<Item> needs;

    private Action onUpgrade;

    public virtual void Upgrade()
    {
        Close();
    }

    protected virtual void Init()
    {
        var index = 0;
        // Rows are filled by position, one per price item, each showing its count as text.
        foreach (var need in needs)
        {
            (needsPrefab.getElement(index) as ItemPrefab).Init(need.id, need.Count.ToString());
            index++;
        }
    }

    public void Set(IList<Item> needs, Action onUpgrade, string localeTitle = "repair_boat_title", string localeText = "repair_boat_question")
    {
        Open();
        this.needs = needs;
        this.onUpgrade = onUpgrade;
        Init();
        questionText.text = Language.Get(localeText);
        titleText.text = Language.Get(localeTitle);
    }

    public override void OnShow()
    {
        closeButton.onClick.AddListener(Close);
        upgradeButton.onClick.AddListener(delegate
        {
            // A null callback is skipped; the callback always runs before Upgrade.
            if (onUpgrade != null) onUpgrade();
            Upgrade();
        });
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        upgradeButton.onClick.RemoveAllListeners();
        needsPrefab.Clear();
    }
}
