/*
 * Drives the required Animator with random variation: after a first delay of one to two intervals
 * it repeatedly sets "random" to a fresh value and fires "switch", waiting 0.85 to 1.15 intervals
 * between.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (Animator))]
public class RandomAnimator : MonoBehaviour {
	private Animator animator;

	[SerializeField] float triggerInterval = 2f;
	public float TriggerInterval {
		get {
			return triggerInterval;
		}
		set {
			triggerInterval = value < 2f? 2f : value;
		}
	}

	void Awake() {
		animator = GetComponent<Animator>();
		StartCoroutine(switcher());
	}

	IEnumerator switcher() {
		yield return new WaitForSeconds(triggerInterval*(1f + Random.value));
		while (true) {
			animator.SetFloat("random", Random.value);
			animator.SetTrigger("switch");

			yield return new WaitForSeconds(triggerInterval*(0.85f + 0.3f*Random.value));
		}
	}
}
