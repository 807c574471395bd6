/*
 * A minimal IDropTarget that offers its own GameObject as the target, with no animator and no drop
 * trigger.
 */
using UnityEngine;

using Mimenia.SDK.GUI;

public class DropTargetSample : MonoBehaviour, IDropTarget
{
	#region IDropTarget implementation
	public GameObject GetTarget () { return gameObject; }

	public Animator GetAnimator () { return null; }

	public string GetAnimatorDropTriggerName () { return null; }
	#endregion
}
