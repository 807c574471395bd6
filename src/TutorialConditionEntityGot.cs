/*
 * Completes the step once the player owns at least Count entities of the configured EntityData.
 * Begin counts immediately and completes if enough exist. Otherwise it listens to
 * EntityBuilder.OnGlobalBuilt and recounts after each finished build of that entity type until End
 * unsubscribes.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEntityGot : TutorialCondition
{
	public const string Name = "Conditions/EntityGot";

	public EntityData Entity;
    [Tooltip("Необходимое минимальное количество сущностей данного вида для продолжения. Строящиеся не включены в расчёт")]
    public int Count = 1;
    [Tooltip("Включать ли ещё не достроенные здания в расчёт?")]
    public bool IncludeNotComplete;

	/// <summary>
	/// The entities of this kind the player has; ones still being built count only with
	/// IncludeNotComplete.
	/// </summary>
	private int CountGot()
	{
		List<EntityBase> _entities = Player.Current.Entities.GetEntities(Entity);
		int _tmp = 0;

	    // Entities whose runtime type is EntityBuilder are skipped unless IncludeNotComplete is
	    // set. With Count 2 and two non-builder entities plus one EntityBuilder, the result is 2
	    // and the step passes.
	    for (var i = _entities.Count - 1; i >= 0; i--)
	    {
	        if (!IncludeNotComplete & _entities[i] is EntityBuilder) 
				continue;
			
			++_tmp;
	    }
		return _tmp;
	}

	protected override void Begin()
	{
        if (CountGot() >= Count)
		{
			Complete();
			return;
		}
		EntityBuilder.OnGlobalBuilt += OnBuilt;
	}

	protected override void End()
	{
		EntityBuilder.OnGlobalBuilt -= OnBuilt;
	}

	/// <summary>
	/// Only notifications with _isBuilt true for the same EntityData trigger a recount, and the
	/// whole count is redone rather than incremented.
	/// </summary>
	private void OnBuilt(EntityBase _entityBase, bool _isBuilt)
	{
		if (!_isBuilt || _entityBase.EntityData != Entity) 
			return;

		if (CountGot() < Count)
			return;

		Complete();
	}
}
