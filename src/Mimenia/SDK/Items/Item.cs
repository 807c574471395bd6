using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// An amount of one item kind: the id of its ItemData and a protected count. Two items are equal
	/// (==) when their ids are. The + and - operators change the left item in place and return it,
	/// so "item += n" on a local also changes the item held in a list.
	/// </summary>
	[Serializable]
	public class Item
	{
		public int id;
		public ProtectedValue Count;

		public Item() { }

		public Item( int _id ) : this( _id, 0 ) { }

		public Item( int _id, int _count )
		{
			id    = _id;
			Count = _count;
		}

		/// <summary>
		/// A null ItemData gives an item with id -1, which has no Data.
		/// </summary>
		public Item( ItemData _data, int _count ) : this( _data != null ? _data.id : -1, _count ) { }

		public Item( Item _item ) : this( _item.id, (int)_item.Count ) { }

		/// <summary>
		/// Reads what Serialize wrote; null gives an item with id -1.
		/// </summary>
		public Item( JsonObject _data )
		{
			id    = JSONHelper.Get( _data, "i", -1 );
			Count = JSONHelper.Get( _data, "c", 0 );
		}

		public virtual JsonObject Serialize()
		{
			return new JsonObject { { "i", id }, { "c", (int)Count } };
		}

		public Item Clone()
		{
			return new Item( this );
		}

		/// <summary>
		/// The catalogue entry of this id, or null if the catalogue has none.
		/// </summary>
		public ItemData Data
		{
			get { return ItemDatabase.instance != null ? ItemDatabase.instance[id] : null; }
			set { id = value != null ? value.id : -1; }
		}

		public string name
		{
			get
			{
				var data = Data;
				return data != null ? data.name : string.Empty;
			}
		}

		public Sprite icon
		{
			get
			{
				var data = Data;
				return data != null ? data.icon : null;
			}
		}

		/// <summary>
		/// The category of its Data; None for an unknown item.
		/// </summary>
		public ItemCategory Category
		{
			get
			{
				var data = Data;
				return data != null ? data.category : ItemCategory.None;
			}
		}

		/// <summary>
		/// Weightless items take no storage space. An unknown item is not weightless.
		/// </summary>
		public bool IsWeightless
		{
			get
			{
				var data = Data;
				return data != null && data.Weightless;
			}
		}

		/// <summary>
		/// The places on the current player's map this item comes from (see
		/// Extensions.GetProducers).
		/// </summary>
		public List<Extensions.Producer> GetProducers( Extensions.ProducerType _types )
		{
			return Data.GetProducers( _types );
		}

		/// <summary>
		/// The kinds of buildings that make this item; empty when none does.
		/// </summary>
		public List<EntityData> GetProducerTypes()
		{
			return EntityDatabase.instance.GetProducers( id ) ?? new List<EntityData>();
		}

		/// <summary>
		/// Multiplies the count of every item of the list in place, rounding to the nearest whole
		/// number, or up when _ceil is set.
		/// </summary>
		public static void BoostItems( List<Item> _items, float _multiplier, bool _ceil )
		{
			if( _items == null ) return;
			foreach( Item item in _items )
			{
				if( item == null ) continue;
				float boosted = (int)item.Count * _multiplier;
				item.Count = _ceil ? Mathf.CeilToInt( boosted ) : Mathf.RoundToInt( boosted );
			}
		}

		public static bool operator ==( Item _left, Item _right )
		{
			if( ReferenceEquals( _left, _right ) ) return true;
			if( ReferenceEquals( _left, null ) || ReferenceEquals( _right, null ) ) return false;
			return _left.id == _right.id;
		}

		public static bool operator !=( Item _left, Item _right )
		{
			return !( _left == _right );
		}

		public static Item operator +( Item _item, Item _added )
		{
			if( ReferenceEquals( _added, null ) ) return _item;
			return _item + (int)_added.Count;
		}

		public static Item operator +( Item _item, int _count )
		{
			_item.Count = (int)_item.Count + _count;
			return _item;
		}

		public static Item operator -( Item _item, int _count )
		{
			_item.Count = (int)_item.Count - _count;
			return _item;
		}

		public override string ToString()
		{
			return name + " x " + Count;
		}
	}
}
