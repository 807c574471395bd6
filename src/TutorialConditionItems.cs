/*
 * Completes the step once the player's items satisfy CanRemoveItems for the Required list. It
 * checks on Begin and again after each inventory update until End unsubscribes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionItems : TutorialCondition
{
	public const string Name = "Conditions/Items";

	[Tooltip("Игрок должен собрать указанное количество предметов для выполнения условия")]
	public Item[] Required;

	protected override void Begin()
	{
		if (Check())
		{
			Complete();

			return;
		}
		Player.Current.Items.ItemsUpdatedEvent += Check;
	}

	protected override void End()
	{
		Player.Current.Items.ItemsUpdatedEvent -= Check;
	}

	/// <summary>
	/// Updates for item ids not in Required are ignored. With Required holding ids 5 and 7, a
	/// change to id 9 skips the full check.
	/// </summary>
	private void Check(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		var found = false;
		foreach (var item in Required)
		{
			if (item.id != _pId)
				continue;

			found = true;
			break;
		}
		if (!found)
			return;

		if (Check())
			Complete();
	}

	private bool Check()
	{
		return Player.Current.Items.CanRemoveItems(Required);
	}
}
