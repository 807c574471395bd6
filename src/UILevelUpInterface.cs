/*
 * Level-up window. On showing, it fills a reward pool with the basic reward for the player's
 * level. It fills a news pool with new entities, recipes, capacity gains and any ancient mob
 * unlocked at that level. It then writes the localized level text and centres a star over the
 * level number. Facebook controls depend on level and login state. On hiding, an optional level-up
 * post is sent, both pools are cleared and item effects are shown.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpInterface : WindowBase {
	[SerializeField]
	private Button closeButton;
    [SerializeField]
	private Button fbButton;
    [SerializeField]
    private CheckBoxButton checkBoxButton;

	[SerializeField]
	private GroupLayoutPool newItemPanel;

	[SerializeField]
	private Text levelText;

	[SerializeField]
    private GroupLayoutPool rewardItems;
	[SerializeField]
	private Transform levelStar;
    
    private string newText;

	const string LocaleKey = "reached_level";
	/// <summary>
	/// Static; set by Init and read again by ShareWithFriend when the window hides.
	/// </summary>
	static int currentLevel;

	protected override void Awake() {
		base.Awake();
		newText = levelText.text;
        // AdjustFacebookButton is passed as the login callback, so the button and checkbox can
        // follow the new login state.
        fbButton.onClick.AddListener(() => {
            SocialManager.FacebookLogin(AdjustFacebookButton);
        });
        closeButton.onClick.AddListener(Close);
    }

    private void AdjustFacebookButton()
    {
        // Below level 4 neither control shows. From level 4 on, the login button appears only when
        // logged out, and the pre-ticked share checkbox only when logged in.
        if (Player.Current.level < 4)
        {
            fbButton.gameObject.SetActive(false);
            checkBoxButton.transform.parent.gameObject.SetActive(false);
            return;
        }

        var isLoggedIn = SocialManager.facebookLoggedIn;
        fbButton.gameObject.SetActive(!isLoggedIn);
        checkBoxButton.transform.parent.gameObject.SetActive(isLoggedIn);
        checkBoxButton.Active = isLoggedIn;
    }

    float currentStarPos()
    {
        switch (Language.CurrentLanguage)
        {
            case LanguageCode.EN:
                return 88;
            case LanguageCode.RU:
                return 32;
            case LanguageCode.DE:
                return -31.5f;
            case LanguageCode.KO:
                return -102;
            default:
                return 0;
        }
    }

	private void Init(){
	    currentLevel = Player.Current.level;

		List<Item> items = PlayerExperience.BasicReward(Player.Current.level);
		// Pool slots are addressed by index. id restarts at 0 for the news pool, and one running
		// counter across all four news sources gives every tile its own slot, in order: entities,
		// recipes, capacity gains, then the mob.
		int id = 0;
		foreach (Item item in items)
		{
			var ipre = rewardItems.getElement(id, true, true).GetComponent<ItemPrefab>();
		    ipre.Init(item.id,item.Count.ToString());
            id++;
		}
        AdjustFacebookButton();
		var newInfo = EntityDatabase.GetNews(currentLevel);
		var ents = newInfo.NewEntities;
		var its = newInfo.NewReceipes;
		var ic = newInfo.IncreasedCapacity;
		id = 0;
		foreach (var item in ents) {
            var npre = newItemPanel.getElement(id, true, true).GetComponent<NewItemsPrefab>();
			npre.InitEntity(item.id);
			id++;
		}
		foreach (var item in its) {
			var npre = newItemPanel.getElement(id, true ,true).GetComponent<NewItemsPrefab>();
			npre.InitItem(item.id);
			id++;
		}
        foreach (var item in ic)
        {
            var npre = newItemPanel.getElement(id, true, true).GetComponent<NewItemsPrefab>();
            npre.Init(item.Entity.id, item.Count);
            id++;
        }
        var mut = AncientManager.Instance.NewMob(currentLevel);
        if (mut!=null)
        {
            var npre = newItemPanel.getElement(id, true, true).GetComponent<NewItemsPrefab>();
            npre.InitEntity(mut.id);
            id++;
        }

        string localedText = currentLevel.ToString();
		string levelTextNew = Language.Get(LocaleKey,localedText);
		levelText.text = levelTextNew;

		// The level string must occur inside the localized text, since its character range is what
		// the star centres on.
		StartCoroutine(ShiftStar(levelTextNew.IndexOf(localedText), localedText.Length));
    }

	IEnumerator ShiftStar(int index, int length)
	{
		// Waiting for the end of the frame lets the text generator lay out the new string before
		// its character positions are read.
		yield return new WaitForEndOfFrame();
        TextGenerator textGen = levelText.cachedTextGenerator;
        float startPos = textGen.characters[index].cursorPos.x;
        // Takes the midpoint from the first digit's left edge to the last digit's right edge. For
        // example, cursors 40 and 52 with width 10 give (40 + 52 + 10) / 2 = 51.
        float xPos = (startPos + textGen.characters[index + length - 1].cursorPos.x + textGen.characters[index + length - 1].charWidth) / 2;
		// Converts the generator x to local units by the ratio of the rect width to the
		// generator's right extent.
		levelStar.localPosition = new Vector3(levelText.rectTransform.sizeDelta.x * xPos / textGen.rectExtents.xMax, levelStar.localPosition.y, levelStar.localPosition.z);
	}

    public void ShareWithFriend()
    {
        if (checkBoxButton.Active)
        {
            // Uses the same threshold as AdjustFacebookButton, so no post goes out before level 4.
            if (Player.Current.level > 3)
                SocialManager.FacebookPostLevelUp(currentLevel);
        }
    }

    public static void Show(){
		GUIManager.Instanse.GetWindow<UILevelUpInterface>().Open();
    }

    public override void OnShow()
    {
        Init();
    }

    public override void OnHide()
    {
        // Runs before the pools are cleared, and posts the static currentLevel stored at Init.
        ShareWithFriend();
        newItemPanel.Clear();
        rewardItems.Clear();
        PlayerExperience.ShowItemEffects();
    }
}
