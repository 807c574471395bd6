/*
 * Fills a window with the player's friends and keeps it current. OnShow subscribes to
 * active-player changes, which close the window, and to friend loading, which rebuilds the list
 * through Init. OnHide removes both subscriptions. Init shows the Facebook button only while
 * logged out. The Facebook and add buttons both log in first when needed. Each friend is then
 * placed into the GUI list as a FriendsIcon.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendsInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button facebookButton;
    [SerializeField]
    private Button addButton;
    [SerializeField]
    private GUIList friendsList;

    private void Init()
    {
        facebookButton.gameObject.SetActive(!SocialManager.facebookLoggedIn);
        facebookButton.onClick.RemoveAllListeners();
        facebookButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
            {
                facebookButton.gameObject.SetActive(false);
                return;
            }
            // Init is passed to FacebookLogin so the buttons and list can be rebuilt through it.
            SocialManager.FacebookLogin(Init);
        });
        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
            {
              SocialManager.AppRequest();
              return;
            }
            SocialManager.FacebookLogin(Init);
        });
    
        // Sorts by descending numeric status. For example, with l = 2 and r = 0 the result is 0 -
        // 2 = -2, so the friend with status 2 comes first.
        var list = SocialManager.friends.ToList();
        list.Sort(
                (l, r) =>
                {
                    return (int) r.Status - (int) l.Status;
                });


        var count = 0;
        foreach (var data in list)
        {
            // Each friend takes the next list index, starting from 0.
            var item = (FriendsIcon) friendsList.getElement(count++, true);
            item.Init(data);
        }
    }

    public static new void Show()
    {
        GUIManager.Instanse.GetWindow<UIFriendsInterface>().Open();
    }

    public override void OnShow()
    {
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
        // Added on every show; OnHide removes all listeners, so they do not pile up.
        closeButton.onClick.AddListener(() => { Close(); });
        Init();
        SocialManager.OnFriendsLoaded += OnLoaded;
    }

    void OnLoaded(List<SocialManager.SocialData> _socialDatas)
    {
        Init();
    }

    private void PlayerOnOnActiveChanged(Player player)
    {
        Close();
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }

    public override void OnHide()
    {
        Player.OnActiveChanged -= PlayerOnOnActiveChanged;
        closeButton.onClick.RemoveAllListeners();
        SocialManager.OnFriendsLoaded -= OnLoaded;
    }
}
