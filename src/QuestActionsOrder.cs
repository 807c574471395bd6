/*
 * Runs a quest's QuestActions stages one after another, advancing when the running stage reports
 * it stopped and stopping itself when no stage is left. Global events report the order's name,
 * stage index and stage name on each start and end. The current stage index and every stage's data
 * are saved, and Instantiate clones the order along with its tasks' objective state.
 */
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class QuestActionsOrder : MonoBehaviour, Mimenia.SDK.ISerializable<JsonObject>
{
	public static event Action<string, int, string> onGlobalActionBegin;
	public static event Action<string, int, string> onGlobalActionEnd;
	
	public QuestData OwnerQuest;

	public event Action<QuestActions> OnStartEvent;

	public List<QuestActions> Acts = new List<QuestActions>();

	private int stage = 0;

	private QuestActions active;
	public QuestActions Active { get { return active; } }
	
	[NonSerialized]
	public bool IsComplete = false;
	
	/// <summary>
	/// Does nothing while a stage runs. Looks up the act at the current index with null as
	/// fallback; when there is none the order has run out and stops.
	/// </summary>
	public void Begin()
	{
		if (active != null)
			return;

		active = Acts.Get( stage, (QuestActions) null ); 

		if (active == null)
		{
			Stop();
			return;
		}

		onGlobalActionBegin.Execute(name, stage, active.name);
		active.OnStopEvent += OnStop;
		// Orders is set before Begin so the stage can report its index in its begin event.
		active.Orders = this;
		active.Begin();
		OnStartEvent.Execute( active );
	}

	/// <summary>
	/// Unsubscribes from the finished stage, then advances the index and starts the next stage,
	/// chaining through Acts until Begin finds none.
	/// </summary>
	private void OnStop( ITutorialStageController _tutorialStageController )
	{
		_tutorialStageController.OnStopEvent -= OnStop;
		if (active != null)
		{
			onGlobalActionEnd.Execute(name, stage, active.name);
		}
		active = null;
		stage++;
		Begin();
	}

	/// <summary>
	/// The index is reset before the end event, so the event always reports stage 0. Unsubscribing
	/// before Stop keeps the stopped act from advancing the order.
	/// </summary>
	public void Stop()
	{
		stage = 0;
		if (active != null)
		{
			active.OnStopEvent -= OnStop;
			active.Stop();
			onGlobalActionEnd.Execute(name, stage, active.name);
		}
		else
		{
			onGlobalActionEnd.Execute(name, 0, string.Empty);
		}
		active = null;
		this.OnStopEvent.Execute();
	}

	public void Destroy()
	{
		// Clearing the listeners first means destroying the order does not notify them as a normal
		// stop.
		this.OnStopEvent = null;
		Stop();
		Destroy( this.gameObject );
	}

	public event Action OnStopEvent;

	#region Serialization

	/// <summary>
	/// Saves nothing when no stage is running. Otherwise stores the stage index, the completion
	/// flag only when true, and every act's data in act order.
	/// </summary>
	public JsonObject Serialize()
	{
		if (ReferenceEquals(active, null))
			return null;

		var obj = new JsonObject();
		
		obj["s"] = stage;

		if (IsComplete)
		{
			obj["cmp"] = true;
		}

		var questsData = new JsonArray(Acts.Count);
		foreach (var quest in Acts)
		{
			questsData.Add(quest.Serialize());
		}

		obj["da"] = questsData;

		return obj;
	}

	public bool GotSavedata { get; private set; }
	
	public void Deserialize(JsonObject _data)
	{
		GotSavedata = _data != null;

		// Missing keys fall back to stage 0 and not complete.
		stage = _data.Get( "s", 0 );

		this.IsComplete = _data.Get("cmp", false);

		var objectiveData = _data.Get<JsonObject>("d", null);
		if (objectiveData != null)
		{
			var questActions = Acts.Get( stage, (QuestActions) null);
			if (questActions != null)
			{
				questActions.Deserialize( objectiveData );
			}
		}

		var questsData = _data.Get<JsonArray>("da", null);
		if (questsData != null)
		{
			// Entries are matched to acts by position; entries without a matching act are skipped.
			for (int i = 0; i < questsData.Count; i++)
			{
				var quest = Acts.Get(i, (QuestActions) null);

				if (quest == null)
					continue;

				quest.Deserialize((JsonObject) questsData[i]);
			}
		}
	}

	#endregion

	/// <summary>
	/// The clone is assumed to share this order's layout: each clone task's objectives are
	/// force-initialized and then overwritten with the source task's objective state.
	/// </summary>
	public QuestActionsOrder Instantiate()
	{
		var go = Instantiate(this.gameObject);
		var goAct = go.GetComponent<QuestActionsOrder>();

		for (int i = this.Acts.Count - 1; i >= 0; i--)
		{
			var a  = Acts[i].AllObjectives;
			var b = goAct.Acts[i].AllObjectives;
			for (int j = a.Length - 1; j >= 0; j--)
			{
				b[j].InitObjectives(true);
				a[j].CopyObjectiveTo(b[j]);
			}
		}
		
		return goAct;
	}
}
