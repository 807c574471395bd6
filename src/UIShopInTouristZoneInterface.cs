/*
 * Shows a tourist NPC's quest: the items it wants next to how many the player holds, the visible
 * rewards, an optional time limit and an animated copy of the NPC's model. Show assigns the NPC,
 * and once the window is open, Init starts a coroutine chain that fills the tasks, waits, fills
 * the rewards, waits, then shows the model. A drag reported through UIEventManager that travels
 * over 50 pixels pays the listed needs through Payment, and the payment callback completes the
 * quest. OnHide unsubscribes, hides the cached models and stops every coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;

public class UIShopInTouristZoneInterface : WindowBase
{
    public Text titleText;
    public Text timeText;
    public GroupLayoutPool taskItems;
    public GroupLayoutPool rewardItems;
    public Button waitButton;
    public Button cancelButton;
    public Image mobImage;
    public GameObject myPrefab;
    public GameObject npcBorders;
    /// <summary>
    /// The NPC whose quest is displayed; set by Show before Open and again in Init.
    /// </summary>
    private EntityNPC entityCustomer;

    /// <summary>
    /// Built by InitTask from the quest tasks and passed whole to Payment.Pay.
    /// </summary>
    List<Item> needs;
    /// <summary>
    /// Cache of model copies made by SetMobsPrefab, matched by name so a model seen before is
    /// reused instead of instantiated again.
    /// </summary>
    List<UnitAppearance> allMobs = new List<UnitAppearance>();

    /// <summary>
    /// Mouse position at drag start, compared at drag end to tell a real drag from a click.
    /// </summary>
    Vector2 startPosition;
    /// <summary>
    /// Seconds between random animation switches of the displayed model.
    /// </summary>
    private float animDelay = 7f;

    public EntityNPC CurrentNPC { get { return entityCustomer; } }

    protected override void Awake()
    {
        base.Awake();
    }

    private void CancelQuest()
    {
        // Closes only when the NPC accepts the rejection; otherwise the window stays open.
        if (entityCustomer.TryRejectQuest())
            Close();
    }

    private void WaitQuest()
    {
        Close();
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
        waitButton.onClick.AddListener(WaitQuest);
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
    }



    private void ReciepeDragStart(int itemId)
    {
        startPosition = (Vector2)Input.mousePosition;
    }

    private void ReciepeDragEnd(int _id)
    {
        // Example: a drag from (100,100) to (130,140) covers exactly 50 pixels and does nothing,
        // while any longer distance triggers payment.
        if (Vector2.Distance(startPosition, (Vector2)Input.mousePosition) > 50)
            OnRecieptEnter();
    }

    void OnRecieptEnter()
    {
        // CompleteQuest is handed to Payment as its callback, with the NPC's view object as the
        // anchor.
        Payment.Pay(needs, StatisticTag.TouristCompleteQuest, CompleteQuest, viewAnchor: entityCustomer.ViewGameObject);
    }

    void CompleteQuest()
    {
        // The window closes and the coin sound plays only if the NPC confirms completion.
        if (entityCustomer.TryCompleteQuest())
        {
            Close();
            AudioController.Play("coin");
        }
    }


    public override void OnHide()
    {
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        cancelButton.onClick.RemoveAllListeners();
        waitButton.onClick.RemoveAllListeners();
        HideMobsPrefabs();
        StopAllCoroutines();
    }

    public static void Show(EntityNPC entity)
    {
        // An NPC in the IDLE state opens nothing.
        if (entity.CurrentEntityState == EntityState.IDLE)
            return;
        UIShopInTouristZoneInterface window = GUIManager.Instance.GetWindow<UIShopInTouristZoneInterface>();
        window.entityCustomer = entity;
        window.Open();
        // Init runs only if Open left the window opened, so a refused open fills no content.
        if (window.IsOpened)
            window.Init(entity);
    }

    IEnumerator InitTask(IList<QuestTask> tasks)
    {
        // Both pools are cleared so entries from a previous quest do not remain.
        rewardItems.Clear();
        taskItems.Clear();
        int i = 0;
        needs = new List<Item>();
        foreach (QuestTask task in tasks)
        {
            DragItemPrefab itemPrefab = taskItems.getElement(i, true, true).GetComponent<DragItemPrefab>();
            // Each task cell gets the item id, the player's current count and the required count.
            itemPrefab.Init(task.itemID, Player.Current.Items.ItemCount(task.itemID), task.itemCount);
            needs.Add(new Item(task.itemID, task.itemCount));
            i++;
        }
        // Rewards appear one AnimationTime after the tasks, and the model another AnimationTime
        // later.
        yield return new WaitForSeconds(AnimationTime);
        StartCoroutine(InitReward(entityCustomer.Quest.rewards));
    }

    IEnumerator InitReward(IList<QuestReward> rewards)
    {
        int i = 0;
        foreach (QuestReward reward in rewards)
        {
            // Hidden rewards are skipped without advancing i, so visible rewards fill consecutive
            // cells.
            if (reward.visibility == QuestRewardVisibility.Hidden)
                continue;
            ItemPrefab itemPrefab = rewardItems.getElement(i, true, true).GetComponent<ItemPrefab>();
            string countString = reward.itemCount.ToString();
            // Categories ordered after SingleCell get an x prefix, so a count of 3 shows as x3 and
            // otherwise as 3.
            if (reward.Data.category > ItemCategory.SingleCell)
                countString = "x" + countString;
            itemPrefab.Init(reward.itemID, countString);
            i++;
        }
        yield return new WaitForSeconds(AnimationTime);
        ShowMobsPrefab(entityCustomer.EntityData.prefab);
    }

    void HideMobsPrefabs()
    {
        foreach (UnitAppearance unit in allMobs)
            unit.gameObject.SetActive(false);
    }

    void ShowMobsPrefab(GameObject prefab)
    {
        // Every cached model is hidden, then the one whose name equals the prefab's is shown. If
        // none matches, a new copy is created.
        HideMobsPrefabs();
        foreach (UnitAppearance unit in allMobs)
        {
            if (prefab.name.Equals(unit.name))
            {
                unit.gameObject.SetActive(true);
                StartAnim(unit.animator);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    void SetMobsPrefab(GameObject prefab)
    {
        GameObject mob = Instantiate<GameObject>(prefab);
        // The copy serves as a window figure: Billboard and UnitAppearance are disabled and every
        // sprite renderer is moved to layer 5, Unity's built-in UI layer.
        mob.GetComponent<Billboard>().enabled = false;
        var mobAppearance = mob.GetComponent<UnitAppearance>();
        mobAppearance.enabled = false;
        var childrens = mob.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer child in childrens)
            child.gameObject.layer = 5;

        allMobs.Add(mobAppearance);

        // Instantiate appends (Clone), and stripping it lets later name checks in ShowMobsPrefab
        // match the prefab.
        mob.name = mob.name.Replace("(Clone)", string.Empty);
        Vector3 tarScale = mob.transform.localScale;
        mob.transform.SetParent(myPrefab.transform, false);
        mob.transform.localPosition = Vector3.zero;
        // Abs drops any mirroring before enlarging; for example, a scale of (-1,1,1) becomes
        // (2.2,2.2,2.2).
        mob.transform.localScale = tarScale.Abs() * 2.2f;
        mob.transform.rotation = Quaternion.identity;

        StartAnim(mobAppearance.animator);
    }

    void StartAnim(Animator anim)
    {
        anim.CrossFade("Hello", 0);
        // Stopping all coroutines ends any earlier animation loop, so only one loop drives the
        // shown model.
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(anim));
    }

    IEnumerator UpdateAnimation(Animator myAnimator)
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);
            // Every animDelay seconds the animator cross-fades to Hello or Wait with equal odds,
            // and the loop runs until coroutines are stopped.
            var nextState = UnityEngine.Random.Range(0, 2) == 0 ? "Hello" : "Wait";
            myAnimator.CrossFade(nextState, 0);
        }
    }

    void Init(EntityNPC entity)
    {
        entityCustomer = entity;
        titleText.text = entity.EntityData.name.CapitalLocalize();
        // Cancel is offered only for quests marked skipable.
        cancelButton.gameObject.SetActive(entityCustomer.Quest.IsSkipable);
        // Stops any staged fill or animation left over from a previous quest before the new chain
        // starts.
        StopAllCoroutines();
        StartCoroutine(InitTask(entityCustomer.Quest.tasks));
        // A time of zero or less hides the timer.
        if (entityCustomer.Quest.time > 0)
        {
            timeText.text = Clocks.SecToTime(entityCustomer.Quest.time);
            timeText.gameObject.SetActive(true);
        }
        else
            timeText.gameObject.SetActive(false);
    }
}
