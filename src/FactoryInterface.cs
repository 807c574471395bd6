/*
 * Runs the factory window: it lists the entity's recipes as draggable cells, shows the job queue
 * through TaskPanel, and keeps the current job's time and speed-up price in sync with
 * ComponentJobQueueData events. OnShow sets the static instance, subscribes to the drag events and
 * calls Init. Init starts RecieptInit, which fills the recipe grid, waits AnimationTime, then runs
 * TaskInit to bind jobData and subscribe to its events. A drag that starts on a recipe and ends
 * over this factory's own view goes to OnRecieptEnter, which charges the recipe cost and queues
 * the job in AddJob. OnHide undoes every subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;
public class FactoryInterface : WindowBase, ITargetedWindow {
	[SerializeField]
	private Button        infoButton;
	[SerializeField]
	private Button        speedUpButton;
	[SerializeField]
	private Text          titleText;
	[SerializeField]
	private GroupLayoutPool recieptItems;
	[SerializeField]
	private TaskPanel	  taskPanel;
	[SerializeField]
	private GameObject    currnetJobPriceIcon;
	[SerializeField]
	private Text          currnetJobPriceText;
	[SerializeField]
	private Text          currnetJobTimeText;
	[SerializeField]
	private GameObject    arrowAnimator;

    private ComponentJobQueueData jobData;
    private EntityBase entityBase;
	/// <summary>
	/// Cached last shown price; -1 is never a real price, so the first UpdatePrice call always
	/// writes the text.
	/// </summary>
	private int lastPrice = -1;
    private static FactoryInterface instance;

	public override void Open(EntityBase _entity)
	{
        if (!_entity.GetData<ComponentJobQueueData>().GotDrop())
        {
            FactoryInterface fabrika = GUIManager.Instance.GetWindow<FactoryInterface>();
            this.entityBase = _entity;
            fabrika.Open();
        }
	}

    /// <summary>
    /// Scans the pooled recipe cells by index, with creation off, until the pool runs out. It
    /// returns the cell whose ItemId matches the item, or null if none matches. A null item
    /// searches for id -1. It returns null when no window has been shown yet.
    /// </summary>
    public static GameObject GetItemObject(ItemData _item)
    {
        if (instance == null) return null;

        GroupLayoutPool parent = instance.recieptItems;

        int id = _item != null ? _item.id : -1;
        int i = 0;
        while (true)
        {
            LayoutElement item = parent.getElement(i++, false);
            if (item == null) break;
            DragItemPrefab pref = item.GetComponent<DragItemPrefab>();
            if (pref.ItemId == id)
                return item.gameObject;
        }
        return null;
    }
    /// <summary>
    /// Fills the pool in recipe order and stops right after the first recipe above the player's
    /// level, so one locked recipe is shown and none after it. For example, levels 1, 3, 5 with the
    /// player at level 2 return 2.
    /// </summary>
    private int InitReciept(List<ItemCraftData> reciept)
	{
        recieptItems.Clear();
        int count = 0;
        foreach (ItemCraftData item in reciept)
        {
            var pref = recieptItems.getElement(count, true).GetComponent<SowItemPrefab>();
            pref.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
            pref.Init(item.Item.id, item.Item.id,entityBase, true);
            count++;

            if (item.Item.Data.Level > Player.Current.level)
                return count;
        }
        return count;
	}
	private void UpdatePrice()
	{
		// The text and icon only change when the price differs from the cached one. A price of 0
		// or less hides the icon and shows the localized "free" label.
		var price = GamePricing.SpeedUpPrice(jobData.GetCurrentJob());
		if (price != lastPrice)
		{
			if (price > 0)
			{
				currnetJobPriceIcon.SetActive(true);
				currnetJobPriceText.text = price.ToString();
			}
			else
			{
				currnetJobPriceIcon.SetActive(false);
				currnetJobPriceText.text = Language.Get("free");
			}
		}
		lastPrice = price;
	}
	private IEnumerator RecieptInit()
	{
        var reciepe = entityBase.EntityData.GetSettings<ComponentJobQueueSettings>();
        int count = InitReciept(reciepe.RecipeList);

        // More than two recipe cells lay the grid out vertically; two or fewer keep it horizontal.
        recieptItems.gameObject.GetComponent<GridLayoutGroup>().startAxis = count > 2 ? 
            GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal;
		// Job data and event handlers are only bound after the window's open animation time has
		// passed.
		yield return new WaitForSeconds(AnimationTime);
		TaskInit();
	}
	private void TaskInit()
	{
		jobData = entityBase.GetData<ComponentJobQueueData>();

		if (jobData.GetCurrentJob() != null)
		{
			currnetJobTimeText.text = Clocks.SecToTime(jobData.GetCurrentJob().Timer);
			UpdatePrice();
		}
		// These handlers stay attached until OnHide removes them. jobData must therefore stay the
		// same object between here and OnHide.
		jobData.OnProduceUpdate  += JobUpdate;
		jobData.OnProduceBegin   += JobBegin;
		jobData.OnProduceFinish  += JobFinish;
		jobData.OnQueueUpdate    += Reload;

		taskPanel.Init(jobData);
		
		titleText.text = entityBase.EntityData.name.CapitalLocalize();   

		StopAllCoroutines();
	}
	public void Init(EntityBase _entity)
	{
		entityBase = _entity;
		// Stops any earlier setup coroutine so that re-initialising never runs two recipe fills at
		// once.
		StopAllCoroutines();
		StartCoroutine(RecieptInit());
	}
	private void Reload()
	{
		taskPanel.Init(entityBase.GetData<ComponentJobQueueData>());
	}
	private void ReciepeDragEnd(int _id)
	{
        // A job is only started if the last held frame pointed at this factory (startJob) and the
        // pointer moved more than 50 pixels from where the drag began.
        if (startJob && Vector2.Distance(this.startPosition, Input.mousePosition) > 50)
        {
            OnRecieptEnter(currentItemId);
        }

	}


    /// <summary>
    /// Drag state shared by ReciepeDragStart, DragHandlerRoutine, DragHandle and ReciepeDragEnd.
    /// </summary>
    private Vector2 startPosition;
    private bool startJob;
    private int currentItemId;

    private void ReciepeDragStart(int itemId)
    {
        startPosition = Input.mousePosition;
        currentItemId = itemId;
        startJob = false;
        StartCoroutine(DragHandlerRoutine(itemId));
    }
    /// <summary>
    /// Polls once per frame while the left mouse button is held. Each frame startJob is reset
    /// first, then set again only if the object under the pointer is this factory's view. As a
    /// result, only the final held frame decides the outcome.
    /// </summary>
    IEnumerator DragHandlerRoutine(int itemId)
    {
        while (Input.GetMouseButton(0))
        {
            if (taskPanel.nextSlot() != null)
                taskPanel.nextSlot().Scale(Vector2.Distance(this.startPosition, Input.mousePosition) > 20);
            startJob = false;
            var find = GameCamera.instance.GetScreenPointObject();
            if (find != null)
                DragHandle(find, itemId);
            yield return null;
        }
    }
    protected void DragHandle(GameObject _object, int _reciepeId)
    {
        var EntityBase = _object.GetComponent<EntityView>();
        if (EntityBase != null)
        {
            
            startJob = this.entityBase.ViewObject == EntityBase;

            if (taskPanel.nextSlot() != null) 
                taskPanel.nextSlot().Scale(this.startJob && Vector2.Distance(this.startPosition, Input.mousePosition) > 20);
        }
    }
	
	private void OnRecieptEnter(int id)
	{
        Queue<EntityJob> workQueue = entityBase.GetData<ComponentJobQueueData>().GetJobs();
        int queueCount = workQueue != null ? workQueue.Count : 0;

        // Jobs are accepted while the queue holds no more than the slot count, because the running
        // job does not take a slot. With 2 slots, a queue of 2 accepts and a queue of 3 refuses.
        if (workQueue == null || queueCount < entityBase.GetData<ComponentJobQueueData>().GetQueueSlots()+1)
        {
            // AddJob only runs as the payment's success callback.
            Payment.Pay(ItemDatabase.instance[id].GetRecipe(entityBase), StatisticTag.Craft, () => AddJob(id), null, entityBase.ViewGameObject);
        }
	}
	private void AddJob(int id)
	{
        startJob = false;
		var job = entityBase.GetData<ComponentJobQueueData>();
		EntityJob take = job.AddJob(ItemDatabase.instance[id]);
		EntityJob current = job.GetCurrentJob();
		// If the new job started immediately, its timer and price are shown now, without waiting
		// for a produce event.
		if (current == take) {
			currnetJobTimeText.text = Clocks.SecToTime(current.Timer);
			UpdatePrice();
		}
		if (take != null) Reload();
	}

	private void SpeedUp()
	{
		// When the speed-up fails, the gem purchase window is shown.
		if (entityBase.GetData<ComponentJobQueueData>().SpeedUp()) 
            Reload();
		else UIBank.ShowGem();
	}
	
	private void JobFinish(ComponentJobQueueData jobData, EntityJob currentJob)
	{
        taskPanel.Init(jobData);
		currnetJobTimeText.text = Clocks.SecToTime(currentJob.Timer);
		UpdatePrice();
	}
	private void JobBegin(ComponentJobQueueData jobData, EntityJob currentJob)
	{
		taskPanel.Init(jobData);
		currnetJobTimeText.text = Clocks.SecToTime(currentJob.Timer);
		UpdatePrice();
	}
	private void JobUpdate(ComponentJobQueueData jobData, EntityJob currentJob)
	{
		currnetJobTimeText.text = Clocks.SecToTime(currentJob.Timer);
		UpdatePrice();
	}
	public void AddSlot()
	{
		if(!jobData.SlotPurchase()) {
			UIBank.ShowGem();
		}
	}
	private void OnEnabled()
	{
	
	}
	private void OnDisable()
	{
	}

    public override void OnShow()
    {
        instance = this;
        speedUpButton.onClick.AddListener(SpeedUp);
		UIEventManager.onReciepeDragStart += ReciepeDragStart;
		UIEventManager.onReciepeDragEnd   += ReciepeDragEnd;
		Init(this.entityBase);
    }
    public override void OnHide()
    {
		speedUpButton.onClick.RemoveAllListeners();
        recieptItems.Clear();
		UIEventManager.onReciepeDragStart -= ReciepeDragStart;	
		UIEventManager.onReciepeDragEnd   -= ReciepeDragEnd;
		// jobData is null until TaskInit has run, so there are no job events to remove.
		if(jobData == null) return;
		jobData.OnProduceUpdate  -= JobUpdate;
		jobData.OnProduceBegin   -= JobBegin;
		jobData.OnProduceFinish  -= JobFinish;
		jobData.OnQueueUpdate    -= Reload;
    }

    public EntityBase[] GetTargets()
    {
        return new EntityBase[] { this.entityBase };
    }

}
