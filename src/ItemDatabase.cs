/*
 * Item database that names the currency and experience items, keeps per-category item settings and
 * a list of tag names, and answers lookups by category, tag or name. Tag queries are served from a
 * cache keyed by the masked inclusive and exclusive tag bits. Currency conversion rates come from
 * the bank currency's basicPrice.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

[ExecuteInEditMode]
public class ItemDatabase : Database {
	public ItemData basicCurrency;
	public ItemData bankCurrency;
	public ItemData exp;
	public ItemData secondaryCurrency;
	/// <summary>
	/// Each id property returns -1 when its item is unset, and the private setter resolves the id
	/// through the indexer.
	/// </summary>
	public int basicCurrencyId {
		get{
			return basicCurrency != null
				? basicCurrency.id
				: -1;
		}
		private set{
			basicCurrency = this[value];
		}
	}
	public int bankCurrencyId {
		get{
			return bankCurrency != null
				? bankCurrency.id
				: -1;
		}
		private set{
			bankCurrency = this[value];
		}
	}
	public int expId {
		get{
			return exp != null
				? exp.id
				: -1;
		}
		private set{
			exp = this[value];
		}
	}
	public int maxComponents;
	/// <summary>
	/// Bit mask ANDed into every tag query before lookup and caching, so bits outside it are
	/// ignored.
	/// </summary>
	[SerializeField] int eraser;
	public string[] Tags = new string[1];

	#region Categories
	[Serializable]
	public class CategorySettings {
		public ItemCategory category;
		public bool craftProduct;
		public bool craftComponent;
		public bool autoPricing;
		public DisplayType DropEffect;
		public string[] DefaultDescriptions;
		public Sprite[] DefaultDescriptionIcons;

		/// <summary>
		/// New settings start with copies of ItemDescription.Defaults and an icon array of the same
		/// length whose slots are all null.
		/// </summary>
		public CategorySettings() { SetDefaultDescriptions(); }
		public void SetDefaultDescriptions() {
			DefaultDescriptions = new string[ItemDescription.Defaults.Length];
			for(int i=DefaultDescriptions.Length-1;i>=0;--i) {
				DefaultDescriptions[i] = ItemDescription.Defaults[i];
			}
			DefaultDescriptionIcons = new Sprite[DefaultDescriptions.Length];
		}
	}
	public List<CategorySettings> categorySettings = new List<CategorySettings>();
	#endregion

	/// <summary>
	/// Requires bankCurrency to be set; a bank price of 100 gives 0.01 hard currency per soft unit.
	/// </summary>
	public float SoftToHard {get { return 1f / bankCurrency.basicPrice; }}
	public int HardToSoft { get { return bankCurrency.basicPrice; } }

	public ItemData this[int id] { get { return (ItemData)base[id]; } }

	public List<DatabaseEntry> getByCategory( ItemCategory cat ){
		return entries.FindAll( e => ((ItemData)e).category == cat );
	}
	public List<DatabaseEntry> getByCategory( List<ItemCategory> cat ){
		return entries.FindAll( e => cat.Contains( ((ItemData)e).category ) );
	}

	private struct TagPair {
		public int InclusiveTag;
		public int ExclusiveTag;
		public TagPair( int _tag ) {
			InclusiveTag = _tag;
			ExclusiveTag = 0;
		}
		public TagPair( int _inclusiveTag, int _exclusiveTag ) {
			InclusiveTag = _inclusiveTag;
			ExclusiveTag = _exclusiveTag;
		}
	}
	List<ItemData> nullResult = new List<ItemData>( 0 );
	readonly Dictionary<TagPair, List<ItemData>> tag2Items = new Dictionary<TagPair, List<ItemData>>();
	public List<ItemData> GetByTag( int _tagMask, int _exclusiveTagMask = 0 ) {
		// The zero check runs before masking, so a mask that eraser clears still scans, and it
		// matches every entry without excluded bits. The empty list and all cached lists are
		// shared by every caller.
		if( _tagMask == 0 ) return nullResult;
		_tagMask &= eraser;
		_exclusiveTagMask &= eraser;
		List<ItemData> result;
		var tPair = new TagPair( _tagMask, _exclusiveTagMask );
		if( tag2Items.TryGetValue( tPair, out result ) ) return result;
		result = new List<ItemData>();
		foreach( ItemData item in entries ) {
			if( (item.TagMask & _tagMask) == _tagMask
			 && (item.TagMask & _exclusiveTagMask) == 0 )
				result.Add( item );
		}
		tag2Items.Add( tPair, result );
		return result;
	}
	public int GetIDByName(string pName)
	{
		// Returns the id of the first entry whose name matches exactly, case included, or -1 when
		// none does.
		var itemData = entries.Find(e => e.name.Equals(pName));
		return itemData == null ? -1 : itemData.id;
	}
	public DatabaseEntry GetItemDataByName(string pName) {
		return entries.Find( e => e.name.Equals( pName ) );
	}
	public List<ItemData> GetByTag( string _tag ) {
		if( _tag == null ) return nullResult;
		// Tags are read from the shared instance, not from this object; the tag at index 2 becomes
		// mask 4.
		var index = instance.Tags.IndexOf( _tag );
		if( index < 0 ) return nullResult;
		var mask = 1 << index;
		return GetByTag( mask );
	}

	/// <summary>
	/// Category-unsafe method
	/// </summary>
	public override string GetCategory( byte _index ){
		return ((ItemCategory)_index).ToString();
	}

	public static new ItemDatabase instance { get { return DataManager.items; } }
}
