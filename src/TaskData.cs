using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

/// <summary>
/// An order generator. Its Category picks the formulas in TaskDatabase.Settings; RequestList holds
/// the goods it may ask for, RewardList the goods it may give besides the currency rewards.
/// Premade quests are offered before generated ones unless skipPremades is set.
/// </summary>
[System.Serializable]
public class TaskData : DatabaseEntry {
	[SerializeField]
	QuestType category;
	public ItemList RequestList = new ItemList();
	public ItemList RewardList = new ItemList();
	public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();
	public bool skipPremades;
	[Tooltip("Сколько заказов создается за раз (рейс лодки)")]
	public int MultiCount = 3;

	/// <summary>
	/// Goods with their weight in a random pick.
	/// </summary>
	[Serializable]
	public class ItemList {
		[Serializable]
		public class Entry {
			[Id(typeof(ItemDatabase))]
			public int id;
			public float Weight = 1f;
		}

		public List<Entry> Items = new List<Entry>();

		/// <summary>
		/// The goods of the list that the catalogue knows.
		/// </summary>
		public List<ItemData> GetItems() {
			var result = new List<ItemData>(Items.Count);
			foreach (var entry in Items) {
				var data = ItemDatabase.instance[entry.id];
				if (data != null) result.Add(data);
			}
			return result;
		}
	}

	#region Properties

	public QuestType Category {
		get{
			return category;
		}
		set{
			if( category == value ) return;
			SettingsFree();
			category = value;
			SetChanged();
		}
	}

	/// <summary>
	/// The formulas of this generator's category, or null.
	/// </summary>
	public TaskDatabase.CategorySettings Settings {
		get { return TaskDatabase.instance.Settings.Find(s => s.Category == category); }
	}
	#endregion

	#region Generation

	/// <summary>
	/// A new order: TaskPositionsMax goods from RequestList, picked by weight among those the
	/// player can produce, with counts from TaskItemCount; the CurrencyRewards summed over its
	/// tasks; and, with ItemDropProbability, goods from RewardList.
	/// </summary>
	public QuestInfo Generate() {
		return Generate(null);
	}

	/// <summary>
	/// A new order asking for _item only; null picks the goods as Generate() does.
	/// </summary>
	public QuestInfo Generate(ItemData _item) {
		var quest = new QuestInfo { type = Category, OwnerID = id, state = QuestState.Active };
		var settings = Settings;
		if (settings == null) {
			Debug.LogError("TaskDatabase has no settings for " + Category + ". Can't generate a quest for " + name);
			return quest;
		}

		Player player = Player.Current;
		int level = player != null ? player.level : 1;
		var L = Expression.Arg.Make("L", level);
		var R = Expression.Arg.Make("R", UnityEngine.Random.value);

		float orderPrice = settings.TaskPrice.Evaluate(L, R);
		float orderSize = settings.TaskSize.Evaluate(L, R);

		List<ItemData> goods;
		if (_item != null) {
			goods = new List<ItemData> { _item };
		} else {
			int positions = Mathf.Max(1, settings.TaskPositionsMax.EvaluateToInt(L, R));
			goods = Pick(RequestList, positions, settings.TaskWeightFormula, player, true);
			if (goods.Count == 0) Debug.LogWarning("No goods to ask for in " + name);
		}

		float totalPrice = 0f;
		foreach (var data in goods) {
			var P = Expression.Arg.Make("P", data.basicPrice);
			var S = Expression.Arg.Make("S", orderSize / goods.Count);
			var E = Expression.Arg.Make("E", data.expOnUse);
			var l = Expression.Arg.Make("l", data.Level);
			if (!string.IsNullOrEmpty(settings.TaskPositionPrice.Formula))
				P = Expression.Arg.Make("P", settings.TaskPositionPrice.Evaluate(P, S, L, R, E, l));
			int count = ToCount(settings.TaskItemCount.Evaluate(P,
				Expression.Arg.Make("PF", orderPrice), S, Expression.Arg.Make("SF", orderSize),
				L, R, Expression.Arg.Make("r", UnityEngine.Random.value), E, l));
			quest.tasks.Add(new QuestTask(data, count));
			totalPrice += P.Value * count;
		}

		foreach (var currency in settings.CurrencyRewards) {
			if (currency.Type == null) continue;
			float amount = 0;
			foreach (var task in quest.tasks) {
				var data = task.Data;
				amount += currency.PriceFormula.Evaluate(
					Expression.Arg.Make("P", data.basicPrice),
					Expression.Arg.Make("E", data.expOnUse),
					Expression.Arg.Make("C", task.itemCount),
					Expression.Arg.Make("l", data.Level),
					L);
			}
			int total = Mathf.RoundToInt(amount);
			if (total > 0)
				quest.rewards.Add(new QuestReward(currency.Type, total) { visibility = currency.Visibility });
		}

		float dropChance = settings.ItemDropProbability.Evaluate(L, R,
			Expression.Arg.Make("P", totalPrice), Expression.Arg.Make("PF", orderPrice));
		if (RewardList.Items.Count > 0 && UnityEngine.Random.value < dropChance) {
			float rewardSize = settings.RewardSize.Evaluate(L, R);
			int positions = Mathf.Max(1, settings.RewardPositionsMax.EvaluateToInt(L, R));
			var rewards = Pick(RewardList, positions, settings.RewardWeightFormula, player, false);
			foreach (var data in rewards) {
				var P = Expression.Arg.Make("P", data.basicPrice);
				var S = Expression.Arg.Make("S", rewardSize / rewards.Count);
				var E = Expression.Arg.Make("E", data.expOnUse);
				var l = Expression.Arg.Make("l", data.Level);
				if (!string.IsNullOrEmpty(settings.RewardPositionPrice.Formula))
					P = Expression.Arg.Make("P", settings.RewardPositionPrice.Evaluate(P, S, L, R, E, l));
				int count = ToCount(settings.RewardItemCount.Evaluate(P,
					Expression.Arg.Make("PF", orderPrice), S, Expression.Arg.Make("SF", rewardSize), L, R, E, l));
				quest.rewards.Add(new QuestReward(data, count));
			}
		}

		return quest;
	}

	/// <summary>
	/// MultiCount new orders at once, as one boat trip carries.
	/// </summary>
	public List<QuestInfo> GenerateMulti() {
		var result = new List<QuestInfo>(MultiCount);
		for (int i = 0; i < MultiCount; i++)
			result.Add(Generate());
		return result;
	}

	/// <summary>
	/// Up to _count different goods of the list, picked at random by weight (the list's weight, or
	/// _weight evaluated with it). Requests take only goods the player can produce; rewards, goods
	/// of the player's level or lower.
	/// </summary>
	List<ItemData> Pick(ItemList _list, int _count, Expression _weight, Player _player, bool _request) {
		int level = _player != null ? _player.level : 1;
		var candidates = new List<ItemData>();
		var weights = new List<float>();
		foreach (var entry in _list.Items) {
			var data = ItemDatabase.instance[entry.id];
			if (data == null || candidates.Contains(data)) continue;
			bool available = _player != null && _request ? data.CanBeProduced(_player) : data.Level <= level;
			if (!available) continue;
			float w = entry.Weight;
			if (!string.IsNullOrEmpty(_weight.Formula))
				w = _weight.Evaluate(
					Expression.Arg.Make("W", entry.Weight),
					Expression.Arg.Make("l", data.Level),
					Expression.Arg.Make("L", level),
					Expression.Arg.Make("C", _player != null ? _player.Items.ItemCount(data.id) : 0),
					Expression.Arg.Make("A", _player != null ? _player.Items.GetItemRequested(data.id) : 0));
			if (w <= 0) continue;
			candidates.Add(data);
			weights.Add(w);
		}

		var result = new List<ItemData>(_count);
		while (result.Count < _count && candidates.Count > 0) {
			float sum = 0f;
			foreach (var w in weights) sum += w;
			float roll = UnityEngine.Random.value * sum;
			int i = 0;
			while (i < candidates.Count - 1 && roll >= weights[i]) {
				roll -= weights[i];
				i++;
			}
			result.Add(candidates[i]);
			candidates.RemoveAt(i);
			weights.RemoveAt(i);
		}
		return result;
	}

	/// <summary>
	/// A formula's count rounded, at least 1 (also when the formula gives no number).
	/// </summary>
	static int ToCount(double _value) {
		if (double.IsNaN(_value) || double.IsInfinity(_value)) return 1;
		return Mathf.Max(1, (int)Math.Round(_value));
	}
	#endregion

	public override List<ScriptableObject> ComponentList(){
		return null;
	}
	public override DatabaseEntry Duplicate( int _id ){
		var clone = (TaskData) base.Duplicate( _id );
		clone.Category = Category;
		return clone;
	}

	public override string GetCategoryKey(){
		return Category.ToString();
	}

	public override byte GetCategoryID(){
		return (byte)category;
	}

	public override void SetCategory( byte _categoryID ){
		Category = (QuestType)_categoryID;
	}
}
