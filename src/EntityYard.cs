/*
 * Entity that keeps a capped set of animals in a yard area sized from the map object. Init reads
 * the animal type and the unit cap from the entity data's Values filter. If no "max" value is
 * stored, MaxUnits is 0 and UnitAdd rejects every unit. UnitAdd moves an animal out of any
 * previous yard, places it and forwards its job queue's produce events as OnFed and OnProduce.
 * UnitRemove drops those subscriptions. Serialize stores the unit IDs, and AfterDeserialize
 * re-adds the units without the camera effect.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Prime31;
using UnityEngine;

[RequireComponent(typeof (ComponentMapObject), typeof (ComponentFilter))]
public class EntityYard : EntityBase
{
	public EntityData UnitType;
	public Vector2 YardSize;
	public int MaxUnits;

	public List<EntityAnimal> Units = new List<EntityAnimal>();

	protected ComponentMapObjectData Map;
	public event Action<EntityAnimal> OnFed;
	public event Action<EntityAnimal, EntityJob> OnProduce;
	
	#region Init


	protected override void Init()
	{
		base.Init();
		
		// A missing "animal" value leaves UnitType null; only an error is logged, and Init
		// continues.
		UnitType = FilterValues.GetValue(EntityData, "animal", default(EntityData));
		if (UnitType == null)
		{
			Debug.LogError("EntityYard lacks FilterValues with 'animal' param");
		}
		MaxUnits = FilterValues.GetValue(EntityData, "max", 0);
		Map = GetData<ComponentMapObjectData>();
		// A second select on the map object opens the feeding UI for this yard.
		Map.OnSelectSecond += _b => UIFeedAnimalInterface.Show(this);
		// The map's x and z sizes become the yard's flat footprint.
		YardSize = new Vector2(Map.MapSize.x, Map.MapSize.z);
	}



	#endregion

	#region Units

	public bool UnitExist(EntityAnimal _unit) { return Units.Contains(_unit); }


	public virtual void UnitAdd(EntityAnimal _unit, bool _asNewUnit = true)
	{
		// Null units, duplicates and additions beyond MaxUnits are ignored.
		if (_unit == null || UnitExist(_unit) || Units.Count >= MaxUnits) { return; }
		
		// UnitAdd relies on UnitRemove to detach the unit's job events from its old yard.
		if (_unit.Yard != null)
		{
			_unit.Yard.UnitRemove(_unit);
		}


		// This must be evaluated before the unit is moved, because it measures the old position.
		// It holds only for new units, when the camera Move restriction is not fully set and the
		// unit is farther away than the yard diagonal. For example, a 4x3 yard has a magnitude of
		// 5, so a unit 6 away pops in.
		bool popFromSomewhere = _asNewUnit && (GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) != GameCamera.Restrictions.Move &&
		                        Vector3.Distance(_unit.ViewObjectWorldPosition, ViewObjectPosition) > YardSize.magnitude;

		Units.Add(_unit);

		_unit.Parent = this;
		_unit.Yard = this;

		// GetYardPosition excludes this unit, so its own old position does not block a spot.
		Vector3 _position = GetYardPosition(_unit) + ViewObjectWorldPosition;
		_unit.ViewObjectWorldPosition = _position;
		ComponentJobQueueData _jobData = _unit.GetData<ComponentJobQueueData>();

		_jobData.OnProduceBegin += DidFed;
		_jobData.OnProduceFinish += DidProduce;

		// The effect needs a loaded player; otherwise the unit just appears.
		if (popFromSomewhere && Player.Loaded)
		{
			// Anim
			GameCamera.instance.Show(ViewObjectWorldPosition);

			// The lambda captures _position, so the puff plays where the unit was placed.
			GameCamera.instance.onCameraReach += () => {
				SpawnPool _pool = PoolManager.Pools["particles"];
				Transform _particle = _pool.Spawn("Puff");
				_particle.position = _position;

				ParticleSystem[] _particles = _particle.GetComponentsInChildren<ParticleSystem>(true);
				foreach (ParticleSystem ps in _particles)
				{
					ps.Play();
				}

				// The pooled particle returns to the pool after 4 seconds.
				_pool.Despawn(_particle, 4f);
			};
		}
	}

	/// <summary>
	/// Removing is not checked against membership, and the Yard and Parent fields are left as they
	/// are.
	/// </summary>
	public virtual void UnitRemove(EntityAnimal _unit)
	{
		ComponentJobQueueData _jobData = _unit.GetData<ComponentJobQueueData>();
		_jobData.OnProduceBegin -= DidFed;
		_jobData.OnProduceFinish -= DidProduce;
		
		Units.Remove(_unit);
	}

	private void DidFed(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		OnFed.Execute((EntityAnimal) _componentJobQueueData.Entity);
	}
	
	private void DidProduce(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		OnProduce.Execute((EntityAnimal) _componentJobQueueData.Entity, _entityJob);
	}

	public UnitPath GetPath()
	{
		if (ViewObject == null) { return null; }

		UnitPathMono _mono = ViewObject.GetComponentInChildren<UnitPathMono>();
		return _mono != null ? _mono.Path : null;
	}

	/// <summary>
	/// Without a UnitPath, this returns YardSize.RandomXZ(). Otherwise it tries up to five random
	/// path points and rejects any point closer than about 0.89 (squared distance 0.8) to another
	/// unit. After five rejections the last point is returned anyway.
	/// </summary>
	public Vector3 GetYardPosition(EntityAnimal _except = null)
	{
		UnitPath _path = GetPath();
		if (_path == null)
		{
			return YardSize.RandomXZ();
		}


		int _iter = 0;
		Vector3 _position = Vector3.zero;
		while (_iter++ < 5)
		{
			_position = _path //
				.GetRandom() //
				.GetRandomPoint(ViewObjectTransform);

			bool _again = false;
			foreach (EntityAnimal _unit in Units)
			{
				if (_except == _unit) { continue; }
				if ((_unit.ViewObjectPosition - _position).sqrMagnitude < 0.8f)
				{
					_again = true;
					break;
				}
			}

			if (!_again) { break; }
		}

		return _position;
	}

	/// <summary>
	/// Each unit is placed again once the yard's view appears, ignoring its own position when
	/// checking for crowding.
	/// </summary>
	protected override void OnViewEnable()
	{
		base.OnViewEnable();

		for (int i = 0, len = Units.Count; i < len; i++)
		{
			EntityAnimal _unit = Units[i];
			_unit.ViewObjectPosition = GetYardPosition(_unit);
		}
	}


	#endregion

	public override JsonObject Serialize()
	{
		JsonObject _json = base.Serialize();

		var _units = new JsonArray(Units.Count);

		foreach (EntityAnimal _unit in Units)
		{
			// A listed unit whose Yard points elsewhere is not written.
			if (_unit.Yard == this)
			{
				_units.Add(_unit.ID);
			}
		}
		
		_json["un"] = _units;
		
		return _json;
	}
	
	public override void AfterDeserialize(JsonObject _data)
	{
		base.AfterDeserialize(_data);

		JsonArray _json = JSONHelper.Get<JsonArray>(_data, "un");
		if (_json != null)
		{
			foreach (object _id in _json)
			{
				// Restored units skip the pop-in effect. IDs that resolve to nothing or to a
				// non-animal become null, which UnitAdd ignores, and units beyond MaxUnits are
				// dropped.
				UnitAdd(Controller.GetEntityByID(_id.Cast<ushort>()) as EntityAnimal, false);
			}		
		}
	}
}
