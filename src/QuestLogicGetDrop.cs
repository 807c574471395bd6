/*
 * Quest step that asks the player to hold a number of items of one type. OnGenerate picks an item
 * from PossibleItems that the player's level allows and passes it to Obj.Generate. OnStart either
 * completes at once or starts listening for inventory changes. When the owner ends, the listener
 * is detached and the target items are taken from the inventory.
 */
using System;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using System.Collections.Generic;

public class QuestLogicGetDrop : QuestLogic<QuestLogicGetDrop_Objective>
{
    public const string Name = "Quests/GetDrop";

    public const string Description = "Получить предмет определенного типа. Количество генерируется относительно шанса случайного дропа с непремиум зданий.";

    [Serializable]
    public struct ItemLevelInfo
    {
        [Tooltip("Небходимый тип предмета")]
        public ItemData Item;

        [Tooltip("Минимальный уровень, после которого начинают появляться квесты на данный тип предмета")]
        public int MinLevel;


        /// <summary>
        /// Passes once the current player's level reaches MinLevel; MinLevel 5 admits the item from
        /// level 5 up.
        /// </summary>
        public bool CheckCondition()
        {
            return Player.Current.level >= MinLevel;
        }
    }


    [Tooltip("Список возможных предметов для выдачи задания")]
    public ItemLevelInfo[] PossibleItems;

    public ItemFloat[] RewardPerItem;


    /// <summary>
    /// The bonus reward grows with the target quantity, because RewardPerItem is converted together
    /// with Obj.Target.Count.
    /// </summary>
    public override Item[] GetBonusReward()
    {
        return ItemHelper.Convert(RewardPerItem, Obj.Target.Count);
    }

    protected override void OnGenerate()
    {
        // Only items whose level gate passes go into the random pool, and the list is presized to
        // the whole array.
        List<ItemData> pPossibleItems = new List<ItemData>(PossibleItems.Length);
        foreach (ItemLevelInfo ii in PossibleItems)
            if (ii.CheckCondition()) pPossibleItems.Add(ii.Item); 
        Obj.Generate(pPossibleItems.GetRandom());
    }

    /// <summary>
    /// The quest is dropped when the objective has no item type or a required quantity of zero or
    /// less.
    /// </summary>
    public override bool ShouldAbandon()
    {
        return Obj.Target.Data == null || Obj.Target.Count <= 0;
    }

    protected override void OnStart()
    {
        // If the player already holds enough, the step finishes without subscribing; otherwise
        // every inventory update re-checks it.
        if (CheckCondition()) Complete();
        else Player.Current.Items.ItemsUpdatedEvent += CheckItem;
    }

    bool CheckCondition()
    {
        // Compares the inventory count for the target id with the required count: holding 2 of 3
        // gives false, and holding 3 gives true.
        return Player.Current.Items.ItemCount(Obj.Target.id) >= Obj.Target.Count;
    }

    protected override void OnOwnerEnd()
    {
        // The listener is detached before the required items are removed under the BuildingPay
        // statistic tag.
        Player.Current.Items.ItemsUpdatedEvent -= CheckItem;
        Player.Current.Items.RemoveItem(Obj.Target, null, Mimenia.SDK.Plugins.StatisticTag.BuildingPay);
    }

    void CheckItem(int _pId, int _pCount, Mimenia.SDK.Plugins.StatisticTag pStatisticTag)
    {
        // Updates for other item ids are ignored, and progress listeners are told before the
        // completion check.
        if (_pId != Obj.Target.id) return;
        onProgressUpdate.Execute();
        if(CheckCondition())
            Complete();
    }


    public override QuestActions.Objective GetObjectivesInfo()
    {
        // Progress is shown as the count held over the count required.
        return new QuestActions.Objective(this, Language.Get("QuestGetDrop") + ": " + Obj.Target.name.CapitalLocalize(),
            Language.Get("QuestGetDrop_hint"), Player.Current.Items.ItemCount(Obj.Target.id), Obj.Target.Count);
    }

    public override void Show()
    {
        // Finds the entities that drop the target item; when none are known, only a warning is
        // logged.
        ToolsDropper.ItemKeys iF = ToolsDropper.GetDropperInfo(Obj.Target.id);
        if (iF.Entities.Length == 0)
        {
            Debug.LogWarning("Not dropper entities found!");
            return;
        }

        // Points at the first dropper kind the player already owns; otherwise it shows a buy
        // prompt and opens the shop on the first dropper's category.
        foreach(ToolsDropper.KeyInfo kF in iF.Info)
        {
            var entities = Player.Current.Entities.GetEntities(kF.Entity);
            if (entities.Count > 0)
            {
                SoaringText.instance.Init(Language.Get("QuestGetDrop_show"));
                ShowObject(entities, false);
                return;
            }                
        }

        SoaringText.instance.Init(Language.Get("QuestGetDrop_buy", iF.Entities.First().name));
        ShopWindow.instance.Open();
        ShopWindow.instance.changeCategory(iF.Entities.First());
    }
}
