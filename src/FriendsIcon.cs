/*
 * Shows one friend as a list row with their photo and name, and drives an invite button whose
 * action depends on the friend's save status. In the first Init overload, a click loads an
 * available friend at once. Otherwise it subscribes CheckResponse and, for an unavailable friend,
 * requests the profile download. CheckResponse then refreshes the row and may load the friend when
 * the server answers. RefreshStatus turns the status into a grayscale photo and a mode switcher
 * state. The second Init overload shows only the photo and name and hands clicks to a caller
 * callback.
 */
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class FriendsIcon : GUIItem
{
    [SerializeField]
    protected Text name;
    [SerializeField]
    protected RawImage image;
    [SerializeField]
    protected Button inviteButton;
    [SerializeField]
    protected ModeSwitcher modeSwitcher;
    /// <summary>
    /// Set only by the first Init overload; RefreshStatus and CheckResponse read it.
    /// </summary>
    SocialManager.SocialData myFriend;
    /// <summary>
    /// Static, so one FriendReward lookup is shared by every icon.
    /// </summary>
    static FriendReward _rewards;

    public void Init(SocialManager.SocialData friend)
    {
        myFriend = friend;
        SocialManager.instance.LoadIcon(friend, photo => image.texture = photo);
        name.text = friend.name;
        RefreshStatus();
        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(() =>
        {
            if (myFriend.Status == SocialManager.SocialData.SaveStatus.Available)
            {
                Players.LoadFriend(myFriend);
                RefreshStatus();
            }
            else
            {
                // Removing before adding keeps CheckResponse subscribed at most once even after
                // repeated clicks, since removing an absent delegate does nothing.
                myFriend.OnServerResponse -= CheckResponse;
                myFriend.OnServerResponse += CheckResponse;
                switch (myFriend.Status)
                {
                    case SocialManager.SocialData.SaveStatus.Unavailable:
                        SocialManager.DownLoadProfile(myFriend);
                        break;
                    case SocialManager.SocialData.SaveStatus.WaitingForResponse:
                        SoaringText.instance.Init("friendLoading");
                        break;
                }
                RefreshStatus();
            }
        });
    }

    /// <summary>
    /// Looks up the component on the first read and returns the cached one after that.
    /// </summary>
    static FriendReward rewards
    {
        get
        {
            if (_rewards != null)
            {
                return _rewards;
            }
            _rewards = Player.Current.GetComponent<FriendReward>();
            return _rewards;
        }
    }
    void RefreshStatus()
    {
        var status = myFriend.Status;
        // The friend whose save is active or loading but not yet loaded is shown as waiting,
        // whatever its own status says.
        if (Players.ActiveOrLoading.UserId == myFriend.id && !Players.ActiveOrLoading.Loaded)
        {
            status = SocialManager.SocialData.SaveStatus.WaitingForResponse;
        }
        // Every status except Available draws the photo in grayscale.
        image.material = status == SocialManager.SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);
        switch (status)
        {
            case SocialManager.SocialData.SaveStatus.WaitingForResponse:
                modeSwitcher.Mode = 2;
                break;
            default:

                // Mode 1 when this friend's reward can be collected, otherwise 0.
                modeSwitcher.Mode = rewards.CanCollectReward(myFriend.id) ? 1 : 0;
                break;
        }
    }
    void CheckResponse(SocialManager.SocialData _socialData, SocialManager.SocialData.SaveStatus _saveStatus)
    {
        // Unsubscribes itself so that each subscription handles a single response.
        _socialData.OnServerResponse -= CheckResponse;
        RefreshStatus();
        if (Player.Current.IsCurrent())
        {
            Players.LoadFriend(myFriend);
        }
    }

    /// <summary>
    /// Leaves myFriend unset and skips RefreshStatus; a null invite callback makes the click do
    /// nothing.
    /// </summary>
    public void Init(SocialManager.SocialData friend, System.Action<SocialManager.SocialData> invite)
    {
        SocialManager.instance.LoadIcon(friend, photo => image.texture = photo);
        name.text = friend.name;
        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(
                () =>
                {
                    if (invite != null) invite(friend);
                });
    }

}
