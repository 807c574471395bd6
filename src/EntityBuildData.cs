/*
 * One shop tier of an entity: unlock level, price in a currency item, build time, rewards, a
 * parent requirement and a count cap; EntityData picks among an array of these by player level and
 * owned count.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using com.zalnonix.RMCL;
using JetBrains.Annotations;

[Serializable]
public class EntityBuildData
{

    public int level = 1;

	[SerializeField, DatabaseEntryFilter("currency")] private ItemData _itemType;
	public ItemData itemType
	{
		get
		{
			// Falls back to the first Currency-category item and stores it, so later reads skip
			// the lookup; stays null if that category is empty.
			if (_itemType == null)
			{
				var currency = ItemDatabase.instance.getByCategory(ItemCategory.Currency);
				if (currency.Count > 0)
					_itemType = (ItemData)currency[0];
			}
			return _itemType;
		}

		set
		{
			_itemType = value;
		}
	}
	public int price;

    [Obsolete("Use Rewards instead")]
    public int expOnBuild;
    public List<Item> Rewards = new List<Item>();

	public Item Item
	{
		get
		{
			return new Item(itemType, price);
		}
	}

    public int time;
	public EntityData Parent;
	public int minParentCount;
	/// <summary>
	/// A negative value leaves the count uncapped in EntityData.GetPack and CanBuy.
	/// </summary>
	public int maxSelfCount = -1;

	public EntityBuildData Clone()
	{
		// Shallow copy: the clone shares the same Rewards list and Parent reference.
		return (EntityBuildData)MemberwiseClone();
	}
}
