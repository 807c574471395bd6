/*
 * A feeding window for animals, built on the sow/harvest window. SetTargets turns an animal or
 * yard into all of the yard's units. SetUIInfo scans their job queues to decide which cells are
 * usable: the basket when any unit has a drop, and food when any unit is idle. It also turns on
 * the progress bar while any unit is producing. Ending a recipe drag either starts the queued job
 * and closes, or closes and reopens the window for the same target.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;
public class UIFeedAnimalInterface : SowOrHarwestInterface
{
    private bool basketActive = true;
    private bool foodActive = true;
	protected override void HidePanelAndItems()
	{
		GUIManager.Instance.GetWindow<UIProgressInterface>().Close(true);
		base.HidePanelAndItems();
	}
    protected override void SetTargets(EntityBase _entity)
    {
        var animal = _entity as EntityYard;
        // An animal is resolved to its yard. An entity that is neither an animal nor a yard
        // becomes the single target, and the method returns early.
        if (animal == null)
        {
            var animalU = _entity as EntityAnimal;
            if (animalU == null)
            {
                target = _entity;
                return;
            }
            animal = animalU.Yard;
        }
        if (animal == null || animal.Units.Count == 0)
        {
            base.Close();
            return;
        }
		// A yard with no units closes the window; otherwise every unit becomes a target.
		targets = new EntityBase[animal.Units.Count];
		for(int i = animal.Units.Count -1; i >=0; i--)
		{
			targets[i] = animal.Units[i];
		}
    }
	protected override void InitReciept(List<ItemCraftData> _reciept)
	{
		_reciept.Sort();
		// Pool index 0 is kept for the basket, so recipe cells start at 1. The cell shows the
		// first component's icon when there is one, and the product's otherwise.
		int count = 1;
		foreach(var item in _reciept)
		{
			List<Item> comps = item.Components;
			var pref = getRecieptItems.getElement(count++, true).GetComponent<SowItemPrefab>();
			pref.Init(comps.Count == 0 ? item.Item.id : comps[0].id, item.Item.id, target, foodActive);
			pref.transform.localPosition = UIFeedBase.GetPosition(UIFeedBase.ItemCount.Two)[0];
		}
	}
    protected override void InitBasket(Sprite _spr)
    {
        var pref = getRecieptItems.getElement(0, true).GetComponent<SowItemPrefab>();
        var cat = target.EntityData.Category;
        pref.Init(_spr, cat, basketActive);
        pref.transform.localPosition = UIFeedBase.GetPosition(UIFeedBase.ItemCount.Two)[1];
    }
	protected void SetDropAndReciept(ref UIFeedBase.FeedUIResult _info, bool gotFree, bool gotDrops)
	{
        // These flags are read later by InitBasket, InitReciept and UpdateUI.
        basketActive = gotDrops;
        foodActive = gotFree;
		_info.HarvestSprite = targetJob.Settings.CollectorImage;
		_info.Receipes = targetJob.Settings.RecipeList;
	}
	protected override bool UseMultiraycast() { return true; }
	protected override void ReciepeDragEnd(int _id)
	{
		// The drag handlers are removed first, so one drag end is handled only once.
		UIEventManager.onReciepeDragEnd -= this.ReciepeDragEnd;
		UIEventManager.onReciepeDragStart -= this.ReciepeDragStart;
		if (startQueue != null)
		{
			StartQueueJobStart(_id);
			StartQueueClear();
			GUIManager.Instance.GetWindow<UIProgressInterface>().Close(true);
			Close();
		}
		else
		{
			GUIManager.Instance.GetWindow<UIProgressInterface>().Close(true);
			Close();
			UIFeedAnimalInterface.Show( base.target);
		}
	}
	protected override void SetUIInfo(ref UIFeedBase.FeedUIResult _info)
	{
        bool gotFree = false;
        bool gotDrops = false;
        bool gotProces = false;
        ComponentJobQueueData mayGoToProgress = null;
        int time = int.MaxValue;
        // Example: one unit with a drop, one with a 40 s job and one with a 25 s job give gotDrops
        // and gotProces. mayGoToProgress is the 25 s unit, and gotFree stays false, so the food
        // cells are inactive.
        foreach (var target in targetJobs)
        {
            if (target.GotDrop())
            {
                gotDrops = true;
            }
            else
            {
                var job = target.GetCurrentJob();
                if (job != null)
                {
                    gotProces = true;
                    if (job.Timer < time)
                    {
                        mayGoToProgress = target;
                        time = job.Timer;
                    }
                }
                else
                {
                    gotFree = true;
                }
            }
        }
		this.SetDropAndReciept(ref _info,gotFree, gotDrops);
        UIProgressInterface.HideTitle();
        _info.ProgressbarTargets = gotProces ? targetJobs : null;
    }
    protected override void UpdateUI(bool _noclose = false) 
	{
        // The window is kept open as long as either the basket or the food cells are usable.
        base.UpdateUI(basketActive || foodActive);
        UIProgressInterface.HideTitle();
        ShowPanel(true);
	}
    public static void Show(EntityBase entity)
    {
        GUIManager.Instanse.GetWindow<UIFeedAnimalInterface>().Open(entity);
    }

	public void OnDisable()
	{
		UIEventManager.onReciepeDragStart -= this.ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= this.ReciepeDragEnd;
	}
	public override void OnHide()
	{
		UIEventManager.onReciepeDragStart -= this.ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= this.ReciepeDragEnd;
		base.OnHide();
	}
}
