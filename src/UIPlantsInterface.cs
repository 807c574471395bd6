/*
 * Handles drag-and-drop on plants. For a dead plant, dragging the required item over dead plants
 * collects them. Plants that cannot be collected at once are queued, and the queue is paid for
 * when the drag ends. For a living plant, dragging over table items whose tags match the plant's
 * recipe claims them. SetUIInfo chooses the mode and item group from the target, and SetTargets
 * builds the entity list that the drag checks against.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIPlantsInterface : UIFeedBase
{
    private bool isDead;
    private int itemGroup;
    public EntityCategory[] PossibleTargets;

    /// <summary>
    /// The object is first matched against targets; the result matters only in dead mode.
    /// </summary>
    protected override void DragHandle(GameObject _object, int _reciepeId)
    {
        HidePanelAndItems();

        EntityCollectable collectable = CheckPlantTargets(_object);

        if (isDead)
        {
            // Collects only when the object is a collectable target, needs the dragged recipe item
            // and was not already handled in this drag. When Collect() returns false, the plant
            // joins the start queue with the item's icon. Either way it is marked collected so it
            // is not handled twice.
            if (collectable != null && collectable.IsCollectable && collectable.ItemRequired.id == _reciepeId && !IsInCollectedItem(collectable))
            {
                if (!collectable.Collect())
                {
                    StartQueueAdd(collectable, collectable.ItemRequired.icon);
                }

                AddInCollectedItem(collectable);
            }
        }
        else
        {
            TableItem tableItem = _object.GetComponent<TableItem>();

            // Any shared tag bit is enough; for example, a mask of 6 with a group of 2 gives 2 >
            // 0, so the item is claimed.
            if (tableItem != null && (tableItem.Drop.AsItem.TagMask & itemGroup) > 0)
            {
                tableItem.TryClaim();
            }
        }
    }

    /// <summary>
    /// The price is the first queued plant's required item times the queue length; for example,
    /// three queued plants cost three of that item. After payment, each queued plant is collected
    /// with true.
    /// </summary>
    protected override void ReciepeDragEnd(int _id)
    {
        if (startQueue != null)
        {
            List<EntityBase> queue = startQueue;
            Item price = new Item(((EntityCollectable)startQueue[0]).ItemRequired, queue.Count);

            Payment.Pay(price, StatisticTag.COLLECT, delegate
            {
                foreach (EntityCollectable item in queue)
                {
                    item.Collect(true);
                }
            }, null, startQueue[0].ViewGameObject);

            StartQueueClear();
        }

        base.ReciepeDragEnd(_id);
    }

    /// <summary>
    /// Gathers the entities of every listed category. Remove then Insert puts _entity first exactly
    /// once, whether or not it was already in the list.
    /// </summary>
    protected override void SetTargets(EntityBase _entity)
    {
        List<EntityBase> list = new List<EntityBase>();

        foreach (EntityCategory item in PossibleTargets)
        {
            list.AddRange(Player.Current.Entities.GetEntities(item));
        }

        list.Remove(_entity);
        list.Insert(0, _entity);

        targets = list.ToArray();
    }

    /// <summary>
    /// Every target is cast to EntityCollectable before the comparison, so a target of another type
    /// throws InvalidCastException.
    /// </summary>
    EntityCollectable CheckPlantTargets(GameObject _object)
    {
        foreach (EntityBase info in targets)
        {
            EntityCollectable plant = (EntityCollectable)info;

            if (info.ViewGameObject == _object)
            {
                return plant;
            }
        }

        return null;
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        // The item group is the tag mask of the first recipe's item, so that recipe must exist.
        itemGroup = target.GetData<ComponentJobQueueData>().Settings.RecipeList[0].Item.Data.TagMask;

        EntityPlant plant = (EntityPlant)target;

        // A dead plant gets a single recipe: one unit of its required item.
        if (plant.IsDead)
        {
            _info.Receipes = new List<ItemCraftData>(1) { 
			    new ItemCraftData(new Item(plant.ItemRequired, 1))};

            _info.Receipes[0].Item = new Item(plant.ItemRequired, 1);

            isDead = true;
        }
        else if (targetJob.GotDrop())
        {
            _info.HarvestSprite = targetJob.Settings.CollectorImage;
            isDead = false;
        }

        ShowPanel(false);
    }

    public static void Show(EntityBase entity)
    {
        // The window fills itself for the entity as it opens.
        GUIManager.Instanse.GetWindow<UIPlantsInterface>().Open(entity);
    }
}
