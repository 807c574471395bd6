using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Resource particles spawned from the "particles" pool: one particle per unit of the amount (up to
/// maxParticles) leaves the emitter in turn and flies to the target (a transform, or else a world
/// point). When the last one has arrived the emitter goes back to its pool.
/// </summary>
public class AttractedParticles : MonoBehaviour
{
	[SerializeField]
	private int maxParticles = 10;

	[SerializeField]
	private float emitInterval = 0.05f;

	[SerializeField]
	private float flightTime = 0.8f;

	/// <summary>
	/// Starts the particles towards _target (or _targetPosition) and returns how many there are;
	/// their flight is drawn by the particle system, its timing kept here. _onEmit runs as each one leaves,
	/// _onArrive as each one arrives, _onLastArrive when the last one has.
	/// </summary>
	public int Set(Transform _target, Vector3 _targetPosition, int _amount, Action _onArrive, Action _onLastArrive, Action _onEmit)
	{
		int count = Mathf.Clamp(Mathf.Abs(_amount), 1, Mathf.Max(1, maxParticles));
		StopAllCoroutines();
		StartCoroutine(Emit(count, _onArrive, _onLastArrive, _onEmit));
		return count;
	}

	private IEnumerator Emit(int _count, Action _onArrive, Action _onLastArrive, Action _onEmit)
	{
		// The first one leaves on the next frame: callers first set their counter up with the
		// count Set returns (HUD steps it on each emit).
		yield return null;
		for (int i = 0; i < _count; i++)
		{
			if (_onEmit != null)
				_onEmit();
			bool last = i == _count - 1;
			StartCoroutine(Fly(last, _onArrive, _onLastArrive));
			if (!last)
				yield return new WaitForSeconds(emitInterval);
		}
	}

	private IEnumerator Fly(bool _last, Action _onArrive, Action _onLastArrive)
	{
		yield return new WaitForSeconds(flightTime);
		if (_onArrive != null)
			_onArrive();
		if (!_last)
			yield break;
		if (_onLastArrive != null)
			_onLastArrive();

		SpawnPool pool;
		if (PoolManager.Pools.TryGetValue(Hash.poolParticles, out pool) && pool.IsSpawned(transform))
			pool.Despawn(transform);
		else
			gameObject.SetActive(false);
	}
}
