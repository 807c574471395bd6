using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// An item with a fractional amount, such as a reward per unit of some count.
	/// </summary>
	[Serializable]
	public class ItemFloat
	{
		[Id( typeof( ItemDatabase ) )]
		public int id;
		public float Count = 1f;
	}

	public static class ItemHelper
	{
		/// <summary>
		/// Whole items of _items times _multiplier, each amount rounded; amounts that round to
		/// nothing are left out: 0.5 per unit times 6 gives 3.
		/// </summary>
		public static Item[] Convert( ItemFloat[] _items, int _multiplier )
		{
			if( _items == null ) return new Item[0];
			var result = new List<Item>( _items.Length );
			foreach( ItemFloat item in _items )
			{
				if( item == null ) continue;
				int count = Mathf.RoundToInt( item.Count * _multiplier );
				if( count > 0 ) result.Add( new Item( item.id, count ) );
			}
			return result.ToArray();
		}
	}
}
