/*
 * Renders one achievement row: title, description and icon, a progress bar or claim button for the
 * next level, that level's reward, and a row of medals. Init fills every widget from an
 * Achievement and keeps the achievement and a callback. The claim button is wired in OnEnable to
 * TakeRewards, which claims, redraws through Init and then fires the callback. HideObj toggles the
 * inner panel by the row's world height, so a scrolling list can show only the rows near the view.
 */
using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mimenia.SDK;

public class AchievementLine : GUIItem
{
    [SerializeField]
    private GameObject ActivePanel;

    [SerializeField]
    private Text achievementTitle;

    [SerializeField]
    private Image achievementIcon;

    [SerializeField]
    private Sprite achievementIconDefault;

    [SerializeField]
    private Text achievementDescription;

    [SerializeField]
    private Button takeRewardButton;

    [SerializeField]
    private ExpSlider progressSlider;

    [SerializeField]
    private ItemPrefab rewardItem;

    [SerializeField]
    private Text scoreCount;

    [SerializeField]
    private Image[] medals = new Image[3];

    [SerializeField]
    private Sprite[] medalsSprite = new Sprite[4];

    public Vector3 myPos;

    public bool Active
    {
        get
        {
            return this.ActivePanel.activeSelf;
        }
        set
        {
            this.ActivePanel.SetActive(value);
        }
    }

    public void Init(Achievement achieve, Action checkDone)
    {
        this.myPos = this.transform.position;
        this.checkDone = checkDone;
        myAchieve = achieve;
        this.achievementTitle.text = achieve.name.Localize();
        this.achievementDescription.text = (achieve.name + "_info").Localize();
        this.achievementIcon.sprite = (achieve.icon != null) ? achieve.icon : achievementIconDefault;

        int level = achieve.level;
        float progress = achieve.progress;
        float maxProgress = achieve.maxProgress;
        // Finished achievements and levels past index 2 show a full bar with "Max" and no reward,
        // so levels[level] below is only read for levels 0 to 2.
        if (achieve.rewardDone || achieve.level > 2)
        {
            this.rewardItem.gameObject.SetActive(false);
            this.progressSlider.transform.parent.gameObject.SetActive(true);
            this.scoreCount.text = "Max";
            this.progressSlider.value = 1f;
            this.takeRewardButton.gameObject.SetActive(false);
        }
        else
        {
            Item reward = this.myAchieve.levels[achieve.level].reward;
            this.rewardItem.gameObject.SetActive(true);
            this.rewardItem.Init(reward.id, reward.Count.ToString());
            // The reward icon sits above the medal of the level being worked on; for example,
            // level 1 puts it at medals[1]'s x with y 19.5.
            this.rewardItem.transform.localPosition = new Vector3(medals[level].transform.localPosition.x, 19.5f);
            // A met target swaps the bar for the claim button; otherwise the bar shows a value
            // such as 30/50 at 0.6.
            if (progress >= maxProgress)
            {
                this.progressSlider.transform.parent.gameObject.SetActive(false);
                this.takeRewardButton.gameObject.SetActive(true);
            }
            else
            {
                this.progressSlider.transform.parent.gameObject.SetActive(true);
                this.scoreCount.text = progress + "/" + maxProgress;
                this.progressSlider.value = Mathf.Clamp01(progress / maxProgress);
                this.takeRewardButton.gameObject.SetActive(false);
            }
        }
        // All medals first get medalsSprite[3], then the earned ones get their own sprite by
        // index: at level 2, not finished, medals 0 and 1 are lit and medal 2 keeps sprite 3.
        foreach (Image image in this.medals)
        {
            image.sprite = this.medalsSprite[3];
        }
        for (int i = 0; i < (achieve.rewardDone ? achieve.levels.Count: achieve.level); i++)
        {
            this.medals[i].sprite = this.medalsSprite[i];
        }
    }

    private void TakeRewards()
    {
        // Init must run after GetReward so the row reads the new level, and checkDone runs last so
        // its owner sees the updated state.
        this.myAchieve.GetReward();
        this.Init(this.myAchieve, this.checkDone);
        this.checkDone.Invoke();
    }

    public void HideObj()
    {
        this.myPos = this.transform.position;
        // Only rows whose world y lies strictly between -4 and 4 keep their panel shown; myPos
        // records the position at each check.
        this.Active = (this.transform.position.y > -4f & this.transform.position.y < 4f);
    }

    private void OnEnable()
    {
        this.takeRewardButton.onClick.AddListener(new UnityAction(this.TakeRewards));
    }

    private void OnDisable()
    {
        // This clears every listener on the button, not just the one OnEnable added, so enable and
        // disable stay paired without stacking handlers.
        this.takeRewardButton.onClick.RemoveAllListeners();
        
    }
    

    private Achievement myAchieve;

    private Action checkDone;
}
