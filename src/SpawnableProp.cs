/*
 * Base for pooled props: OnSpawned records the pool, Despawn runs and clears the one-shot
 * onDespawn callback before returning the object to that pool, and ExpireRoutine despawns once
 * DurationRoutine, which here waits one frame, ends.
 */
using UnityEngine;
using System.Collections;

public class SpawnableProp : MonoBehaviour {
	public delegate void EventHandler();

	protected SpawnPool pool;
	protected Transform transform;
	protected GameObject gameObject;

	public EventHandler onDespawn;

	protected virtual void Awake() {
		transform = base.transform;
		gameObject = base.gameObject;
	}

	protected virtual void OnSpawned(SpawnPool pool) {
		this.pool = pool;
	}

	protected virtual void OnDespawned() {
	}

	public virtual void Despawn() {
		if (onDespawn != null) {
			onDespawn.Invoke();
			onDespawn = null;
		}
		pool.Despawn(transform, pool.transform);
	}

	protected virtual IEnumerator ExpireRoutine() {
		yield return StartCoroutine(DurationRoutine());
		Despawn();
	}

	protected virtual IEnumerator DurationRoutine() {
		yield return null;
	}
}
