/*
 * Pooled UI element that remembers its pool when spawned and returns itself there on Despawn.
 */
using UnityEngine;

public class SpawnableUI : MonoBehaviour {
	protected SpawnPool pool;

	protected virtual void OnSpawned(SpawnPool pool) {
		this.pool = pool;
	}

	protected virtual void OnDespawned() {
	}

	public virtual void Despawn() {
		pool.Despawn(transform, pool.transform);
	}
}
