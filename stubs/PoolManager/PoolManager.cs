// Stands in for Path-o-logical Games' PoolManager (in the global namespace, as the game's callers
// use it): named SpawnPools that keep despawned instances of each prefab inactive for reuse. Spawn
// takes an inactive instance (or instantiates a new one), activates it and sends it
// OnSpawned(pool); Despawn sends OnDespawned, deactivates it and puts it back.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	/// <summary>Every live SpawnPool, by poolName.</summary>
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	/// <summary>Makes a new GameObject "&lt;poolName&gt;Pool" holding a SpawnPool, which
	/// registers itself under poolName.</summary>
	public SpawnPool Create(string poolName)
	{
		var owner = new GameObject(poolName + "Pool");
		return owner.AddComponent<SpawnPool>();
	}

	public SpawnPool this[string poolName]
	{
		get
		{
			SpawnPool pool;
			if (!TryGetValue(poolName, out pool))
				throw new KeyNotFoundException("PoolManager has no pool named '" + poolName + "'");
			return pool;
		}
	}

	public bool ContainsKey(string poolName)
	{
		SpawnPool pool;
		return TryGetValue(poolName, out pool);
	}

	public bool TryGetValue(string poolName, out SpawnPool pool)
	{
		if (pools.TryGetValue(poolName, out pool) && pool != null)
			return true;
		pool = null;
		return false;
	}

	/// <summary>Destroys the pool's GameObject (with its instances); false if there is no such
	/// pool.</summary>
	public bool Destroy(string poolName)
	{
		SpawnPool pool;
		if (!TryGetValue(poolName, out pool))
			return false;
		pools.Remove(poolName);
		Object.Destroy(pool.gameObject);
		return true;
	}

	internal void Add(SpawnPool pool)
	{
		if (ContainsKey(pool.poolName))
		{
			Debug.LogError("PoolManager: a pool named '" + pool.poolName + "' exists already");
			return;
		}
		pools[pool.poolName] = pool;
	}

	internal void Remove(SpawnPool pool)
	{
		SpawnPool registered;
		if (pools.TryGetValue(pool.poolName, out registered) && ReferenceEquals(registered, pool))
			pools.Remove(pool.poolName);
	}
}

/// <summary>The pooled instances of one prefab.</summary>
[System.Serializable]
public class PrefabPool
{
	public Transform prefab;

	/// <summary>Instances made (inactive) as soon as the pool gets this PrefabPool.</summary>
	public int preloadAmount = 1;

	internal SpawnPool spawnPool;
	internal readonly List<Transform> spawned = new List<Transform>();
	internal readonly List<Transform> despawned = new List<Transform>();

	public PrefabPool() { }

	public PrefabPool(Transform prefab)
	{
		this.prefab = prefab;
	}

	internal Transform Instantiate(Vector3 position, Quaternion rotation)
	{
		GameObject go = Object.Instantiate(prefab.gameObject, position, rotation);
		return go.transform;
	}

	internal void Preload()
	{
		for (int i = spawned.Count + despawned.Count; i < preloadAmount; i++)
		{
			Transform inst = Instantiate(prefab.position, prefab.rotation);
			inst.gameObject.SetActive(false);
			inst.SetParent(spawnPool.group, true);
			despawned.Add(inst);
		}
	}
}

public class SpawnPool : MonoBehaviour
{
	/// <summary>Name the pool is registered under; empty means the GameObject's name without
	/// "(Clone)" and a trailing "Pool".</summary>
	public string poolName = string.Empty;

	/// <summary>When false, instances are parented to the pool's transform while spawned (unless
	/// a parent is given) and while despawned.</summary>
	public bool dontReparent;

	/// <summary>The prefab pools set up in the scene, created on Awake.</summary>
	public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();

	/// <summary>The pool's PrefabPools, by prefab name.</summary>
	[System.NonSerialized]
	public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

	/// <summary>The pooled prefabs, by name.</summary>
	[System.NonSerialized]
	public readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();

	public Transform group
	{
		get { return transform; }
	}

	void Awake()
	{
		if (string.IsNullOrEmpty(poolName))
		{
			poolName = gameObject.name.Replace("(Clone)", string.Empty);
			if (poolName.EndsWith("Pool") && poolName.Length > 4)
				poolName = poolName.Substring(0, poolName.Length - 4);
		}

		foreach (PrefabPool pp in _perPrefabPoolOptions)
		{
			if (pp != null && pp.prefab != null)
				CreatePrefabPool(pp);
		}

		PoolManager.Pools.Add(this);
	}

	void OnDestroy()
	{
		PoolManager.Pools.Remove(this);
	}

	/// <summary>Adds a PrefabPool (keyed by its prefab's name) and makes its preload
	/// instances.</summary>
	public void CreatePrefabPool(PrefabPool prefabPool)
	{
		string name = prefabPool.prefab.name;
		if (prefabPools.ContainsKey(name))
		{
			Debug.LogError("SpawnPool " + poolName + ": prefab '" + name + "' already has a PrefabPool");
			return;
		}
		prefabPool.spawnPool = this;
		prefabPools[name] = prefabPool;
		prefabs[name] = prefabPool.prefab;
		prefabPool.Preload();
	}

	/// <summary>The PrefabPool of this prefab, or null.</summary>
	public PrefabPool GetPrefabPool(GameObject prefab)
	{
		foreach (PrefabPool pp in prefabPools.Values)
		{
			if (pp.prefab != null && pp.prefab.gameObject == prefab)
				return pp;
		}
		return null;
	}

	public PrefabPool GetPrefabPool(Transform prefab)
	{
		return prefab == null ? null : GetPrefabPool(prefab.gameObject);
	}

	/// <summary>Spawns the pooled prefab with this name.</summary>
	public Transform Spawn(string prefabName)
	{
		Transform prefab;
		if (!prefabs.TryGetValue(prefabName, out prefab))
			throw new KeyNotFoundException("SpawnPool " + poolName + " has no prefab named '" + prefabName + "'");
		return Spawn(prefab, prefab.position, prefab.rotation, null);
	}

	public Transform Spawn(Transform prefab)
	{
		return Spawn(prefab, prefab.position, prefab.rotation, null);
	}

	public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
	{
		return Spawn(prefab, position, rotation, null);
	}

	/// <summary>Reuses an inactive instance of the prefab or makes a new one (a prefab not yet
	/// pooled gets a PrefabPool), places it, activates it and sends it OnSpawned(this).</summary>
	public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		PrefabPool pp = GetPrefabPool(prefab);
		if (pp == null)
		{
			pp = new PrefabPool(prefab) { preloadAmount = 0 };
			CreatePrefabPool(pp);
		}

		Transform inst = null;
		while (pp.despawned.Count > 0 && inst == null)
		{
			inst = pp.despawned[0];
			pp.despawned.RemoveAt(0); // an instance destroyed meanwhile is dropped
		}
		if (inst == null)
			inst = pp.Instantiate(position, rotation);

		if (parent != null)
			inst.SetParent(parent, true);
		else if (!dontReparent && inst.parent != group)
			inst.SetParent(group, true);
		inst.position = position;
		inst.rotation = rotation;

		pp.spawned.Add(inst);
		inst.gameObject.SetActive(true);
		inst.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
		return inst;
	}

	public bool IsSpawned(Transform instance)
	{
		return FindSpawned(instance) != null;
	}

	PrefabPool FindSpawned(Transform instance)
	{
		if (instance == null)
			return null;
		foreach (PrefabPool pp in prefabPools.Values)
		{
			if (pp.spawned.Contains(instance))
				return pp;
		}
		return null;
	}

	/// <summary>Sends OnDespawned, deactivates the instance and keeps it for reuse.</summary>
	public void Despawn(Transform instance)
	{
		PrefabPool pp = FindSpawned(instance);
		if (pp == null)
		{
			Debug.LogError("SpawnPool " + poolName + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool");
			return;
		}

		instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		if (!dontReparent)
			instance.SetParent(group, true);
		pp.spawned.Remove(instance);
		pp.despawned.Add(instance);
	}

	/// <summary>Despawns and then moves the instance under the given parent.</summary>
	public void Despawn(Transform instance, Transform parent)
	{
		if (!IsSpawned(instance))
		{
			Despawn(instance); // logs the error
			return;
		}
		Despawn(instance);
		instance.SetParent(parent, true);
	}

	/// <summary>Despawns after the given seconds, if it is still spawned then.</summary>
	public void Despawn(Transform instance, float seconds)
	{
		StartCoroutine(DespawnAfter(instance, seconds));
	}

	IEnumerator DespawnAfter(Transform instance, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (IsSpawned(instance))
			Despawn(instance);
	}
}
