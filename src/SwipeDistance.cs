/*
 * Accumulates, per entity id, how far the pointer travels in viewport space while an entity is
 * dragged, and saves the totals with player data under the key "fdst". Init subscribes at load
 * time: drag events feed OnDrag, which keeps the last counted pointer point per entity in a
 * temporary map. Drag end clears that map, so each drag starts fresh. GetDistance reads the
 * totals.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public static class SwipeDistance
{
	/// <summary>
	/// Totals keyed by entity id, in viewport units times 100.
	/// </summary>
	private static readonly Dictionary<int, float> SlideDistance = new Dictionary<int, float>(32);

	/// <summary>
	/// Last counted pointer point per entity during the current drag.
	/// </summary>
	private static readonly Dictionary<Mimenia.SDK.Entities.EntityBase, Vector3> SlideDistanceTemp = new Dictionary<Mimenia.SDK.Entities.EntityBase, Vector3>(8);

	public static float GetDistance(EntityData _entity)
	{
		// A null entity gives 0 without a lookup.
		return _entity != null ? SlideDistance.GetOrDefault(_entity.id, 0f) : 0f;
	}

	public static float GetDistance(int _entityId)
	{
		return SlideDistance.GetOrDefault(_entityId, 0f);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		SowOrHarwestInterface.OnDrag += OnDrag;
		SowOrHarwestInterface.OnDragEnd += delegate
		{
			SlideDistanceTemp.Clear();
		};
		PlayerData.SerializationSubscribe<JsonObject>("fdst", Serialize, Deserialize);
	}

	private static void OnDrag(EntityView _view)
	{
		Vector3 viewportPoint = GameCamera.instance.camera.MouseViewport();
		if (!SlideDistanceTemp.ContainsKey(_view.Entity))
		{
			SlideDistanceTemp.Add(_view.Entity, viewportPoint);
			return;
		}
		float distance = (viewportPoint - SlideDistanceTemp[_view.Entity]).magnitude;
		// Moves under 0.001 are skipped without updating the stored point, so slow steps add up
		// until they pass that threshold. E.g. moving from (0.2,0.3) to (0.23,0.34) is 0.05 and
		// adds 5.
		if (!(distance < 0.001f))
		{
			int id = _view.Entity.EntityData.id;
			SlideDistanceTemp[_view.Entity] = viewportPoint;
			if (SlideDistance.ContainsKey(id))
			{
				SlideDistance[id] += distance * 100f;
			}
			else
			{
				SlideDistance.Add(id, distance * 100f);
			}
		}
	}

	private static JsonObject Serialize(Mimenia.SDK.Player _player)
	{
		JsonObject jsonObject = new JsonObject();
		JsonArray jsonArray = new JsonArray(SlideDistance.Count);
		foreach (KeyValuePair<int, float> item in SlideDistance)
		{
			// Values are floored to whole numbers, so fractions are lost on each save and load.
			JsonObject entry = new JsonObject
			{
				{
					"i",
					item.Key
				},
				{
					"v",
					Mathf.FloorToInt(item.Value)
				}
			};
			jsonArray.Add(entry);
		}
		jsonObject["d"] = jsonArray;
		return jsonObject;
	}

	private static void Deserialize(Mimenia.SDK.Player _player, JsonObject _jsonObject)
	{
		// Clears first so that loading replaces the totals. Entries with a missing or negative "i"
		// are skipped, and a duplicate id makes Add throw.
		SlideDistance.Clear();
		JsonArray jsonArray = Mimenia.SDK.JSONHelper.Get<JsonArray>(_jsonObject, "d", null);
		if (jsonArray == null)
		{
			return;
		}
		foreach (JsonObject item in jsonArray)
		{
			int id = Mimenia.SDK.JSONHelper.Get(item, "i", -1);
			if (id >= 0)
			{
				SlideDistance.Add(id, Mimenia.SDK.JSONHelper.Get(item, "v", 0f));
			}
		}
	}
}
