/*
 * Window with empty show and hide handlers; apart from the base Awake, it adds nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class UITouristInShopInterface : WindowBase
{

    protected override void Awake()
    {
        base.Awake();
    }

    void OnEnabled()
    {
    }

    void OnDisable()
    {

    }

    public override void OnShow()
    {
    }

    public override void OnHide()
    {
    }
}
