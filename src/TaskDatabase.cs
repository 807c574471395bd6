/*
 * A database whose entries are TaskData, with a list of per-quest-type settings holding the
 * formulas for task price, size, item counts and rewards. Lookups filter entries by quest type or
 * by a reward item, and category indexes map to quest type names. The shared instance is the one
 * DataManager holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mimenia.SDK;
using Mimenia.SDK.Game;
using Mimenia.SDK.Maps;
using Mimenia.SDK.Zones;

using UnityEngine;
using System.Security;

public class TaskDatabase : Database
{
    /// <summary>
    /// A currency paid for a task and priced by PriceFormula. The default P * C gives 30 for a
    /// price of 10 and a count of 3.
    /// </summary>
    [Serializable]
    public class CurrencyReward
    {
        public ItemData Type;
        [ExpressionArgument("P", 10f, "Цена текущего товара")]
        [ExpressionArgument("E", 10f, "Опыт текущего товара")]
        [ExpressionArgument("C", 1f, "Количество текущих товаров")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        public Expression PriceFormula = new Expression("P * C");
        public Mimenia.SDK.Quests.QuestRewardVisibility Visibility = Mimenia.SDK.Quests.QuestRewardVisibility.Normal;

        public CurrencyReward() { }
        public CurrencyReward(ItemData _item, string _expression)
        {
            Type = _item;
            PriceFormula = new Expression(_expression);
        }
    }

    /// <summary>
    /// The formula set for one quest type. Per the attributes, L is the player level, R is a random
    /// value fixed per task and r is a unique one. P and E are the item's price and experience, S
    /// and SF are the space taken by the item and by the whole task, and PF is the estimated task
    /// price.
    /// </summary>
    [Serializable]
    public class CategorySettings
    {
        public Mimenia.SDK.Quests.QuestType Category;

        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskPrice = new Expression("50 + 25*(R*3+L^1.3)");
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskSize = new Expression("3 + 0.5*(L^0.5)");
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        public Expression TaskPositionsMax = new Expression("4");
        /// <summary>
        /// The TaskItemCount default spreads the estimated price over the item's share of the
        /// space: PF 100, S 1, SF 4 and P 10 give 100 * 1 / (4 * 10) = 2.5.
        /// </summary>
        [ExpressionArgument("P", 10f, "Цена текущего товара")]
        [ExpressionArgument("PF", 100f, "Ориентировачная стоимость всего заказа")]
        [ExpressionArgument("S", 1f, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("SF", 4f, "Общее количество места в заказе")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("r", 0.5f, "Уникальная случайная величина.")]
        [ExpressionArgument("E", 10f, "Опыт текущего товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        public Expression TaskItemCount = new Expression("PF * S / (SF * P)");

        [Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
        [ExpressionArgument("P", 10f, "Цена текущего товара")]
        [ExpressionArgument("S", 1f, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("E", 10f, "Опыт текущего товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        public Expression TaskPositionPrice = new Expression(string.Empty);

        [Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
        [ExpressionArgument("W", 1f, "Вес товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("C", 1f, "Количество данного товара на складе")]
        [ExpressionArgument("A", 1f, "Количество активных запросов на данный товар")]
        public Expression TaskWeightFormula = new Expression(string.Empty);

        public List<CurrencyReward> CurrencyRewards = new List<CurrencyReward>();

        /// <summary>
        /// The ItemDropProbability default, 0.25 + R*0.25, runs from 0.25 at R = 0 to 0.5 at R = 1.
        /// Here P and PF are the total and the estimated task price.
        /// </summary>
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("P", 65f, "Общая цена заказа.")]
        [ExpressionArgument("PF", 75f, "Расчетная цена заказа.")]
        public Expression ItemDropProbability = new Expression("0.25 + R*0.25");
        /// <summary>
        /// The RewardSize default, 2 + R * 2, runs from 2 to 4 as R goes from 0 to 1.
        /// </summary>
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        public Expression RewardSize = new Expression("2 + R * 2");
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        public Expression RewardPositionsMax = new Expression("1");
        [ExpressionArgument("P", 10f, "Цена текущего товара")]
        [ExpressionArgument("PF", 100f, "Ориентировачная стоимость всего заказа")]
        [ExpressionArgument("S", 1f, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("SF", 4f, "Общее количество места в заказе")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("E", 10f, "Опыт текущего товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        public Expression RewardItemCount = new Expression("1");

        [Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
        [ExpressionArgument("P", 10f, "Цена текущего товара")]
        [ExpressionArgument("S", 1f, "Место, занимаемое данным товаром в заказе")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("R", 1f, "Фиксированная для данного заказа случайная величина.")]
        [ExpressionArgument("E", 10f, "Опыт текущего товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        public Expression RewardPositionPrice = new Expression(string.Empty);

        [Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
        [ExpressionArgument("W", 1f, "Вес товара")]
        [ExpressionArgument("l", 1f, "Уровень товара")]
        [ExpressionArgument("L", 1f, "Уровень игрока")]
        [ExpressionArgument("C", 1f, "Количество данного товара на складе")]
        [ExpressionArgument("A", 1f, "Количество активных запросов на данный товар")]
        public Expression RewardWeightFormula = new Expression(string.Empty);
    }

    /// <summary>
    /// Settings entries for quest types. Nothing in this class looks an entry up by Category.
    /// </summary>
    public List<CategorySettings> Settings = new List<CategorySettings>();

    public TaskDatabase() : base() { }

    /// <summary>
    /// Casts the base lookup result to TaskData.
    /// </summary>
    public new TaskData this[int id]
    {
        get { return (TaskData)base[id]; }
    }

    public List<DatabaseEntry> GetByCategory(Mimenia.SDK.Quests.QuestType cat)
    {
        return entries.FindAll(delegate (DatabaseEntry e)
        {
            return ((TaskData)e).Category == cat;
        });
    }

    /// <summary>
    /// Matches any of the listed types, and returns an empty list when called with no arguments. A
    /// call with a single argument binds to the overload above instead.
    /// </summary>
    public List<DatabaseEntry> GetByCategory(params Mimenia.SDK.Quests.QuestType[] cat)
    {
        return entries.FindAll(delegate (DatabaseEntry e)
        {
            return cat.Contains(((TaskData)e).Category);
        });
    }

    /// <summary>
    /// Scans every entry as TaskData and keeps the tasks whose reward list contains the item, in
    /// entry order.
    /// </summary>
    public List<TaskData> GetProducers(ItemData _item)
    {
        List<TaskData> result = new List<TaskData>();
        foreach (TaskData t in entries)
            if (t.RewardList.GetItems().Contains(_item))
                result.Add(t);
        return result;
    }

    /// <summary>
    /// Returns the quest type name for the index. An index with no matching enum member yields its
    /// number as text.
    /// </summary>
    public override string GetCategory(byte _index)
    {
        return ((Mimenia.SDK.Quests.QuestType)_index).ToString();
    }

    public static TaskDatabase instance
    {
        get { return DataManager.tasks; }
    }
}
