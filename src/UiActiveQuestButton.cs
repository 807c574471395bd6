/*
 * One quest icon in the active-quest list, bound to a quest order whose start, stop, progress and
 * claim events drive its badges. Init binds an order, picks the done badge, the new badge or none,
 * and then either shows the icon with the New animation or hides it. Progress shows an update or
 * done pulse. Completion clears the binding and plays the Hide animation, whose end spawns a puff
 * before DisableObject resets the button. A button with no order is treated as free by the list
 * that hands them out.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UiActiveQuestButton : GUIItem
{
    [SerializeField]
    Image image;
    [SerializeField]
    Button button;
    [SerializeField]
    ResourceIndicator indicatorDone;
    [SerializeField]
    ResourceIndicator indicatorUpdate;
    [SerializeField]
    GameObject indicatorNew;
    [SerializeField]
    GameObject shine;
    [SerializeField]
    Animator anim;
    public UIActiveQuest Owner;

    /// <summary>
    /// Backing field; change it only through the property so that event subscriptions stay paired.
    /// </summary>
    QuestActionsOrder __questActionsOrder;
    bool isInitialized;
    bool isShown;

    public QuestActionsOrder QuestActionsOrder
    {
        get {return __questActionsOrder; }
        set
        {
            // The same-reference check stops a re-init with the same order from subscribing twice.
            if (ReferenceEquals(__questActionsOrder, value))
                return;
            if (__questActionsOrder != null)
            {
                __questActionsOrder.OnStartEvent -= StateChanged;
                __questActionsOrder.OnStopEvent -= Complete;
                // The manager events are static, so every bound button receives progress for every
                // quest and filters by its own order.
                CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
                CBQuestManager.OnQuestClaimed -= Complete;
            }
            __questActionsOrder = value;
            if (__questActionsOrder != null)
            {
                __questActionsOrder.OnStartEvent += StateChanged;
                __questActionsOrder.OnStopEvent += Complete;
                CBQuestManager.OnQuestUpdateProgress += OnQuestUpdated;
                CBQuestManager.OnQuestClaimed += Complete;
            }
        }
    }

    bool isClickable { get { return button.interactable; } set { button.interactable = value; } }

    public void Init(QuestActionsOrder _questActionsOrder, bool _isNew)
    {
        QuestActionsOrder = _questActionsOrder;
        isInitialized = true;
        isClickable = true;
        HideAllIndicators();
        // Done takes priority over new, so a completed order never shows the new badge.
        image.sprite = _questActionsOrder.OwnerQuest.icon;
        if (IsComplete())
        {
            ShowDone();
        }
        else if (_isNew)
        {
            ShowNew();
        }
        // A hidden button stays bound; when StateChanged later enables it, OnEnable plays New
        // because isShown is false.
        isShown = IsIconVisible();
        if (isShown)
        {
            anim.Play("New");
        }
        else
        {
            anim.Play("Default");
            gameObject.SetActive(false);
        }
    }

    void HideAllIndicators()
    {
        indicatorNew.SetActive(false);
        shine.SetActive(false);
        indicatorDone.gameObject.SetActive(false);
        indicatorUpdate.gameObject.SetActive(false);
    }

    void HideIndicators()
    {
        indicatorUpdate.gameObject.SetActive(false);
        if (indicatorNew.activeSelf)
        {
            indicatorNew.SetActive(false);
            // Clearing the new badge also removes the quest from the shared new set, so later
            // re-inits do not show the badge again.
            UIActiveQuest.instance.RemoveFromNew(QuestActionsOrder.OwnerQuest);
        }
    }

    void ShowDone()
    {
        HideIndicators();
        shine.SetActive(true);
        indicatorDone.gameObject.SetActive(true);
        indicatorDone.FinalPulseAnimation(0.5f);
    }

    void ShowUpdate()
    {
        if (indicatorNew.activeSelf)
        {
            indicatorNew.SetActive(false);
            UIActiveQuest.instance.RemoveFromNew(QuestActionsOrder.OwnerQuest);
        }
        indicatorDone.gameObject.SetActive(false);
        indicatorUpdate.gameObject.SetActive(true);
        indicatorUpdate.FinalPulseAnimation(0.5f);
    }

    void ShowNew()
    {
        indicatorNew.SetActive(true);
    }
    
    bool IsComplete()
    {
        // Every objective of every act must be complete; an order with no objectives counts as
        // complete.
        var objectives = QuestActionsOrder.Acts;
        foreach (var objective in objectives)
        {
            var onjectivesLst = objective.GetObjectives();
            foreach (var obj in onjectivesLst)
                if (!obj.IsComplete)
                    return false;
        }
        return true;
    }

    void Awake()
    {
        button.onClick.AddListener(() =>
        {
            // A click on a button that has lost its order finishes the button instead of opening
            // the quest window.
            if (QuestActionsOrder == null)
            {
                Complete();
                return;
            }
            HideIndicators();
            UIQuestInterface.Show(QuestActionsOrder);
        });
    }


    void OnEnable()
    {
        // When the button is enabled after its order was cleared while inactive, it plays Hide, or
        // disables at once if Hide cannot play.
        if (isInitialized && QuestActionsOrder == null)
        {
            if (!HideAnim())
                DisableObject();
        }
        else if (!isShown)
        {
            isShown = true;
            anim.Play("New");
        }
    }

    void OnDestroy()
    {
        QuestActionsOrder = null;
        CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
    }

    bool IsIconVisible()
    {
        if (QuestActionsOrder.Active == null)
            return false;
        return QuestActionsOrder.Active.IsVisible();
    }

    bool IsHiddenQuest()
    {
        if (QuestActionsOrder == null)
            return true;
        foreach (var questActions in QuestActionsOrder.Acts)
        {
            if (questActions.IsVisible())
                return false;
        }
        return true;
    }

    void StateChanged(QuestActions _questActions)
    {
        gameObject.SetActive(IsIconVisible());
    }


    void OnQuestUpdated(QuestActions _quest, QuestLogic _logic)
    {
        if (QuestActionsOrder == null)
        {
            Debug.LogError("Quest Button ( " + name + " ) is subscribed even though quest does not exists");
            DisableObject();
            return;
        }
        // Progress for any other quest's active step is ignored.
        if (QuestActionsOrder.Active != _quest)
            return;
        if (IsComplete())
        {
            ShowDone();
        }
        else
        {
            ShowUpdate();
        }
    }

    void Complete(QuestData _questData, List<Item> _items)
    {
        if(QuestActionsOrder.OwnerQuest == _questData)
            Complete();
    }

    void Complete()
    {
        ShowDone();
        // Read before the order is cleared, because the check needs the order's acts. A null order
        // counts as hidden.
        bool hiddenQuest = IsHiddenQuest();
        QuestActionsOrder = null;
        isClickable = false;
        // Activated so the Hide animation can play. Hidden quests, or a button whose parent is
        // inactive, skip the animation and disable at once.
        gameObject.SetActive(true);
        if (hiddenQuest || !HideAnim())
            DisableObject();
    }

    public void DisableObject()
    {
        CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
        CBQuestManager.OnQuestClaimed -= Complete;
        isInitialized = false;
        isShown = false;
        // A null order marks the button as free for the list's next GetItem.
        QuestActionsOrder = null;
        HideAllIndicators();
        gameObject.SetActive(false);
    }

    public bool HideAnim()
    {
        // Returns false when the object is not active in the hierarchy; callers then disable the
        // button directly.
        if (!gameObject.activeInHierarchy)
            return false;
        isClickable = false;
        anim.Play("Hide");
        return true;
    }

    public void HideAnimEnd()
    {
        // Maps the button's screen point through the HUD camera into navigation coordinates to
        // place the puff, then frees the button.
        ClickerObjectBase.PlayPuff(GameCamera.instance.ScreenPointToNavCoord(RectTransformUtility.WorldToScreenPoint(HUD.camera, transform.position), GameCamera.instance.CameraActive), "Puff");
        DisableObject();
    }
    
}
