/*
 * Completes a tutorial step when a named event, found by reflection on TargetType, is raised; what
 * the event handlers receive is ignored. Begin finds the event as static or instance according to
 * Type and collects the objects to subscribe on: null for a static event, or the owner's matching
 * targets, their data, the player's component or the UI targets. It then attaches one generated
 * handler per target. Invoked completes at once unless Type is AllTargets, where each target must
 * fire once. End detaches the handlers.
 */
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEvent : TutorialCondition
{
	public const string  Name = "Conditions/Event";
	public const string Description = "Срабатывает при выполнении события. Результат роли не играет - лишь сам факт выполнения.";

	public TypeSerialized TargetType;
	public string EventName;
	public byte Cost = 2;
	public EventType Type;

	public override int GetCost()
	{
		return Cost;
	}
	
	//Владелец события будет добавлен сюда при Begin
	private readonly List<object> InvokeTargets = new List<object>();
	private EventInfo ev;
	private readonly List<System.Delegate> dels = new List<System.Delegate>();
	private byte invokeCount;
	
	protected override void Begin()
	{
		invokeCount = 0;
		
		// Public and non-public members are both searched; AnyTarget and AllTargets both look for
		// an instance event.
		ev = TargetType.Type.GetEvent(EventName, BindingFlags.Public | BindingFlags.NonPublic | (Type == EventType.Static ? BindingFlags.Static : BindingFlags.Instance));
		if (ev == null)
		{
			Debug.LogError("Event not found!");
			// With no event to subscribe to, the step completes at once instead of waiting.
			Complete();
			return;
		}
		if (Type == EventType.Static)
		{
			// A static event has no instance, so the single null entry yields exactly one handler.
			InvokeTargets.Add(null);
		}
		else if (typeof (EntityBase).IsAssignableFrom(TargetType))
		{
			foreach (var target in Owner.Targets)
			{
				// The type must match exactly, so subclasses of TargetType are skipped.
				if (target.GetType() != TargetType.Type)
					continue;

				InvokeTargets.Add(target);
			}
		}
		else if (typeof (iComponentData).IsAssignableFrom(TargetType))
		{
			foreach (var target in Owner.Targets)
			{
				var _dat = target.GetData(TargetType);
				InvokeTargets.Add(_dat);
			}
		}
		else if (typeof (Mimenia.SDK.PlayerStored).IsAssignableFrom(TargetType))
		{
			InvokeTargets.Add(Mimenia.SDK.Player.Current.GetComponent(TargetType));
		}
		else
		{
			foreach (var uiTarget in Owner.UITargets)
			{
				InvokeTargets.Add(uiTarget);
			}
		}
		if (InvokeTargets.Count == 0)
		{
			Debug.Log("No targets found/selected. Was unable to subscribe to non-static event!");
			Complete();
			return;
		}
		// Each target gets its own handler, so AllTargets can tell which of them fired.
		dels.Clear();
		for (var i = 0; i < InvokeTargets.Count; i++)
		{
			var index = i;
			// Copying i into index gives each closure its own value; with three targets the
			// handlers call Invoked(0), Invoked(1) and Invoked(2).
			dels.Add(Delegates.Make(ev, () => Invoked(index)));
			ev.AddEventHandler(InvokeTargets[i], dels[i]);
		}
	}

	protected override void End()
	{
		// dels[i] was built for InvokeTargets[i], so each target gets back the same delegate
		// instance that was added.
		for (var i = InvokeTargets.Count - 1; i >= 0; i--)
			ev.RemoveEventHandler(InvokeTargets[i], dels[i]);
	}

	protected void Invoked(int _index)
	{
		Debug.Log("Invoked!");
		
		if (Type != EventType.AllTargets)
			Complete();
		else
		{
			// A target counts once: its handler goes as soon as it has fired.
			ev.RemoveEventHandler(InvokeTargets[_index], dels[_index]);
			// With three targets, the third distinct target to fire brings invokeCount to 3 and
			// completes the step.
			if (++invokeCount >= InvokeTargets.Count)
				Complete();
		}
	}

	public enum EventType
	{
		//static
		Static,
		//Срабатывает на всех только ОДИН из объектов в пределах вида - один раз
		AnyTarget,
		//Вызывает проверку на всех
		AllTargets,
	}
}
