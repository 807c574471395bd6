/*
 * Lets the player drag a required item over garbage entities to collect them. SetTargets gathers
 * candidates from the PossibleTargets categories, with the opened entity first. SetUIInfo records
 * the required item id and offers that item as the only recipe. DragHandle handles each hovered
 * object that matches a target in an unlocked area and first tries a free Collect(false). When
 * that fails, the entity goes into the start queue or the storage window opens instead.
 * ReciepeDragEnd pays once for the whole queue and, in the payment callback, collects each queued
 * entity with Collect(true).
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIGarbageInterface : UIFeedBase
{
    /// <summary>
    /// Set in SetUIInfo; CheckGarbage only matches entities needing this item.
    /// </summary>
    private int itemId;
    public EntityCategory[] PossibleTargets;

    protected override void DragHandle(GameObject _mouseObject, int _reciepeId)
    {
        var garbageEntity = CheckGarbage(_mouseObject);

        if (garbageEntity != null)
        {
            var area = AreaManager.FindArea(garbageEntity.ViewObjectTransform.position);

            // Garbage outside any area, or in a locked area, is ignored.
            if (area == null || !AreaManager.instance.AreasUnlocked.Contains(area.Data))
            {
                return;
            }

            HidePanelAndItems();

            // If the free collect succeeds, the entity is only marked as collected.
            if (!garbageEntity.Collect(false))
            {
                // The branch follows CanRemoveItem for one unit of the required item: false queues
                // the entity for payment, true opens the storage window and closes this one.
                if (!Player.Current.Items.CanRemoveItem(garbageEntity.ItemRequired.id, 1))
                {
                    AddInCollectedItem(garbageEntity);
                    StartQueueAdd(garbageEntity, garbageEntity.ItemRequired.icon);
                }
                else
                {
                    UIExtendStorageInterface.Show(new Item(garbageEntity.ItemRequired, 1));
                    Close();
                }
            }
            else
            {
                AddInCollectedItem(garbageEntity);
            }
        }
    }

    protected override void ReciepeDragEnd(int _id)
    {
        if (startQueue != null)
        {
            // The payment callback captures this local, not the startQueue field.
            var queue = startQueue;

            // One Item of the first entity's required item, counted by the queue length; three
            // queued entities give a count of 3.
            var itemComponent =
                    new Item(((EntityCollectable) (startQueue[0])).ItemRequired,
                         startQueue.Count);

            Payment.Pay(new List<Item> {itemComponent}, StatisticTag.GarbageCollect, () =>
            {
                foreach (EntityCollectable entity in queue)
                {
                    entity.Collect(true);
                }
            },
                null, startQueue[0].ViewGameObject);

            StartQueueClear();
        }
        base.ReciepeDragEnd(_id);
    }

    private EntityCollectable CheckGarbage(GameObject _object)
    {
        // Matches only targets not yet collected that are collectable, have a view, are the
        // hovered object and require itemId.
        foreach (var entity in targets)
        {
            // Every target is cast to EntityCollectable, so a target of another type throws
            // InvalidCastException.
            var garbageEntity = (EntityCollectable) entity;

            if (IsInCollectedItem(entity) == false)
            {
                if (garbageEntity.IsCollectable && entity.ViewObject != null && entity.ViewGameObject == _object)
                {
                    if (itemId == garbageEntity.ItemRequired.id)
                        return garbageEntity;
                }
            }
        }
        return null;
    }

    protected override void SetTargets(EntityBase _entity)
    {
        var entities = new List<EntityBase>();

        foreach (var category in PossibleTargets)
        {
            entities.AddRange(Player.Current.Entities.GetEntities(category));
        }

        // Remove does nothing when the entity is absent, so the opened entity always ends up at
        // index 0.
        entities.Remove(_entity);
        entities.Insert(0, _entity);

        targets = entities.ToArray();
    }
    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        // Casts the window's target to EntityGarbage; the required item becomes the single recipe.
        var reward = (EntityGarbage) target;

        itemId = reward.ItemRequired.id;
        _info.Receipes = new List<ItemCraftData> {new ItemCraftData(new Item(reward.ItemRequired, 1))};
        _info.Receipes[0].Item = new Item(reward.ItemRequired, 1);
        ShowPanel(false);
    }

    public static void Show(EntityBase entity)
    {
        GUIManager.Instanse.GetWindow<UIGarbageInterface>().Open(entity);
    }
}
