/*
 * Shows one hotel reward as a clickable gift. The gift has a joy price tag and animations that
 * follow its collected state. Clicking opens the shared UIHotelHint for this gift, or closes it
 * when it already shows this gift. While enabled, the gift listens to ZooRewards. Before its own
 * reward is taken it delays the player's item effects. Afterwards it keeps the delayed effect
 * stack and plays the opening animation. When AnimationFinish runs, it sends those effects to the
 * gift image with DisplayType.DoNotShow and executes them.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIHotelGift : MonoBehaviour, IPointerClickHandler
{
    public Image Background;
    public Image giftImage;
    public Animator giftAnim;
    public GameObject PriceTag;
    public Text PriceText;

    private bool isCollect;

    /// <summary>
    /// Награда.
    /// </summary>
    public ZooRewards.Reward Reward { get; private set; }
    /// <summary>
    /// Требуемая радость.
    /// </summary>
    public int JoyRequired { get; private set; }
    /// <summary>
    /// Открыт ли подарок.
    /// </summary>
    public bool IsCollect
    {
        get { return isCollect; }
        set
        {
            // From collected, true plays the still GiftOpened state, not the opening; from
            // uncollected, true plays GiftOpen. False always plays GiftDefault.
            if (isCollect)
            {
                giftAnim.Play( value ? "GiftOpened" : "GiftDefault");
            }
            else
            {
                giftAnim.Play(value ? "GiftOpen" : "GiftDefault");
            }
           
            PriceTag.SetActive(!value);
         
            isCollect = value;
        }
    }

    /// <summary>
    /// Инициализирует данные подарка
    /// </summary>
    /// <param name="_quest">Квест с наградой.</param>
    public void Init(ZooRewards.Reward _quest)
    {
        PriceText.text = _quest.JoyRequired.ToString();
        // Tilts the price tag by a random angle between -10 and -30 degrees around Z.
        PriceTag.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-10f, -30f));
        
        // Drops any effect stack left from a previously shown reward.
        stack = null;

        Reward = _quest;
        JoyRequired = _quest.JoyRequired;
        // The field is set before the property, so the setter sees an already completed reward as
        // collected and plays GiftOpened rather than replaying GiftOpen.
        isCollect = _quest.state == QuestState.Complete;

        IsCollect = isCollect;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        var hint = GUIManager.Instanse.GetWindow<UIHotelHint>();

        // A second click on the same gift closes the hint; a click on another gift re-inits and
        // reopens it.
        if (hint.Gift == this)
        {
            hint.Gift = null;
            hint.Close();
        }
        else
        {
            hint.Init(this);
            hint.Open();
        }
    }

    #region Effect

    private void OnEnable()
    {
        ZooRewards.OnBeforeRewardTaken += StopItemEffect;
        ZooRewards.OnRewardTaken += OnReward;
    }

    private void OnDisable()
    {
        ZooRewards.OnBeforeRewardTaken -= StopItemEffect;
        ZooRewards.OnRewardTaken -= OnReward;
    }

    private void StopItemEffect(ZooRewards _zooRewards, QuestInfo _questInfo)
    {
        // Reacts only to the event for this gift's own reward.
        if (_questInfo == Reward)
        {
            Player.Current.Items.EffectDelayBegin();
        }
    }

    private void OnReward(ZooRewards _zooRewards, QuestInfo _questInfo)
    {
        if (_questInfo == Reward)
        {
            stack = Player.Current.Items.EffectDelayEnd();

            IsCollect = true;
        }
    }
    /// <summary>
    /// Filled by OnReward and consumed by AnimationFinish.
    /// </summary>
    private PlayerItems.EffectStack stack;
    public void AnimationFinish()
    {
        if (stack != null)
        {
            foreach (PlayerItems.OnItemUpdateStack o in stack.Stack)
            {
                // выключаем анимацию у всех итемов
                
                o.Object = giftImage.gameObject;
                o.Type = DisplayType.DoNotShow;
            }

            // Clearing the stack afterwards makes a later AnimationFinish do nothing.
            Player.Current.Items.EffectDelayExecute(stack);
            stack = null;
        }
    }

    #endregion
}
