/*
 * Sells the player's surplus buildings of each listed type. If GetPackLast returns no shop pack
 * for the player's level, every building of that type is sold for DefaultCompensation. Otherwise,
 * buildings above the pack limits are sold from the end of the list at the matching pack's price.
 */
using UnityEngine;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class VCSellEntities : VCReactor<VCSellEntities.Pack> {
	protected override void ApplyPack ( Player _player, Pack _pack ) {
		foreach ( var info in _pack.Info ) {
			var entList = _player.Entities.GetEntities( info.Entity );
			var packLast = info.Entity.GetPackLast( _player.level );
			if ( packLast == null ) {
				Debug.Log( "Sell all buildings of type " + info.Entity + ", for " + info.DefaultCompensation + " each." );
				foreach ( var entInst in entList ) {
					EntitySeller.Sell( entInst, info.DefaultCompensation );
				}
				continue;
			}
			int count = entList.Count - packLast.maxSelfCount;

			// Если строений фактически меньше, чем разрешает последний пак, то идём дальше
			if ( packLast.maxSelfCount < 0 || count <= 0 ) {
				Debug.Log( info.Entity.name + " does not require selling." );
				continue;
			}

			var packs = info.Entity.shopPacks;
			// Walks from the last shop pack down to packLast. Above packLast, the limit is the
			// smaller of the limits of pack i-1 and pack i. Example with limits [2,4,6], packLast
			// at index 0 and 7 buildings: at i=2 the limit is 4, so 3 are sold at price[2]; at i=1
			// the limit is 2, so 2 are sold at price[1].
			for ( int packIndex = packs.IndexOf( packLast ), i = packs.Length - 1; i >= packIndex; i-- ) {
				var maxCount = i > packIndex ? Mathf.Min( packs.GetClamped( i - 1 ).maxSelfCount, packs[ i ].maxSelfCount ) : packs[ i ].maxSelfCount;
				while ( entList.Count > maxCount ) {
					var ent = entList.Last();
					Debug.Log( ent + " sold for " + packs[ i ].price );
					EntitySeller.Sell( ent, new Item( ItemDatabase.instance.basicCurrencyId, packs[ i ].price ) );
					entList.RemoveAt( entList.Count - 1 );
				}
			}
		}
	}
	#region Data Classes

	[Serializable]
	public class Pack : VCPackBase {
		public SellInfo[] Info = new SellInfo[ 0 ];
	}

	[Serializable]
	public class SellInfo {
		public EntityData Entity;
		public Item       DefaultCompensation;
	}
	#endregion
}
