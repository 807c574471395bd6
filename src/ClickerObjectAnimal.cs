/*
 * Clicker object driven by a Unit character, animated through either an Animator or a
 * SkeletonAnimation found under it. On spawn it starts wandering inside the spawn box. On collect
 * it stops moving, plays the click animation and starts the base shrink-and-despawn a second
 * later.
 */
using UnityEngine;
using Extensions = Mimenia.SDK.Extensions;

public class ClickerObjectAnimal : ClickerObject
{
	[SerializeField] protected Unit animal;

	protected Animator mechanim;
	protected SkeletonAnimation spine;

	public string AnimationName = "Click";

	private static int IsHungry = Animator.StringToHash("IsHungry");
	private static int MoveAlways = Animator.StringToHash("MoveAlways");
	private static int Move = Animator.StringToHash("Move");

	protected override void Awake()
	{
		base.Awake();

		// A Unit assigned in the inspector takes priority; otherwise the first Unit in the
		// children is used, and both animation lookups search under that Unit.
		if (animal == null)
		{
			animal = GetComponentInChildren<Unit>();
		}
		mechanim = animal.GetComponentInChildren<Animator>();
		spine = animal.GetComponentInChildren<SkeletonAnimation>();
	}

	protected override void OnInit()
	{
		base.OnInit();

		animal.appearance = animal.appearanceNode.GetComponent<UnitAppearance>();

		if (mechanim != null)
		{
			mechanim.SetBool(IsHungry, false);
			mechanim.SetBool(MoveAlways, true);
		}

		if (spine != null)
		{
			spine.AnimationName = string.Empty;
		}

		// Wandering starts from a point inside the spawn box and uses the box's X and Z size as
		// the ground extent.
		animal.MoveAroundGlobal(SpawnArea.GetPoint(), new Vector2(SpawnArea.size.x, SpawnArea.size.z));
	}

	protected override void OnCollected()
	{
		IsClickable = false;

		animal.StopWalking();

		// Stopping the Unit's coroutines keeps its walk logic from restarting the Move animation
		// over the click animation.
		animal.StopAllCoroutines();

		if (mechanim != null)
		{
			mechanim.SetBool(MoveAlways, false);
			mechanim.ResetTrigger(Move);
			mechanim.Play(AnimationName);

			// The one-second delay lets the click animation show before the base tween shrinks the
			// object to zero. With no animator of either kind, the base collect runs at once.
			this.CallTimeout(base.OnCollected, 1f);
		}
		else if (spine != null)
		{
			spine.AnimationName = AnimationName;
			spine.Update();

			this.CallTimeout(base.OnCollected, 1f);

		}
		else
		{
			base.OnCollected();
		}
	}
}
