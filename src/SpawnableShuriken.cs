/*
 * Pooled particle effect that returns itself to its pool once the particle system, on this object
 * or its first child, has no live particles, checked every half second. SetTarget makes it copy a
 * transform's position and rotation, or a fixed rotation, until the target is gone or inactive,
 * then despawn.
 */
using UnityEngine;
using System.Collections;

public class SpawnableShuriken : SpawnableProp {

	public new ParticleSystem particleSystem { get; protected set; }
	protected bool alive;

	protected Transform target;

	[SerializeField] protected bool constrainSpecificRotation;
	[SerializeField] protected Vector3 targetRotationEulers;
	protected Quaternion targetRotation;

	protected override void Awake() {
		base.Awake();
		particleSystem = (bool)GetComponent<ParticleSystem>()? GetComponent<ParticleSystem>() : transform.GetChild(0).GetComponent<ParticleSystem>();

		targetRotation = Quaternion.Euler(targetRotationEulers);
	}

	protected override void OnSpawned(SpawnPool spawnPool) {
		base.OnSpawned(spawnPool);
		alive = true;
		StartCoroutine(ExpireRoutine());
	}

	protected override void OnDespawned() {
		base.OnDespawned();

		if ((bool)particleSystem) {
			particleSystem.Clear(true);
		}
		// Clearing alive ends any FollowTarget loop left running from the previous spawn.
		alive = false;
		target = null;
	}

	public void SetTarget(Transform target) {
		this.target = target;
		StartCoroutine(FollowTarget());
	}

	protected virtual IEnumerator FollowTarget() {
		while (alive && target && target.gameObject.activeInHierarchy) {
			transform.position = target.position;
			transform.rotation = constrainSpecificRotation? targetRotation : target.rotation;
			yield return null;
		}
		Despawn();
	}

	protected override IEnumerator DurationRoutine() {
		while (particleSystem.IsAlive(true)) {
			yield return new WaitForSeconds(0.5f);
		}
	}
}
