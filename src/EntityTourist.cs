/*
 * Drives a tourist NPC that claims a stall-like ITouristTarget, takes that target's quest, walks
 * to it and, after up to QuestsMax completions, walks to the spawner's enter point and waits.
 * Targets are shared through static lists: freeTargets holds unclaimed ones, allTargets holds
 * every live one, and TargetConnections maps each claimed target to its tourist. Entity create and
 * destroy events and player loading keep these lists current. When no target is free, the tourist
 * waits WaitTime clock units on a coroutine, then recreates its view and tries again. The claimed
 * target, the pending wait and the completion count are saved, and the claim is restored after
 * every entity has loaded.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityTourist : EntityNPC
{
	public const int WaitTime = 120;
    public const int QuestsMax = 3;

    private static List<ITouristTarget> freeTargets = new List<ITouristTarget>();
    private static List<ITouristTarget> allTargets = new List<ITouristTarget>();
    private static readonly Dictionary<ITouristTarget, EntityTourist> TargetConnections = new Dictionary<ITouristTarget, EntityTourist>();
    private static bool IsFreeing = false;

    public int QuestsComplete { get; private set; }

    public static EntityTourist GetTourist(ITouristTarget _target)
    {
        return TargetConnections.GetOrDefault(_target);
    }

    static EntityTourist ()
    {
        // Seeds the pools from the entities of the player current when the class is first used.
        // Later changes arrive through OnCreated and OnDestroyed, and the pools are emptied before
        // each player load.
        freeTargets.AddRange(Player.Current.Entities.GetEntities<ITouristTarget>());
        allTargets.AddRange(freeTargets);

        Player.OnBeforeLoad += (_player, _b) =>
        {
            freeTargets.Clear();
            allTargets.Clear();
            TargetConnections.Clear();
        };

        OnEntityCreate += OnCreated;
        OnEntityDestroy += OnDestroyed;
    }

    protected override void Init()
    {
        base.Init();
        IsTemporary = false;
    }

    private static void OnCreated(EntityBase _entityBase)
    {
        ITouristTarget target = _entityBase as ITouristTarget;
        if (ReferenceEquals(target, null)) return;

        freeTargets.Add(target);
        allTargets.Add(target);
    }

    private static void OnDestroyed(EntityBase _entityBase, bool _b)
    {
        // When the flag is true, the target stays registered in every pool.
        if (_b) return;

        ITouristTarget target = _entityBase as ITouristTarget;
        if (ReferenceEquals(target, null)) return;

        TargetConnections.Remove(target);
        freeTargets.Remove(target);
        allTargets.Remove(target);
    }

    private ITouristTarget currentTarget;

    private Coroutine timer;
    private long nextTimer;
    private Coroutine onStopResume;
    private Coroutine animRoutine;

    void FreeCurrentTarget()
    {
        // Does nothing while the player is not loaded, so the pools emptied for a load are not
        // refilled with stale targets.
        if (!Player.Loaded) return;

        if (currentTarget != null)
        {
            currentTarget.OnTaskChanged -= OnTaskChanged;

            TargetConnections.Remove(currentTarget);
            // A target is returned to the free pool only while it is still registered, so
            // destroyed targets are not revived.
            if (allTargets.Contains(currentTarget)) freeTargets.Add(currentTarget);
            currentTarget = null;
        }
    }

    void TakeQuest(bool _sendTo = true)
    {
        // Does nothing while a quest is held, a wait is pending, a completion animation runs, or
        // the round's quest limit is reached.
        if (Quest != null || Clocks.time < nextTimer || animRoutine != null || QuestsComplete >= QuestsMax) return;

        ITouristTarget oldTarget = currentTarget;

        // The old target is unsubscribed but goes back to the free pool only after the pick.
        // Because of this, the pick below always lands on a different target.
        if (oldTarget != null) oldTarget.OnTaskChanged -= OnTaskChanged;
        
        List<ITouristTarget> tempList = freeTargets.FindAll(t => t.CanGetTask());

        currentTarget = tempList.GetRandom();

        if (oldTarget != null)
        {
            if (allTargets.Contains(oldTarget)) freeTargets.Add(oldTarget);
            TargetConnections.Remove(oldTarget);
        }

        // No target could be claimed, so the tourist hides from clicks and waits before trying
        // again.
        if (currentTarget == null)
        {
            StartTimer();
            return;
        }

        map.IsClickableReset(this);

        TargetConnections.Replace(currentTarget, this);
        currentTarget.OnTaskChanged += OnTaskChanged;

        freeTargets.Remove(currentTarget);

        Quest = currentTarget.GetTask();

        // Shows the first task's item icon over the tourist as its request.
        if (Quest != null && Quest.tasks.Count > 0) SetFeedingImage(Quest.tasks.First().Data.icon);

        if (_sendTo) TrySendToQuest(false);
    }

    void OnTaskChanged()
    {
        if (currentTarget == null) return;

        // The target changed its task, for example after a stall reset, so the quest is refetched
        // and listeners are reminded.
        Quest = currentTarget.GetTask();

        EntityNPC.onQuestRemind.Execute(this, Quest);
    }

    void StartTimer()
    {
        // A wait already pending keeps its deadline, so repeated calls do not push it back.
        if (nextTimer <= 0) nextTimer = Clocks.time + EntityTourist.WaitTime;

        map.IsClickableSet(this, false, 5);

        // Only one timer coroutine runs, and it cannot start while the controller is inactive.
        if (timer == null && Controller.isActiveAndEnabled) timer = Controller.StartCoroutine(doTimer());
    }

    IEnumerator doTimer()
    {
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1);

        while (Clocks.time < nextTimer || animRoutine != null) yield return waiter;

        nextTimer = 0;
        timer = null;

        // A finished round starts over, so the tourist can take QuestsMax more quests.
        if (QuestsComplete >= QuestsMax) QuestsComplete = 0;

        ViewObjectCreate();

        TakeQuest();
    }

    public override bool TrySendToQuest(bool _instant)
    {
        if (currentTarget == null || Quest == null) return false;

        CurrentEntityState = EntityState.NONE;

		// Cancels any pending idle wander so it cannot redirect the walk to the target.
		if (onStopResume != null) {
			unit.StopCoroutine (onStopResume);
			onStopResume = null;
		}

		map.IsClickableReset (this);

		if (!_instant)
		{
			isMoving = unit.Move (currentTarget.GetTargetPosition ());
			if (!isMoving)
            {
                // A failed path is handled like an arrival so the idle wander logic takes over.
                OnStop(unit);
            }
		} else
		{
			// Instant mode places the view at the target, stops and raises both arrival events
			// without walking.
			ViewObjectPosition = currentTarget.GetTargetPosition ();
			unit.Move (currentTarget.GetTargetPosition ());
			isMoving = false;
			OnStop (unit);

			onGlobalArrived.Execute (this);
            onArrived.Execute(this);
		}

		return true;
    }

    protected override void OnStop(Unit _unit)
    {
        base.OnStop(unit);

        switch (CurrentEntityState)
        {
            // MOVE is set only for the walk to the enter point after a round, so arriving there
            // hides the tourist and starts its wait.
            case EntityState.MOVE:
                StartTimer();
                ViewObjectDestroy();
                break;

            // ATTACK is set by Leave, so reaching the exit removes the entity.
            case EntityState.ATTACK:
                Destroy(false, true);
                break;
			default:
				if (onStopResume == null) {
					// Schedules one wander 8 to 15 seconds later, either back to the claimed
					// target or near a random registered target. onStopResume is cleared before
					// moving, so a failed move can call OnStop again and schedule the next try.
					onStopResume = unit.CallTimeout (() => {
						onStopResume = null;

						if (currentTarget != null) {
							if (!unit.Move (currentTarget.GetTargetPosition ())) {
								isMoving = false;
                                OnStop(unit);
							}
						} else
						{
							ITouristTarget t = allTargets.GetRandom ();
							if (t == null || !unit.Move (t.GetTargetNearPosition ())) {
								isMoving = false;
                                OnStop(unit);
							}
						}
					}, Random.Range (8f, 15f));
				}
				break;
        }
    }

    public void Leave()
    {
        TryRejectQuest();

        // Without a view, the tourist cannot walk out, so it is destroyed right away.
        if (ViewObject == null)
        {
            Destroy(false, true);
            return;
        }

        IsTemporary = true;

        map.IsClickableSet(this, false, 255);
        
        CurrentEntityState = EntityState.ATTACK;

        unit.Move(TouristSpawner.Instance.ExitPoint);
    }

    protected override void CompleteQuest()
    {
        base.CompleteQuest();

        FreeCurrentTarget();

        if (onStopResume != null)
        {
            unit.StopCoroutine(onStopResume);
            onStopResume = null;
        }

        StartTimer();
    }

    protected override bool CheckComplete()
    {
        return true;
    }

    public override bool TryCompleteQuest()
    {
        QuestInfo q = Quest;
        // Both values are captured before the base call because CompleteQuest, if reached, clears
        // currentTarget through FreeCurrentTarget.
        ITouristTarget target = currentTarget;

        if (!base.TryCompleteQuest()) return false;

        QuestsComplete++;

        CurrentEntityState = EntityState.IDLE;

        unit.Stop();
        unit.appearance.TurnToward(((EntityBase) target).ViewObjectWorldPosition);

        // Plays the target's completion reaction first, then WalkAround decides whether to wander
        // or end the round. While it runs, animRoutine blocks TakeQuest and the timer.
        animRoutine = ViewObject.StartCoroutineSafe(WalkAround(target.TaskComplete(this)));

        return true;
    }

    protected override DisplayType GetRewardVisibility(QuestReward _reward)
    {
        // Rewards in the secondary currency are shown as a drop instead of the base display.
        if (_reward.itemID == ItemDatabase.instance.secondaryCurrency.id)
        {
            return DisplayType.Drop;
        }

        return base.GetRewardVisibility(_reward);
    }

    public override bool TryRejectQuest()
    {
        QuestInfo q = Quest;

        if (!base.TryRejectQuest()) return false;

        if (unit != null) unit.Stop();

        animRoutine = ViewObject.StartCoroutineSafe(WalkAround());

        return true;
    }

    IEnumerator WalkAround(IEnumerator _previousActions = null)
    {
        // Any earlier actions, such as the target's completion reaction, run to the end before the
        // tourist moves on.
        if (_previousActions != null) yield return ViewObject.StartCoroutineSafe(_previousActions);

        yield return null;

        TryRejectQuest();

        animRoutine = null;

        // After three completions, the tourist walks to the enter point in MOVE state, and OnStop
        // then hides it and starts the wait.
        if (QuestsComplete >= 3)
        {
            CurrentEntityState = EntityState.MOVE;
            unit.Move(TouristSpawner.Instance.EnterPoint);
        } else
        {
            CurrentEntityState = EntityState.IDLE;
            OnStop(unit);
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        // The target is released before the base destroy so it returns to the free pool for other
        // tourists.
        FreeCurrentTarget();
        
        base.Destroy(_isClearing, _removeViewObject);

        if (timer != null) Controller.StopCoroutine(timer);
    }

    public void SetFeedingImage(Sprite _sprite)
    {
        if (setter != null) setter.Set(_sprite);
    }

    SpriteSetter setter;

    protected override void OnViewEnable()
    {
        // setter is fetched before the base call so the request icon is already shown when the
        // view is enabled.
        setter = ViewObject.GetComponent<SpriteSetter>();

        if (setter != null && Quest != null && Quest.tasks.Count > 0)
            SetFeedingImage(Quest.tasks.First().Data.icon);

        base.OnViewEnable();

        unit.MoveAroundWithNavigator = true;

        // With nothing to walk to, the tourist is made unclickable and wanders idly.
        if (!TrySendToQuest(false))
        {
            map.IsClickableSet(this, false, 5);

            CurrentEntityState = EntityState.IDLE;

            animRoutine = unit.StartCoroutine(WalkAround());
        } else
        {
            CurrentEntityState = EntityState.NONE;
        }

        Map.BeforeDragEnd += MapOnBeforeDragEnd;
    }

    private void MapOnBeforeDragEnd(ref bool _showConfirm)
    {
        // When the player moves this tourist's target, the tourist re-paths to the target's new
        // entrance.
        if (currentTarget != null && Map.instance.DraggedObject != null &&
                ReferenceEquals(Map.instance.DraggedObject.View.Entity, currentTarget)) unit.Move(currentTarget.GetTargetPosition());
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // A quest is taken without walking, since no view exists yet to move.
        TakeQuest(false);

        if (Quest == null)
        {
            // With the round finished, the deadline is cleared so StartTimer sets a fresh WaitTime
            // wait, and no view is created.
            if (QuestsComplete >= QuestsMax)
            {
                nextTimer = 0;
                StartTimer();
                return null;
            } 
            
            // With no quest and no pending wait, no view is created. If a wait is pending, the
            // view is created and the timer is made sure to run.
            if (Clocks.time >= nextTimer) return null;
            StartTimer();
        }

        return base.ViewObjectInstantiate(_entity);
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();

        FreeCurrentTarget();
        // The target is released and any quest rejected so a hidden tourist holds no claim.
        TryRejectQuest();

        if (animRoutine != null)
        {
            ViewObject.StopCoroutine(animRoutine);
            animRoutine = null;
        }

        Map.BeforeDragEnd -= MapOnBeforeDragEnd;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        // The quest is not loaded from data. AfterDeserialize rebuilds it from the saved target.
        Quest = null;

        nextTimer = _data.Get<long>("nxt", Clocks.time);
        // Both a missing value, which defaults to the current time, and a past deadline become 0,
        // meaning no wait is pending.
        if (nextTimer <= Clocks.time) nextTimer = 0;

        QuestsComplete = _data.Get("r", QuestsComplete);
    }

    public override void AfterDeserialize(JsonObject _data)
    {
        base.AfterDeserialize(_data);

        if (_data.ContainsKey("trg"))
        {
            // The target is resolved here, after deserialization, using the saved entity ID.
            currentTarget = Player.Entities.GetEntityByID(_data.Get<ushort>("trg")) as ITouristTarget;
        }

        if (currentTarget != null)
        {
            Quest = currentTarget.GetTask();

            // A target that no longer yields a quest is dropped, and the tourist will claim a new
            // one later.
            if (Quest == null)
            {
                currentTarget = null;
                return;
            }

            freeTargets.Remove(currentTarget);
            TargetConnections.Replace(currentTarget, this);
        }
    }

    public override JsonObject Serialize()
    {
        QuestInfo q = Quest;

        // Quest is nulled only for the base call, so the base save sees no quest, and is put back
        // afterward.
        Quest = null;

        JsonObject r = base.Serialize();
        Quest = q;

        // Only a pending deadline is saved, and the completion count is saved only when nonzero.
        if (nextTimer >= Clocks.time) r["nxt"] = nextTimer;

        if (QuestsComplete > 0) r["r"] = QuestsComplete;

        EntityBase t = currentTarget as EntityBase;
        if (t != null) r["trg"] = t.ID;
        return r;
    }
}
