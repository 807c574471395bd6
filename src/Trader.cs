/*
 * Runs a trader that offers a generated list of items to buy and takes the player's items in
 * exchange for a pending currency Reward. Selling fills Reward and sends the TargetObject vehicle
 * away. NextAvailable then moves forward by the WaitTime formula, and a coroutine polls each
 * second until that moment passes, then summons the vehicle or raises OnAvailable. State persists
 * through PlayerData under SaveKey, and every instance registers itself in the static Traders
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class Trader : MonoBehaviour
{
	public static readonly List<Trader> Traders = new List<Trader>();

	/// <summary>
	/// A sale entry with an IsBought flag, which round-trips under the "b" key.
	/// </summary>
	public class ItemFlagged : Item
	{
		public bool IsBought;

		public ItemFlagged(int id, int pCount) : base(id, pCount)
		{
		}

		public ItemFlagged(Item _item) : base(_item)
		{
		}

		public ItemFlagged(ItemData _data, int _count) : base(_data, _count)
		{
		}

		public ItemFlagged(JsonObject jData) : base(jData)
		{
			IsBought = jData.Get<bool>("b");
		}

		public override JsonObject Serialize()
		{
			JsonObject result = base.Serialize();

			result["b"] = IsBought;

			return result;
		}
	}

	public enum Result
	{
		Success = 0,
		NotInTheList = 1,
		NotEnoughSpace = 2,
		NotEnoughMoney = 3,
	}

	/// <summary>
	///  Товары, которые будут включены в список при первой генерации
	/// </summary>
	[Tooltip("Товары, которые будут включены в список при первой генерации")]
	public Item[] FirstGenerationItems;

	/// <summary>
	///  Ключ для сохранения торговца. Если не указать, то торговец будет сбрасываться при каждой загрузке.
	/// </summary>
	[Tooltip("Ключ для сохранения торговца. Если не указать, то торговец будет сбрасываться при каждой загрузке.")]
	public string SaveKey = "trd";

	/// <summary>
	/// Количество предметов, привозимых торговцем.
	/// </summary>
	[Tooltip("Количество предметов, привозимых торговцем.")]
	public int SellItems = 4;

	/// <summary>
	/// Максимальное количество предметов, которые можно продать торговцу.
	/// </summary>
	[Tooltip("Максимальное количество предметов, которые можно продать торговцу.")]
	public int MaxBuyItems = 4;

	protected List<ItemFlagged> items;

	/// <summary>
	/// Уровень, с которого будет доступен торговец
	/// </summary>
	[Tooltip("Уровень, с которого будет доступен торговец")]
	public int Level = 1;

	public List<ItemFlagged> Items
	{
		get
		{
			return items ?? (items = new List<ItemFlagged>(SellItems));
		}
	}

	/// <summary>
	/// Buying from the trader costs basicPrice × buyKoef per unit, and selling to it pays
	/// basicPrice × sellKoef per unit.
	/// </summary>
	[SerializeField]
	float buyKoef = 1.1f, sellKoef = 0.9f;

	/// <summary>
	/// Время обновления товаров в лодке
	/// </summary>
	[Tooltip("Время обновления товаров в лодке")]
	public int[] RestockHours;

	[Tooltip("Формула для нахождения времени прибытия торговца после продажи. p - общая выручка с продажи товаров, l - уровень игрока")]
	public Expression WaitTime = new Expression("round(p / (1 + 0.1 * l)) * 30");

	[SerializeField]
	Tuzeme TargetObject;

	/// <summary>
	/// Currency owed for sold items. Entries leave through GetReward, or are replaced on load.
	/// </summary>
	public readonly List<Item> Reward = new List<Item>();

	/// <summary>
	/// Lets StartTimer avoid starting a second Timer, and lets SpeedUp or OnDeserialize stop the
	/// running one.
	/// </summary>
	Coroutine routine;

	public DateTime NextAvailable = DateTime.Now;

	public event Action OnAvailable;

	public static Trader Current
	{
		get
		{
			return Traders.First(null);
		}
	}

	public bool IsAvailable
	{
		get
		{
			return NextAvailable <= DateTime.Now && (TargetObject == null || TargetObject.available);
		}
	}

	public int GetMaxBuyCount(ItemData _item)
	{
		if (_item == null)
		{
			return 0;
		}
		switch (_item.category)
		{
			case ItemCategory.None:
			case ItemCategory.Currency:
				return 0;
			case ItemCategory.Resource:
				return 5;
			case ItemCategory.Cards:
				return 1;

		}
		return 3;
	}

	/// <summary>
	/// Returns how many units the trader stocks, or 0 to exclude the item. Plantable or Feed-tagged
	/// items come in fours. Other items gain one unit per three levels the player is above the
	/// item's level, capped at 5: player level 10 with item level 4 gives 1 + 6/3 = 3.
	/// </summary>
	protected int GetSellCount(ItemData _item)
	{
		if (_item == null || !_item.CanBeProduced(Player.Current))
		{
			return 0;
		}
		switch (_item.category)
		{
			case ItemCategory.None:
			case ItemCategory.Currency:
			case ItemCategory.Tool:
			case ItemCategory.Clicker:
				return 0;

			case ItemCategory.Cards:
				return 1;
		}
		if (_item.plantable || _item.GotTag("Feed"))
		{
			return 4;
		}
		return Mathf.Min(5, 1 + (Player.Current.level - _item.Level) / 3);
	}

	public bool CanDepart(IList<Item> _items)
	{
		foreach (var item in _items)
		{
			if (item.Category != ItemCategory.Currency)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Mathf.Max keeps the stack price at least 1 and at least Count. For example, basicPrice 10,
	/// buyKoef 1.1 and Count 3 give 33, while basicPrice 0 with Count 3 gives 3.
	/// </summary>
	public Item GetBuyPrice(Item _item)
	{
		return new Item(ItemDatabase.instance.basicCurrencyId, Mathf.Max(1, Mathf.RoundToInt(_item.Data.basicPrice * buyKoef * (int)_item.Count), (int)_item.Count));
	}

	public Item GetSellPrice(Item _item)
	{
		return new Item(ItemDatabase.instance.basicCurrencyId, Mathf.Max(1, Mathf.RoundToInt(_item.Data.basicPrice * sellKoef * (int)_item.Count), (int)_item.Count));
	}

	/// <summary>
	/// Without a vehicle the trader is available again at once. With one, it departs only if it is
	/// currently available; otherwise the new rewards just join Reward.
	/// </summary>
	void SendVehicle()
	{
		if (TargetObject == null)
		{
			NextAvailable = DateTime.Now;
			return;
		}
		if (IsAvailable)
		{
			NextAvailable = DateTime.Now.AddSeconds(GetWaitTimeForReward());

			TargetObject.SendTrain();
			StartTimer();
		}
	}

	public int GetWaitTime(IList<Item> _items)
	{
		Item[] arr = new Item[_items.Count];
		for (int i = _items.Count - 1; i >= 0; i--)
		{
			arr[i] = GetSellPrice(_items[i]);
		}
		return GetWaitTimeForReward(arr);
	}

	int GetWaitTimeForReward()
	{
		return GetWaitTimeForReward(Reward);
	}

	/// <summary>
	/// p is the sum of basicPrice × Count over the rewards, and l is the player level. The default
	/// formula with p = 200 at level 10 gives round(200 / 2) * 30 = 3000 seconds, and any result
	/// below 1 becomes 1.
	/// </summary>
	int GetWaitTimeForReward(IList<Item> _rewards)
	{
		int money = 0;
		foreach (var item in _rewards)
		{
			money += item.Data.basicPrice * (int)item.Count;
		}

		int result = (int)WaitTime.Evaluate(new Expression.Arg("p", money), new Expression.Arg("l", Player.Current.level));
		return Mathf.Max(1, result);
	}

	public bool IsPendingReward
	{
		get
		{
			return Reward.Count > 0;
		}
	}

	void StartTimer()
	{
		if (NextAvailable > DateTime.Now && routine == null)
		{
			routine = StartCoroutine(Timer());
		}
	}

	/// <summary>
	/// Rechecks NextAvailable every second, so a changed deadline is picked up. routine is cleared
	/// before the announcement so that a later StartTimer can run again.
	/// </summary>
	IEnumerator Timer()
	{
		var waiter = new WaitForSeconds(1f);
		while (NextAvailable > DateTime.Now)
		{
			yield return waiter;
		}
		routine = null;
		if (TargetObject != null)
		{
			TargetObject.SummonTrain();
		}
		else
		{
			OnAvailable.Execute();
		}
	}

	public Result CanBuy(ItemFlagged _item)
	{
		if (!Items.Contains(_item))
		{
			return Result.NotInTheList;
		}

		Item price = GetBuyPrice(_item);

		if (!Player.Current.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
		{
			return Result.NotEnoughSpace;
		}

		if (!Player.Current.Items.CanRemoveItem(price))
		{
			return Result.NotEnoughMoney;
		}

		return Result.Success;
	}

	/// <summary>
	/// Unless forced, missing money opens Payment.Pay, whose success callback repeats the purchase
	/// forced, and missing space opens the storage window; both cases return false. A forced buy
	/// skips the checks, adds the item with ProcessMethod.Force and then takes the price. The item
	/// stays in Items, flagged as bought.
	/// </summary>
	public bool Buy(ItemFlagged _item, bool _forced, GameObject _object)
	{
		var price = GetBuyPrice(_item);
		if (!_forced)
		{
			switch (CanBuy(_item))
			{
				case Result.NotEnoughMoney:
					Payment.Pay(price, StatisticTag.TraderBuy, () => { Buy(_item, true, _object); }, null, _object != null ? _object : gameObject);
					return false;
				case Result.NotEnoughSpace:
					UIExtendStorageInterface.Show(_item);
					return false;
				case Result.NotInTheList:
					return false;
			}
		}

		Player.Current.Items.AddItem(_item, _object != null ? _object : gameObject, StatisticTag.TraderBuy, ProcessMethod.Force, DisplayType.Normal);
		Player.Current.Items.RemoveItem(price, (int)price.Count, _object != null ? _object : gameObject, StatisticTag.TraderBuy);

		_item.IsBought = true;

		return true;
	}

	public bool CanSell(Item _item)
	{
		return Player.Current.Items.CanRemoveItem(_item);
	}

	/// <summary>
	/// An empty list is never sellable; otherwise every entry of the deduplicated list must pass
	/// CanSell.
	/// </summary>
	public bool CanSell(IList<Item> _item)
	{
		if (_item.Count == 0)
		{
			return false;
		}
		var list = PlayerItems.AddItemsToListWithoutDuplicates(_item);
		foreach (var item in list)
		{
			if (!CanSell(item))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// An unforced sale that includes a last seed shows UILastSeed, whose confirm callback calls
	/// Sell again forced. Each sold item adds its sell price to Reward before the vehicle leaves.
	/// </summary>
	public bool Sell(IList<Item> _items, bool _forced = false)
	{
		if (!_forced)
		{
			if (!CanSell(_items))
			{
				return false;
			}

			List<Item> wrong = new List<Item>(_items.Count);

			foreach (var item in _items)
			{
				if (EntityFarm.IsLastSeed(item))
					wrong.Add(item);
			}

			if (wrong.Count > 0)
			{
				UILastSeed.Show(() => { this.Sell(_items, true); }, null, wrong);
				return false;
			}
		}

		foreach (var item in _items)
		{
			var price = GetSellPrice(item);
			Player.Current.Items.RemoveItem(item, gameObject, StatisticTag.TraderSell);
			Reward.Add(price);
		}
		SendVehicle();
		return true;
	}

	/// <summary>
	/// The entry leaves Reward only after the inventory accepts it with ProcessMethod.Reject, so a
	/// full inventory keeps it pending.
	/// </summary>
	public bool GetReward(Item _item)
	{
		if (!Player.Current.Items.AddItem(_item, gameObject, StatisticTag.TraderReward, ProcessMethod.Reject, DisplayType.Normal))
		{
			return false;
		}
		else
		{
			Reward.Remove(_item);
			return true;
		}
	}

	/// <summary>
	/// Moves NextAvailable to now. The return is announced only if a Timer was running, through
	/// SummonTrain with true or through OnAvailable.
	/// </summary>
	public void SpeedUp()
	{
		if (NextAvailable < DateTime.Now)
		{
			return;
		}
		NextAvailable = DateTime.Now;
		if (routine != null)
		{
			StopCoroutine(routine);
			routine = null;

			if (TargetObject != null)
			{
				TargetObject.SummonTrain(null, true);
			}
			else
			{
				OnAvailable.Execute();
			}
		}
	}

	/// <summary>
	/// Rebuilds the offer, capped at SellItems by AddItem. It adds FirstGenerationItems only if the
	/// list was empty, a random resource with 50% chance, and up to three unowned plantable seeds
	/// unlocked at the player's level, each taken with 80% chance at count 4. It then fills the
	/// list with distinct random items that have a positive GetSellCount.
	/// </summary>
	public void GenerateItems()
	{
		var firstGeneration = Items.Count == 0;
		Items.Clear();

		if (firstGeneration)
		{
			foreach (var item in FirstGenerationItems)
			{
				AddItem(new ItemFlagged(item));
			}
		}

		if (UnityEngine.Random.value <= 0.5f)
		{
			AddItem(
				new ItemFlagged(
				    ItemDatabase.instance.getByCategory(ItemCategory.Resource).GetRandom() as ItemData
	            , 1));
		}

		var favourites = new List<ItemData>(8);

		foreach (var item in ItemDatabase.instance.getByCategory(ItemCategory.Seed))
		{
			if (((ItemData)item).plantable && ((ItemData)item).Level <= Player.Current.level)
			{
				favourites.Add((ItemData)item);
			}
		}

		int counts = 3;
		foreach (var item in favourites)
		{
			if (Player.Current.Items.ItemCount(item.id) == 0 && UnityEngine.Random.value <= 0.8f)
			{
				if (AddItem(new ItemFlagged(item, 4)))
				{
					// Stops after the third seed added, or at the first seed rejected because the
					// list is full.
					if (--counts > 0)
					{
						continue;
					}
				}
				break;
			}
		}

		List<Item> possible = new List<Item>(ItemDatabase.instance.entries.Count);

		foreach (ItemData item in ItemDatabase.instance.entries)
		{
			int count = GetSellCount(item);
			if (count > 0)
			{
				possible.Add(new Item(item, count));
			}
		}

		while (Items.Count < SellItems)
		{
			var random = possible.GetRandom();
			if (random == null)
			{
				break;
			}
			possible.Remove(random);
			if (!AddItem(new ItemFlagged(random)))
			{
				break;
			}
		}
	}

	bool AddItem(ItemFlagged _item)
	{
		if (Items.Count >= SellItems)
		{
			return false;
		}
		Items.Add(_item);
		return true;
	}

	/// <summary>
	/// Returns null, saving nothing, for other players or below the unlock level. A restock hour
	/// reached now regenerates the items before they are written.
	/// </summary>
	JsonObject OnSerialize(Player _player)
	{
		if (!_player.IsCurrent() || _player.level < Level)
		{
			return null;
		}

		JsonObject result = new JsonObject();

		if (NextAvailable > DateTime.Now)
		{
			result["t"] = NextAvailable.ToBinary();
		}

		foreach (var hour in RestockHours)
		{
			if (_player.IsTimeReachedNow(hour))
			{
				GenerateItems();
				break;
			}
		}
		if (items != null && items.Count > 0)
		{
			JsonArray arr = new JsonArray(items.Count);
			foreach (var item in items)
			{
				arr.Add(item.Serialize());
			}
			result["g"] = arr;
		}

		if (Reward.Count > 0)
		{
			JsonArray arr = new JsonArray(Reward.Count);
			foreach (var item in Reward)
			{
				arr.Add(item.Serialize());
			}
			result["r"] = arr;
		}

		return result;
	}

	/// <summary>
	/// Below the unlock level, only NextAvailable is restored. A restock hour passed offline, or
	/// missing saved data, regenerates the items; otherwise the saved "g" list replaces them.
	/// TryCall then decides whether to start a new timer.
	/// </summary>
	void OnDeserialize(Player _player, JsonObject _jsonObject)
	{
		if (!_player.IsCurrent())
		{
			return;
		}
		if (routine != null)
		{
			StopCoroutine(routine);
			routine = null;
		}
		NextAvailable = _jsonObject != null && _jsonObject.ContainsKey("t") ? DateTime.FromBinary(_jsonObject.Get<long>("t")) : DateTime.Now;

		if (_player.level < Level)
			return;

		bool restock = false;
		foreach (var hour in RestockHours)
		{
			if (_player.IsTimeReachedOffline(hour))
			{
				restock = true;
				break;
			}
		}

		if (!restock && _jsonObject != null)
		{
			Items.Clear();
			var arr = _jsonObject.Get<JsonArray>("g");
			if (arr != null)
			{
				foreach (JsonObject item in arr)
				{
					Items.Add(new ItemFlagged(item));
				}
			}
		}
		else
		{
			GenerateItems();
		}

		Reward.Clear();
		var pending = _jsonObject.Get<JsonArray>("r");
		if (pending != null)
		{
			foreach (JsonObject item in pending)
			{
				Reward.Add(new Item(item));
			}
		}

		TryCall();
    }

    /// <summary>
    /// Below the unlock level, a vehicle that is available is sent away. Otherwise a future
    /// NextAvailable starts the timer. An elapsed one makes sure there is stock, then summons the
    /// vehicle if it is not available, or else raises OnAvailable.
    /// </summary>
    void TryCall()
	{
		if (Player.Current.level < Level)
		{
			if (TargetObject != null && TargetObject.available)
			{
				TargetObject.SendTrain();
			}
			return;
		}

		if (NextAvailable > DateTime.Now)
		{
			StartTimer();
		}
		else
		{
			if (items == null || items.Count == 0)
			{
				GenerateItems();
			}
			
			if (TargetObject != null && !TargetObject.available)
			{
				TargetObject.SummonTrain();
			}
			else
			{
				OnAvailable.Execute();
			}
		}
	}

	void OnReturn()
	{
		OnAvailable.Execute();
	}

	void Awake()
	{
		Traders.Add(this);
		if (!string.IsNullOrEmpty(SaveKey))
		{
			PlayerData.SerializationSubscribe<JsonObject>(SaveKey, OnSerialize, OnDeserialize);
		}

		if (TargetObject != null)
		{
			TargetObject.onReturn += OnReturn;
		}

		// Runs once on reaching exactly the unlock level; the handler is removed on destroy.
		Player.OnLevelUp += OnPlayerLevelUp;
	}

	/// <summary>
	/// Generating first gives the newly unlocked trader a fresh offer before TryCall runs.
	/// </summary>
	void OnPlayerLevelUp(Player _player)
	{
		if (_player.level == Level)
		{
			GenerateItems();
			TryCall();
		}
	}

	void OnDestroy()
	{
		Traders.Remove(this);
		Player.OnLevelUp -= OnPlayerLevelUp;
		if (!string.IsNullOrEmpty(SaveKey))
		{
			PlayerData.SerializationUnsubscribe(SaveKey);
		}
		if (TargetObject != null)
		{
			TargetObject.onReturn -= OnReturn;
		} 
	}
}
