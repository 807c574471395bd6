/*
 * Implements an item objective with four modes chosen by QuestKind. Collect and Spend accumulate a
 * persisted progress counter from item-change events, while Store and Bring read the player's
 * current stock each time. OnQuestBegin hooks the item-change event, and also the quest-claim
 * event for Bring; OnQuestEnd removes both. Show steers the player toward where the item comes
 * from, or for Spend toward someone who consumes it.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;
using Logic = global::QuestLogic;

public class QuestLogicCollect : QuestLogic
{
    public const string Name = "Quests/Collect";
    public const string Description = "Собрать указанное количество предметов. Разные варианты логики.";

    public enum Kind
    {
        Collect,
        Store,
        Bring,
        Spend
    }

    [Tooltip("Требуемые предметы")] public Item Item;
    [Tooltip("Collect - Суммарно получить указанное количество предметов. Не обязательно иметь их на складе.\n" +
        "Store - Иметь на складе указанное количество предметов.\n" +
        "Bring - Набрать указанное количество предметов и отдать их квестодателю." +
        "Spend - Потратить указанное количество предметов")]
    public Kind QuestKind;

    protected override string Autoname()
    {
        return "Collect: " + (Item != null && Item.Data ? Item.Data.name : "null");
    }

    private Int32 progress;

    EntityData[] producer;

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        // Spend looks up the entities that use the item, and every other mode wraps the single
        // producer of the item in a one-element array.
        producer = QuestKind != Kind.Spend ? new[] {EntityDatabase.instance.GetProducer(Item.id)} : EntityDatabase.instance.GetUsers(Item.id).ToArray();
            
        if(QuestKind == Kind.Bring)
            CBQuestManager.OnQuestClaimed += OnClaim;
        Player.Current.Items.ItemsUpdatedEvent += ItemCheck;
    }

    protected override void OnStart()
    {
        if (IsCompleted())
            Complete();
    }

    protected override void OnQuestEnd()
    {
        CBQuestManager.OnQuestClaimed -= OnClaim;
        Player.Current.Items.ItemsUpdatedEvent -= ItemCheck;
    }

    void OnClaim(QuestData _questData, List<Item> _items)
    {
        QuestActions questActions = Root as QuestActions;
        // Claims of other quests are ignored. On a match the required amount is deducted once and
        // the handler detaches itself, so a repeat claim takes nothing more.
        if (questActions != null && _questData == questActions.OwnerQuest)
        {
            Player.Current.Items.RemoveItem(Item.id, (Int32)Item.Count, null,StatisticTag.QuestSmall, DisplayType.Normal);
            CBQuestManager.OnQuestClaimed -= OnClaim;
        }
    }

    Boolean IsCompleted()
    {
        return GetProgress() >= (Int32)Item.Count;
    }

    void ItemCheck(Int32 _pId, Int32 _pCount, StatisticTag pStatisticTag)
        {
            // Changes to other items and zero-sized changes are ignored.
            if (_pId != Item.id || _pCount == 0)
                return;
            // Spending arrives as a negative count, so Spend flips the sign. After that only
            // positive amounts add to progress, e.g. +5 then -3 in Collect mode leaves progress at
            // 5.
            if (QuestKind == Kind.Spend)
                _pCount = -_pCount;
            if (_pCount > 0)
                progress+=_pCount;
            // For Store and Bring the counter grows too, but GetProgress does not return it, so
            // completion there follows the stock.
            if (IsCompleted())
                Complete();
            onProgressUpdate.Execute();
        }

    Int32 GetProgress()
    {
        switch (QuestKind)
        {
            case Kind.Collect:
            case Kind.Spend:
                return progress;
            default:
                var itemCount = Player.Current.Items.ItemCount(Item.id);
                return itemCount;
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("Quest" + QuestKind) + ": " + Item.name.CapitalLocalize() + " x " + Item.Count,
            GetItemHint(Item.Data),
            Item.Data.icon,
            GetProgress(), (Int32)Item.Count
        );
    }

    public override void Show()
    {
        if (QuestKind != Kind.Spend)
        {
            var prList = Item.GetProducers(Extensions.ProducerType.Everything);
            if (prList.Count > 0)
            {
                GameObject cb = null;
                List<GameObject> objList = new List<GameObject>(prList.Count);
                foreach (var producer in prList)
                {
                    // Spawn zones are kept apart. All ordinary producers are shown together, and a
                    // spawn zone (the last one listed) is used only when no ordinary producer
                    // exists.
                    if (producer.Type != Extensions.ProducerType.SpawnZone)
                    {
                        objList.Add(producer.Object);
                    }
                    else
                    {
                        cb = producer.Object;
                    }
                }
                if (objList.Count > 0)
                {
                    ShowObject(objList);
                }
                else if (cb != null)
                {
                    var item = Item;
                    var area = cb.GetComponent<ClickerArea>();
                    if (area != null)
                    {
                        // A clicker area is asked to force-spawn the item. If it returns an
                        // object, that object is shown; otherwise the zone itself is shown.
                        GameObject result = area.ActivateForce(item.Data);
                        if (result != null)
                        {
                            ShowObject(result);
                        }
                        else
                        {
                            ShowObject(cb);
                        }
                    }
                    else
                    {
                        ShowObject(cb);
                    }
                }
            }
            else
            {
                // With no producer present, the shop opens on the first producer type, and nothing
                // happens if there is none.
                var pList = Item.GetProducerTypes();
                if (pList.Count > 0)
                    ShopWindow.Show(pList[0]);
            }
        }
        else
        {
            ScriptInfo questManagers = ScriptInfo.Get(typeof(QuestManagerBasic), false);
            // Each quest manager subtype attached to the player is asked for a quest needing this
            // item. The first one with a target entity is shown; otherwise the citizen quest
            // target is the fallback.
            foreach (Type type in questManagers.Subtypes)
            {
                QuestManagerBasic qmb = Player.Current.GetComponent(type) as QuestManagerBasic;
                if (qmb == null) continue;
                QuestInfo earlyQuest = qmb.FindQuest(Item.Data);
                if (earlyQuest != null)
                {
                    EntityBase entityBase = qmb.GetTarget(earlyQuest);
                    if (entityBase)
                    {
                        ShowObject(entityBase, false);
                        return;
                    }
                }
            }
            EntityBase cb = Player.Current.CitizenQuests.GetTarget();
            if (cb)
                ShowObject(cb, false);
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject output = base.Serialize();
        // Only the counter-based modes store p, since Store and Bring recompute from the stock.
        switch (QuestKind)
        {
            case Kind.Collect:
            case Kind.Spend:
                output["p"] = progress;
                break;
            default:
                break;
        }
        return output;
    }

    public override void Deserialize(JsonObject _data)
    {
        progress = _data.Get("p", 0);
    }
}
