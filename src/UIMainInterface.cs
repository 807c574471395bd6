/*
 * Main HUD with coin, gem and experience displays and buttons for settings, friends, the bank and
 * the Facebook quest. It also holds the shop's new-item badge and the special-offer button. Awake
 * registers the static MainInterface instance, the persisted vote flags, and handlers for item
 * changes, level-ups, ancient events, shop updates and UI visibility. Each load of the current
 * player re-runs Init. Level-up, ancient and vote popups are deferred through the GUI queue or
 * until no windows remain open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Prime31;
using UnityEngine;
using UnityEngine.UI;

public class UIMainInterface : MonoBehaviour {
	/// <summary>
	/// Static handle set in Awake; ShowVote goes through it, so Awake must have run first.
	/// </summary>
	public static UIMainInterface MainInterface = null;

	[SerializeField]
	private Button settingsButton;
	[SerializeField]
	private Button friendsButton;
	[SerializeField]
	private Button addCoinsButton;
	[SerializeField]
	private Button addDiamondButton;
	[SerializeField]
	private Text diamondsCountText;
	[SerializeField]
	private Text coinsCountText;
	[SerializeField]
	private Text newItemsInShopCountText;
	[SerializeField]
	private UICountSlider expBar;
    [SerializeField]
    public Button SpecialOfferButton;
    [SerializeField]
    private Text specialOfferTime;
    [SerializeField]
    private Text specialOfferDeal;
    [SerializeField]
    private Button fbButton;

    public UIMoneyTreeButton MoneyTreeButton;

	/// <summary>
	/// _isVote records that the vote window's callback fired; _isLevelShow records that the level
	/// and experience thresholds were passed once. Both are saved under the "vote" key.
	/// </summary>
	private static bool _isVote;
	private static bool _isLevelShow= false;
	
	private bool wait;

    public Canvas myCanvas{get{return transform.GetComponentInParent<Canvas>();}}

    [SerializeField]
    private Animation hideAnimation;

	void Init()
	{
		expBar.Init(Player.Current.Items.Experience);
        diamondsCountText.text = Player.Current.Items.Gems.Count.ToString();
        coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
        ShowButton(!UISuperFriendly.QuestDone);
		SetCountOfNewInShop();
    }
   
	void ItemUpdate(int pId, int pCount, StatisticTag pStatisticTag)
	{
		// A negative change refreshes the gem and coin labels. A positive one may start the vote
		// prompt, unless the thresholds are already marked as passed.
		if (pCount < 0)
		{
            diamondsCountText.text = Player.Current.Items.Gems.Count.ToString();
            coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
        }
		else
		{
		    if (_isLevelShow) return;
		    ShowVote();
		}
	}
    private void OpenSettings()
	{
		UISettingsInterface.Show();
    }

	private void OpenFriends()
	{
		UIFriendsInterface.Show();
	}

	private void BuyCoins()
	{
        UIBank.ShowCoins();
	}
    private void BuyDiamonds()
    {
		UIBank.ShowGem();
    }
    public void ShowButton(bool active)
    {
        fbButton.gameObject.SetActive(active);
    }
    
	private void ShowFbQuest()
	{
		GUIManager.Instanse.OpenWindow<UISuperFriendly>();
	}

	void Awake()
	{
		MainInterface = this;
        // Registers Serialize and Deserialize so both vote flags are saved and restored with
        // player data.
        PlayerData.SerializationSubscribe<JsonObject>("vote", Serialize, Deserialize);
		settingsButton.onClick.AddListener(OpenSettings);
		friendsButton.onClick.AddListener(OpenFriends);
		addCoinsButton.onClick.AddListener(BuyCoins);
		addDiamondButton.onClick.AddListener(BuyDiamonds);
		fbButton.onClick.AddListener(ShowFbQuest);


		Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;
	    PlayerExperience.LevelUpEvent += OpenLevelUpWindow;
		EntityAncient.NewAncient += EntityAncientOnNewAncient;
		EntityAncient.NewLevelAncient +=EntityAncientOnNewLevelAncient;
		Player.NewBuildingListUpdate += SetCountOfNewInShop;
		UIEventManager.OnUIVisibilityChanged += ShowMainUI;
    }

	private void EntityAncientOnNewLevelAncient(EntityBase entityBase)
	{
		// The window content is set at once. Opening waits at least 5 seconds and until no windows
		// are open, then goes through the queue.
		var window = GUIManager.Instanse.GetWindow<UIAncientLvlUp>();
		window.NewLevelAncient(entityBase);
		WaitCloseWindows(() => {
			GUIManager.Instanse.OpenWindowQueued<UIAncientLvlUp>(false, false, false);       
        }, 5f);

	}

	private void EntityAncientOnNewAncient(EntityBase entityBase)
    {
        var window = GUIManager.Instanse.GetWindow<UIAncientLvlUp>();
        window.NewAncient(entityBase);
        WaitCloseWindows(() =>{
            GUIManager.Instanse.OpenWindowQueued<UIAncientLvlUp>(false, false, false);       
        }, 5f);
    }

    void SetCountOfNewInShop()
	{
	    int count = ShopWindow.instance.GetCountOfNew();
		// The badge container hides at zero, and its text is rewritten only for a positive count.
		newItemsInShopCountText.transform.parent.gameObject.SetActive(count>0);
		 if (count > 0)
        {
            newItemsInShopCountText.text = count.ToString();
        }
	}
    void OpenLevelUpWindow()
    {
        GUIManager.Instanse.OpenWindowQueued<UILevelUpInterface>(false, false, false);
    }

    public void WaitCloseWindows(Action action,float time = 0)
    {
        StartCoroutine(WaitCloseAllWindows(action, time));
    }
	/// <summary>
	/// After time seconds, polls once per frame while AnyWindowsOpened reports an open window, then
	/// runs the action. For example, with time 5 and a window closing at 7 s, the action runs on
	/// the first frame after that.
	/// </summary>
	public IEnumerator WaitCloseAllWindows(Action action, float time)
    {
        yield return new WaitForSeconds(time);
        while (GUIManager.Instanse.AnyWindowsOpened(false, true))
        {
            yield return null;
        }
        action.Execute();
    }

	void OnLoad(Player _player, bool _isFirstLoad) {
		// Player.OnLoaded can report any player; only the current one refreshes the HUD.
		if (_player.IsCurrent()) {
			Init();
		}
	}

	void OnEnable() {
		Player.OnLoaded += OnLoad;
	}

	void OnDisable() {
		Player.OnLoaded -= OnLoad;
	} 


	void Deserialize(Player arg1, JsonObject _jsonObject)
	{
		// Missing keys read as false, so an absent record leaves both flags unset.
		_isVote = _jsonObject.Get("v", false);
        _isLevelShow = _jsonObject.Get("l", false);
    }

	JsonObject Serialize(Player arg1)
	{
		var jsonObject = new JsonObject
		{
			{"v",_isVote},
            {"l",_isLevelShow}
        };
		return jsonObject;
	}
    IEnumerator ShowVoteInterfaceIE()
    {
	    wait = true;
		yield return new WaitForSeconds(5);

        while (GUIManager.Instanse.AnyWindowsOpened(false, true) || (GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) != GameCamera.Restrictions.None)
        yield return null;
        UIVoteInterface.Show(()=>
        {
            _isVote = true;
        });

        StopCoroutine(ShowVoteInterfaceIE());
	   wait = false;
    }

    public void ShowVoteInterface()
    {
        // Waits through CallTimeout with 5, then queues the vote window with the GUI manager. Its
        // callback sets _isVote, so later ShowVote calls return at once.
        this.CallTimeout(()=> {
            GUIManager.Instanse.CallInQueue(() =>
            {
                UIVoteInterface.Show(() =>
                {
                    _isVote = true;
                });
            }, false, false, false);
        },5);
    }

    public static void ShowVote()
    {
        if (_isVote) return;
        // The first time, level 6 or higher and at least 20 experience are required; level 7 with
        // 15 experience returns here. Once _isLevelShow is set, these checks are skipped.
        if (!_isLevelShow)
        {
            if (Player.Current.level < 6) return;
            if ((int)Player.Current.Items.Experience.Count < 20) return;
            _isLevelShow = true;
        
        }
        MainInterface.ShowVoteInterface();
    }

	private void ShowMainUI(bool show)
	{
		hideAnimation.Play(show ? "showMain" : "hideMain");
	}

    public void RefreshOfferButton(bool enabled, int deal)
    {
        SpecialOfferButton.gameObject.SetActive(enabled);
        // Abs makes the sign of deal irrelevant, so -25 and 25 both read "-25%".
        specialOfferDeal.text = "-" + Mathf.Abs(deal) + "%";
    }

    public void UpdateOfferTime(long time)
    {
        specialOfferTime.text = Clocks.MinuteCounter(time);
    }
}
