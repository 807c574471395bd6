using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// View part of an ancient: plays the reward animation when its reward is collected. While it
/// plays, isPlayingAnim is set and EntityAncient ignores taps.
/// </summary>
public class AncientView : MonoBehaviour, IEntityView
{
	public Animator Animator;
	public string CollectState = "Collect";

	private EntityAncient ancient;

	public bool isPlayingAnim { get; private set; }

	public void Init(EntityBase _base, EntityData _data)
	{
		if (ancient != null)
		{
			ancient.OnRewardCollected -= OnRewardCollected;
		}
		ancient = _base as EntityAncient;
		if (ancient != null)
		{
			ancient.OnRewardCollected += OnRewardCollected;
		}
	}

	void OnDestroy()
	{
		if (ancient != null)
		{
			ancient.OnRewardCollected -= OnRewardCollected;
		}
	}

	private void OnRewardCollected()
	{
		if (Animator == null || !gameObject.activeInHierarchy)
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(PlayAnim());
	}

	private IEnumerator PlayAnim()
	{
		isPlayingAnim = true;
		Animator.Play(CollectState);
		// One frame for the animator to enter the state, then its length.
		yield return null;
		yield return new WaitForSeconds(Animator.GetCurrentAnimatorStateInfo(0).length);
		isPlayingAnim = false;
	}
}
