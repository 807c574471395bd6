/*
 * Describes one recipe: the produced item, crafting time, required components and level, with deep
 * copying and ordering by level.
 */
using System;
using System.Collections.Generic;

namespace Mimenia.SDK
{
    /// <summary>
    /// Данные для производства продукта
    /// </summary>
    [Serializable]
    public class ItemCraftData : IComparable<ItemCraftData>
    {
        public int             Time = 0;
        public Items.Item      Item = new Items.Item(0, 1);
        public List<Items.Item> Components = new List<Items.Item>();
        public int             Level = 1;

        public ItemCraftData()
        {
            
        }
        
        public ItemCraftData(ItemCraftData _data)
        {
            CopyFrom(_data);
        }

        /// <summary>
        /// The given item becomes a component, and the produced Item keeps its default.
        /// </summary>
        public ItemCraftData(Items.Item _item)
        {
            Components.Add(_item);
        }

        public void CopyFrom(ItemCraftData _data)
        {
            // Copying from itself does nothing; otherwise Item and each component are copied into
            // new instances, so the two recipes share no list.
            if (_data == this) return;

            Item       = new Items.Item(_data.Item);
            Time       = _data.Time;
            Level      = _data.Level;
            Components = new List<Items.Item>(_data.Components.Count);
            foreach (var component in _data.Components)
            {
                Components.Add(new Items.Item(component));
            }
        }

        /// <summary>
        /// Sorting a list of recipes puts them in ascending order of Level.
        /// </summary>
        public int CompareTo(ItemCraftData other) { return Level.CompareTo(other.Level); }
    }
}
