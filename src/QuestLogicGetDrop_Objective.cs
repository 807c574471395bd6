/*
 * Holds the item a drop quest asks for and derives the required amount from how likely the
 * player's current entities are to drop it.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;
using Logic = global::QuestLogic;

[Serializable]
public class QuestLogicGetDrop_Objective : Objective
{
    Item target;

    [NotNull]
    public Item Target
    {
        get
        {
            // The getter never returns null: an unset target becomes one unit of the basic
            // currency.
            if (target == null)
                target = new Item(ItemDatabase.instance.basicCurrencyId, 1);
            return target;
        }
        set { target = value; }
    }

    [Tooltip("Множитель, из которого высчитывается количество необходимого для сбора дропа." +
             "Koef = 23 при шансе дропа 10% будет означать, что игроку нужно собрать 2.3 -> 3 предмета.")]
    public Single Koef = 30;

    public void Generate(ItemData _item)
    {
        if (_item == null)
            return;
        float chance = 0;
        int basic = ItemDatabase.instance.basicCurrencyId;

        ToolsDropper.ItemKeys keyInfos = ToolsDropper.GetDropperInfo(_item.id);

        foreach (ToolsDropper.KeyInfo keyInfo in keyInfos.Info)
        {
            // Only droppers priced in the basic currency count.
            if (EntityHelper.Price(keyInfo.Entity).id != basic)
                continue;
            int progress = 0;
            foreach (Mimenia.SDK.Entities.EntityBase entityBase in Player.Current.Entities.GetEntities())
            {
                if (entityBase.EntityData == keyInfo.Entity)
                    ++progress;
            }
            // Each owned dropper is an independent roll, so the miss chances multiply. Chance 0.1
            // with two owned gives 1 - 0.9^2 = 0.19, and Koef 30 then asks for CeilToInt(5.7) = 6.
            chance = 1 - (float)(Math.Pow(1 - keyInfo.Chance, progress) * (1 - chance));
        }
        // With no qualifying dropper the chance stays 0 and the target amount is 0.
        Target = new Item(_item, Mathf.CeilToInt(chance * Koef));
    }

    public override JsonObject Serialize()
    {
        JsonObject output = base.Serialize();
        output["i"] = Target.Serialize();
        return output;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        Target = new Item(_data.Get<JsonObject>("i",null));
    }
}
