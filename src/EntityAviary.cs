/*
 * An enclosure entity that hosts animals and offers tourists a feeding task sized to the animal
 * count. When a new unit joins at least one other, every animal drops secondary currency with the
 * effects held back, and a coroutine walks the animals to points around the enclosure's middle,
 * plays a greeting and then releases the held effects. Adding or removing units raises
 * OnTaskChanged. GetTask asks for the configured item once per animal, with rewards growing
 * quadratically. TaskComplete plays the tourist's and the animals' feeding animations in turn
 * before the animals go back to producing.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EntityAviary : EntityYard, ITouristTarget
{
	public event Action OnTaskChanged;

	private ItemData RequestedItem;

	protected override void Init()
	{
		base.Init();

		// If the "item" entry is missing, only an error is logged, and GetTask then returns null.
		RequestedItem = this.EntityData.GetValue<ItemData>("item", null);

		if (RequestedItem == null)
		{
			Debug.LogError("Requested item for " + this.EntityData + " is not specified as filter with key 'item'.");
		}
	}

	private int sqr(int _value)
	{
		return _value * _value;
	}

	private int CalculateCoinValue()
	{
		// The reward multiplier is 1 + (n-1)². With a basic price of 10, one animal gives 10
		// coins, two give 20 and three give 50.
		return RequestedItem.basicPrice * (1 + sqr(Units.Count - 1));
	}

	private int CalculateJoyValue()
	{
		// Joy applies the same multiplier to 5 plus a fifth of the price, using integer division.
		// A price of 10 gives 7, so one to three animals give 7, 14 and 35.
		return (5 + RequestedItem.basicPrice / 5) * (1 + sqr(Units.Count - 1));
	}

	public override void UnitAdd(EntityAnimal _unit, bool _asNewUnit = true)
	{
		base.UnitAdd(_unit, _asNewUnit);

		// Clicks on the animal are routed to the aviary.
		_unit.PassAllClicksToYard = true;

		OnTaskChanged.Execute();

		_unit.CurrentEntityState = EntityState.PRODUCE;

		if (_asNewUnit && Units.Count > 1)
		{
			// The effects of the 15-currency drops are stacked instead of played now; MeetingScene
			// replays them once the animals have gathered.
			Mimenia.SDK.Player.Current.Items.EffectDelayBegin();

			foreach (EntityAnimal animal in Units)
			{
				Player.Items.AddItem(ItemDatabase.instance.secondaryCurrency.id, 15, animal.ViewGameObject, StatisticTag.AviaryClick, ProcessMethod.ItemSpent, DisplayType.Drop);
			}

			PlayerItems.EffectStack stack = Mimenia.SDK.Player.Current.Items.EffectDelayEnd();

			if(ViewObject != null)
			{
				// A running meeting is stopped first, so only one scene moves the animals at a
				// time.
				if (animRoutine != null)
				{
					this.ViewObject.StopCoroutine(animRoutine);
				}

				animRoutine = this.ViewObject.StartCoroutine(MeetingScene(stack));
			}
		}
	}

	Coroutine animRoutine;

	/// <summary>
	/// These are local offsets around the meeting point, and each is taken at most once. Animals
	/// beyond the fourth get a zero offset and walk to the middle itself.
	/// </summary>
	static readonly Vector3[] Offsets = new Vector3[]
	{
		new Vector3(-1f, 0f, 0f),
		new Vector3(1f, 0f, 0.2f),
		new Vector3(0.2f, 0f, -0.8f),
		new Vector3(-0.4f, 0f, 0.9f)
	};

	private IEnumerator MeetingScene(PlayerItems.EffectStack _effect)
	{
		// The middle of all waypoint boxes is averaged in world space and then expressed in the
		// nearest box's local space, so the offsets follow that box's rotation and scale.
		UnitPath waypoints = this.ViewObject.GetComponentInChildren<UnitPathMono>().Path;

		List<BoxCollider> boxes = waypoints.GetAll();
		Vector3 midGlobal = Vector3.zero;
		for (int i = boxes.Count - 1; i >= 0; i--)
		{
			midGlobal += boxes[i].transform.position;
		}
		midGlobal /= boxes.Count;

		BoxCollider box = waypoints.GetNearest(midGlobal);

		List<Vector3> offs = new List<Vector3>(Offsets);

		Transform boxTrans = box.transform;

		Vector3 mid = boxTrans.InverseTransformPoint(midGlobal);
		mid = mid.SetY(-0.1f);
		for (int i = 0; i < Units.Count; i++)
		{
			EntityAnimal animal = Units[i];

			Vector3 currOff = animal.ViewObjectPosition - mid;
			Vector3 choosen = Vector3.zero;
			float minDist = float.MaxValue;
			// Greedy matching: each animal, in list order, takes the remaining offset closest to
			// its position relative to the middle.
			for (int j = offs.Count - 1; j >= 0; j--)
			{
				Vector3 off = offs[j];
				float sqrDist = (currOff - off).sqrMagnitude;
				if (sqrDist < minDist)
				{
					minDist = sqrDist;
					choosen = off;
				}
			}
			offs.Remove(choosen);
			Vector3 targetPoint = mid + choosen;

			targetPoint = boxTrans.TransformPoint(targetPoint);

			// Move receives the target in the space of the animal view's parent.
			targetPoint = animal.ViewObjectTransform.parent.InverseTransformPoint(targetPoint);

			animal.CurrentEntityState = EntityState.STATIC;

			animal.unit.Move(targetPoint);
		}

		#region Wait until units arrive
		while (true)
		{
			// Polling happens once per frame until no unit reports IsMoving.
			yield return null;

			bool doQuit = true;
			for (int i = Units.Count - 1; i >= 0; i--)
			{
				EntityAnimal animal = Units[i];
				if (animal.unit.IsMoving)
				{
					doQuit = false;
					break;
				}
			}
			if (doQuit)
			{
				break;
			}
		}
		#endregion

		foreach (EntityAnimal animal in Units)
		{
			animal.unit.appearance.TurnToward(midGlobal);

			ComponentAnimatorData anim = animal.GetData<ComponentAnimatorData>();
			anim.SwitchToState("ClickIdle");

			// Yielding one frame per animal staggers the start of the greeting animations.
			yield return null;
		}

		// Releases the currency effects stacked in UnitAdd.
		Mimenia.SDK.Player.Current.Items.EffectDelayExecute(_effect);

		yield return null;

		// The wait is three times the first unit's current animation time, minus this frame's
		// duration. For example, a 1 s clip at 60 fps waits about 2.98 s.
		yield return new WaitForSeconds(this.Units.First(null).unit.appearance.CurrentAnimationTime() * 3f - Time.deltaTime);

		foreach (EntityAnimal animal in Units)
		{
			animal.CurrentEntityState = EntityState.PRODUCE;
		}

		// Clearing the handle tells UnitAdd that no scene needs stopping.
		animRoutine = null;
	}

	public override void UnitRemove(EntityAnimal _unit)
	{
		base.UnitRemove(_unit);

		OnTaskChanged.Execute();
	}

	public QuestInfo GetTask()
	{
		// The null cases match CanGetTask only for animal count: with no item configured,
		// CanGetTask can still be true while this returns null.
		if (RequestedItem == null || Units.Count == 0)
		{
			return null;
		}

		return new QuestInfo()
		{
			tasks = { new QuestTask(RequestedItem, Units.Count) },
			rewards = { new QuestReward(ItemDatabase.instance.basicCurrencyId, CalculateCoinValue()),
				new QuestReward(ItemDatabase.instance.secondaryCurrency, CalculateJoyValue()) }
		};
	}

	public bool CanGetTask()
	{
		return Units.Count > 0;
	}

	public IEnumerator TaskComplete(EntityTourist _target)
	{
		_target.CurrentEntityState = EntityState.IDLE;

		foreach (EntityAnimal animal in Units)
		{
			animal.CurrentEntityState = EntityState.IDLE;
			ComponentAnimatorData animalAnim = animal.GetData<ComponentAnimatorData>();
			animalAnim.SetBool("IsHungry", false);
			animalAnim.SetBool("IsReady", true);
			animalAnim.ResetTrigger("Idle1", "Idle2", "Idle3");
			// Integer Random.Range excludes its upper bound, so one of Idle1 to Idle3 is chosen.
			animalAnim.SetTrigger("Idle" + UnityEngine.Random.Range(1, 4));
		}

		ComponentAnimatorData targetAnimData = _target.GetData<ComponentAnimatorData>();

		targetAnimData.SwitchToState("Happy");
		yield return null;
		yield return new WaitForSeconds(targetAnimData.AnimationLength);

		targetAnimData.SwitchToState("Feed");
		yield return null;
		float animTime = targetAnimData.AnimationLength;

		// Each Feed cycle of the tourist feeds one animal: it shows a smile bubble for 3 s and
		// triggers ForceFeed.
		for (int i = 0; i < Units.Count; i++)
		{
			yield return new WaitForSeconds(animTime);

			BubbleGroup bbl = Bubbles.ShowCustom(Units[i].BubbleNode, Bubbles.BSmile());

			Bubbles.Hide(bbl, 3f);

			EntityAnimal unit = Units[i];

			unit.unit.StopWalking();
			unit.GetData<ComponentAnimatorData>().SetTrigger("ForceFeed");
		}

		targetAnimData.SwitchToState("Wait");
		yield return null;
		float touristTime = targetAnimData.AnimationLength;

		yield return new WaitForSeconds(touristTime);

		_target.CurrentEntityState = EntityState.NONE;

		// The animals return to PRODUCE animTime + 3 s after the last ForceFeed, counting the Wait
		// already spent. For example, a 2 s Feed and a 1.5 s Wait leave 3.5 s more.
		yield return new WaitForSeconds(animTime + 3f - touristTime);
		
		foreach (EntityAnimal animal in Units)
		{
			animal.CurrentEntityState = EntityState.PRODUCE;
		}
	}

	public Vector3 GetTargetPosition()
	{
		Vector3 localCoords;
		// The point lies on one of two edges of a box sized from Map.MapSize.CeilXZ() plus one,
		// chosen with equal chance, and is offset from the aviary position. For a size of 4×6 it
		// lands at z = 3.5 with x in [-2.5, 2.5], or at x = 2.5 with z in [-3.5, 3.5].
		Vector3 size = Map.MapSize.CeilXZ();
		if(UnityEngine.Random.value >= 0.5f)
		{
			localCoords = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * (size.x + 1f), 0f, 0.5f * (size.z + 1f));
		}
		else
		{
			localCoords = new Vector3(0.5f * (size.x + 1f), 0f, UnityEngine.Random.Range(-0.5f, 0.5f) * (size.z + 1f));
		}

		return this.ViewObjectPosition + localCoords;
	}

	public Vector3 GetTargetNearPosition()
	{
		// ! Не должен использоваться.
		return GetTargetPosition();
	}
}
