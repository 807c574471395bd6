/*
 * Drives an animal entity that belongs to a yard. On start it joins the nearest yard made for its
 * own entity data. It walks that yard's path while its job queue produces, and otherwise stands
 * still showing a hungry or ready animation. Job-queue events become state changes, and
 * OnStateChanged turns each state into yard-unit movement and animator parameters. Selecting it a
 * second time plays a click animation, then reapplies the current state. Long presses on the
 * animal, or every click when PassAllClicksToYard is set, are redirected to the yard.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityAnimal : EntityBase
{

	private EntityYard yard;

	public EntityYard Yard
	{
		get { return yard; }
		set
		{
			yard = value;
			// Calls the override directly rather than StateChange, so movement and animator are
			// refreshed for the new yard without notifying components or raising the state event.
			OnStateChanged(CurrentEntityState);
		}
	}

	/// <summary>
	/// Hashes are computed once and shared by every animal.
	/// </summary>
	private static int IsHungry = Animator.StringToHash("IsHungry");
	private static int IsReady = Animator.StringToHash("IsReady");
	private static int Collect = Animator.StringToHash("Collect");
	private static int Click = Animator.StringToHash("Click");

	private YardUnit _unit;

	public YardUnit unit
	{
		get { return _unit; }
		private set
		{
			_unit = value;
		}
	}

	private ComponentJobQueueData jobs;
	private ComponentAnimatorData anims;

	public bool PassAllClicksToYard = false;

	private Coroutine animRoutine = null;

	protected override void Init()
	{
		base.Init();

		jobs = GetData<ComponentJobQueueData>();

		jobs.OnProduceBegin += (_data, _job) =>
		{
			OnStateChanged(EntityState.PRODUCE);
		};

		jobs.OnProduceFinish += (_data, job) =>
		{
			OnStateChanged(EntityState.IDLE);
		};

		jobs.OnDropClaimed += (_data, _job) =>
		{
			anims.SetBool(IsHungry, true);
			anims.SetBool(IsReady, false);
			anims.SetTrigger(Collect);
		};

		// anims is assigned after the OnDropClaimed handler is attached, which works because the
		// lambda reads the field only when the event fires.
		anims = GetData<ComponentAnimatorData>();

		var mapObject = GetData<ComponentMapObjectData>();

		mapObject.OnSelectSecond += b =>
		{
			// Only one click animation runs at a time. It runs on the unit's MonoBehaviour because
			// this ScriptableObject cannot host coroutines.
			if (animRoutine == null) animRoutine = unit.StartCoroutine(clickAnim());
		};

		mapObject.IsDynamic = true;
	}

	private System.Collections.IEnumerator clickAnim()
	{
		unit.StopWalking();
		anims.SetTrigger(Click);

		// Yields a frame first, so the animator has taken the Click trigger before the remaining
		// time is read.
		yield return null;

		yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());

		animRoutine = null;
		// Self-assignment goes through StateChange and reapplies what the click interrupted.
		// animRoutine is cleared first so OnStateChanged does not stop this coroutine.
		CurrentEntityState = CurrentEntityState;
	}

	public override void Start()
	{
		base.Start();
		if (Yard == null)
		{
			var yard = FindYard();

			if (yard != null) yard.UnitAdd(this, true);
		}
	}

	private EntityYard FindYard()
	{
		// Prefers matching yards with free slots and falls back to full ones; it returns null only
		// when no yard matches.
		var yards = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == EntityData && t.Units.Count < t.MaxUnits);

		if (yards.Count == 0)
		{
			yards = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == EntityData);
		}

		// Compares squared distances, which keeps the same ordering without a square root.
		var dist = float.MaxValue;
		EntityYard closestYard = null;
		foreach (var entityYard in yards)
		{
			var sqDist = (entityYard.ViewObjectWorldPosition - ViewObjectWorldPosition).sqrMagnitude;
			if (sqDist < dist)
			{
				closestYard = entityYard;
				dist = sqDist;
			}
		}

		return closestYard;
	}

	public static EntityYard FindYard(EntityData entityData, Vector3 worldPosition)
	{
		// Unlike the instance version, this searches the current player's entities and gives up
		// when every matching yard is full.
		var yards = Mimenia.SDK.Player.Current.Entities.GetEntities<EntityYard>().FindAll(t => t.UnitType == entityData && t.Units.Count < t.MaxUnits);

		if (yards.Count == 0) return null;

		var dist = float.MaxValue;
		EntityYard closestYard = null;
		foreach (var entityYard in yards)
		{
			var sqDist = (entityYard.ViewObjectWorldPosition - worldPosition).sqrMagnitude;
			if (sqDist < dist)
			{
				closestYard = entityYard;
				dist = sqDist;
			}
		}

		return closestYard;
	}

	protected override EntityState OnStateChanged(EntityState _newState)
	{
		// Without a view there is no unit or animator to drive, so the state passes through
		// unchanged.
		if (ViewObject == null) return _newState;

		if (animRoutine != null)
		{
			unit.StopCoroutine(animRoutine);
			animRoutine = null;
		}

		switch (_newState)
		{
			case EntityState.STATIC:
				unit.StopWalking();
				anims.SetBool(IsHungry, false);
				anims.SetBool(IsReady, false);
				anims.SetTrigger("Idle");
				break;
			case EntityState.PRODUCE:
				anims.SetBool(IsHungry, false);
				anims.SetBool(IsReady, false);
				if (Yard != null)
				{
					// The walking area is the yard size shrunk by 0.25 per axis, so a 3 by 2 yard
					// gives 2.75 by 1.75.
					unit.Set(Vector3.zero, Yard.YardSize.x - 0.25f, Yard.YardSize.y - 0.25f);
					unit.MoveAround(Yard.GetPath());
				}
				// walk
				break;
			case EntityState.IDLE:
			case EntityState.NONE:
				unit.StopWalking();
				// An idle animal shows ready while a drop waits to be collected and hungry
				// otherwise.
				if (jobs.GotDrop())
				{
					anims.SetBool(IsHungry, false);
					anims.SetBool(IsReady, true);

				}
				else
				{
					anims.SetBool(IsHungry, true);
					anims.SetBool(IsReady, false);
				}
				anims.SetTrigger("Idle");
				break;
		}

		return _newState;
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		// Makes sure a YardUnit exists and is initialised before the base class wraps the object
		// in an EntityView.
		var gm = Instantiate(_entity.prefab);
		unit = gm.GetComponent<YardUnit>();
		if (unit == null)
			unit = gm.gameObject.AddComponent<YardUnit>();
		unit.InitManual();
		return unit.gameObject;
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();

		GameCamera.OnClickEntity += PassToYard;
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();

		GameCamera.OnClickEntity -= PassToYard;

		// The handle is only cleared, because ViewObjectDestroy destroys the view's object
		// afterwards, which ends its coroutines.
		animRoutine = null;
	}

	protected virtual Transform PassToYard(Transform _transform, bool _isLongPress)
	{
		// Returns the transform the camera should treat as clicked: the yard's when the press
		// qualifies and hit this animal, otherwise the input.
		if (!_isLongPress && !PassAllClicksToYard) return _transform;

		if (_transform != ViewObjectTransform) return _transform;

		if (Yard != null) return Yard.ViewObjectTransform;

		return _transform;
	}
}
