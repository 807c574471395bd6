/*
 * Collectable item pickups placed in the world, each showing its item's icon. Create spawns one
 * from the clickers pool when an ItemObject prefab is registered there, or otherwise builds one
 * from scratch. Create and Destroy keep the static Items list in step. A tap moves the item into
 * the player's inventory and plays the collect animation. All listed items with an item and
 * IsSaved set are written to player data under "iobj" and recreated on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Extensions = Mimenia.SDK.Extensions;
using JSONHelper = Mimenia.SDK.JSONHelper;

[RequireComponent(typeof(Billboard))]
public class ItemObject : ClickerObjectBase
{
	/// <summary>
	/// The pool lookup runs once; afterwards ClickerPrefab stays null when the pool or the prefab
	/// was absent.
	/// </summary>
	private static bool CheckedPrefab = false;
	private static ItemObject ClickerPrefab = null;

	private Item _item;
	public Item Item
	{
		get { return _item; }
		set
		{
			_item = value;
			ApplyItem();
		}
	}

	public SpriteRenderer Sprite;

	public bool IsSaved = true;

	private void ApplyItem()
	{
		if (Sprite == null) return;

		// Clearing the item also clears the sprite.
		Sprite.sprite = _item != null ? _item.Data.icon : null;
	}

	void OnTap()
	{
		if (_item == null) return;

		// If the inventory refuses the item, the object stays in the world and can be tapped
		// again.
		if (!Player.Current.Items.AddItem(Item, gameObject, Mimenia.SDK.Plugins.StatisticTag.COLLECT)) return;

		Items.Remove(this);
		_item = null;

		OnCollected();
	}
	
	static SpawnPool Pool;

	protected override void Reset()
	{
		base.Reset();

		cldr.size = new Vector3(1, 1, 0);

		Sprite = GetComponentInChildren<SpriteRenderer>();
		if (Sprite == null)
		{
			Sprite = gameObject.AddComponent<SpriteRenderer>();
			Sprite.material = Materials.Get(MaterialType.Sprite);
		}
	}

	public static ItemObject Create(Item _item, Vector3 _position)
	{
		if (!CheckedPrefab)
		{
			CheckedPrefab = true;

			if (PoolManager.Pools.ContainsKey("clickers"))
			{
				Pool = PoolManager.Pools["clickers"];

				if (Pool.prefabs.ContainsKey("ItemObject"))
				{
					ClickerPrefab = Pool.prefabs["ItemObject"].GetComponent<ItemObject>();
				}
			}
		}

		ItemObject _obj;
		if (ClickerPrefab == null)
		{
			// Without a prefab, Reset builds the collider and sprite that a prefab would carry.
			_obj = new GameObject(_item.name).AddComponent<ItemObject>();
			_obj.Reset();
		}
		else
		{
			_obj = Pool.Spawn(ClickerPrefab.transform).GetComponent<ItemObject>();
		}

		Items.Add(_obj);

		_obj.Item = _item;

		_obj.transform.position = _position;

		return _obj;
	}

	public static void Destroy(ItemObject _object)
	{
		if (ClickerPrefab == null)
		{
			Destroy(_object.gameObject);
		}
		else
		{
			Pool.Despawn(_object.transform);
		}

		// Destroy also unlists the object, which the load path relies on.
		Items.Remove(_object);
	}

	public static readonly List<ItemObject> Items = new List<ItemObject>();

	#region Saving

	void OnEnable()
	{
		// Each enable, including reuse from the pool, replays the pop-in and briefly blocks taps.
		OnInit();
	}

	[RuntimeInitializeOnLoadMethod]
	private static void InitSave()
	{
		PlayerData.SerializationSubscribe<JsonArray>("iobj", OnSerialize, OnDeserialize);
	}

	private static JsonArray OnSerialize(Player _player)
	{
		// With no items, null is returned. Items without an item or with IsSaved off are skipped,
		// and only X and Z of the position are written.
		if (Items.Count == 0) return null;

		var _data = new JsonArray(Items.Count);
		foreach (var _item in Items)
		{
			if (_item.Item == null) continue;
			if (!_item.IsSaved) continue;

			_data.Add(new JsonObject
				{
					{ "i", _item.Item.Serialize() },
					{ "p", _item.transform.position.SerializeXZ() }
				});
		}

		return _data;
	}

	private static void OnDeserialize(Player _player, JsonArray _data)
	{
		// Goes backward because Destroy removes each entry from Items during the loop.
		for (int _index = Items.Count - 1; _index >= 0; _index--)
		{
			Destroy(Items[_index]);
		}

		if (_data == null) return;

		foreach (JsonObject _o in _data)
		{
			Create(new Item(JSONHelper.Get<JsonObject>(_o, "i")), JSONHelper.Get<JsonObject>(_o, "p").DeserializeAsVector3());
		}
	}

	#endregion
}
