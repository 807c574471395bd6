/*
 * Window for a single ancient, stored by Open and read throughout OnShow. OnShow wires the buttons
 * and the static mob-drag event, then picks one of two layouts by whether the ancient has a
 * current job. With a job running, it shows that job's mob moving, a countdown and a speed-up
 * price. Otherwise it shows the draggable mob list, the required items and the research time.
 * Dropping a mob from the list selects it and rebuilds the mob display and rewards. OnHide stops
 * the countdown, removes the listeners and clears both ancient and mob.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class UIAncient : WindowBase
{
    [SerializeField]
    Text title;
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Button speedUpButton;
    [SerializeField]
    Button sendButton;
    [SerializeField]
    Button noButton;
    [SerializeField]
    Button infoButton;
    [SerializeField]
    private Text speedUpPrice;
    [SerializeField]
    private Text haveResearch;

    /// <summary>
    /// Set by Open and cleared by OnHide; nearly every method here dereferences it, so they run
    /// only between those calls.
    /// </summary>
    EntityAncient currentAncient;
    /// <summary>
    /// Either the mob dropped by the player or the one returned for the running job; null means
    /// nothing is selected yet.
    /// </summary>
    EntityData currentMob;
    [SerializeField]
    Text timeText;
    [SerializeField]
    private List<MobSettings> MobSettings;
    [SerializeField]
    private GUIList MobItems;
    [SerializeField]
    private GameObject mobPanel;
    [SerializeField]
    private GameObject Puff;
    [SerializeField]
    private Text progressText;
    [SerializeField]
    private ExpSlider slider;
    [SerializeField]
    private GameObject needsPanel;
    [SerializeField]
    private GUIList needsList;
    [SerializeField]
    private GUIList rewardsList;
    
    [SerializeField] private UIAncientHint hint;
    
    //      UnityEvents       ///

    public static event Action OnMobSelect;

   
   
    //      Methods           ///

    void SetTime(float time)
    {
        timeText.text = time.SecToTime();

        // The countdown text is written before this check, so only the speed-up price needs the
        // ancient.
        if (currentAncient == null)
            return;

        speedUpPrice.text = currentAncient.SpeedUpPrice().ToString();
    }

    IEnumerator ResetTime()
    {
        // The job is captured once. The loop refreshes the text every second until this job's
        // timer reaches zero, then closes the window.
        var job = currentAncient.CurrentJob;
        while (job != null && job.Timer > 0)
        {
            SetTime(job.Timer);
            yield return new WaitForSeconds(1);
        }

        Close();
    }
    
    void InitMob()
    {
        if (currentAncient.CurrentJob != null)
        {
            // While a job runs, only the animation of that job's mob is shown and set to "Move";
            // the draggable list is not filled.
            currentMob = AncientManager.Instance.GetMob(currentAncient);
            foreach (var mobSettings in MobSettings)
            {
                var isCurrentMob = mobSettings.Mob == currentMob;
                mobSettings.Animation.gameObject.SetActive(isCurrentMob);
                if (isCurrentMob)
                    mobSettings.Animation.Play("Move");
            }
        }
        else
        {
            // Puff is visible only when a mob has already been chosen.
            Puff.SetActive(currentMob != null);
            var i = 0;
            UIAncientMobItem aItem;
            var level = currentAncient.Player.level;
            foreach (var mobSettings in MobSettings)
            {
                mobSettings.Animation.gameObject.SetActive(mobSettings.Mob == currentMob);
                // List slots match MobSettings by position. A mob whose level is above the
                // player's level passes that level to lock it, and otherwise -1 marks it
                // available. With player level 5, a mob at level 7 gets 7, and one at level 3 gets
                // -1.
                aItem = MobItems.getElement(i) as UIAncientMobItem;
                var mLevel = AncientManager.Instance.MobLevel(mobSettings.Mob);
                aItem.Init(mobSettings.Mob.icon, mobSettings.Mob, mLevel <= level ? -1 : mLevel);
                i++;
            }
        }
    }

    void SetProgress()
    {
        float maxLevel = currentAncient.NextBonusLevel;
        // A NextBonusLevel below 1 means no further bonus: the bar fills, the text reads "max" and
        // the info button hides. Otherwise progress 3 of 8 shows "3/8" with a fill of 0.375.
        if (maxLevel < 1)
        {
            progressText.text = "max";
            slider.value = 1;
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            infoButton.gameObject.SetActive(true);
            float progress = currentAncient.CurrentProgress;
            progressText.text = progress + "/" + maxLevel;
            slider.value = maxLevel > 0 ? (progress / maxLevel) : 1;
        }
    }

    private void SetNeeds()
    {
        // The list is cleared first and then filled by index, one entry per needed component, with
        // its id and its count truncated to int.
        needsList.Clear(0);
        var needs = currentAncient.NeedItems.Components;
        var i = 0;
        foreach (var item in needs)
        {
            var uItem = needsList.getElement(i) as UIOrderTaskItem;
            uItem.Init(item.id, (int) item.Count);
            i++;
        }
    }

    void SetRewards()
    {
        rewardsList.Clear(0);
        // Rewards depend on the selected mob, so Refresh reruns this whenever the selection
        // changes.
        List<AncientBonus> bonus = AncientManager.Instance.Bonus(currentAncient, currentMob);

        for (var i = 0; i < bonus.Count; i++)
        {
            var item = rewardsList.getElement(i) as ItemChancePrefab;
            // An explorer bonus with a selected mob takes the mob's explorer icon instead of the
            // item icon.
            if (currentMob != null && bonus[i].isExplorerBonus)
            {
                var sprite = AncientManager.Instance.ExplorerBonusIcon(currentMob);
                item.Init(sprite, (int) bonus[i].bonusItem.Count, bonus[i].Chance, true);
            }
            else
            {
                // The flag passed as the fourth argument is true only for jewel-category rewards
                // while the selected mob is named "Indiana".
                var stAnniversaryIndiana = currentMob != null && currentMob.name.Equals("Indiana") &&
                                           bonus[i].bonusItem.Category == ItemCategory.Jewel;
                Debug.Log(bonus[i].bonusItem.name+" "+bonus[i].Chance);
                item.Init(bonus[i].bonusItem.Data.icon, (int) bonus[i].bonusItem.Count, bonus[i].Chance,
                    stAnniversaryIndiana, bonus[i].bonusItem.Data.id);
            }
        }
    }

    void ShowInfo()
    {
        var levelUpData = AncientManager.Instance.BonusNext(currentAncient);
        if(levelUpData == null) return;
        if (levelUpData.type == ComponentLevelBonusSettings.LevelUpType.unlock_entity)
        {
            hint.ShowAncient(EntityDatabase.instance[levelUpData.id]);
        }
        else
        {
            // A value of 1 or more becomes a count at 100% chance, and a value below 1 becomes a
            // chance with count 0. For example, 2.0 gives count 2 at 100, and 0.25 gives count 0
            // at 25.
            var count = levelUpData.value >= 1 ? (int) levelUpData.value : 0;
            var chance = levelUpData.value < 1 ? (int) (levelUpData.value * 100) : 100;
            var ancientBonus = new AncientBonus(levelUpData.id, count, chance);
            hint.ShowBonusInfo(ancientBonus);
        }
    }
    //      Buttons           ///

    void SpeedUp()
    {
        // The window closes whether or not the speed-up succeeds; on failure the gem tab of the
        // bank opens as well.
        if (currentAncient.SpeedUp() == false)
            UIBank.ShowGem();

        Close();
    }

    void StartResearch()
    {
        // Without a dropped mob a random one is tried. If that is also null, a localized notice
        // appears and the window stays open.
        if (currentMob == null)
        {
            currentMob = AncientManager.Instance.RandomMob();
        }

        if (currentMob == null)
        {
            SoaringText.instance.Init("NoFreeMob".Localize());
            return;
        }

        currentAncient.TryResearch(currentMob, false);
        Close();
    }

    //      Base              ///

    void SetElementsActive()
    {
        if(currentAncient == null) return;
      

        // True while a job runs. It switches between the speed-up view and the send/decline view
        // with the mob and needs panels.
        var field = currentAncient.CurrentJob != null;

        noButton.gameObject.SetActive(!field);
        sendButton.gameObject.SetActive(!field);
        speedUpButton.gameObject.SetActive(field);

        mobPanel.SetActive(!field);
        needsPanel.SetActive(!field);

        haveResearch.enabled = field;

        if (field)
        {
            // When the job timer runs out, this countdown closes the window.
            StartCoroutine(ResetTime());
        }
        else
        {
            SetTime(currentAncient.NeedTime);
        }
    }

    void Refresh()
    {
        InitMob();
        SetRewards();
    }

    public override void OnShow()
    {
        // Listeners are added on every show and removed in OnHide, so shows and hides must pair or
        // handlers would stack.
        closeButton.onClick.AddListener(Close);
        infoButton.onClick.AddListener(ShowInfo);
        sendButton.onClick.AddListener(StartResearch);
        noButton.onClick.AddListener(Close);
        speedUpButton.onClick.AddListener(SpeedUp);
        UIAncientMobItem.OnDragEndAction += OnDragEndAction;
        // The shown level is CurrentLevel + 1, so CurrentLevel 0 reads as level 1.
        title.text = currentAncient.EntityData.name.Localize() + " " + (currentAncient.CurrentLevel + 1) +
                     " " + "lvl".Localize();

        SetElementsActive();
        Refresh();
        SetProgress();
        SetNeeds();
        AncientManager.Instance.CleanUp();
        base.OnShow();
    }

    private void OnDragEndAction(EntityData entityData)
    {
        // A drop replaces the selection, hides Puff and raises the static OnMobSelect event. It
        // then rebuilds the mob display and rewards.
        Puff.SetActive(false);
        currentMob = entityData;
        OnMobSelect.Execute();
        Refresh();
    }

    public override void OnHide()
    {
        // Stopping coroutines ends the countdown, so it cannot call Close or read the ancient
        // after it is cleared below.
        StopAllCoroutines();
        closeButton.onClick.RemoveAllListeners();
        infoButton.onClick.RemoveAllListeners();
        sendButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
        speedUpButton.onClick.RemoveAllListeners();
        currentMob = null;
        currentAncient = null;
        UIAncientMobItem.OnDragEndAction -= OnDragEndAction;
        base.OnHide();
    }

    public override void Open(EntityBase _entity)
    {
        // The cast throws InvalidCastException for any entity that is not an EntityAncient.
        currentAncient = (EntityAncient) _entity;
        base.Open(_entity);
    }
}
