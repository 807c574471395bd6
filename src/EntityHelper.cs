/*
 * Extension shortcuts that answer EntityData questions (price, build time, buyability, counts) for
 * Player.Current.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;

internal static class EntityHelper
{
	public static int BuildTime(this EntityData _data) { return _data.GetBuildTime(Player.Current); }
	public static System.Collections.Generic.List<Item> BuildReward(this EntityData _data) { return _data.GetBuildReward(Player.Current); }
	/// <summary>
	/// Null data prices at zero of the basic currency instead of throwing.
	/// </summary>
	public static Item Price(this EntityData _data) { return _data == null ? new Item(ItemDatabase.instance.basicCurrencyId, 0) : _data.GetPrice(Player.Current); }
	public static Item SellPrice(this EntityData _data) { return _data.GetSellPrice(Player.Current); }
	/// <summary>
	/// Counts placed entities with this data; null data gives 0 through the GetEntities null check.
	/// </summary>
	public static int Count(this EntityData _data) { return Player.Current.Entities.GetEntities(_data).Count; }
	
	public static EntityData.CanBuyInfo Buyable(this EntityData _data) { return _data.CanBuy(Player.Current); }
	public static int MaxCount(this EntityData _data) { return _data.GetMaximum(Player.Current); }
	public static int MinLevel(this EntityData _data) { return _data.GetMinLevel(); }
}
