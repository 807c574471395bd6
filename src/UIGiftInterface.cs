/*
 * A window opened by the static Show with a list of gift items. Set opens it and then stores the
 * list, and the empty OnShow and OnHide hooks do not read it.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIGiftInterface : WindowBase
{
    [SerializeField]
    private Animator giftAnim;
    [SerializeField]
    private GUIList items;

    protected IList<Item> gifts;

    void Set(IList<Item> gifts)
    {
        // Open runs before gifts is assigned, so code run while opening still sees the previous
        // list.
        Open();
        this.gifts = gifts;
    }

    public override void OnShow()
    {
    }

    public override void OnHide()
    {
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }

    public static void Show(IList<Item> gifts)
    {
        GUIManager.Instanse.GetWindow<UIGiftInterface>().Set(gifts);
    }
}
