/*
 * Describes one buildable entity type and answers shop questions about it for a player. Each
 * lookup resolves a tier from shopPacks through GetPack, which uses the player's level and how
 * many of this entity they already own, or GetPackLast, which uses the level alone. It then reads
 * price, time, rewards or parent data from that tier. CanBuy combines level, count cap, a static
 * veto event and parent or yard checks into flag results. Category changes free the current
 * settings before switching and then mark the entry changed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Object = UnityEngine.Object;

/// <summary> Representation of Building Type </summary>
[Serializable]
public class EntityData : DatabaseEntry
{
	/// <summary> You should change this value only in the Editor </summary>
	[SerializeField] private EntityCategory category;
	public EntityCategory Category
	{
		get { return category; }
		set
		{
			// Returning early on an equal value skips freeing settings that would stay valid.
			if (category == value) return;
			// Runs while the old category is still set, before the new one takes effect.
			SettingsFree();
			category = value;
			SetChanged();
		}
	}
	public int levelCount;
	public Sprite IconGUI;
	public GameObject prefab;
	public TypeSerialized IndividualBehaviour;
	public EntityBuildData[] shopPacks = { new EntityBuildData() };

	public string soundOnPurchase;
	

	public Type GetBehaviour(){
		// The lookup runs even when IndividualBehaviour is set. Order of preference: the entity's
		// own type, then the category's CustomBehaviour, then the database default.
		EntityDatabase.CategorySettings catSettings = EntityDatabase.instance.categorySettings.Find(_c => _c.category == category);
		if (IndividualBehaviour != null) return IndividualBehaviour;
        
		Type output = catSettings == null || catSettings.CustomBehaviour == null ? EntityDatabase.instance.DefaultBehaviour : catSettings.CustomBehaviour;
		return output;
	}

	
	public int GetMaximum(Player _player = null)
	{
		EntityBuildData pack = GetPackLast(_player);
		// May return -1, the uncapped marker, when the level's last tier has no cap.
		return pack != null ? pack.maxSelfCount : 0;
	}

	public int GetMinLevel()
	{
		// Gives the smallest tier level, for example 1 for levels {3, 1, 5}; stays -1 when
		// shopPacks is empty.
		int level = -1;
		foreach (EntityBuildData pack in shopPacks)
		{
			if (level > pack.level || level < 0)
				level = pack.level;
		}
		return level;
	}
	/// <summary> Current price of this thin </summary>
	public Item GetPrice(Player _player = null)
	{
		EntityBuildData pack = GetPack(_player);
		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}
	/// <summary> Current sell price of this thin </summary>
	public Item GetSellPrice(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		// Passes the owned count minus one, so a player owning 3 gets the tier they bought their
		// third one under.
		EntityBuildData pack = GetPack(_player.level, _player.Entities.GetEntities(this).Count - 1);
		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}
	/// <summary> Build time of this thin </summary>
	public int GetBuildTime(Player _player = null)
	{
		EntityBuildData pack = GetPack(_player);
		return pack != null ? pack.time : 0;
	}
	/// <summary> Reward for building this thin </summary>
	public List<Item> GetBuildReward(Player _player = null)
	{
		EntityBuildData pack = GetPack(_player);
		return pack != null ? pack.Rewards : new List<Item>();
	}
	/// <summary>
	/// The Parent is needed for building more and more thins.
	/// </summary>
	/// <param name="_player">Building level is needed for the purpose of increasing the amount of Parent needed.</param>
	/// <returns>Null when not required</returns>
	public EntityData GetParent(Player _player = null)
	{
		EntityBuildData pack = GetPack(_player);
		return pack != null ? pack.Parent : null;
	}
	/// <summary> Count of Parent needed for building </summary>
	public int GetParentsRequired(Player _player = null)
	{
		EntityBuildData pack = GetPack(_player);
		return pack != null ? pack.minParentCount : 0;
	}

	public delegate void CanBuyDelegate(EntityData _entity, ref bool _canBuy, ref string _message);
	/// <summary>
	/// Handlers share the same ref variables in turn, so a later handler sees an earlier one's
	/// verdict and message.
	/// </summary>
	public static event CanBuyDelegate OnCanBuy;

	/// <summary> Can the building be purchased </summary>
	public CanBuyInfo CanBuy(Player _player = null)
	{
		// This is the only result that skips resolving a player.
		if (shopPacks.Length == 0) return CanBuyResult.FailNotBuyable;
		if (_player == null)
			_player = Player.Current;
		CanBuyResult result = CanBuyResult.Success;
		// The last tier unlocked at the player's level sets the cap and parent gate, while pack,
		// the tier for the current count, is used for the parent count below.
		EntityBuildData building = GetPackLast(ref result, _player);
		// Only FailInsufficientLevel is set here, and the CanBuyResult converts implicitly to a
		// CanBuyInfo whose message is the flag name.
		if (building == null) return result;
		var pack = GetPack(_player);
		// The limit flag is added but checking continues, so later failures can combine with it.
		if (building.maxSelfCount > 0 && _player.Entities.GetEntities(this).Count >= building.maxSelfCount)
			result |= CanBuyResult.FailLimitReached;

		if (OnCanBuy != null)
		{
			bool canBuy = true;
			// The default message is the flag name unless a handler rewrites it.
			string output = CanBuyResult.FailCustom.ToString();
			OnCanBuy(this, ref canBuy, ref output);
			if (!canBuy)
				return new CanBuyInfo(result | CanBuyResult.FailCustom, output);
		}
		if (building.Parent == null) return result;
		// An animal also needs at least one yard of the parent type with room for another unit.
		if (pack != null && Category == EntityCategory.Animal)
		{
			List<EntityBase> yards = _player.Entities.GetEntities(pack.Parent);
			bool findFreeYard = false;
			foreach (var _base in yards)
			{
				EntityYard yard = _base as EntityYard;
				if (yard != null && yard.Units.Count < yard.MaxUnits)
				{
					findFreeYard = true;
					break;
				}
			}
			if (!findFreeYard)
				return CanBuyResult.FailNeedParent;
		}
		return pack != null && _player.Entities.GetEntities(pack.Parent).Count >= pack.minParentCount ? result : result | CanBuyResult.FailNeedParent;
	}
	/// <summary> Get information about the next entity.
	/// Null if does not exist. </summary>
	[CanBeNull]
	public EntityBuildData GetPackLast(Player _player = null)
	{
		if (_player == null) _player = Player.Current;
		return GetPackLast(_player.level);
	}
	[CanBeNull]
	public EntityBuildData GetPackLast(int _level)
	{
		CanBuyResult result = CanBuyResult.Success;
		return GetPackLast(ref result, _level);
	}
	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		return GetPackLast(ref _result, _player.level);
	}
	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, int _level)
	{
		EntityBuildData output = null;
		// Scans from the end and returns the highest-index tier whose level is at most _level. For
		// levels {1, 3, 5}, level 4 gives the level-3 tier.
		for (int i = shopPacks.Length - 1; i >= 0; i--)
		{
			output = shopPacks[i];
			if (_level >= output.level)
				return output;
		} 
		// Reached only when no tier is unlocked, including when shopPacks is empty.
		_result |= CanBuyResult.FailInsufficientLevel;
		return null;
	}

	/// <summary> Get information about the next entity.
	/// Null if does not exist. </summary>
	[CanBeNull]
	public EntityBuildData GetPack(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		return GetPack(_player.level, _player.Entities.GetEntities(this).Count);
	}
	[CanBeNull]
	public EntityBuildData GetPack(int _level, int _count)
	{
		EntityBuildData compatibleOutput = null;
		// Walks tiers in array order and stops at the first one above the player's level, so tiers
		// are expected in ascending level. Tiers whose non-negative cap is already met are
		// skipped, and the first survivor is kept.
		for (int index = 0; index < shopPacks.Length; index++)
		{
			EntityBuildData pack = shopPacks[index];
			if (_level < pack.level)
				break;
			if (_count >= pack.maxSelfCount && pack.maxSelfCount >= 0) continue;
			if (compatibleOutput == null)
				compatibleOutput = pack;
		}
		// Example: tiers {lvl1 cap2, lvl1 cap5, lvl3 uncapped}, level 2. Count 3 picks the second
		// tier. Count 6 skips both and breaks at the third, so GetPackLast(2) returns the second
		// tier.
		return compatibleOutput ?? GetPackLast(_level);
	}

	/// <summary> Refresh all buildings </summary>
	public void SetChangedCategory()
	{
		// Marks every entry in this category as changed, this one included.
		foreach (var building in EntityDatabase.instance.GetByCategory(Category))
			building.SetChanged();
	}

	public override List<ScriptableObject> ComponentList()
	{
		return EntityConnections.CategoryComponentList(Category);
	}

	public override DatabaseEntry Duplicate(int _id)
	{
		DatabaseEntry output = base.Duplicate(_id);
		((EntityData)output).Category = Category;
		return output;
	}

	public override string GetCategoryKey()
	{
		return Category.ToString();
	}
	public override byte GetCategoryID()
	{
		return (byte)Category;
	}
	public override void SetCategory(byte _categoryID)
	{
		Category = (EntityCategory)_categoryID;
	}

	[Flags]
	public enum CanBuyResult : byte
	{
		/// <summary>
		/// Flag bits that combine with OR, and Success is the empty set. A combined value prints as
		/// a comma-joined list of names, which becomes the default message.
		/// </summary>
		FailNotBuyable = 1,
		FailInsufficientLevel = 2,
		FailLimitReached = 4,
		FailNeedParent = 8,
		FailCustom = 16,
		Success = 0
	}

	public struct CanBuyInfo
	{
		public CanBuyResult Type;
		public string Message;
		
		public CanBuyInfo(CanBuyResult _type, string _msg)
		{
			Type = _type;
			Message = _msg;
		}

		public CanBuyInfo(CanBuyResult _type)
		{
			Type = _type;
			Message = _type.ToString();
		}

		/// <summary>
		/// Lets CanBuy return a bare CanBuyResult, and callers treat the info as a result.
		/// </summary>
		public static implicit operator CanBuyInfo(CanBuyResult _result)
		{
			return new CanBuyInfo(_result);
		}

		public static implicit operator CanBuyResult(CanBuyInfo _result)
		{
			return _result.Type;
		}
	}
}
