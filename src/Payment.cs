using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// The game's payment rules, through the current player's items. Pay spends items; what the player
/// lacks may be bought with hard currency (gems) at the items' hard price. The Purchase methods buy
/// missing items into the inventory. Without enough gems the bank opens, unless an onDeny handler
/// is given.
/// </summary>
public static class Payment
{
	public delegate void EventHandler();

	private static PlayerItems Items
	{
		get { return Player.Current.Items; }
	}

	private static int HardId
	{
		get { return ItemDatabase.instance.bankCurrencyId; }
	}

	#region Prices

	/// <summary>
	/// Hard price of the items: their basic price converted to gems, rounded up once for the
	/// whole amount. Gems cost themselves.
	/// </summary>
	public static int GetHardPrice(Item _item)
	{
		return _item == null ? 0 : GetHardPrice(new List<Item> { _item });
	}

	public static int GetHardPrice(IList<Item> _items)
	{
		if (_items == null)
		{
			return 0;
		}
		float price = 0;
		foreach (Item item in _items)
		{
			ItemData data = item != null ? item.Data : null;
			if (data != null)
			{
				price += (float)data.basicPrice * (int)item.Count;
			}
		}
		return Mathf.CeilToInt(price * ItemDatabase.instance.SoftToHard);
	}

	/// <summary>
	/// Hard price of the part of the item the player does not have.
	/// </summary>
	public static int GetShortageHardPrice(Item _item)
	{
		int missing = Items.NotEnought(_item);
		return missing > 0 ? GetHardPrice(new Item(_item.id, missing)) : 0;
	}

	#endregion

	#region Pay

	public static void Pay(Item _item, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null, bool _noDialog = false)
	{
		Pay(new List<Item> { _item }, _tag, _onOk, _onDeny, viewAnchor, _noDialog);
	}

	public static void Pay(ItemCraftData _recipe, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null, bool _noDialog = false)
	{
		Pay(_recipe != null ? _recipe.Components : null, _tag, _onOk, _onDeny, viewAnchor, _noDialog);
	}

	public static void Pay(IList<QuestTask> _tasks, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null, bool _noDialog = false)
	{
		var items = new List<Item>(_tasks.Count);
		foreach (QuestTask task in _tasks)
		{
			items.Add(new Item(task.itemID, task.itemCount));
		}
		Pay(items, _tag, _onOk, _onDeny, viewAnchor, _noDialog);
	}

	/// <summary>
	/// Takes the items and calls _onOk. When some are missing, the need-resources window offers the
	/// shortage for gems (with _noDialog the offer is taken at once): accepting takes what the
	/// player has plus the gems and calls _onOk; declining calls _onDeny.
	/// </summary>
	public static void Pay(IList<Item> _items, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null, bool _noDialog = false)
	{
		if (_items == null || Items.RemoveItems(_items, viewAnchor, _tag))
		{
			if (_onOk != null) _onOk();
			return;
		}

		List<Item> shortage = Items.NotEnought(_items);
		// Gems cannot be bought with gems.
		if (shortage != null && shortage.Exists(i => i.id == HardId))
		{
			Deny(_onDeny);
			return;
		}
		int price = GetHardPrice(shortage);

		EventHandler accept = () =>
		{
			if (PayWithShortage(_items, price, _tag, viewAnchor))
			{
				if (_onOk != null) _onOk();
			}
			else
			{
				Deny(_onDeny);
			}
		};

		if (_noDialog)
		{
			accept();
			return;
		}

		var window = GUIManager.Instanse.GetWindow<UINeedResourcesInterface>();
		window.Open();
		window.Set(shortage, price, () =>
		{
			window.Close();
			accept();
		}, _onDeny);
	}

	/// <summary>
	/// Takes what the player has of the items plus _price gems for the rest, all or nothing.
	/// </summary>
	private static bool PayWithShortage(IList<Item> _items, int _price, StatisticTag _tag, GameObject _viewAnchor)
	{
		int hardId = HardId;
		int gems = _price;
		var spend = new List<Item>(_items.Count + 1);
		foreach (Item item in _items)
		{
			if (item.id == hardId)
			{
				gems += (int)item.Count;
				continue;
			}
			int have = Mathf.Min(Items.ItemCount(item.id), (int)item.Count);
			if (have > 0)
			{
				spend.Add(new Item(item.id, have));
			}
		}
		if (Items.ItemCount(hardId) < gems)
		{
			return false;
		}
		spend.Add(new Item(hardId, gems));
		return Items.RemoveItems(spend, _viewAnchor, _tag);
	}

	#endregion

	#region Purchase

	/// <summary>
	/// Buys exactly the item with gems and adds it to the inventory.
	/// </summary>
	public static void PurchaseExact(Item _item, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null)
	{
		Purchase(new List<Item> { _item }, _tag, _onOk, _onDeny, viewAnchor);
	}

	/// <summary>
	/// Buys with gems the part of the items the player lacks.
	/// </summary>
	public static void PurchaseShortage(IList<Item> _items, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null)
	{
		List<Item> shortage = Items.NotEnought(_items);
		if (shortage == null)
		{
			if (_onOk != null) _onOk();
			return;
		}
		Purchase(shortage, _tag, _onOk, _onDeny, viewAnchor);
	}

	public static void PurchaseShortage(Item _item, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny = null, GameObject viewAnchor = null)
	{
		PurchaseShortage(new List<Item> { _item }, _tag, _onOk, _onDeny, viewAnchor);
	}

	/// <summary>
	/// PurchaseShortage of one item; without enough gems the bank opens.
	/// </summary>
	public static void FastPurchaseShortage(Item _item, StatisticTag _tag, EventHandler _onOk, GameObject viewAnchor = null)
	{
		PurchaseShortage(new List<Item> { _item }, _tag, _onOk, null, viewAnchor);
	}

	private static void Purchase(IList<Item> _items, StatisticTag _tag, EventHandler _onOk, EventHandler _onDeny, GameObject _viewAnchor)
	{
		int price = GetHardPrice(_items);
		if (!Items.CanRemoveItem(HardId, price))
		{
			Deny(_onDeny);
			return;
		}
		// A full storage shows its extend window and buys nothing.
		if (!Items.CanAddItems(_items, ProcessMethod.Reject, true))
		{
			return;
		}
		Items.RemoveItem(HardId, price, _viewAnchor, _tag);
		Items.AddItems(_items, _viewAnchor, _tag);
		if (_onOk != null) _onOk();
	}

	#endregion

	private static void Deny(EventHandler _onDeny)
	{
		if (_onDeny != null)
		{
			_onDeny();
		}
		else
		{
			UIBank.ShowGem();
		}
	}
}
