/*
 * Keeps a player's item counts split across several capacity-limited storages. InitCache binds
 * each item id to a storage by a category bit mask. Adds and removes go through the bound Storage,
 * which checks capacity according to ProcessMethod and keeps a running CurrentAmount of
 * non-weightless units. Each successful change raises instance and static events; the visual "end"
 * event can be buffered on a static stack between EffectDelayBegin and EffectDelayEnd. Requester
 * components on the player report wanted amounts, which are summed per id. Serialize and
 * Deserialize write and read per-storage JSON plus the ids of shown items, and InitCache must run
 * (Awake calls it) before AddItem indexes shownItems.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Player = Mimenia.SDK.Player;

namespace Mimenia.SDK.Items
{
	public class PlayerItems : PlayerStored
	{
		/// <summary>
		/// Components on the player that declare how many of each item they want; raising OnUpdate
		/// makes RefreshRequestList recount every id.
		/// </summary>
		public interface IItemRequester
		{
			event Action OnUpdate;
			int          GetItemRequested( int _itemId );
		}

		public const string NameShort = "it";
		public const string NameFull  = "Items";

		/// <summary>
		/// Buffer of visual update calls gathered while effects are delayed; EffectDelayBegin
		/// pushes one and EffectDelayExecute replays it.
		/// </summary>
		public class EffectStack
		{
			public List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();
		}

		/// <summary>
		/// The arguments of one ItemUpdatedEventEnd call, captured so the event can be raised later
		/// in the same order.
		/// </summary>
		public class OnItemUpdateStack
		{
			public int            ID;
			public int            Count;
			public GameObject     Object;
			public DisplayType    Type;
			public bool           IsFirstItem;

			public OnItemUpdateStack( int _id, int _count, GameObject _o, DisplayType _type, bool _isFirstItem )
			{
				ID          = _id;
				Count       = _count;
				Object      = _o;
				Type        = _type;
				IsFirstItem = _isFirstItem;
			}
		}

		/// <summary>
		/// ItemsUpdatedEvent fires on every successful add or remove with the signed count;
		/// ItemUpdatedEventEnd carries display data and may be deferred by an open effect delay.
		/// </summary>
		public event PlayerItemsHandler       ItemsUpdatedEvent;
		public event PlayerItemsHandlerVisual ItemUpdatedEventEnd;

		/// <summary>
		/// The two global events that take a Player are fed by handlers attached in Awake, so they
		/// fire for changes on any PlayerItems instance.
		/// </summary>
		public static event Action<int, int, GameObject, StatisticTag>              OnGlobalItemsUpdate;
		public static event Action<Player, int, int, StatisticTag>                  ItemsUpdatedEventGlobal;
		public static event PlayerItemsHandlerVisualGlobal                          ItemUpdatedEventEndGlobal;
		public static Action<VirtualGood>                                           OnGlobalPurchased;

		/// <summary>
		/// Indexed by item id with length maxID + 1; marks items already shown, which decides the
		/// first-item flag and is saved under "s".
		/// </summary>
		private bool[]        shownItems;
		/// <summary>
		/// Maps each item id to the storage that holds it; filled by InitCache.
		/// </summary>
		private Storage[]     storageBindings;
		/// <summary>
		/// Total wanted amount per item id across all requesters; stays null until Start runs.
		/// </summary>
		private int[]         requestCount;

		private IItemRequester[] requesters;
		/// <summary>
		/// Seeded into the storages by Deserialize when the save has no per-storage "st" data.
		/// </summary>
		[Tooltip( "Список ресурсов" ), ContextMenuItem( "Sort by Names", "SortByName" ), SerializeField]
		private List<Item> itemsDefault = new List<Item>();

		/// <summary>
		/// Storage 0 is the fallback for unbound ids and unknown tags, so this array needs at least
		/// one entry.
		/// </summary>
		[FormerlySerializedAs( "storages" )] public Storage[] Storages = new Storage[1];

		public override string GetNameShort() { return NameShort; }
		public override string GetNameFull() { return NameFull; }

		public PlayerItems() { }

		public override bool CanSave() { return true; }

		/// <summary>
		/// These accessors use GetItemForced, so reading one adds a zero-count entry to its storage
		/// if none exists.
		/// </summary>
		public Item Coins { get { return GetItemForced( ItemDatabase.instance.basicCurrencyId ); } }
		public Item Joy { get { return GetItemForced( ItemDatabase.instance.secondaryCurrency.id ); } }
		public Item Experience { get { return GetItemForced( ItemDatabase.instance.expId ); } }
		public Item Gems { get { return GetItemForced( ItemDatabase.instance.bankCurrencyId ); } }

		/// <summary>
		/// Builds the caches first, then forwards both instance events to their static global
		/// counterparts, adding the owning Player as an argument.
		/// </summary>
		private void Awake()
		{
			InitCache();

			ItemsUpdatedEvent += ( _id, _count, _tag ) =>
			{
				if( ItemsUpdatedEventGlobal != null )
				{
					ItemsUpdatedEventGlobal( Player,
											 _id, _count, _tag );
				}
			};

			ItemUpdatedEventEnd +=
				( _id, _count, _o, _type, _time ) =>
				{
					if( ItemUpdatedEventEndGlobal != null )
					{
						ItemUpdatedEventEndGlobal( Player,
												   _id, _count, _o, _type, _time );
					}
				};
		}

		/// <summary>
		/// Returns early once built unless forced; a forced rebuild replaces shownItems, dropping
		/// every shown flag.
		/// </summary>
		public void InitCache( bool _forced = false )
		{
			if( !_forced && shownItems != null && shownItems.Length > 0 )
			{
				return;
			}

			// Ids index these arrays directly, so maxID 40 gives 41 slots, ids 0 to 40.
			shownItems      = new bool[ItemDatabase.instance.maxID + 1];
			storageBindings = new Storage[shownItems.Length];

			foreach( Storage s in Storages )
			{
				s.Owner = this;
			}

			// Storages are scanned from last to first, so the highest-index storage whose mask has
			// the category's bit wins. For example, category 3 tests bit 8: a mask of 12 matches
			// and a mask of 3 does not. Entries matched by no storage go to storage 0.
			foreach( ItemData entry in ItemDatabase.instance.entries )
			{
				bool bound = false;
				for( int j = Storages.Length - 1; j >= 0; j-- )
				{
					Storage s = Storages[j];

					if(( s.CategoryMask & ( 1 << (byte)entry.category ) ) > 0 )
					{
						storageBindings[entry.id] = s;
						bound = true;
						break;
					}
				}
				if( !bound )
				{
					storageBindings[entry.id] = Storages[0];
				}
			}
		}

		/// <summary>
		/// Collects the requester components and subscribes to their updates; requestCount is
		/// allocated here, so request queries return 0 until Start has run.
		/// </summary>
		private void Start()
		{
			requesters = Player.GetComponents<IItemRequester>();
			foreach( IItemRequester req in requesters )
			{
				req.OnUpdate += RefreshRequestList;
			}
			requestCount = new int[ItemDatabase.instance.maxID + 1];

			// Request totals are zeroed before each player load; OnDestroy removes this handler.
			Player.OnBeforeLoad += ResetRequesters;
		}

		private void OnDestroy()
		{
			Player.OnBeforeLoad -= ResetRequesters;
		}

		private void ResetRequesters( Player _player, bool _b )
		{
			for( int i = requestCount.Length - 1; i >= 0; i-- )
			{
				requestCount[i] = 0;
			}
		}

		/// <summary>
		/// Rebuilds the totals from zero by asking every requester about every id, so the cost is
		/// requesters times ids; two requesters wanting 3 and 2 of id 5 give requestCount[5] = 5.
		/// </summary>
		private void RefreshRequestList()
		{
			for( int i = requestCount.Length - 1; i >= 0; i-- )
			{
				requestCount[i] = 0;
			}

			for( int j = requesters.Length - 1; j >= 0; j-- )
			{
				for( int i = requestCount.Length - 1; i >= 0; i-- )
				{
					requestCount[i] += requesters[j].GetItemRequested( i );
				}
			}
		}

		public int GetItemRequested( int _itemId )
		{
			// Returns 0 before Start allocates the array; otherwise reads through the Get helper
			// with 0 as its default.
			return requestCount == null ? 0 : requestCount.Get( _itemId, 0 );
		}

		/// <summary>
		/// Asks the given requester directly and bypasses the cached totals.
		/// </summary>
		public int GetItemRequested( IItemRequester _requester, int _itemId )
		{
			return _requester.GetItemRequested( _itemId );
		}

		public static void MultResources( List<Item> _resources, float _multiplier )
		{
			Item.BoostItems( _resources, _multiplier, false );
		}

		/// <summary>
		/// For each added item, an equal entry (by Item's == operator) in the destination gets the
		/// added item summed into it; otherwise addItems[i].Clone() is appended. A null destination
		/// becomes a new list, and null or empty input returns the destination or a new empty list,
		/// so the result is never null.
		/// </summary>
		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates( IList<Item> addItems,
																  List<Item>  destinationList = null )
		{
			if( addItems == null || addItems.Count == 0 )
			{
				return destinationList ?? new List<Item>();
			}

			destinationList = destinationList ?? new List<Item>();

			for( int iResAdd = 0; iResAdd < addItems.Count; iResAdd++ )
			{
				bool alreadyHaveInList = false;
				for( int iResDestination = 0; iResDestination < destinationList.Count; iResDestination++ )
				{
					if( destinationList[iResDestination]
						== addItems[iResAdd] )
					{
						destinationList[iResDestination] += addItems[iResAdd];
						alreadyHaveInList                = true;
						break;
					}
				}

				if( !alreadyHaveInList )
				{
					destinationList.Add( addItems[iResAdd].Clone() );
				}
			}

			return destinationList;
		}

		/// <summary>
		/// With a null destination the new list holds _item itself; an existing list either has the
		/// matching entry summed or gets new Item(_item) appended.
		/// </summary>
		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates( Item            _item,
																  [CanBeNull] List<Item> _destinationList = null )
		{
			if( _item == null )
			{
				return _destinationList ?? new List<Item>();
			}

			if( _destinationList == null )
			{
				_destinationList = new List<Item> { _item };
			}
			else
			{
				for( int i = 0; i < _destinationList.Count; ++i )
				{
					if( _destinationList[i] == _item )
					{
						_destinationList[i] += _item;
						return _destinationList;
					}
				}

				_destinationList.Add( new Item( _item ) );
			}

			return _destinationList;
		}

		/// <summary>
		/// Effects stay delayed while any EffectStack is open; the stack is static, so a delay
		/// opened on one PlayerItems instance also captures visual events from every other
		/// instance.
		/// </summary>
		private static bool delayEffects
		{
			get { return tempStack.Count > 0; }
		}

		private static Stack<EffectStack> tempStack = new Stack<EffectStack>();

		/// <summary>
		/// The global event and ItemsUpdatedEvent fire at once; ItemUpdatedEventEnd fires now only
		/// when no delay is open, otherwise the call is recorded on the innermost EffectStack.
		/// </summary>
		private void OnItemsUpdate( int       pId,         int         pCount, GameObject pObject,
									StatisticTag pStatisticTag, DisplayType _type = DisplayType.Normal, bool _isFirstItem = false )
		{
			OnGlobalItemsUpdate
				.Execute( pId, pCount, pObject, pStatisticTag );
			if( ItemsUpdatedEvent != null )
			{
				ItemsUpdatedEvent( pId, pCount, pStatisticTag );
			}

			if( !delayEffects )
			{
				if( ItemUpdatedEventEnd != null )
				{
					ItemUpdatedEventEnd( pId,         pCount, pObject,
										 _type ,_isFirstItem );
				}
			}
			else
			{
				tempStack.Peek()
						 .Stack
						 .Add( new OnItemUpdateStack( pId,         pCount, pObject,
													  _type ,_isFirstItem ) );
			}
		}

		/// <summary>
		/// Begin and End must pair up: End pops the innermost buffer, and events in it are raised
		/// only if the caller passes it to EffectDelayExecute. End without a matching Begin throws
		/// InvalidOperationException from Stack.Pop.
		/// </summary>
		public void EffectDelayBegin()
		{
			tempStack.Push( new EffectStack() );
		}

		public EffectStack EffectDelayEnd()
		{
			return tempStack.Pop();
		}

		/// <summary>
		/// Replays the buffered calls in recorded order through this instance's
		/// ItemUpdatedEventEnd; does nothing when that event has no subscribers.
		/// </summary>
		public void EffectDelayExecute( EffectStack _stack )
		{
			if( ItemUpdatedEventEnd != null )
			{
				foreach( OnItemUpdateStack item in _stack.Stack )
				{
					ItemUpdatedEventEnd( item.ID, item.Count, item.Object,
										 item.Type, item.IsFirstItem );
				}
			}
		}

		[Obsolete( "Use Purchase instead" )]
		public static void purchase( string _sky )
		{
			Purchase( _sky );
		}

		/// <summary>
		/// Credits the bundle's item to the current player with NoCheck, so storage capacity is not
		/// checked. It then closes all windows, records the buy, saves and raises
		/// OnGlobalPurchased. An unknown SKU logs an error and changes nothing.
		/// </summary>
		public static void Purchase( string _sku )
		{
			VirtualGood good = BankBundles.getBySKU( _sku );

			if( good == null )
			{
				Debug.LogError( "Not found good for " + _sku );
				return;
			}

			Player.Current.Items
				  .AddItem( good.id, good.amount, null, StatisticTag.IAP,
							ProcessMethod.NoCheck );
			GUIManager.Instance.CloseAllWindows();
			BankBundles.AddBuy( _sku );
			Player.Current.Save();
			OnGlobalPurchased
				.Execute( good );
		}

		/// <summary>
		/// Returns null when the name is unknown or when the item has no entry in its bound
		/// storage.
		/// </summary>
		public Item GetItem( string _name )
		{
			DatabaseEntry entry = ItemDatabase.instance.GetItemDataByName( _name );
			return ( entry != null ) ? GetItem( entry.id ) : null;
		}

		public Item GetItem( int _id )
		{
			return GetStorage( _id ).GetItem( _id );
		}

		[NotNull]
		protected Item GetItemForced( int _id )
		{
			return GetStorage( _id ).GetItemForced( _id );
		}

		[Obsolete( "Use GetItems() instead" )]
		public List<Item> GetItemTypesByCategory( ItemCategory _category )
		{
			return GetItems( _category );
		}

		[NotNull]
		public List<Item> GetItems( ItemCategory _category )
		{
			var res = new List<Item>();
			foreach( Storage s in Storages )
			{
				if( ( s.CategoryMask & ( 1 << (byte)_category ) ) > 0 )
				{
					res.AddRange( s.GetItems( _category ) );
				}
			}
			return res;
		}

		/// <summary>
		/// Out-of-range ids log an error and return true without changing anything. Otherwise the
		/// bound storage applies _method. On success the shown flag is set, the update events get
		/// isNewItem true only the first time, and adding the experience id triggers
		/// PlayerExperience.check.
		/// </summary>
		public bool AddItem( int _id, int _count, GameObject _object, StatisticTag _statisticTag,
							 ProcessMethod _method = ProcessMethod.Reject,
							 DisplayType _display = DisplayType.Normal )
		{
			if( !shownItems.IsInRange( _id ) )
			{
				Debug.LogError( "Item with ID " + _id + " is out of bounds" );
				return true;
			}
			if( !GetStorage( _id ).Add( _id, _count, _method ) )
			{
				return false;
			}
			bool isNewItem = !shownItems[_id];
			shownItems[_id] = true;
			OnItemsUpdate( _id, _count, _object, _statisticTag, _display, isNewItem );

			if( _id == ItemDatabase.instance.expId )
			{
				PlayerExperience.check();
			}
			return true;
		}

		public bool AddItem( Item _item, GameObject _object, StatisticTag _statisticTag,
							 ProcessMethod _method = ProcessMethod.Reject,
							 DisplayType _display = DisplayType.Normal )
		{
			if( _item == null )
			{
				return false;
			}
			// Count is cast to int before delegating to the id overload.
			return AddItem( _item.id, (int)_item.Count, _object, _statisticTag, _method, _display );
		}

		/// <summary>
		/// Checks the whole batch's capacity first and shows the extend-storage window if it
		/// doesn't fit, then adds each non-null entry with a positive count. Results of the single
		/// adds are not checked, and a null or empty list returns true.
		/// </summary>
		public bool AddItems( IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag,
							  ProcessMethod _method = ProcessMethod.Reject,
							  DisplayType _display = DisplayType.Normal )
		{
			if( _itemList == null || _itemList.Count == 0 )
			{
				return true;
			}

			if( !CanAddItems( _itemList, _method, true ) )
			{
				return false;
			}

			foreach( Item i in _itemList )
			{
				if( i == null || (int)i.Count <= 0 )
				{
					continue;
				}

				AddItem( i.id, (int)i.Count, _object, _statisticTag, _method, _display );
			}
			return true;
		}

		/// <summary>
		/// Fails without events when the bound storage holds fewer than _count. Events report the
		/// count negated, and the shown flag is left as it is.
		/// </summary>
		public bool RemoveItem( int _id, int _count, GameObject _object, StatisticTag _statisticTag,
								DisplayType _type = DisplayType.Normal )
		{
			if( !GetStorage( _id ).Remove( _id, _count ) )
			{
				return false;
			}
			OnItemsUpdate( _id, -_count, _object, _statisticTag, _type );
			return true;
		}

		public bool RemoveItem( ItemData _item, int _count, GameObject _object, StatisticTag _statisticTag,
								DisplayType _type = DisplayType.Normal )
		{
			if( _item == null )
			{
				return false;
			}

			return RemoveItem( _item.id, _count, _object, _statisticTag, _type );
		}

		public bool RemoveItem( Item _item, GameObject _object, StatisticTag _statisticTag,
								DisplayType _type = DisplayType.Normal )
		{
			if( _item == null )
			{
				return false;
			}

			return RemoveItem( _item.id, (int)_item.Count, _object, _statisticTag, _type );
		}

		public bool RemoveItem( Item _item, int _count, GameObject _object, StatisticTag _statisticTag,
								DisplayType _type = DisplayType.Normal )
		{
			if( _item == null )
			{
				return false;
			}

			return RemoveItem( _item.id, _count, _object, _statisticTag, _type );
		}

		public bool RemoveItems( IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag,
								 DisplayType _type = DisplayType.Normal )
		{
			// All counts are checked before any removal so the batch is all or nothing; a null
			// list passes the check and removes nothing.
			if( !CanRemoveItems( _itemList ) )
			{
				return false;
			}

			if( _itemList == null )
			{
				return true;
			}

			foreach( Item item in _itemList )
			{
				RemoveItem( item.id, (int)item.Count, _object, _statisticTag, _type );
			}

			return true;
		}

		public int ItemCount( int _id )
		{
			// Absent items count as 0.
			Item existing = GetItem( _id );
			return existing != null ? (int)existing.Count : 0;
		}

		public int ItemCount( string _name )
		{
			Item existing = GetItem( _name );
			return existing != null ? (int)existing.Count : 0;
		}

		public bool CanAddItem( int _id, int _count, ProcessMethod _method = ProcessMethod.Reject )
		{
			// A null tight storage means the bound storage accepts the add.
			return GetStorageTight( _id, _count, _method ) == null;
		}

		public bool CanAddItems( IList<Item> _itemList, ProcessMethod _method = ProcessMethod.Reject,
								 bool        _showExtentMessage = false )
		{
			// The batch check may name any storage that would overflow; it is passed to the extend
			// window only when requested.
			Storage tightStorage = GetStorageTight( _itemList, _method );
			if( tightStorage == null )
			{
				return true;
			}
			if( _showExtentMessage )
			{
				UIExtendStorageInterface.Show( tightStorage );
			}
			return false;
		}

		public bool CanRemoveItem( int _id, int _count )
		{
			// Compares against the current count, so a zero or negative _count always passes.
			return ItemCount( _id ) >= _count;
		}

		public bool CanRemoveItem( Item _item )
		{
			return _item != null && CanRemoveItem( _item.id, (int)_item.Count );
		}

		public bool CanRemoveItems( IList<Item> _itemList )
		{
			if( _itemList == null )
			{
				return true;
			}

			foreach( Item item in _itemList )
			{
				if( !CanRemoveItem( item ) )
				{
					return false;
				}
			}

			return true;
		}

		public int NotEnought( int _id, int _count )
		{
			// Shortfall clamped at zero: needing 10 while holding 7 gives 3, and holding 12 gives
			// 0.
			int res = _count - ItemCount( _id );
			return res > 0 ? res : 0;
		}

		public int NotEnought( Item _item )
		{
			return _item == null ? 0 : NotEnought( _id: _item.id, _count: (int)_item.Count );
		}

		/// <summary>
		/// Walks the list backwards, so shortfalls come out in reverse order as new Item(id, diff).
		/// Returns null when nothing is short, and a null list throws NullReferenceException.
		/// </summary>
		[CanBeNull]
		public List<Item> NotEnought( IList<Item> _itemList )
		{
			List<Item>  res = null;
			for( int i = _itemList.Count - 1; i >= 0; i-- )
			{
				Item r = _itemList[i];
				int diff = (int)r.Count - ItemCount( r.id );
				if( diff > 0 )
				{
					if( res == null )
					{
						res = new List<Item>(i + 1);
					}
					res.Add( new Item( r.id, diff ) );
				}
			}
			return res;
		}

		/// <summary>
		/// Empties every storage and clears the shown flags, keeping the arrays' sizes.
		/// </summary>
		public override void BeforeDeserialize()
		{
			foreach( Storage storage in Storages )
			{
				storage.Clear();
			}

			if( shownItems != null )
			{
				for( int i = shownItems.Length - 1; i >= 0; i-- )
				{
					shownItems[i] = false;
				}
			}
		}

		/// <summary>
		/// Restores the state in a fixed order. First, per-storage JSON is stashed by tag and the
		/// levels are read. Next, an optional top-level level and item list are applied, and levels
		/// grow to fit the loaded items. Then the items are restored, and finally the shown flags.
		/// </summary>
		public override void Deserialize( JsonObject _data )
		{
			foreach( Storage storage in Storages )
			{
				storage.Clear();
			}

			// Вычитываем складские данные
			var arrStorageData = JSONHelper.Get<JsonArray>( _data, "st" );

			if( arrStorageData != null )
			{
				// Saved entries are matched to storages by their "n" tag and only stashed here;
				// DeserializeStorage and DeserializeItems read the stash later.
				for( int i = arrStorageData.Count - 1; i >= 0; --i )
				{
					JsonObject oStorageData = (JsonObject)arrStorageData[i];

					string storageTag = JSONHelper.Get<string>( oStorageData, "n" );
					Storage curStorage =
						Array.Find( Storages, _storage => _storage.StorageName.Tag == storageTag );
					if( curStorage != null )
					{
						curStorage.BeforeDeserialize( oStorageData );
					}
					else
					{
						Debug.LogError( "Storage with tag " + storageTag + " not found" );
					}
				}
			}

			foreach( Storage storage in Storages )
			{
				storage.DeserializeStorage();
			}

			// A top-level "lv" (read as -1 when absent) overrides the level of every storage.
			int storageLevel = JSONHelper.Get<int>( _data, "lv", -1 );
			if( storageLevel >= 0 )
			{
				foreach( Storage storage in Storages )
				{
					storage.StorageLevel = storageLevel;
				}
			}

			// A flat top-level "i" list empties the storages and loads each item whose Data is
			// known into its bound storage with NoCheck.
			var arrItemData = JSONHelper.Get<JsonArray>( _data, "i" );

			if( arrItemData != null )
			{
				foreach( Storage storage in Storages )
				{
					storage.Clear();
				}

				foreach( JsonObject obj in arrItemData )
				{
					Item newItem = new Item( obj );
					if( newItem.Data != null )
					{
						GetStorage( newItem.id ).Add( newItem.id, (int)newItem.Count, ProcessMethod.NoCheck );
					}
				}
			}

			// Проверяем, что склад соответствует вместимости прогруженных итемов

			if( storageLevel >= 0 )
			{
				foreach( Storage storage in Storages )
				{
					while( storage.Size < storage.CurrentAmount )
					{
						storage.StorageLevel++;
					}
				}
			}

			// DeserializeItems sends each item to the storage bound to its id, not necessarily the
			// storage whose entry held it.
			if( arrStorageData != null )
			{
				foreach( Storage storage in Storages )
				{
					storage.DeserializeItems();
				}
			}
			else
			{
				foreach( Item item in itemsDefault )
				{
					GetStorage( item.id ).Add( item, ProcessMethod.NoCheck );
				}
			}

			// Without a saved "s" list, the experience, bank-currency and basic-currency ids plus
			// every item held are marked shown; otherwise only the listed ids that are within
			// range are set.
			var arrShownData = JSONHelper.Get<JsonArray>( _data, "s" );

			if( arrShownData == null || arrShownData.Count == 0 )
			{
				shownItems[ItemDatabase.instance.expId]          =
					shownItems[ItemDatabase.instance.bankCurrencyId]     =
						shownItems[ItemDatabase.instance.basicCurrencyId] =
							true;

				foreach( Storage storage in Storages )
				{
					foreach( Item i in storage.GetItems() )
					{
						shownItems[i.id] = true;
					}
				}
			}
			else
			{
				foreach( object obj in arrShownData )
				{
					int i = obj.Cast( 0 );
					if( shownItems.IsInRange( i ) )
					{
						shownItems[i] = true;
					}
				}
			}
		}

		/// <summary>
		/// Writes one object per storage under "st" and the shown ids under "s" in descending
		/// order; no top-level "lv" or "i" is written, so reloading this output takes the
		/// per-storage path.
		/// </summary>
		public override JsonObject Serialize()
		{
			var result = new JsonObject();

			var arStorageData = new JsonArray();
			foreach( Storage storage in Storages )
			{
				arStorageData.Add( storage.Serialize() );
			}
			result["st"] = arStorageData;

			JsonArray arrShownData = new JsonArray( shownItems.Length );
			for( int i = shownItems.Length - 1; i >= 0; i-- )
			{
				if( shownItems[i] )
				{
					arrShownData.Add( i );
				}
			}
			result["s"] = arrShownData;
			return result;
		}

		/// <summary>
		/// Ids outside the bindings array fall back to storage 0.
		/// </summary>
		[NotNull]
		public Storage GetStorage( int _itemId )
		{
			if( storageBindings.IsInRange( _itemId ) )
			{
				return storageBindings[_itemId];
			}
			return Storages[0];
		}

		/// <summary>
		/// A null, empty or unmatched tag returns storage 0.
		/// </summary>
		public Storage GetStorage( string _tag = null )
		{
			if( string.IsNullOrEmpty( _tag ) )
			{
				return Storages[0];
			}

			return Array.Find( Storages, _storage => _storage.StorageName.Tag == _tag ) ?? Storages[0];
		}

		/// <summary>
		/// Returns the bound storage when it would refuse the add, or null when the add fits.
		/// </summary>
		[CanBeNull]
		public Storage GetStorageTight( int _id, int _count, ProcessMethod _method = ProcessMethod.Reject )
		{
			Storage storage = GetStorage( _id );
			return !storage.CanAdd( _id, _count, _method ) ? storage : null;
		}

		/// <summary>
		/// Adds up the demand per storage: full counts under Reject, one unit per item under
		/// Truncate, skipping null and weightless items. NoCheck or a null list yields null.
		/// Returns the first storage in array order whose CurrentAmount plus demand exceeds Size.
		/// For example, Size 60 with 55 held and Reject adds of 3 and 4 gives 62, so that storage
		/// is returned.
		/// </summary>
		[CanBeNull]
		public Storage GetStorageTight( IList<Item> _itemsAdding, ProcessMethod _method = ProcessMethod.Reject )
		{
			if( _itemsAdding == null || _method == ProcessMethod.NoCheck )
			{
				return null;
			}

			int[] storagesNewCount = new int[Storages.Length];
			foreach( Item item in _itemsAdding )
			{
				if( item == null || item.IsWeightless )
				{
					continue;
				}

				int storageId = Storages.IndexOf( GetStorage( item.id ) );

				storagesNewCount[storageId] +=
					( _method == ProcessMethod.Reject ) ? (int)item.Count : 1;
			}

			for( int i = 0; i < storagesNewCount.Length; i++ )
			{
				Storage storage = Storages[i];
				int countDiff = storagesNewCount[i];

				if( countDiff > 0 &&
					storage.CurrentAmount + countDiff > storage.Size )
				{
					return storage;
				}
			}

			return null;
		}

		/// <summary>
		/// The target is 70% of _capacity rounded up, so 100 gives 70. Each storage gains levels
		/// until its Size reaches the larger of that target and its current amount; levels never go
		/// down.
		/// </summary>
		public void RecalcStorage( int _capacity )
		{
			_capacity = Mathf.CeilToInt( _capacity * 0.7f );
			foreach( Storage storage in Storages )
			{
				int needCount = Mathf.Max( storage.CurrentAmount, _capacity );
				while( storage.Size < needCount )
				{
					storage.StorageLevel++;
				}
			}
		}

		/// <summary>
		/// A bucket of items with a size that grows by level. CurrentAmount counts only
		/// non-weightless units and is kept in step with Items by Add, Remove and Clear.
		/// </summary>
		[Serializable]
		public class Storage
		{
			/// <summary>
			/// Set by InitCache; DeserializeItems and TryUpgrade call back through it.
			/// </summary>
			[NonSerialized]
			public PlayerItems Owner;

			public static event Action<Storage, GameObject> OnStorageUpdate;
			/// <summary>
			/// The Tag keys this storage in saves and in GetStorage(string).
			/// </summary>
			public StringLocale StorageName = (StringLocale)string.Empty;
			public      Sprite  StorageIcon;

			/// <summary>
			/// Bit n set means items of category n are bound here.
			/// </summary>
			public int CategoryMask;

			private int currentAmount;

			public int CurrentAmount
			{
				get { return currentAmount; }
				private set { currentAmount = value; }
			}

			[Tooltip( "Уровень склада" )] public int StorageLevel;

			[Tooltip( "Ресурсы необходимые для улучшения склада" )]
			public List<UpgradeItemsLevel> StorageUpgradeItems = new List<UpgradeItemsLevel>();

			[SerializeField]
			private List<Item> Items = new List<Item>();

			[Tooltip( "Начальная вместимость склада" ), SerializeField]
			private int defaultSize = 60;
			[Tooltip( "Дополнительное место при улучшении" ), SerializeField]
			private int bonusSize = 20;

			public int Size
			{
				// At level 2 with the default fields: 60 + 20 × 2 = 100.
				get { return defaultSize + ( bonusSize * StorageLevel ); }
			}

			/// <summary>
			/// One above Size: Add refuses only past this value, and going past Size alone just
			/// shows the extend window.
			/// </summary>
			public int MaxCapacity
			{
				get { return Size + 1; }
			}

			public int NextSize
			{
				get { return defaultSize + ( bonusSize * ( StorageLevel + 1 ) ); }
			}

			/// <summary>
			/// Walks the upgrade tiers from last to first and prices only those at or below the
			/// current level. A tier counts if it is Inherited or no tier has been counted yet, and
			/// its items are multiplied by the number of levels it spans. Tiers L0 (Inherited) and
			/// L3 at level 4 give 2 × L3 items (levels 3 to 4) plus 3 × L0 items (levels 0 to 2).
			/// An empty tier list returns null.
			/// </summary>
			public List<Item> UpgradePrice()
			{
				var strres = new List<Item>();

				if( StorageUpgradeItems.Count == 0 ) return null;

				int nextHierarchyLevel = int.MaxValue;
				bool incomingUpgrade = true;
				for( int i = StorageUpgradeItems.Count - 1; i >= 0; i-- )
				{
					UpgradeItemsLevel upg = StorageUpgradeItems[i];
					if( upg.Level <= StorageLevel )
					{
						if( upg.Inherited  || incomingUpgrade )
						{
							int mult = Mathf.Min( nextHierarchyLevel, StorageLevel ) - upg.Level + 1;
							if( mult > 0 )
							{
								foreach( Item item in upg.UpgradeItems )
								{
									AddItemsToListWithoutDuplicates(
										new Item( item.Data, (int)item.Count * mult ),
										strres
									);
								}

								incomingUpgrade = false;
							}
						}
					}

					nextHierarchyLevel = upg.Level - 1;
				}

				return strres;
			}

			public bool TryUpgrade( GameObject _mapObject = null )
			{
				// The price is removed all or nothing; a null price passes RemoveItems, so the
				// level rises with nothing paid.
				if( Owner.RemoveItems( UpgradePrice(), null, StatisticTag.RECIPE ) )
				{
					StorageLevel++;
					if( _mapObject != null )
					{
						ClickerObjectBase.PlayPuff( _mapObject.transform.position,
													"Puff" );
					}
					OnStorageUpdate
						.Execute( this, _mapObject );

					return true;
				}

				return false;
			}

			[CanBeNull]
			public Item GetItem( string _name )
			{
				foreach( Item item in Items )
				{
					if( item.name == _name )
					{
						return item;
					}
				}

				return null;
			}

			[CanBeNull]
			public Item GetItem( int _id )
			{
				foreach( Item item in Items )
				{
					if( item.id == _id )
					{
						return item;
					}
				}

				return null;
			}

			/// <summary>
			/// Adds a zero-count entry when the id is absent; CanAdd and Add call this too, so a
			/// capacity check alone can create an entry.
			/// </summary>
			[NotNull]
			public Item GetItemForced( int _id )
			{
				Item existingResource = GetItem( _id );

				if( existingResource == null )
				{
					existingResource = new Item( _id );
					Items.Add( existingResource );
				}

				return existingResource;
			}

			[NotNull]
			public List<Item> GetItems()
			{
				return Items;
			}

			[NotNull]
			public List<Item> GetItems( ItemCategory _category )
			{
				// Filters by each item's Data.category; the capacity of half the item count is
				// only a size hint.
				List<Item> result = new List<Item>(Items.Count / 2);
				foreach( Item i in Items )
				{
					if( i.Data.category == _category )
					{
						result.Add( i );
					}
				}
				return result;
			}

			/// <summary>
			/// NoCheck, and items with no Data or no weight, always pass; a MaxCapacity of zero or
			/// less counts as unlimited. Truncate needs just one free unit. Reject needs the total
			/// to stay below MaxCapacity: with Size 60 and 58 held, adding 2 passes (60 &lt; 61)
			/// but adding 3 does not.
			/// </summary>
			public bool CanAdd( int       _id, int _count,
								ProcessMethod _method = ProcessMethod.Reject )
			{
				switch( _method )
				{
				case ProcessMethod.NoCheck:
					return true;
				case ProcessMethod.Truncate:
					Item truncItem = GetItemForced( _id );
					if( truncItem.Data == null || truncItem.IsWeightless )
					{
						return true;
					}

					return MaxCapacity <= 0 ||
							MaxCapacity - CurrentAmount > 0;
				case ProcessMethod.Reject:
					Item item = GetItemForced( _id );

					if( item.Data == null || item.IsWeightless )
					{
						return true;
					}

					return MaxCapacity <= 0 ||
							CurrentAmount + _count < MaxCapacity;
				default:
					Debug.LogError( "Unknown method: " + _method );
					return false;
				}
			}

			public bool CanRemove( int _id, int _count )
			{
				// A zero count always succeeds, even for an absent item.
				if( _count == 0 )
				{
					return true;
				}

				Item item = GetItem( _id );
				return item != null && (int)item.Count >= _count;
			}

			/// <summary>
			/// NoCheck and weightless items skip the capacity logic. Past MaxCapacity, Truncate
			/// cuts the count to the free space (Max 61, 58 held, adding 5 adds 3) and fails when
			/// none is left, while Reject fails outright. The extend window appears only for the
			/// current player.
			/// </summary>
			public bool Add( int _id, int _count,
							 ProcessMethod _method = ProcessMethod.Reject )
			{
				Item item = GetItemForced( _id );
				if( _method != ProcessMethod.NoCheck && !item.IsWeightless )
				{
					int newCount = CurrentAmount + _count;
					if( newCount > MaxCapacity )
					{
						switch( _method )
						{
						case ProcessMethod.Truncate:
							_count = MaxCapacity - CurrentAmount;
							if( _count <= 0 )
							{
								if( Player.Current.IsCurrent() )
								{
									UIExtendStorageInterface.Show( this );
								}
								return false;
							}
							break;
						case ProcessMethod.Reject:
							if( Player.Current.IsCurrent() )
							{
								UIExtendStorageInterface.Show( this );
							}
							return false;
						}
					}

					// Going past Size but not past MaxCapacity still succeeds and only prompts an
					// extension.
					if( newCount > Size &&
						Player.Current.IsCurrent() )
					{
						UIExtendStorageInterface.Show( this );
					}
				}

				item += _count;

				// Weightless items change their own count but never CurrentAmount.
				if( !item.IsWeightless )
				{
					CurrentAmount += _count;
				}
				return true;
			}

			public bool Add( ItemData _item, int _count,
							 ProcessMethod _method = ProcessMethod.Reject )
			{
				if( _item == null )
				{
					return false;
				}

				return Add( _item.id, _count, _method );
			}

			public bool Add( Item _item,
							 ProcessMethod _method = ProcessMethod.Reject )
			{
				if( _item == null )
				{
					// A null Item returns true as a no-op, whereas the ItemData overload returns
					// false for null.
					return true;
				}
				return Add( _item.id, (int)_item.Count, _method );
			}

			public bool Remove( int _id, int _count )
			{
				Item item = GetItem( _id );
				// Fails without change when the item is absent or short; an item removed down to
				// zero keeps its entry in Items.
				if( item != null && (int)item.Count - _count >= 0 )
				{
					item -= _count;
					if( !item.IsWeightless )
					{
						CurrentAmount -= _count;
					}
					return true;
				}

				return false;
			}

			public bool Remove( ItemData _item, int _count )
			{
				if( _item == null )
				{
					return true;
				}

				return Remove( _item.id, _count );
			}

			public bool Remove( Item _item )
			{
				if( _item == null )
				{
					return true;
				}

				return Remove( _item.id, (int)_item.Count );
			}

			/// <summary>
			/// Also drops any stashed save data, so clearing between BeforeDeserialize and
			/// DeserializeItems discards it.
			/// </summary>
			public void Clear()
			{
				Items.Clear();
				CurrentAmount = 0;
				jsonData = null;
			}

			public JsonObject Serialize()
			{
				JsonObject res = new JsonObject();

				var arrItemData = new JsonArray( Items.Count );

				foreach( Item item in Items )
				{
					// Only entries with a positive count are written, next to the level and the
					// name tag.
					if( item != null && (int)item.Count > 0 )
					{
						arrItemData.Add( item.Serialize() );
					}
				}

				res["i"] = arrItemData;
				res["lv"] = StorageLevel;
				res["n"] = StorageName.Tag;
				return res;
			}

			/// <summary>
			/// Save data stashed by BeforeDeserialize, read by DeserializeStorage and
			/// DeserializeItems; DeserializeItems nulls it afterwards.
			/// </summary>
			private JsonObject jsonData;

			public void BeforeDeserialize( JsonObject _data )
			{
				jsonData = _data;
			}

			public void DeserializeStorage()
			{
				StorageLevel = JSONHelper.Get<int>( jsonData, "lv" );
			}

			/// <summary>
			/// Each restored item goes through Owner to the storage bound to its id, with NoCheck;
			/// entries whose Data is null are skipped.
			/// </summary>
			public void DeserializeItems()
			{
				JsonArray arrItemData = JSONHelper.Get<JsonArray>( jsonData, "i" );

				if( arrItemData != null )
				{
					foreach( JsonObject obj in arrItemData )
					{
						Item newItem = new Item( obj );
						if( newItem.Data != null )
						{
							Owner.GetStorage( newItem.id )
								  .Add( newItem, ProcessMethod.NoCheck );
						}
					}
				}

				jsonData = null;
			}

			/// <summary>
			/// One upgrade tier starting at Level; Inherited lets UpgradePrice keep charging this
			/// tier after a higher tier has already been counted.
			/// </summary>
			[Serializable]
			public class UpgradeItemsLevel
			{
				public int        Level;
				public bool       Inherited = true;

				public List<Item> UpgradeItems = new List<Item>();
			}
		}
	}
}
