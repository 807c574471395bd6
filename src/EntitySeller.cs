/*
 * Replaces an entity with a sell marker that pays out a price when clicked. Sell creates the
 * marker at the entity's world position from a cached database entry, copies the map size, stores
 * the price, and destroys the original. The first click adds SellPrice to the player's items and,
 * on success, raises OnSold, unhooks itself and destroys the marker. GetSellPrice derives a price
 * from shop packs using the owned count, and the price is saved under "p".
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Prime31;
using UnityEngine;

public class EntitySeller : EntityBase {
	
	/// <summary>
	/// Filled on the first Sell from the first entity with EntitySeller behaviour, then reused by
	/// every later call.
	/// </summary>
	private static EntityData dbEntry; // used object (from database) for clone

	public event Action OnSold;

	public Item SellPrice;

	ComponentMapObjectData map;

	public static EntitySeller Sell( EntityBase _entity , Item _price) {

		if( dbEntry== null ) {
			var sellerEntities = EntityDatabase.instance.GetByBehaviour<EntitySeller>();
			if( sellerEntities == null || sellerEntities.Count == 0 ) {
				Debug.LogError("Can't find object with EntitySeller behaviour in the database!");
				return null;
			}
			dbEntry = (EntityData)sellerEntities[0];
		}
		var seller = (EntitySeller)Create(
			dbEntry,
			_entity.ViewObjectWorldPosition
		);
		
		var map = _entity.GetData<ComponentMapObjectData>();

		// The footprint is copied only when both sides have map data.
		if( seller.map != null && map != null ) {
			seller.map.MapSize = map.MapSize;
		}
		
		seller.SellPrice = _price;

		_entity.Destroy(false, true );

		return seller;
	}
	
	protected override void Init() {
		base.Init();

		map = GetData<ComponentMapObjectData>();
		map.IsDraggable = false;
		map.OnSelectFirst += MapOnOnSelectFirst;
	}

	bool MapOnOnSelectFirst( bool _b ) {
		if( Player.Items.AddItem(SellPrice, null , StatisticTag.NONE)) {
			OnSold.Execute();
			map.OnSelectFirst -= MapOnOnSelectFirst;
			Destroy( false, false );
		}
		// Returns true either way. If adding fails, the marker stays so it can be clicked again.
		return true;
	}
	
	#region PRICE
	
	public Item GetSellPrice( EntityData _data, Item _priceDefault ) {
		var packs = _data.shopPacks;
		if( packs == null || packs.Length == 0 ) {
			return _priceDefault;
		}
		int count = Player.Entities.GetEntities( _data ).Count;
		// Packs are walked from last to first; pack i applies once the owned count reaches the
		// previous pack's maxSelfCount, or that limit is negative. With limits 2 and 5 and a count
		// of 3, i=2 fails and i=1 returns packs[1].price in basic currency.
		for (int i = packs.Length - 1; i >= 0; i--) {
			int maxCount = i > 0 ? packs[i - 1].maxSelfCount : 0;
			if( count >= maxCount || maxCount < 0 ) {
				return  new Item( ItemDatabase.instance.basicCurrencyId , packs[i].price );
			}
		}
		return _priceDefault;
	}
#endregion

	#region VIEW
	protected override void OnViewEnable() {
		base.OnViewEnable();

		var tent = ViewObject.GetComponent<TentGenerator>();
		if( tent != null ) {
			tent.GenerateBackSide = true;
			tent.Size = map.MapSize;
			tent.RibbonVisible = true;
		}
	}
	#endregion
	
	#region SERIALIZATION

	public override JsonObject Serialize() {
		var data = base.Serialize();
		if( SellPrice != null ) {
			data["p"] = SellPrice.Serialize();
		}
		return data;
	}

	public override void Deserialize( JsonObject _data ) {
		base.Deserialize( _data );
		SellPrice = new Item( _data.Get<JsonObject>("p", null) );
	}

	#endregion
}
