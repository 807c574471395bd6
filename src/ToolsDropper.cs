/*
 * Configures and rolls random item drops for four game events: garbage collection, animal
 * collection, harvests and clicker clicks. It also precomputes, for each item, which keys can drop
 * it and with what probability. DropSetting holds one weighted item list plus a percent chance.
 * DropSettings holds a default setting and one setting per key, decides each roll through the
 * default's DropMode, and turns the same rules into probabilities. ToolsDropper owns one
 * DropSettings per event; in the editor it rebuilds their keys from the databases and caches
 * per-item results, and in play mode it hooks game events once and gives rolled items to the
 * current player.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

//расчет врапции дропа
[Serializable]
public class DropSetting {
	/// <summary>
	/// Only the default setting's Mode is read; DropSettings ignores the mode stored on per-key
	/// settings.
	/// </summary>
	public enum DropMode {
		Override = 0,	//Override: Уникальные списки предметов будут замещать собой общий список.
		Merge = 1,		//Merge: Списки будут совмещены.
		DropBoth = 2	//DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.
	}

	[Serializable]
	public class ItemDropSetting {
		public Item Items;
		[HideInInspector, SerializeField] private ItemData Item;
		[NonSerialized] 
		public int		ChanceSum;
		public byte		Chance = 1;
	}

	/// <summary>
	/// Percent chance that a roll drops anything; Init replaces it with the default's chance unless
	/// CustomChance is set.
	/// </summary>
	[Range(0, 100)]
	public byte		 Chance;
	public ItemDropSetting[] Items;
	public bool CustomChance;
	[Tooltip("Override: Уникальные списки предметов будут замещать собой общий список." +
	         "Merge: Списки будут совмещены." +
	         "DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.")]
	public DropMode Mode;
	[SerializeField]private string name;
	/// <summary>
	/// Falls back to Key when no display name is set; DropSettings.Init sets it to null to get that
	/// fallback.
	/// </summary>
	public string Name {
		get {
			if(string.IsNullOrEmpty(name))
				return Key;

			return name;
		}
		set { name = value; }
	}

	public bool UseDefaults = true;
	
	public string Key = string.Empty;

	/// <summary>
	/// -1 marks the sum as not computed yet, so the getter totals the weights lazily; Init rebuilds
	/// it explicitly.
	/// </summary>
	private int chanceSum = -1;

	public int ChanceSum {
		get {
			if(chanceSum >= 0)
				return chanceSum;
			
			chanceSum = 0;
			for(int i = 0; i < Items.Length; i++) {
				chanceSum += Items[i].Chance;
			}
			return chanceSum;
		}
		private set {
			chanceSum = value;
		}
	}

	public DropSetting() {
		Chance = 100;
		Items = new ItemDropSetting[0];
	}

	public DropSetting(string _key) : this() {
		Key = _key;
	}

	/// <summary>
	/// Must run before GetRandomItem or CalculateChance, since both read the per-item cumulative
	/// sums. Example: weights 1, 3, 2 give cumulative sums 1, 4, 6 and a ChanceSum of 6.
	/// </summary>
	public void Init(byte _defaultChance) {
		if(!CustomChance)
			Chance = _defaultChance;
		ChanceSum = 0;
		for(int i = 0; i < Items.Length; i++) {
			ChanceSum += Items[i].Chance;
			Items[i].ChanceSum = ChanceSum;
		}
	}

	public Item GetRandomItem() {
		// Integer Random.Range excludes the upper bound, so rand lies in 0..ChanceSum. With
		// cumulative sums 1 and 4, a rand of 0 or 1 selects the first item and 2 to 4 selects the
		// second. An empty list returns null.
		var rand = Random.Range(0, ChanceSum + 1);
		for(int i = 0; i < Items.Length; i++) {
			if(Items[i].ChanceSum >= rand) {
				return Items[i].Items;
			}
		}
		return null;
	}
	
	public Item[] GetAllItems() {
		var res = new Item[Items.Length];
		for(int i = 0; i < Items.Length; i++) {
			res[i] = Items[i].Items;
		}
		return res;
	}
    
	public bool Contains(ItemData _item) {
		foreach(ItemDropSetting item in Items) {
			if(item.Items.Data == _item)
				return true;
		}
		return false;
	}
}

//Класс хранения настроек дропа
[Serializable]
public class DropSettings : ISerializationCallbackReceiver {
	public DropSetting	   DropChanceDefault = new DropSetting();
	public List<DropSetting> DropChance		   = new List<DropSetting>();

	/// <summary>
	/// Key lookup built on first use from DropChance. Dictionary.Add throws if two settings share a
	/// key, and the dictionary is only built while it is null.
	/// </summary>
	private Dictionary<string, DropSetting> _elems;

	private Dictionary<string, DropSetting> elems {
		get {
			if(_elems == null) {
				_elems = new Dictionary<string, DropSetting>(DropChance.Count);
				foreach(DropSetting info in DropChance) {
					_elems.Add(info.Key, info);
				}
			}
			return _elems;
		}
	}

	/// <summary>
	/// Makes one drop roll for a key's setting and returns one or two items, or null when nothing
	/// drops. The setting's own chance is used only with CustomChance, otherwise the default's. A
	/// percent check passes when Random.value * 100 is at most that chance, so a chance of 30
	/// passes for values up to 0.3.
	/// </summary>
	[CanBeNull]
	public Item[] GetItem(DropSetting _info) {
		var chance = _info.CustomChance ? _info.Chance : DropChanceDefault.Chance;
		switch(DropChanceDefault.Mode) {
			// Override: one roll against the chance, then one pick from either the default list or
			// the key's own list.
			case DropSetting.DropMode.Override:
				if(Random.value * 100 > chance)
					return null;

				return new Item[] {_info.UseDefaults ? DropChanceDefault.GetRandomItem() : _info.GetRandomItem()};
			// DropBoth: the default list is rolled against the default chance, and the key's own
			// list, if used, is rolled separately, so both may drop.
			case DropSetting.DropMode.DropBoth: {
				var item1 = Random.value * 100 <= DropChanceDefault.Chance ? DropChanceDefault.GetRandomItem() : null;
				var item2 = !_info.UseDefaults && Random.value * 100 <= chance ? _info.GetRandomItem() : null;
				if(item1 != null && item2 != null) return new[] { item1, item2 };
				if(item1 != null) return new[] { item1 };
				if(item2 != null) return new[] { item2 };
				return null;
			}
			// Merge picks a list in proportion to its weight. Example: a default sum of 6 and an
			// own sum of 2 give rand 0..7. Values below 6 (six of eight) use the default list and
			// the default chance; the rest use the key's list and the key's chance.
			case DropSetting.DropMode.Merge: {
				if(!_info.UseDefaults) {
					var rand = Random.Range(0, DropChanceDefault.ChanceSum + _info.ChanceSum);
					if(rand < DropChanceDefault.ChanceSum) {
						return Random.value * 100 <= DropChanceDefault.Chance ? new[] { DropChanceDefault.GetRandomItem() } : null;
					}
					return Random.value * 100 <= chance ? new[] { _info.GetRandomItem() } : null;
				}
				
				if(Random.value * 100 > chance)
					return null;

				return new[] {DropChanceDefault.GetRandomItem()};
			}
		}
		return null;
	}

	/// <summary>
	/// Null when the key has no setting or the roll drops nothing.
	/// </summary>
	[CanBeNull]
	public Item[] GetItem(string _key) {
		DropSetting info;
		return elems.TryGetValue(_key, out info) ? GetItem(info) : null;
	}

	public Item[] GetAllItem(string _key) {
		DropSetting info;
		return elems.TryGetValue(_key, out info) ? GetAllItems(info) : null;
	}

	/// <summary>
	/// Lists every item the key could drop, ignoring chances; with UseDefaults it returns the
	/// default list instead of the key's.
	/// </summary>
	public Item[] GetAllItems(DropSetting _info) {
		return _info.UseDefaults ? DropChanceDefault.GetAllItems() : _info.GetAllItems();
	}

	/// <summary>
	/// Probability that one roll of _settings yields _item, using the percent chance of
	/// _settingsChance. The last entry's cumulative sum serves as the total weight, so Init must
	/// have run. Example: chance 50 with weights 1 and 3 gives a unit of 0.5/4 = 0.125, so the
	/// weight-3 item scores 0.375. Repeated entries of the item add up, and with a total weight of
	/// 0 each matching entry counts 1.
	/// </summary>
	private static float CalculateChance(DropSetting _settings, DropSetting _settingsChance, ItemData _item) {
		if(_settings.Items.Length == 0)
			return 0;
		float total = 0;
		float chanceSum = _settings.Items[_settings.Items.Length - 1].ChanceSum;
		float unit = chanceSum > 0 ? _settingsChance.Chance * 0.01f / chanceSum : 1;
		foreach(DropSetting.ItemDropSetting item in _settings.Items) {
			if(item.Items.Data != _item)
				continue;

			total += (chanceSum > 0 ? item.Chance : 1) * unit;
		}
		return total;
	}

	/// <summary>
	/// Turns one key's setting into the probability that a single roll under the default mode
	/// yields _item, following the same branches as GetItem; returns null when that probability is
	/// not positive.
	/// </summary>
	private static ToolsDropper.KeyInfo MakeInfo(DropSetting _set, DropSetting _setDefaults, ItemData _item) {
		float total = 0;
		var settings = _set.CustomChance ? _set : _setDefaults;
		switch(_setDefaults.Mode)
		{
			case DropSetting.DropMode.Override:
				total = CalculateChance(_set.UseDefaults ? _setDefaults : _set, settings, _item);
				break;
			case DropSetting.DropMode.DropBoth: {
				total = CalculateChance(_setDefaults, _setDefaults, _item);
				if(!_set.UseDefaults) {
					// The two lists roll independently, so their chances combine as 1 - (1 - a)(1
					// - b); for example, 0.2 and 0.5 give 0.6.
					total = 1 - (1 - total) * (1 - CalculateChance(_set, settings, _item));
				}
				break;
			}
			case DropSetting.DropMode.Merge: {
				if(_set.UseDefaults) {
					total = CalculateChance(_setDefaults, settings, _item);
				}
				else {
					// Each list's chance is scaled by its share of the combined weight, matching
					// how GetItem's Merge case chooses a list.
					float div = _setDefaults.ChanceSum + _set.ChanceSum;
					total = CalculateChance(_setDefaults, _setDefaults, _item) * _setDefaults.ChanceSum / div;
					total += CalculateChance(_set.UseDefaults ? _setDefaults : _set, settings, _item) * settings.ChanceSum / div;
				}
				break;
			}
		}
		if(total <= 0)
			return null;
		return new ToolsDropper.KeyInfo(_set.Key, total);
	}

	/// <summary>
	/// Collects one KeyInfo for each key that can drop the item; if a key appears twice, its
	/// chances are combined as independent rolls.
	/// </summary>
	public List<ToolsDropper.KeyInfo> GetAllKeys(ItemData _item) {
		var res = new List<ToolsDropper.KeyInfo>(DropChance.Count + 1);
		foreach(DropSetting set in DropChance) {
			var info = MakeInfo(set, DropChanceDefault, _item);
			if(info != null)
			{
				var idx = res.Find(t => t.Key == info.Key);
				if(idx == null)
				{
					res.Add(info);
				}
				else
				{
					idx.Chance = 1 - (1 - idx.Chance) * (1 - info.Chance);
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Syncs DropChance to _keys. An existing setting is kept once per occurrence of its key in
	/// _keys and others are removed. Missing keys get a new setting, the list is sorted into _keys
	/// order, and all cumulative sums and inherited chances are recomputed.
	/// </summary>
	public void Init(IList<string> _keys, IList<string> _displayNames = null) {
		var cur = new List<string>(_keys);
		
		for(int i = DropChance.Count - 1; i >= 0; i--) {
			if(!cur.Contains(DropChance[i].Key)) {
				DropChance.RemoveAt(i);
				continue;
			}
			cur.Remove(DropChance[i].Key);
		}

		foreach(string key in _keys) {
			var temp1 = key;
			if(DropChance.Find(_setting => _setting.Key == temp1) == null) {
				DropChance.Add(new DropSetting(key));
			}
		}
		// The comparator subtracts positions in _keys, which are all valid because every remaining
		// key is in _keys.
		DropChance.Sort((s1, s2) => _keys.IndexOf(s1.Key) - _keys.IndexOf(s2.Key));
		OnAfterDeserialize();

		// Names are assigned by position, relying on the sorted DropChance lining up with _keys.
		// On a count mismatch every name is cleared, so Name shows the key.
		if(_displayNames != null && _displayNames.Count == _keys.Count) {
			for(int i = 0; i < DropChance.Count; i++) {
				DropChance[i].Name = _displayNames[i];
			}
		}
		else {
			foreach(DropSetting set in DropChance) {
				set.Name = null;
			}
		}
	}

	public void OnBeforeSerialize() {
	}

	/// <summary>
	/// The default is initialized first, so its chance is settled before each key setting without
	/// CustomChance copies it.
	/// </summary>
	public void OnAfterDeserialize() {
		DropChanceDefault.Init(DropChanceDefault.Chance);
		for(int i = DropChance.Count - 1; i >= 0; i--) {
			DropChance[i].Init(DropChanceDefault.Chance);
		}
	}
}

[ExecuteInEditMode]
public class ToolsDropper : MonoBehaviour {
	/// <summary>
	/// Found lazily with FindObjectOfType when unset; OnEnable in play mode assigns it directly.
	/// </summary>
	private static ToolsDropper _instance;

	private static ToolsDropper instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType<ToolsDropper>();
			}
			return _instance;
		}
		set {
			_instance = value;
		}
	}

	/// <summary>
	/// Builds a new array on each call, in a fixed order that also sets the order of FindKeys
	/// results.
	/// </summary>
	private DropSettings[] All { get { return new [] {GarbageDrops, AnimalDrops, GardenDrops, ClickerDrops}; } }

	[SerializeField]
	[Tooltip("Получения предметов при удалении мусора.")]
	private DropSettings GarbageDrops = new DropSettings();

	[SerializeField]
	[Tooltip("Получения предметов при сборе с животных.")]
	private DropSettings AnimalDrops = new DropSettings();

	[SerializeField]
	[Tooltip("Получения предметов при сборе урожая.")]
	private DropSettings GardenDrops = new DropSettings();

	[Range(0, 1)]
	[Tooltip("Процент заполненности склада, после которого кликеры перестают давать предметы.")]
	public float ClickerStorageRate = 0.85f;

	[Tooltip("Количество выпадаемого с кликера опыта")]
	public int ClickerExperienceGain = 1;

	[SerializeField]
	[Tooltip("Получения предметов при клике на кликеры.")]
	private DropSettings ClickerDrops = new DropSettings();
    
	/// <summary>
	/// Cache indexed by item id, holding the keys that drop each item. CacheData builds it in the
	/// editor, and it is serialized so play mode can read it.
	/// </summary>
	[SerializeField, HideInInspector]
	private ItemKeys[] item2Keys = new ItemKeys[0];
	/// <summary>
	/// Static, so the event handlers are attached only once even if several instances are enabled;
	/// the handlers read instance each time they run.
	/// </summary>
	private static bool subscribed;

	[Serializable]
	public class KeyInfo {
		public string	 Key;
		public EntityData Entity;
		public float	  Chance;

		public KeyInfo(string _key, EntityData _entiy, float _chance) {
			Key	   = _key;
			Entity = _entiy;
			Chance = _chance;
		}
		public KeyInfo(string _key, float _chance) {
			Key	   = _key;
			// Resolves Entity from EntityDatabase by the key.
			Entity = EntityDatabase.instance[Key];
			Chance = _chance;
		}
	}

	[Serializable]
	public class ItemKeys {
		public float TotalChance;
		public KeyInfo[] Info = new KeyInfo[0];
		public string[] Keys = new string[0];
		public EntityData[] Entities = new EntityData[0];

		public ItemKeys()
		{ }

		/// <summary>
		/// TotalChance is overwritten on each pass, so it ends as the last entry's chance, or 0
		/// when there are none. Keys without an entity are skipped, so Entities can be shorter than
		/// Keys and not aligned with it by index.
		/// </summary>
		public ItemKeys(KeyInfo[] _names) {
			Info = _names;
			Keys = new string[_names.Length];
			var ents = new List<EntityData>(_names.Length);
			for(int i = 0; i < Info.Length; i++) {
				Keys[i] = Info[i].Key;
				TotalChance = Info[i].Chance;
				var e = EntityDatabase.instance[Info[i].Key];
				if(e != null) {
					ents.Add(e);
				}
			}
			Entities = ents.ToArray();
		}
	}

	/// <summary>
	/// Rebuilds the four key lists from the databases: garbage from collectable entity names,
	/// animals from animal entity names, garden from item names in farm recipe lists, and clickers
	/// from group and temp indices. It exits quietly if a database is missing. Without a
	/// ClickerManager it logs and stops after the first three are already rebuilt.
	/// </summary>
	void InitDrop() {
		if(EntityDatabase.instance == null ||
			ItemDatabase.instance == null)
		{
			return;
		}
		
		var collect = EntityDatabase.instance.GetByBehaviour<EntityCollectable>();
		GarbageDrops.Init(ToStrings(collect));
		var resAni = EntityDatabase.instance.GetByCategory(EntityCategory.Animal);
		AnimalDrops.Init(ToStrings(resAni));
		var resCr = EntityDatabase.instance.GetByCategory(EntityCategory.Farm);
		var resG = new List<DatabaseEntry>();
		for(int i = resCr.Count - 1; i >= 0; i--) {
			var craft = resCr[i].GetSettings<ComponentJobQueueSettings>().RecipeList;
			foreach(var item in craft) {
				resG.AddOnce(item.Item.Data);
			}
		}

		GardenDrops.Init(ToStrings(resG));
		if(ClickerManager.Instance == null) {
			Debug.LogError("Clicker manager is not assigned!");
			return;
		}

		// Groups come first, then temps; both share the cursor h, so names[i] stays paired with
		// index[i].
		var index = new string[ClickerManager.Instance.groups.Count + ClickerManager.Instance.temps.Count];
		var names = new string[index.Length];
		int h = 0;
		
		foreach(var item in ClickerManager.Instance.groups) {
			index[h] = item.Index.ToString();
			names[h++] = item.Name;
		}
		foreach(var item in ClickerManager.Instance.temps) {
			index[h] = item.Index.ToString();
			names[h++] = item.Name;
		}
		ClickerDrops.Init(index, names);
	}

	private string[] ToStrings(List<DatabaseEntry> _entries) {
		var res = new string[_entries.Count];
		for(int i = res.Length - 1; i >= 0; i--) {
			res[i] = _entries[i].name;
		}
		return res;
	}

	/// <summary>
	/// Garden drops are keyed by the produced item's name and animal drops by the entity's data
	/// name, matching the keys InitDrop builds.
	/// </summary>
	private void Subscribe() {
		EntityCollectable.OnCollect  += (_obj, _forced) => Drop(_obj, instance.GarbageDrops, StatisticTag.GarbageCollector, _forced);
		ClickerManager.OnClicked	 += (_group, _o, _go) =>{
			// Clicker drops skip the storage pre-check. Experience is granted on every click,
			// whether or not anything dropped, and the handler always returns true.
			Drop(Player.Current, instance.ClickerDrops, _group != null ? _group.Index.ToString() : "null", StatisticTag.GarbageCollector, _go, false, true);
			Player.Current.Items.AddItem(Player.Current.Items.Experience.id, instance.ClickerExperienceGain, _go, StatisticTag.GarbageCollector);
			return true;
		};

		ComponentJobQueueData.OnGlobalDropClaimed += (_cmp, _job) => {
			switch(_cmp.Entity.EntityData.Category) {
				case EntityCategory.Animal:
					Drop(_cmp, instance.AnimalDrops, StatisticTag.GarbageCollector);
					break;
				case EntityCategory.Farm:
					var item = _job.AsItem;
					Drop(_cmp.Entity.Player, instance.GardenDrops, item.name, StatisticTag.GarbageCollector, _cmp.Entity.ViewGameObject);
					break;
			}
		};

	}

	/// <summary>
	/// Item ids are the cache indices; an id is listed when its cached TotalChance is positive and
	/// at least one producer exists for the item.
	/// </summary>
	public List<int> GetAllItems() {
		var res = new List<int>();
		for(int i = 0; i < item2Keys.Length; i++) {
			if(item2Keys[i].TotalChance > 0 && ItemDatabase.instance[i].GetProducers(Extensions.ProducerType.Everything).Count > 0)
				res.Add(i);
		}
		return res;
	}

	public static List<int> GetAllDropItems() {
		return instance.GetAllItems();
	}

	public static Item[] GetAllDropItems(int _index) {
		return instance.ClickerDrops.GetAllItem(_index.ToString());
	}

	/// <summary>
	/// Never returns null: an empty ItemKeys when there is no instance, otherwise the cached entry,
	/// or an entry computed on the spot for ids outside the cache.
	/// </summary>
	[NotNull]
	public static ItemKeys GetDropperInfo(int _itemId) {
		if(instance == null) {
			return new ItemKeys();
		}
		if(instance.item2Keys.IsInRange(_itemId)) {
			return instance.item2Keys[_itemId];
		}
		return new ItemKeys(instance.FindKeys(ItemDatabase.instance[_itemId]).ToArray());
	}

	public static string[] GetDropperKeys(ItemData _item) {
		return GetDropperInfo(_item != null ? _item.id : -1).Keys;
	}

	public static EntityData[] GetDroppers(ItemData _item) {
		return GetDropperInfo(_item != null ? _item.id : -1).Entities;
	}

	/// <summary>
	/// Returns false only when CanAddItems or AddItems refuses; a non-current player or a roll that
	/// drops nothing counts as success. Unless _noStorageDialogue is set, CanAddItems is checked
	/// first, and _forced switches both calls from Reject to NoCheck.
	/// </summary>
	private static bool Drop(Player _player, DropSettings _setting, string _key, StatisticTag pStatisticTag, GameObject _object = null, bool _forced = false, bool _noStorageDialogue =  false) {
		if(!_player.IsCurrent())
			return true;

		var item = _setting.GetItem(_key);
		if(item != null) {
			if(!_noStorageDialogue) {
				if(!_player.Items.CanAddItems(item, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject)) {
					return false;
				}
			}
			return _player.Items.AddItems(item, null, pStatisticTag, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject);
		}

		return true;
	}

	/// <summary>
	/// Uses the entity's data name as the drop key.
	/// </summary>
	private static bool Drop(EntityBase _entity, DropSettings _settings, StatisticTag pStatisticTag, bool _forced = false, bool _noStorageDialogue = false) {
		return Drop(_entity.Player, _settings, _entity.EntityData.name, pStatisticTag, _entity.ViewGameObject, _forced, _noStorageDialogue);
	}

	private static bool Drop(iComponentData _cmp, DropSettings _settings, StatisticTag pStatisticTag, bool _forced = false, bool _noStorageDialogue = false) {
		return Drop(_cmp.Entity, _settings, pStatisticTag, _forced, _noStorageDialogue);
	}

	/// <summary>
	/// In play mode registers the singleton and subscribes only once; in the editor
	/// rebuilds the settings and the item cache.
	/// </summary>
	void OnEnable() {
		if(Application.isPlaying) {
			instance = this;
			if(!subscribed) {
				Subscribe();
				subscribed = true;
			}
		}
		else {
			InitDrop();
			CacheData();
		}
	}

	private void CacheData() {
		// Sized maxID + 1 so every id from 0 to maxID has an entry, including ids with no item,
		// which get an empty ItemKeys.
		item2Keys = new ItemKeys[ItemDatabase.instance.maxID + 1];
		for(int i = item2Keys.Length - 1; i >= 0; i--) {
			item2Keys[i] = new ItemKeys(FindKeys(ItemDatabase.instance[i]).ToArray());
		}
	}

	/// <summary>
	/// Concatenates results from all four settings without merging, so a key present in two
	/// settings yields two entries.
	/// </summary>
	private List<KeyInfo> FindKeys(ItemData _item) {
		var res = new List<KeyInfo>();
		if(_item == null)
			return res;
		foreach(var set in All) {
			res.AddRange(set.GetAllKeys(_item));
		}
		return res;
	}
}
