/*
 * Level-up celebration window. The caller first runs NewLevelAncient or NewAncient, and each
 * stores a one-shot animation-finish action and a one-shot Facebook post action. OnShow plays the
 * mob's "Level up" animation and routes the Transfer component's finish callback to
 * OnAnimationFinish, which runs the stored action. A level-up then shows the ancient's icon and
 * gained bonus. A new ancient closes the window and opens the fireworks. OnHide runs the post
 * action.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;

public class UIAncientLvlUp : WindowBase
{
    //      Fields            ///
    [SerializeField]
    private Animator mobAnimation;

    [SerializeField]
    private OnAnimationFinish Transfer;

    [SerializeField]
    private Animation ancientAnimation;

    [SerializeField]
    private UnityEngine.UI.Image ancientImage;

    [SerializeField]
    private GUIList BonusList;

    //      UnityEvents       ///

    event Action OnAnimationFinishAction;

    public void OnAnimationFinish()
    {
        // Each action is cleared after running, so a repeated callback or a second hide does not
        // repeat it.
        OnAnimationFinishAction.Execute();
        OnAnimationFinishAction = null;
    }

    event Action OnPostAction;

    public void Post()
    {
        OnPostAction.Execute();
        OnPostAction = null;
    }
    
    public void NewLevelAncient(EntityBase entityBase)
    {
        // Both closures capture entityBase, and calling this replaces any actions stored earlier.
        OnPostAction = delegate
        {
            SocialManager.FacebookPostAncientLevelUp("new_anclvl_title".Localize(),
                Language.Get("new_anclvl_text", entityBase.EntityData.name.Localize()), "512");
        };
        OnAnimationFinishAction = delegate
        {
            ShowAncient(entityBase);
        };
    }
    
    //      Methods           ///
    

    private void ShowAncient(EntityBase entityBase)
    {
        // Hides the group holding the mob animation so the ancient view takes its place.
        mobAnimation.transform.parent.gameObject.SetActive(false);
        var entityAncient = entityBase as EntityAncient;
        ancientImage.sprite = entityAncient.EntityData.icon;
        BonusList.Clear(0);
        var bonusGained = AncientManager.Instance.BonusGained(entityAncient);
        // Unlock bonuses list nothing here. Others split the value like the hint does: 1 or more
        // is a count at 100%, and below 1 is a chance, so 0.1 shows "+10%".
        if (bonusGained != null && bonusGained.type != ComponentLevelBonusSettings.LevelUpType.unlock_entity)
        {
            var count = bonusGained.value >= 1 ? (int) bonusGained.value : 0;
            var chance = bonusGained.value < 1 ? (int) (bonusGained.value * 100) : 100;
            var ancientBonus = new AncientBonus(bonusGained.id, count, chance);
            ItemPrefab currentBonus = BonusList.getElement(0) as ItemPrefab;
            currentBonus.Init(ancientBonus.bonusItem.id
                ,ancientBonus.Chance == 100 ? "+" + ancientBonus.bonusItem.Count : "+" + ancientBonus.Chance + "%");
        }
        
        ancientAnimation.gameObject.SetActive(true);
        ancientAnimation.Play("AncientBonusInfo");
    }

    public void NewAncient(EntityBase entityBase)
    {
        OnAnimationFinishAction = delegate { ShowNewAncient(entityBase); };
        OnPostAction = delegate
        {
            SocialManager.FacebookPostAncientLevelUp("new_anc_title".Localize(),
                Language.Get("new_anc_text", entityBase.EntityData.name.Localize()), "512");
        };
    }

    private void ShowNewAncient(EntityBase ancient)
    {
        // For a new ancient, the window hands off to the fireworks and the current ancient's
        // display.
        Close();
        FestivalFireworks.Instance.Open();
        AncientManager.Instance.ShowCurrentAncient();
    }


    public override void OnShow()
    {
        mobAnimation.transform.parent.gameObject.SetActive(true);

        Transfer.OnAnimationFinishAction = OnAnimationFinish;

        mobAnimation.Play("Level up");
        base.OnShow();
    }

    public override void OnHide()
    {
        Transfer.OnAnimationFinishAction = null;
        ancientAnimation.gameObject.SetActive(false);
        // The post action fires on every hide and is then cleared.
        Post();
        base.OnHide();
    }
}
