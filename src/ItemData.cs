/*
 * Defines item entries and bit-field helpers that pack small values into ushort or uint words.
 * Each ItemData owns one ItemDescription per description type, and each description resolves its
 * text and icon lazily from its own tag, the category settings and the producer entity. ItemData
 * also derives prices, craft and plant flags and production eligibility from ItemDatabase and
 * EntityDatabase lookups, and finds its recipe in the producer's job queue settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;

/// <summary>
/// Reads and writes a field of _bitSize bits starting at _bitOffset. With size 3 and offset 4,
/// maxValue is 7 and the mask is 0x0070. Set(0x00FF, 5) clears bits 4-6 to give 0x008F, then ORs in
/// 0x50 for 0x00DF, and Get(0x00DF) returns 5.
/// </summary>
public struct PackedLayoutPosition_USHORT {
	readonly int maxValue;
	readonly byte bitOffset;
	readonly ushort maskSelect;

	public PackedLayoutPosition_USHORT( byte _bitSize, byte _bitOffset ) {
		maxValue = (1 << _bitSize) - 1;
		bitOffset = _bitOffset;
		maskSelect = (ushort)(~(ushort.MaxValue << _bitSize) << bitOffset);
	}
	public ushort Set( ushort _pack, ushort _value ) {
		// Values above maxValue are rejected rather than truncated, so the shifted value cannot
		// spill into neighbouring fields.
		if( _value > maxValue ) throw new ArgumentOutOfRangeException( "_value", "Maximum value is " + maxValue );
		return (ushort)((_pack & (~maskSelect)) | (_value << bitOffset));
	}
	public ushort Set( ushort _pack, bool _value ) {
		return Set(_pack, (ushort)(_value ? 1 : 0));
	}
	public ushort Get( ushort _pack ) {
		return (ushort)((_pack & maskSelect) >> bitOffset);
	}
	public bool Compare( ushort _pack1, ushort _pack2 ) {
		return Get(_pack1) == Get(_pack2);
	}
}

public struct PackedLayoutPosition_UINT {
	readonly int maxValue;
	readonly byte bitOffset;
	readonly uint maskSelect;

	public PackedLayoutPosition_UINT( byte _bitSize, byte _bitOffset ) {
		maxValue = (1 << _bitSize) - 1;
		bitOffset = _bitOffset;
		maskSelect = (~(uint.MaxValue << _bitSize) << bitOffset);
	}
	public uint Set( uint _pack, uint _value ) {
		if( _value > maxValue ) throw new ArgumentOutOfRangeException( "_value", "Maximum value is " + maxValue );
		return (_pack & (~maskSelect)) | (_value << bitOffset);
	}
	public uint Set( uint _pack, bool _value ) {
		return Set(_pack, (uint)(_value ? 1 : 0));
	}
	public uint Get( uint _pack ) {
		return (_pack & maskSelect) >> bitOffset;
	}
	public bool Compare( uint _pack1, uint _pack2 ) {
		return Get(_pack1) == Get(_pack2);
	}
}

[Serializable]
public class ItemDescription {

	[NonSerialized]
	public readonly Type TagType;
	public string Tag;
	public Sprite Icon;
	private Sprite cachedIcon;
	private string cachedTag;

	public ItemDescription( Type _tagType, string _tag ) {
		TagType = _tagType;
		Tag = _tag;
	}

	/// <summary>
	/// Resolves the icon in order: the explicit Icon, then the category's default icon for this
	/// description type, then the producer entity's icon. When none is found, an error is logged
	/// and nothing is cached, so the next call searches again.
	/// </summary>
	public Sprite CacheIcon( ItemData _item ) {
		if( cachedIcon == null ) {
			if( Icon != null ) {
				cachedIcon = Icon;
			} else if( _item.Settings.DefaultDescriptionIcons[(byte)TagType] != null ) {
				cachedIcon = _item.Settings.DefaultDescriptionIcons[(byte)TagType];
			} else {
				var prod = EntityDatabase.instance.GetProducer(_item.id);
				if(prod != null) {
					cachedIcon = prod.icon;
				} else {
					Debug.LogError( "Description icon for " + _item.name + " " + TagType + " not found!" );
				}
			}
		}
		return cachedIcon;
	}

	/// <summary>
	/// Uses Tag or the category default, puts the item name in {0} and, when a producer exists, the
	/// producer name in {1}. The first non-empty result is returned for every later call, whichever
	/// item is passed.
	/// </summary>
	public string CacheTag( ItemData _item ) {
		if( !string.IsNullOrEmpty( cachedTag ) ) return cachedTag;
		cachedTag = (string.IsNullOrEmpty( Tag ) ? _item.Settings.DefaultDescriptions[(byte)TagType] : Tag)
			.Replace( "{0}", _item.name );
		var producer = EntityDatabase.instance.GetProducer( _item.id );
		if( producer != null )
			cachedTag = cachedTag.Replace( "{1}", producer.name );
		return cachedTag;
	}

	public enum Type : byte {
		info = 0,
		info_use = 1,
		STORAGE = 2,
		BAG = 3
	}
	public static readonly string[] Defaults;
	/// <summary>
	/// Builds one default pattern per enum name, in enum order, such as "{0}_STORAGE" at index 2.
	/// Because the values run 0-3, each index equals its enum value.
	/// </summary>
	static ItemDescription() {
		var names = Enum.GetNames( typeof( Type ) );
		Defaults = new string[names.Length];
		for( int i = Defaults.Length - 1; i >= 0; i-- ) {
			Defaults[i] ="{0}_" + names[i];
		}
	}
}

[Serializable]
public class ItemData : DatabaseEntry {
	public ItemCategory category;
	[NonSerialized]
	ItemDatabase.CategorySettings settings;
	public int basicPrice;
	public float expOnUse;
	public ItemDescription[] ItemDescriptions;
	public int TagMask;
	public QuestData QuestRequired;
	public bool Weightless;
	public int Level;
	public int ExplorationNeeded = -1;

	#region Properties
	public ItemDatabase.CategorySettings Settings {
		get {
			if( settings == null )
				settings = ItemDatabase.instance.categorySettings.Find(t => t.category == category);
			return settings;
		}
	}
	#endregion
	/// <summary>
	/// Every type starts with an empty Tag, so each one falls back to its category default pattern.
	/// </summary>
	public ItemData() {
		ItemDescriptions = new ItemDescription[ItemDescription.Defaults.Length];
		for( int i = ItemDescriptions.Length - 1; i >= 0; i-- ) {
			ItemDescriptions[i] = new ItemDescription( (ItemDescription.Type)(byte)i, string.Empty );
		}
	}

	#region Description API
	public static void GetDecription( ItemData _item, ItemDescription.Type _type, out string _text, out Sprite _sprite ) {
		var desc = _item.ItemDescriptions[(byte)_type];
		var tag = desc.CacheTag( _item );
		// The info type is described by the producing entity, and every other type by the using
		// entity.
		var entityData = _type.Equals( ItemDescription.Type.info ) 
			? EntityDatabase.instance.GetProducer( _item.id )
			: EntityDatabase.instance.GetUser( _item.id );
		if( entityData == null ) {
			_text = Language.Get( tag );
			_sprite = desc.CacheIcon( _item );
		} else {
			// When an entity is found, its localized name is passed to Language.Get as an
			// argument, and the icon falls back to the entity's icon instead of going through
			// CacheIcon.
			_text = Language.Get( tag, Language.Get( entityData.name ) );
			_sprite = desc.Icon != null ? desc.Icon : entityData.icon;
		}
	}
	public static string GetDecription( ItemData _item, ItemDescription.Type _type ) {
		string result; Sprite spriteRef;
		GetDecription( _item, _type, out result, out spriteRef );
		return result;
	}
	public void GetDecription( ItemDescription.Type _type, out string _text, out Sprite _sprite ) {
		GetDecription( this, _type, out _text, out _sprite );
	}
	
	public string GetDecription( ItemDescription.Type _type ) {
		string result; Sprite spriteRef;
		GetDecription( this, _type, out result, out spriteRef );
		return result;
	}

	public string GetDescriptionTag( ItemDescription.Type _type ) {
		byte index = (byte)_type;
		var desc = ItemDescriptions[index];
		return (string.IsNullOrEmpty( desc.Tag ) ? Settings.DefaultDescriptions[index] : desc.Tag)
			.Replace( "{0}", name );
	}
	#endregion

	public bool GotTag( string _tag ) {
		var index = ItemDatabase.instance.Tags.IndexOf( _tag );
		if( index < 0 )
			return false;
		// A tag's position in ItemDatabase.Tags is its bit, so the tag at index 3 tests bit value
		// 8.
		return (TagMask & (1 << index)) > 0;
	}

	/// <summary>
	/// Converts through SoftToHard and rounds up: a basicPrice of 250 with a bank currency price of
	/// 100 gives 2.5, so 3.
	/// </summary>
	public int hardPrice { get { return Mathf.CeilToInt(ItemDatabase.instance.SoftToHard * basicPrice); } }

	public bool craftable {
		get{
			var settings = ItemDatabase.instance.categorySettings.Find(e=>e.category==category);
			return settings != null && settings.craftProduct;
		}
	}

	public bool plantable {
		get{
			// The cast selects the EntityData overload, since a bare null would be ambiguous among
			// the three; passing null there makes it look up the producer.
			var recipe = GetRecipe( (EntityData)null );
			return category == ItemCategory.Resource
			&& recipe != null && recipe.Components.Count == 1
			&& recipe.Components[0].id == id;
		}
	}
	public bool craftUsable {
		get{
			var settings = ItemDatabase.instance.categorySettings.Find(e=>e.category==category);
			return settings != null && settings.craftComponent;
		}
	}

	public override List<ScriptableObject> ComponentList(){
		return null;
	}

	public override string GetCategoryKey(){
		return category.ToString();
	}

	public override byte GetCategoryID(){
		return (byte)category;
	}

	public override void SetCategory( byte _categoryID ){
		category = (ItemCategory)_categoryID;
	}

	public bool CanBeProduced( Player pPlayer ){
		if( Level > pPlayer.level )
			return false;
		// A plantable item at exactly the player's level also needs an Experience.Count of at
		// least level times 30, which is 150 at level 5.
		if( plantable && pPlayer.level == Level && pPlayer.Items.Experience.Count < pPlayer.level * 30 )
			return false;
		if( QuestRequired != null ){
			bool qFound = false;
			foreach( var qList in pPlayer.Quests.AllQuests )
				if( qList.IsComplete( QuestRequired ) || qList.GetActive( QuestRequired ) ){
					qFound = true;
					break;
				}
			if( !qFound )
				return false;
		}
		if( ExplorationNeeded >= 0 ){
			var needExploration = EntityDatabase.instance[ExplorationNeeded];
			// Only an existing Ancient entity can block production. The item stays blocked while
			// the player's copy has progress below 2 and level below 1, and a missing player
			// entity does not block.
			if( needExploration != null && needExploration.Category == EntityCategory.Ancient ){
				var ancient = (EntityAncient)pPlayer.Entities.GetEntity( needExploration );
				if( ancient != null && ancient.CurrentProgress < 2 && ancient.CurrentLevel < 1 )
					return false;
			}
		}

		return true;
	}

	public ItemCraftData GetRecipe( EntityData _entity ) {
		// A null entity falls back to the item's producer. With no producer, or no job queue
		// settings, the result is null.
		if( _entity == null ) _entity = EntityDatabase.instance.GetProducer( id );
		if( _entity == null ) return null;
		var cjq = _entity.GetSettings<ComponentJobQueueSettings>();
		if( cjq == null ) return null;
		return cjq.RecipeList.Find(t=>t.Item.Data == this);
	}
	public ItemCraftData GetRecipe( EntityBase _data ) {
		return GetRecipe( _data.EntityData );
	}
	public ItemCraftData GetRecipe( iComponentData _data ) {
		return GetRecipe( _data.Entity.EntityData );
	}
}
