/*
 * Grants item packs when a player's loaded version crosses a pack's UpdateTo. Each entry's items
 * go only to players whose level lies within its inclusive range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class VCGiveItems : VCReactor<VCGiveItems.VersionUpdateInfo> {
	protected override void ApplyPack ( Player _player, VersionUpdateInfo _pack ) {
		foreach ( var itemPack in _pack.Packs ) {
			// Both bounds are inclusive. With the defaults 1..20, level 0 gets nothing and level
			// 20 gets the items.
			if ( _player.level >= itemPack.LevelMin && _player.level <= itemPack.LevelMax ) {
				_player.Items.AddItems( itemPack.Items, _object: null, _method: ProcessMethod.NoCheck, _statisticTag: StatisticTag.DEBUG );
			}
		}
	}

	#region Data Classes

	[Serializable]
	public class VersionUpdateInfo : VCPackBase {
		public List<LevelRangeItems> Packs = new List<LevelRangeItems>();
	}

	[Serializable]
	public class LevelRangeItems {
		[Tooltip( "Уровень игрока, начиная с которого можно получить данный пак (включительно)." )]
		public int   LevelMin = 1;
		[Tooltip( "Последний уровень, на котором игрок получает данный пак (включительно)." )]
		public int   LevelMax = 20;
		[Tooltip( "Список получаемых предметов")]
		public Item[] Items = new Item[1];
	}

	#endregion
}
