/*
 * Completes the tutorial step when any of the owner's citizen targets reports a sale. Begin keeps
 * the EntityNPC targets, logs an error and completes if there are no targets or none of them is a
 * citizen, and otherwise subscribes to each citizen's OnSold. End unsubscribes and drops the list.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using System.Collections.Generic;

public class TutorialConditionCitizenQuestDone : TutorialCondition
{
	public const string Name = "Conditions/QuestDoneNPC";

	private List<EntityNPC> citizens;

	protected override void Begin()
	{
		if (Owner.Targets.Count == 0)
		{
			UnityEngine.Debug.LogError("No targets selected. Can't select a quest");
			Complete();
			return;
		}

		citizens = new List<EntityNPC>();
		for (int i = Owner.Targets.Count - 1; i >= 0; i--)
		{
			EntityNPC entityNPC = Owner.Targets[i] as EntityNPC;
			if (entityNPC != null)
			{
				citizens.Add(entityNPC);
			}
		}

		if (citizens.Count == 0)
		{
			UnityEngine.Debug.LogError("No customers selected! Aborting!");
			Complete();
		}
		else
		{
			foreach (EntityNPC current in citizens)
			{
				current.OnSold += new System.Action<EntityNPC, QuestInfo>(citizen_OnSold);
			}
		}
	}

	private void citizen_OnSold(EntityNPC arg1, QuestInfo arg2)
	{
		Complete();
	}


	protected override void End()
	{
		if (citizens != null)
		{
			foreach (EntityNPC current in citizens)
			{
				// A new delegate instance still removes the handler, because delegates for the
				// same method and target compare equal.
				current.OnSold -= new System.Action<EntityNPC, QuestInfo>(citizen_OnSold);
			}
		}
		citizens = null;
	}
}
