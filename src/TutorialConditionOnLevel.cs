/*
 * Completes the step when the current player's level reaches Level. This happens either on the
 * level-up event or, with WaitForAnimation, after a count-slider animation for the experience item
 * ends.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionOnLevel : TutorialCondition
{
	public const string Name = "Conditions/OnLevel";

	public int Level = 1;
	public bool WaitForAnimation = true;

	protected override void Begin()
	{
		// Checking the player directly completes at once if the level is already high enough;
		// IsComplete then skips subscribing.
		OnLvlUp(Mimenia.SDK.Player.Current);

		if (IsComplete)
			return;

		if (WaitForAnimation)
			UICountSlider.OnAnimationEnd += AnimWait;
		else
			Mimenia.SDK.Player.OnLevelUp += OnLvlUp;
	}

	/// <summary>
	/// WaitForAnimation must hold the same value as it had at Begin, or the matching handler is not
	/// removed.
	/// </summary>
	protected override void End()
	{
		if (WaitForAnimation)
			UICountSlider.OnAnimationEnd -= AnimWait;
		else
			Mimenia.SDK.Player.OnLevelUp -= OnLvlUp;
	}

	private void OnLvlUp(Mimenia.SDK.Player _player)
	{
		if (_player.IsCurrent() && _player.level >= Level)
			Complete();
	}

	private void AnimWait(Item _item)
	{
		if (_item.id != ItemDatabase.instance.expId || Mimenia.SDK.Player.Current.level < Level)
			return;

		Complete();
	}
}
