/*
 * Defines two map entities fed by job and collection components: garbage cleared by collecting and
 * farm plots that grow plants. Garbage plays Idle or Harvest animations numbered by its remaining
 * lives. When IsDefault is set, a garbage object saves only its ID and lives, and nothing at all
 * when lives are full. Farms turn the remaining job time into a growth frame and play a harvest
 * animation when a drop is claimed. Static checks tell whether a plantable resource is used up
 * across stock, farms' current jobs and unclaimed drops.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Localization;
using Mimenia.SDK.Tools;
using UnityEngine;
using Prime31;

namespace Mimenia.SDK.Entities
{
    [RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
    public class EntityGarbage : EntityCollectable
    {
        protected override void Init()
        {
            base.Init();
            GetData<ComponentMapObjectData>().IsDraggable = false;
            // Litter opens the garbage window; a clicker (also EntityGarbage) takes its taps itself.
            if (!(this is EntityClicker)) GetData<ComponentMapObjectData>().OnSelectSecond += _b => UIGarbageInterface.Show(this);
        }

        protected override void OnViewEnable()
        {
            // The state name carries the lives count, for example "Idle_2".
            anims.SwitchToState("Idle_" + Lives);
        }

        public override JsonObject Serialize()
        {
            if (!IsDefault) return base.Serialize();

            // Full-lives default garbage returns null, so nothing is saved for it.
            if (Lives == LivesMax) return null;
            var obj = new JsonObject();
            obj.Add("eId", ID);
            obj.Add("lv", Lives);
            return obj;
        }

        protected override void CollectLivesChange()
        {
            // Uses the lives value from before base.CollectLivesChange runs.
            anims.SwitchToState("Harvest_" + Lives);
            base.CollectLivesChange();
        }
    }
}

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityFarm : EntityBase
{
	protected ComponentJobQueueData jobs;
	protected ComponentAnimatorData anims;

	/// <summary>
	/// True when consuming _itemsConsumed spends the last of a plantable resource and no farm is
	/// growing it or holding it as a drop. Example: 3 owned and 3 consumed leaves 0.
	/// </summary>
	public static bool IsLastSeed(Item _itemsConsumed, Player _player = null)
	{
		if (_itemsConsumed.Category != ItemCategory.Resource || !_itemsConsumed.Data.plantable) return false;

		if (_player == null) _player = Player.Current;

		if (_player.Items.ItemCount(_itemsConsumed.id) <= 0)
		{
			return false;
		}
		if (_player.Items.ItemCount(_itemsConsumed.id) - _itemsConsumed.Count > 0)
		{
			return false;
		}

		var farms = _player.Entities.GetEntities<EntityFarm>();
		foreach (var farm in farms)
		{
			var job = farm.jobs.GetCurrentJob();
			if (job != null && job.AsItem == _itemsConsumed.Data)
			{
				return false;
			}
			var drop = farm.jobs.GetDrop();
			foreach (var d in drop)
			{
				if (d.AsItem == _itemsConsumed.Data)
				{
					return false;
				}
			}
		}

		return true;
	}

	public static bool IsAllSpent(int _itemsConsumedId, Player _player = null)
	{
		return IsAllSpent(ItemDatabase.instance[_itemsConsumedId], _player);
	}

	public static bool IsAllSpent(Item _itemsConsumed, Player _player = null)
	{
		return IsAllSpent(_itemsConsumed.Data, _player);
	}

	/// <summary>
	/// Unlike IsLastSeed, this requires stock already at zero.
	/// </summary>
	public static bool IsAllSpent(ItemData _itemsConsumed, Player _player = null)
	{
		if (_itemsConsumed.category != ItemCategory.Resource || !_itemsConsumed.plantable) return false;

		if (_player == null) _player = Player.Current;

		if (_player.Items.ItemCount(_itemsConsumed.id) > 0)
		{
			return false;
		}

		var farms = _player.Entities.GetEntities<EntityFarm>();
		foreach (var farm in farms)
		{
			var job = farm.jobs.GetCurrentJob();
			if (job != null && job.AsItem == _itemsConsumed)
			{
				return false;
			}
			var drop = farm.jobs.GetDrop();
			foreach (var d in drop)
			{
				if (d.AsItem == _itemsConsumed)
				{
					return false;
				}
			}
		}

		return true;
	}

	protected override void Init()
	{
		base.Init();

		jobs = GetData<ComponentJobQueueData>();
		anims = GetData<ComponentAnimatorData>();
		jobs.OnProduceUpdate += OnGrowUpdate;
		jobs.OnDropClaimed += OnHarvest;
		GetData<ComponentMapObjectData>().OnSelectSecond += _b => UISowingInterface.Show(this);
	}

	protected virtual void OnGrowUpdate(ComponentJobQueueData d, EntityJob jobData)
	{
		var item = ItemDatabase.instance[jobData.ID];
		// Example: recipe Time 90 with 60 left gives 3 - (int)(3*59/90) = 3 - 1 = 2, so the state
		// is "grow_<name>_2".
		var plant = 3 - (int)(3f*(jobData.endingTime - Clocks.time - 1) / item.GetRecipe(this).Time);

		anims.SwitchToState("grow_"+item.name+"_"+plant);
	}

	protected virtual void OnHarvest(ComponentJobQueueData _componentJobQueueData, EntityDrop _drop)
	{
		CurrentEntityState = EntityState.NONE;
		anims.SwitchToState("harvest_" + _drop.AsItem.name);
	}

	protected override EntityState OnStateChanged(EntityState _newState)
	{
		// Without a view the state passes through with no animation.
		if (ViewObject == null) return _newState;

		switch (_newState)
		{
			case EntityState.PRODUCE:
				OnGrowUpdate(jobs, jobs.GetCurrentJob());
				break;
			case EntityState.NONE:
			case EntityState.IDLE:
				var drops = jobs.GetDrop();
				// NONE and IDLE show the first drop's ready animation, or idle when there are no
				// drops.
				if (drops.Length > 0)
				{
					var item = drops[0].AsItem;
					anims.SwitchToState("ready_" + item.name);
				}
				else
				{
					anims.SwitchToState("idle");
				}
				break;
		}
		return _newState;
	}
}
