/*
 * Runs customer NPCs that take quests generated from a shared pool, hold a spawner position while
 * a quest is open, and walk either a quest path or a wander path. A static registry is kept up to
 * date by the NPC create and destroy events. When the quest pool changes, every registered
 * customer, in shuffled order, either tries for a new quest or tries to walk to the quest path.
 * Completing a quest frees the position and starts a coroutine that waits a quarter of the pool
 * cooldown before TakeQuest runs again. Leaving IDLE clears that wait and starts movement, while
 * entering IDLE stops the unit and rejects the quest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using Prime31;
using Random = System.Random;

[RequireComponent(typeof(ComponentFilter))]
public class EntityCustomer : EntityNPC
{
	/// <summary>
	/// Shared by all instances; the static constructor's handlers add and remove entries, and the
	/// quest-pool handler reads it.
	/// </summary>
	private static List<EntityCustomer> customers;

	/// <summary>
	/// Both paths must be set through SetPath before TrySendToQuest or PlayHappy use them.
	/// </summary>
	private UnitPath walkPath, questPath;
	public int ShowLevel { get; private set; }
	/// <summary>
	/// Init keeps QuestLevel at or above ShowLevel, so quests never start before the view can
	/// exist.
	/// </summary>
	public int QuestLevel { get; private set; }
	/// <summary>
	/// Example: a cooldown of 100 gives RoundToInt(25) = 25 added to Clocks.time.
	/// </summary>
	private int QuestWaitTime { get { return Mathf.RoundToInt(CustomerSpawner.QuestPoolCooldown*0.25f); } }
	private byte MaxCustomers { get { return CustomerSpawner.MaxCustomers; } }
	/// <summary>
	/// Clocks.time at which the next quest may be taken; 0 means no wait is pending, and
	/// CanTakeQuest treats it as already passed.
	/// </summary>
	private long nextTimer;
	/// <summary>
	/// Held so StartTimer never starts a second wait, and so Destroy and OnStateChanged can stop
	/// it.
	/// </summary>
	private Coroutine timer;
	private ComponentAnimatorData anim;

	static EntityCustomer()
	{
		customers = new List<EntityCustomer>();

		OnNPCCreate += (_npc) =>
		{
			var customer = _npc as EntityCustomer;
			if (customer != null) customers.Add(customer);
		};

		OnNPCDestroy += (_npc) =>
		{
			var customer = _npc as EntityCustomer;
			if (customer != null) customers.Remove(customer);
		};

		CustomerSpawner.OnQuestPoolChanged += (_i) =>
		{
			// Iterates a shuffled copy of the registry, so the order in which customers claim free
			// positions varies between pool changes.
			foreach (var customer in customers.ToList().Shuffle())
			{
				if (customer.Quest == null)
					customer.TakeQuest();
				else
					customer.TrySendToQuest();
			}
		};
	}

	public override bool IsWaitingForQuest
	{
		// Also requires the spawner to report this customer as active.
		get { return base.IsWaitingForQuest && CustomerSpawner.IsActive(this); }
	}

	public TaskData Generator { get; private set; }

	protected override void Init()
	{
		base.Init();
		anim = GetData<ComponentAnimatorData>();
		var filter = GetSettings<ComponentFilterSettings>();
		// The FilterDatabase value supplies the TaskData used by GenerateQuest; without it
		// Generator is null and an error is logged.
		var quests = filter.GetValue<FilterDatabaseLocalData>();
		{
			if (quests == null)
			{
				Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
				Generator = null;
			}
			else Generator = quests.Entry as TaskData;
		}
		ShowLevel = EntityData.GetValue<int>("ShowLevel", 0);
		// Example: ShowLevel 5 and a stored QuestLevel of 3 give QuestLevel 5.
		QuestLevel = Mathf.Max(ShowLevel, EntityData.GetValue<int>("QuestLevel", 0));

		// Removed again in Destroy.
		Player.OnLevelUp += OnLevelUp;
	}

	private void OnLevelUp(Player _player)
	{
		// Retries the view, which ViewObjectInstantiate refuses below ShowLevel, then retries the
		// quest walk in case QuestLevel is now reached.
		ViewObjectCreate();
		TrySendToQuest();
	}

	protected virtual bool CanTakeQuest()
	{
		// Every condition must hold: no open quest, the wait elapsed, enough player level, and a
		// free spawner position.
		return Quest == null && nextTimer <= Clocks.time && Player.level >= QuestLevel &&
			CustomerSpawner.CanTakePosition(this);
	}

	private void TakeQuest()
	{
		if (!CanTakeQuest()) return;

		Quest = Player.Current.CitizenQuests.GenerateQuest(Generator);
		CustomerSpawner.TakePosition(this);

		TrySendToQuest(ViewObject == null);
	}

	public override bool TryCompleteQuest()
	{
		if (base.TryCompleteQuest())
		{
			if (ViewObject != null) ViewObject.StartCoroutineSafe(PlayHappy());
			return true;
		}
		return false;
	}

	protected override void CompleteQuest()
	{
		// Clearing first makes StartTimer compute a fresh deadline from now instead of keeping an
		// older one.
		nextTimer = 0;
		StartTimer();

		base.CompleteQuest();

		CustomerSpawner.FreePosition(this);
	}

	private IEnumerator PlayHappy()
	{
		unit.StopWalking();
		anim.SwitchToState("Happy");
		yield return null;
		// Waits for the rest of the current clip plus two clip lengths.
		yield return new WaitForSeconds(anim.AnimationTimeLeft + anim.AnimationLength*2f);
		// Non-IDLE customers resume wandering from the walk path's first point; IDLE ones stay
		// still.
		if (CurrentEntityState != EntityState.IDLE)
			unit.MoveAround(walkPath, walkPath.GetFirst());
		else
			unit.StopWalking();
	}

	public override bool TrySendToQuest(bool _instant = false)
	{
		if (CurrentEntityState == EntityState.IDLE) return false;

		if (Player.level < QuestLevel || ViewObject == null || Quest == null || !CustomerSpawner.IsActive(this))
			return false;

		if (!_instant)
		{
			// If the view already stands on a quest-path point, arrival fires at once; otherwise
			// the unit walks, and OnStop fires arrival when it reaches a point.
			var overlapping = questPath.GetOverlapping(ViewObjectWorldPosition);
			if (overlapping == null)
			{
				unit.MoveAround(questPath);
				isMoving = true;
			}
			else
			{
				unit.MoveAround(questPath, overlapping);
				isMoving = false;
				map.IsClickableReset(this);
				onGlobalArrived.Execute(this);
				onArrived.Execute(this);
			}
		}
		else
		{
			// Instant mode places the view at a random spot of a random quest-path point and fires
			// arrival without walking.
			var random = questPath.GetRandom();
			ViewObjectPosition = random.Point.GetRandomPoint();
			unit.MoveAround(questPath, random.Point);
			isMoving = false;
			map.IsClickableReset(this);
			onGlobalArrived.Execute(this);
			onArrived.Execute(this);
		}
		return true;
	}

	public void SetPath(UnitPath _questPath, UnitPath _walkPath)
	{
		walkPath = _walkPath;
		questPath = _questPath;
	} 

	private void StartTimer()
	{
		// An existing deadline is kept; a new one is set only when none is pending.
		if (nextTimer <= 0) nextTimer = Clocks.time + QuestWaitTime;

		if (CurrentEntityState != EntityState.IDLE)
			map.IsClickableSet(this, false, 5);

		// Runs on Controller; at most one wait coroutine exists at a time.
		if (timer == null) timer = Controller.StartCoroutineSafe(doTimer());
	}

	private IEnumerator doTimer()
	{
		yield return null;

		var waiter = new WaitForSeconds(1);
		// Polls once per second until Clocks.time reaches nextTimer.
		while (nextTimer > Clocks.time)
		{
			yield return waiter;
		}
		// If TakeQuest fails, nextTimer is still cleared, so the next attempt comes from the
		// pool-change handler, OnViewEnable or OnAfterStateChanged.
		TakeQuest();
		nextTimer = 0;
		timer = null;
	}

	protected override void OnStop(Unit _unit)
	{
		// Stops that are not on a quest-path point are ignored while moving, so the bell and
		// arrival events fire only on arrival.
		if (isMoving)
		{
			var overlapping = questPath.GetOverlapping(ViewObjectWorldPosition);
			if (overlapping == null)
			{
				return;
			}
			isMoving = false;
			map.IsClickableReset(this);
			onGlobalArrived.Execute(this);
			onArrived.Execute(this);
			AudioController.Play("bell");
		}

		// Every stop while the quest is waiting repeats the reminder.
		if (IsWaitingForQuest)
		{
			onQuestRemind.Execute(this, Quest);
		}
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		// Below ShowLevel no view is created; OnLevelUp tries again.
		if (Player.level < ShowLevel) return null;
		return base.ViewObjectInstantiate(_entity);
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		if (timer != null) Controller.StopCoroutine(timer);
		Player.OnLevelUp -= OnLevelUp;

		base.Destroy(_isClearing, _removeViewObject);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		// A non-IDLE customer tries for a quest and jumps straight to the quest path; failing
		// that, it is placed on a random walk-path point.
		if (CurrentEntityState != EntityState.IDLE)
		{
			TakeQuest();
			if (Quest != null && CustomerSpawner.CanTakePosition(this))
				CustomerSpawner.TakePosition(this, true);
			if (!TrySendToQuest(true) && walkPath != null)
			{
				map.IsClickableSet(this, false, 5);
				var random = walkPath.GetRandom();
				if (random.Point != null)
				{
					ViewObjectPosition = random.Point.GetRandomPoint();
					unit.MoveAround(walkPath, random.Point);
				}
			}
		}
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		// Losing the view releases the spawner position.
		CustomerSpawner.FreePosition(this);
	}

	public void PlayHello(Sprite needsIcon = null)
	{
		unit.StopWalking();
		unit.appearance.PlayCustomAnimation("Hello", true);
		// The reminder needs both an open quest and an icon argument; the icon itself is not used
		// here.
		if (Quest != null && needsIcon != null)
			onQuestRemind.Execute(this, Quest);
	}

	protected override void StartMoving()
	{
		if (CurrentEntityState == EntityState.IDLE) return;

		base.StartMoving();
		// Falls back to wandering when the quest walk is refused.
		if (!TrySendToQuest() && walkPath != null)
		{
			map.IsClickableSet(this, false, 5);
			var random = walkPath.GetRandom();
			if (random.Point != null)
			{
				unit.MoveAround(walkPath, random.Point);
			}
		}
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		nextTimer = 0;
		if (Quest != null)
		{
			// A restored quest is kept only if a position can be taken; otherwise it is
			// force-rejected, so no quest stays open without a position.
			if (CustomerSpawner.CanTakePosition(this, true))
				CustomerSpawner.TakePosition(this, true);
			else
			{
				Player.CitizenQuests.forceReject(Quest);
				Quest = null;
			}
		}
		else
		{
			// Without a quest the saved wait resumes; a missing "nxt" defaults to now, so the
			// timer fires on its first check.
			nextTimer = _data.Get("nxt", Clocks.time);
			StartTimer();
		}
	}

	public override JsonObject Serialize()
	{
		var obj = base.Serialize();
		// A deadline that has already passed is not written and loads as now.
		if (nextTimer >= Clocks.time) obj["nxt"] = nextTimer;
		return obj;
	}

	protected override EntityState OnStateChanged(EntityState _newState)
	{
		// Leaving IDLE cancels any pending wait, so OnAfterStateChanged can take a quest at once.
		if (CurrentEntityState == EntityState.IDLE && _newState != EntityState.IDLE)
		{
			nextTimer = 0;
			if (timer != null) Controller.StopCoroutine(timer);
			timer = null;
		}
		return base.OnStateChanged(_newState);
	}

	protected override void OnAfterStateChanged(EntityState _newState)
	{
		if (ViewObject == null || IsInitializing) return;
		if (_newState != EntityState.IDLE)
		{
			StartMoving();
			// Quests are taken only once the player has loaded.
			if (Player.Loaded)
			{
				TakeQuest();
				TrySendToQuest();
			}
		}
		else
		{
			unit.Stop();
			// Going IDLE stops the unit, drops the quest and restores clickability.
			TryRejectQuest();
			map.IsClickableReset(this);
		}
	}
}
