/*
 * Runs a three-step social quest whose stage, 0 to 3, is saved with the player under the "fbquest"
 * key. Each step button reports its FBType to FBButtonPressed, which advances only when the
 * pressed type is the next stage. Step 1 needs a Facebook login, step 2 opens the forum link, and
 * step 3 needs at least friendCount friends; they grant 3, 5 and 10 gems. Load refreshes the
 * main-interface button and greys out the steps beyond the next one.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Prime31;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendly : WindowBase
{
    public static UISuperFriendly instance = null;
    public UISuperFriendlyButton[] buttons;

    public Button CloseButton;

    private System.Action<int> onClick;

    [SerializeField]
    private int friendCount = 7;

    private static int questStage = 0;
    public static int QuestStage { get { return questStage; } }
    public static bool QuestDone {  get { return questStage >= 3; } }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        // Unsubscribing first leaves the key with a single pair of callbacks even if Awake runs
        // again.
        PlayerData.SerializationUnsubscribe("fbquest");
        PlayerData.SerializationSubscribe<JsonObject>("fbquest", OnSerialize, OnDeserialize);
    }

    void OnDeserialize(Player player, JsonObject jsonObject)
    {
        // A save without the key starts the quest at stage 0.
        questStage = jsonObject.Get<int>("questStage", 0);
    }

    JsonObject OnSerialize(Player player)
    {
        return new JsonObject
        {
            { "questStage", questStage }
        };
    }

    public void FBButtonPressed(int FBType)
    {
        // Only the next step counts: at stage 1, pressing type 3 does nothing and type 2 advances.
        if (FBType > questStage)
        {

            if (FBType == 1 && questStage == 0)
            {
                bool fblogged = SocialManager.facebookLoggedIn;
                if (fblogged)
                {
                    questStage = 1;
                    Load();
                    Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 3), null, Mimenia.SDK.Plugins.StatisticTag.FBQuest);
                }
                else
                {
                    // Without a login, this only starts the login with Load as the callback and
                    // does not advance the stage; pressing step 1 again once logged in grants it.
                    SocialManager.FacebookLogin(Load);
                }              

            }
            else
           if (FBType == 2 && questStage == 1)
            {
                Mimenia.SDK.Tools.NativeTools.OpenURL(Mimenia.SDK.Config.BundleManager.forumLink);

                Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 5), null, Mimenia.SDK.Plugins.StatisticTag.FBQuest);
                questStage = 2;
                Load();
            }
            else
           if (FBType == 3 && questStage == 2)
            {
                var friendsList = SocialManager.friends;

                if (friendsList.Count >= friendCount)
                {
                    questStage = 3;
                    Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 10), null, Mimenia.SDK.Plugins.StatisticTag.FBQuest);
                    Load();
                }
                else
                {
                    // With too few friends, it sends an app request and closes the window without
                    // advancing.
                    SocialManager.AppRequest();
                    Close();
                }
            }
        }
    }

    public void Load()
    {
        UIMainInterface.MainInterface.ShowButton(questStage < 3);

        // Removing before adding keeps exactly one FBButtonPressed subscription across repeated
        // Load calls.
        onClick -= FBButtonPressed;
        onClick += FBButtonPressed;
        foreach (UISuperFriendlyButton button in buttons)
        {
            button.Init(onClick, friendCount);

            var img = button.GetComponent<Image>();
            // At stage 1, types 1 and 2 stay clickable with type 1 marked complete, and type 3 is
            // greyed out and ignores raycasts.
            if (button.FBType > questStage + 1)
            {
                img.material = Materials.Get(MaterialType.Grayscale);
                img.raycastTarget = false;
            }
            else
            {
                img.material = null;
                img.raycastTarget = true;
            }

            button.IsComplete = (button.FBType <= questStage);
        }

    }

    public override void OnShow()
    {
        // OnHide removes all listeners, so each show adds Close only once.
        CloseButton.onClick.AddListener(Close);

        Load();
        base.OnShow();
    }

    public override void OnHide()
    {
        CloseButton.onClick.RemoveAllListeners();
        base.OnHide();
    }
}
