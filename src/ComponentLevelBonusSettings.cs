/*
 * Turns a per-level upgrade table and a list of reward formulas into bonus items. GetBonus scans
 * the first `level` upgrade entries and keeps, for each reward id, the value of the last parameter
 * entry found. It then evaluates each reward's expression with the current player level as L and
 * that value as P. GetUpgrade returns the single table entry for a level index.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;

using Mimenia.SDK.Entities;
using System.Linq;


public class ComponentLevelBonusSettings : ComponentSettingsBase
{
    public enum LevelUpType
    {
        parameter,
        unlock_entity,
    }

    [System.Serializable]
    public class LevelUpData
    {
        public int expToGet;
        public LevelUpType type;
        public int id;
        public float value;
    }

    [System.Serializable]
    public class ExpressionItemPack
    {
        public int id;
        public Expression count = new Expression("1");
    }

    public List<ExpressionItemPack> rewards = new List<ExpressionItemPack>();
    public List<LevelUpData> levels = new List<LevelUpData>();

    public List<AncientBonus> GetBonus(int level)
    {
        var addition = new Dictionary<int, float>();

        foreach (ExpressionItemPack r in rewards)
        {
            // Seeds every reward id with 0, so P is defined even when no parameter entry applies.
            // Only ids listed in rewards can be raised by the loop below.
            addition[r.id] = 0;
        }

        for (int i = 0; i < level && i < levels.Count; ++i)
        {
            if (levels[i].type == LevelUpType.parameter && addition.ContainsKey(levels[i].id))
            {
                // Later entries overwrite earlier ones, so P is the value of the last matching
                // entry below `level`, not a sum.
                addition[levels[i].id] = levels[i].value;
            }
        }

        List<AncientBonus> result = new List<AncientBonus>();
        foreach (ExpressionItemPack r in rewards)
        {
            // I. Will calculate reward by supplied function.
            double x =
                r.count.Evaluate(
                    new Expression.Arg("L", Player.Current.level),
                    new Expression.Arg("P", addition[r.id])
                    );


            // The count truncates x and is floored at 1, while the percentage is x times 100
            // capped at 100. For example, x = 0.4 gives count 1 and 40, and x = 2.7 gives count 2
            // and 100.
            Item i = new Item( r.id, Mathf.Max(( int )x, 1) );

            AncientBonus addOn =
                new AncientBonus(
                    i,
                    Mathf.Min( 100, ( int )( x * 100 ) ) );

            result.Add(addOn);
        }

        return result;
    }

    public LevelUpData GetUpgrade( int level )
    {
        // Levels at or past the end of the table give null. A negative level is not caught here,
        // so the list indexer throws.
        if ( level >= levels.Count )
            return null;

        return levels[ level ];
    }
}
