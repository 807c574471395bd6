/*
 * Shows the boat's active quests as icons, each with a done or not-done mark, plus a
 * completed-of-total line, the return time and an animated skipper. OnShow wires the buttons,
 * fills the list through Init and then starts the skipper's animation loop, while OnHide removes
 * the listeners and stops the coroutines. Cancel sends the boat through BoatQuests.SendCurrent and
 * closes; wait only closes.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reward cell that pairs an icon with one of two check sprites chosen by a flag.
/// </summary>
public class ItemChecked : ItemPrefab
{
    [SerializeField]
    protected Image checkImage;

    [SerializeField]
    protected Sprite checkTrue;

    [SerializeField]
    protected Sprite checkFalse;

    public void Init(Sprite icon, bool check)
    {
        image.sprite = icon;
        checkImage.sprite = check ? checkTrue : checkFalse;
    }
}

public class UISkipBoat : WindowBase
{
    [SerializeField]
    [Header("Rewards")]
    private Text rewardText;
    [SerializeField]
    private GroupLayoutPool rewardItems;
    [SerializeField]
    [Header("Buttons")]
    private Button waitButton;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Transform timeIcon;
    [SerializeField]
    [Header("NPC Model")]
    private Animator Skipper;

    #region Local Language Tags
    /// <summary>
    /// RewardTextTag is filled with the completed and total quest counts, and PenaltyTextTag with
    /// two time strings.
    /// </summary>
    private const string RewardTextTag = "skipboat_partial";
    private const string PenaltyTextTag = "skipboat_send";
    #endregion

    private float animDelay = 7f;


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
        cancelButton.onClick.AddListener(CancelQuest);
        waitButton.onClick.AddListener(Close);

        Init(Player.Current.BoatQuests.ActiveQuests);

        StartAnim(Skipper);
    }

    public override void OnHide()
    {
        cancelButton.onClick.RemoveAllListeners();
        waitButton.onClick.RemoveAllListeners();
        StopAllCoroutines();
    }

    public static void Show()
    {
        GUIManager.Instanse.GetWindow<UISkipBoat>().Open();
    }

    void Init(IList<QuestInfo> quests)
    {
        // OnShow calls Init before StartAnim, so stopping coroutines here does not end the new
        // skipper loop.
        StopAllCoroutines();
        int i = 0;
        int successQuests = 0;
        foreach (QuestInfo quest in quests)
        {
            ItemChecked itemPrefab = rewardItems.getElement(i, true, true).GetComponent<ItemChecked>();
            // The icon defaults to the first reward and is replaced by the last reward that is
            // neither basic currency nor experience; for example, rewards [coins, wood, exp] show
            // wood, and [coins, exp] show coins.
            var sprite = quest.rewards[0].Data.icon;
            foreach (QuestReward reward in quest.rewards)
            {
                if (reward.Data.id.Equals(ItemDatabase.instance.basicCurrencyId) || reward.Data.id.Equals(ItemDatabase.instance.expId))
                    continue;
                else
                    sprite = reward.Data.icon;
            }       
            itemPrefab.Init(sprite, quest.state.Equals(QuestState.Complete));
            i++;
            if (quest.state.Equals(QuestState.Complete))
                successQuests++;
        }
        // i ends as the number of quests, so three quests with one complete pass 1 and 3.
        rewardText.text = Language.Get(RewardTextTag, successQuests.ToString(), i.ToString());
        var timeStr = Clocks.SecToTime(Player.Current.BoatQuests.GetReturnTime());
                
        timeText.text = Language.Get(PenaltyTextTag, Clocks.SecToTime(Player.Current.BoatQuests.GetReturnTime()), timeStr);
        StartCoroutine(PlaceBeforeText(timeText, timeStr, timeIcon));
    }

    private void CancelQuest()
    {
        Player.Current.BoatQuests.SendCurrent();
        Close();
    }

    void StartAnim(Animator anim)
    {
        anim.CrossFade("Hello", 0);
        StartCoroutine(UpdateAnimation(anim));
    }

    IEnumerator UpdateAnimation(Animator myAnimator)
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);
            var nextState = UnityEngine.Random.Range(0, 2) == 0 ? "Hello" : "Wait";
            myAnimator.CrossFade(nextState, 0);
        }
    }
}
