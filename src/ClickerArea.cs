/*
 * Spawns pooled clicker objects at random points inside box-collider zones, with at most MaxCount
 * alive at once. Activate builds a list of pairs, each holding a group and one clicker entry for a
 * group index. It then either spawns one pair at random or restarts a coroutine that walks the
 * shuffled list until the cap is reached. TrySpawn and ActivateForce place each object and add it
 * to the shared objects list, and Deactivate removes it again. Groups are saved as a flat Savedata
 * array of group index and collider, and rebuilt from that array after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Candlelight;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class ClickerArea : MonoBehaviour, ISerializationCallbackReceiver
{
	/// <summary>
	/// Индекс сохранения
	/// </summary>
	[SerializeField, PropertyBackingField("Index")] private int index = -1;
	/// <summary>
	/// Владелец этой зоны
	/// </summary>
	[SerializeField, CanBeNull] private ClickerManager owner;

	/// <summary>
	/// Максимальное число кликеров одновременно на этой зоне
	/// </summary>
	[Tooltip("Максимальное число сгенерированных кликеров")]
	public int MaxCount = 5;

	private List<ParsedInfo>	info;
	private List<ClickerObject> objects;

	private Coroutine activationRoutine;

	#region Serialized
	[Serializable]
	private struct Savedata
	{
		public int GroupIndex;
		public BoxCollider Collider;

		public Savedata(int _groupIndex, BoxCollider _collider)
		{
			GroupIndex = _groupIndex;
			Collider = _collider;
		}

		public Savedata(ClickerGroup _group)
		{
			if (_group == null)
			{
				GroupIndex = -1;
				Collider = null;
			}
			else
			{
				GroupIndex = _group.GroupIndex;
				Collider = _group.Collider;
			}
		}
	}
	[SerializeField, HideInInspector] private Savedata[] groupIndexes = new Savedata[0];

	[SerializeField] public List<ClickerGroup> Groups = new List<ClickerGroup>();
	#endregion 
	
	/// <summary>
	/// Группа кликиров, которая размещается в зоне <see cref="ClickerArea"/>
	/// </summary>
	public class ClickerGroup
	{
		[SerializeField]                    private ClickerArea                  owner;
		private                                    ClickerManager.PrefabGroup cached;
		[SerializeField, CanBeNull] public         BoxCollider                  Collider;
		[SerializeField]                    private int                          groupIndex = -1;

		public ClickerGroup(ClickerArea _owner)
		{
			owner = _owner;

			Group = null;
			Collider = null;
		}

		public ClickerGroup(ClickerArea _owner, int _index, BoxCollider _cldr)
		{
			owner = _owner;

			groupIndex = _index;
			Collider = _cldr;
		}

		public ClickerGroup(ClickerArea _owner, ClickerManager.PrefabGroup _group, BoxCollider _cldr)
		{
			owner = _owner;

			Group = _group;
			Collider = _cldr;
		}

		public ClickerManager.PrefabGroup Group
		{
			// Looks the prefab group up from the manager by groupIndex on first read and caches
			// it. The setter stores only the index and clears the cache, so the next read looks it
			// up again.
			get { return cached ?? (cached = owner != null ? owner.Owner.FindGroup<ClickerManager.PrefabGroup>(groupIndex) : null); }
			set
			{
				// A null group stores -1, the same as the unset default. Assigning the current
				// index keeps the cache.
				int val = value != null ? value.Index : -1;

				if (val == groupIndex)
					return;

				groupIndex = val;
				cached = null;
			}
		}

		public int GroupIndex => groupIndex;

		public BoxCollider GetCollider()
		{
			if (Collider != null)
				return Collider;

			// With no collider set, a random unlocked area's border is used, so repeated calls can
			// return different zones.
			return AreaManager.instance.AreasUnlocked.GetRandom().area.ZoneBorder;
		}
	}

	public ClickerManager Owner => owner;
	public int Index
	{
		get
		{
			// The id comes from the manager's counter the first time it is read while an owner is
			// set. Without an owner it stays -1.
			if (index == -1 && owner != null)
				index = owner.GetNextId();

			return index;
		}
	}

	public int Count => objects?.Count ?? 0;

	public void Activate(int _index, bool _onlyOne = false)
	{
		if (Groups.Count == 0)
			return;

		if (objects == null)
			objects = new List<ClickerObject>(MaxCount);

		if (info == null)
			info = new List<ParsedInfo>(Groups.Count<<2);

		// Pairs for an index are added only once: if any entry with that index already exists,
		// they are reused. Otherwise one pair is added for each clicker entry of every group with
		// that index.
		if (info.Find(pi => pi.Group.GroupIndex.Equals(_index)) == null)
			foreach (ClickerGroup grp in Groups.FindAll(grp => grp.GroupIndex.Equals(_index)))
				foreach (ClickerManager.ClickerObjectInfo inf in grp.Group.Clickers)
					info.Add(new ParsedInfo(grp, inf));

		// The cap is checked after the list is filled, so a full area still records the pairs for
		// later calls.
		if (objects.Count >= MaxCount)
			return;

		if (_onlyOne)
		{
			List<ParsedInfo> matches = info.FindAll(pi => pi.Group.GroupIndex.Equals(_index));
			if (matches.Count > 0)
				TrySpawn(matches.GetRandom());
			return;
		}

		// The whole list is shuffled, so entries from indexes activated earlier are included.
		// Starting the routine first stops any running one.
		info.Shuffle();

		if (activationRoutine != null) StopCoroutine(activationRoutine);
		activationRoutine = StartCoroutine(activeRoutine());
	}

	private IEnumerator activeRoutine()
	{
		yield return new WaitForSeconds(Random.Range(.5f, 2f));

		if (info.Count == 0)
		{
			activationRoutine = null;
			yield break;
		}

		// The list is walked again and again until objects reaches MaxCount. A spawn waits 2 to 5
		// seconds before the next one. A miss yields one frame, so with no available groups the
		// routine checks every frame.
		for (; ;)
			for (int i = 0; i < info.Count; i++)
			{
				if (objects.Count >= MaxCount)
				{
					activationRoutine = null;
					yield break;
				}

				if (TrySpawn(info[i]))
				{
					yield return new WaitForSeconds(2f + Random.value * 3f);
				}
				else
				{
					yield return null;
				}
			}
	}

	private bool TrySpawn(ParsedInfo _info)
	{
		int count = _info.Group.Group.AvailableCount;
		// A group with no available count gives false and spawns nothing.
		if (count <= 0) return false;

		var pool = PoolManager.Pools["clickers"];

		ClickerObject co = pool.Spawn(_info.Info.Object.name).GetComponent<ClickerObject>();

		Transform cTh  = co.transform;
		BoxCollider zone = _info.Group.GetCollider();
		cTh.SetParent(transform);

		// A point within 1 unit of an existing object (squared distance ≤ 1) is rejected, at most
		// four times. After that, the next random point is kept without a check. The loop can only
		// exit with closeAsFck false.
		sbyte     attempts = 4;
		bool closeAsFck;
		do
		{
			closeAsFck = false;
			cTh.position = zone.GetRandomPoint();

			if (attempts <= 0) break;

			foreach (var o in objects)
				if ((o.transform.position - cTh.position).sqrMagnitude > 1f)
					continue;
				else
				{
					closeAsFck = true;
					attempts--;
					break;
				}
		} while (closeAsFck);

		co.Init(_info.Group.Group, _info.Info, this, zone);
		// Each spawn is counted against its group through Usages.
		_info.Group.Group.Usages++;
		objects.Add(co);
		return !closeAsFck;
	}

	public void Deactivate(ClickerObject _obj)
	{
		// This only frees a slot under MaxCount; the object itself is left as it is.
		objects.Remove(_obj);
	}

	public void Clear()
	{
		if (objects == null)
			return;

		foreach (ClickerObject clickerObject in objects)
			Destroy(clickerObject.gameObject);

		objects.Clear();
	}

	public void OnBeforeSerialize()
	{
		// Reading Index makes sure an id is assigned before the value is saved.
		index = Index;

		groupIndexes = new Savedata[Groups.Count];
		for (var i = 0; i < Groups.Count; i++)
			groupIndexes[i] = new Savedata(Groups[i]);
	}

	public void OnAfterDeserialize()
	{
		// Without an owner, Groups is kept as it is. Rebuilt groups hold only the index and
		// collider, and look up their prefab group on first read.
		if (owner == null)
			return;

		Groups = new List<ClickerGroup>(groupIndexes.Length);

		foreach (Savedata save in groupIndexes)
			Groups.Add(new ClickerGroup(this, save.GroupIndex, save.Collider));
	}
	
	
	private class ParsedInfo
	{
		public ClickerGroup Group;
		public ClickerManager.ClickerObjectInfo Info;

		public ParsedInfo(ClickerGroup _group, ClickerManager.ClickerObjectInfo _info)
		{
			Group = _group;
			Info = _info;
		}
	}

	public GameObject ActivateForce(ItemData item = null)
	{
		GameObject result = null;

		// Activate must have run first, since it fills info and objects. This path checks neither
		// MaxCount nor the available count.
		if (info == null || objects == null)
			return result;

		List<ParsedInfo> cachedInfo = new List<ParsedInfo>(info);
		if (item != null)
		{
			// The item filter keeps entries whose icon name contains the item's icon name. If
			// nothing matches, null is returned.
			cachedInfo = info.FindAll(t => t.Info.Icon.name.Contains(item.icon.name));
		}

		foreach (ParsedInfo inf in cachedInfo)
		{
			var pool = PoolManager.Pools["clickers"];
			ClickerObject co = pool.Spawn(inf.Info.Object.name).GetComponent<ClickerObject>();

			Transform cTh  = co.transform;
			BoxCollider zone = inf.Group.GetCollider();
			cTh.SetParent(transform);

			sbyte     attempts = 4;
			bool closeAsFck;
			do
			{
				closeAsFck = false;
				cTh.position = zone.GetRandomPoint();

				if (attempts <= 0) break;

				foreach (var o in objects)
					if ((o.transform.position - cTh.position).sqrMagnitude > 1f)
						continue;
					else
					{
						closeAsFck = true;
						attempts--;
						break;
					}
			} while (closeAsFck);

			co.Init(inf.Group.Group, inf.Info, this, zone);
			inf.Group.Group.Usages++;
			objects.Add(co);
			result = co.gameObject;
			// Only the first entry is spawned.
			break;
		}

		return result;
	}
}
