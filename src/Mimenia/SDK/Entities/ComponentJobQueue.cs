/*
 * Runs a production queue for each entity: jobs get chained end times, UpdateSecond turns each
 * finished job into a drop, and the player claims drops into inventory. ComponentJobQueueData owns
 * the job queue, the drop list and the bought slot count, and at each step it raises an instance
 * event and then a static one. EntityJob and EntityDrop share EntityProduction's item id, count
 * and JSON form. A helper class picks another entity by whether its queue is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;
using Db = ItemDatabase;

namespace Mimenia.SDK.Entities
{
	[ComponentUpdate(UpdateEvent.PerSecond)]
	public class ComponentJobQueue : ComponentBase<ComponentJobQueueSettings, ComponentJobQueueData>
	{
		public override string NameShort() { return "JOB"; }

		public override string NameFull() { return "Job Queue"; }
	}

	public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings>
	{
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceEnqueue;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceBegin;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceFinish;
		public static event Action<ComponentJobQueueData>            OnGlobalDropUpdate;
		public static event Action<ComponentJobQueueData, EntityDrop> OnGlobalDropClaimed;
		public static event Action<ComponentJobQueueData>            OnGlobalDropsClaimed;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceUpdate;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;

		public event Action<ComponentJobQueueData> OnDropUpdate;

		public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed;

		public event Action<ComponentJobQueueData> OnDropsClaimed;

		public event Action OnQueueUpdate;

		public delegate void TryClaimDelegate(ComponentJobQueueData _data, ref bool _isAllowed);

		public event TryClaimDelegate OnTryClaim;

		/// <summary>
		/// This is a FIFO queue whose head is the job in progress; lastAddedJob is the tail that
		/// the next end time chains from.
		/// </summary>
		Queue<EntityJob>  jobs;
		List<EntityDrop> drop;
		EntityJob lastAddedJob;
		long      lastJobFinishtTime;
		/// <summary>
		/// Counts the waiting slots beyond the running job, so the queue holds up to queueSlots + 1
		/// jobs.
		/// </summary>
		byte      queueSlots;

		protected override void OnInit()
		{
			base.OnInit();

			// Mathf.Clamp takes value, min and max in that order: the basic slot count is the
			// value, the current queueSlots is the lower bound and queueSlotsMax is the upper
			// bound.
			queueSlots = (byte)Mathf.Clamp(Settings.queueSlotsBasic, queueSlots, Settings.queueSlotsMax);
		}

		#region Job Control

		public EntityJob AddJob(ItemData _item, int _count)
		{
			return AddJob(_item.GetRecipe(this).Time, _item.id, _count);
		}

		public EntityJob AddJob(int jobDuration, int _itemID, int _count)
		{
			var job = MakeJob(jobDuration, _itemID, _count);
			if (job == null) return null;

			// Enqueue events fire first; begin events follow only when the new job sits at the
			// head.
			OnProduceEnqueue.Execute(this, job);
			OnGlobalProduceEnqueue.Execute(this, job);

			if (job == GetCurrentJob())
			{
				OnProduceBegin.Execute(this, job);
				OnGlobalProduceBegin.Execute(this, job);
			}

			return job;
		}

		public EntityJob AddJob(ItemCraftData _receipe)
		{
			return AddJob(_receipe.Time, _receipe.Item.id, (int)_receipe.Item.Count);
		}

		public EntityJob AddJob(ItemData _item)
		{
			var recipe = Settings.GetRecipe(_item);
			if (recipe == null)
			{
				UnityEngine.Debug.LogError("Failed to add task: receipe for item \"" + (_item != null ? _item.name : "null") + "\" not found for entity " + Entity.EntityData.name);
				return null;
			}

			return AddJob(recipe);
		}

		/// <summary>
		/// Adds a job with no item, so its ID keeps _int.minus1; unlike the item overloads, it
		/// raises no enqueue events.
		/// </summary>
		public EntityJob AddJob(int jobDuration)
		{
			var job = MakeJob(jobDuration);
			if (job == null) return null;

			if (job == GetCurrentJob())
			{
				OnProduceBegin.Execute(this, job);
				OnGlobalProduceBegin.Execute(this, job);
			}

			return job;
		}

		private EntityJob MakeJob(int jobDuration, int jobID = _int.minus1, int _count = 0)
		{
			if (jobs == null)
				jobs = new Queue<EntityJob>();
			if (jobs.Count < queueSlots + 1)
			{
				// With 2 slots, up to 3 jobs fit. End times chain: at Clocks.time 100, an empty
				// queue with duration 30 gives 130, and a following duration of 20 gives 150.
				var new_job = new EntityJob(jobID, _count, jobs.Count == 0 ? Clocks.time + jobDuration : lastAddedJob.endingTime + jobDuration);
				jobs.Enqueue(new_job);
				lastAddedJob = new_job;

				Entity.StateChange(this, EntityState.HaveTask);
				return new_job;
			}
			UnityEngine.Debug.LogFormat("Jobs queue for {0} is full!", Owner.name);
			return null;
		}

		public Queue<EntityJob> GetJobs() { return jobs; }

		public byte GetQueueSlots() { return queueSlots; }

		public EntityJob GetCurrentJob() { return GotJob() ? jobs.Peek() : null; }

		public bool GotJob() { return jobs != null && jobs.Count > 0; }

		[NotNull]
		public EntityDrop[] GetDrop() { return drop == null ? new EntityDrop[0] : drop.ToArray(); }

		public void SetDrop([CanBeNull] IList<EntityDrop> _drop)
		{
			// Null clears the list; otherwise the stored list is reused or created and filled with
			// the given items. Update events fire in every case.
			if (_drop == null) drop = null;
			else if (drop != null)
			{
				drop.Clear();
				drop.AddRange(_drop);
			}
			else drop = new List<EntityDrop>(_drop);

			OnDropUpdate.Execute(this);
			OnGlobalDropUpdate.Execute(this);
		}

		public bool GotDrop() { return drop != null && drop.Count > 0; }

		public void ClearDrop()
		{
			if (drop != null)
			{
				var count = drop.Count;
				drop.Clear();

				if (count != 0)
				{
					OnDropUpdate.Execute(this);
					OnGlobalDropUpdate.Execute(this);
				}
			}
		}

		public bool IsClaimAllowed()
		{
			// Every handler receives the same variable, which starts true; whatever value is left
			// after the last handler decides.
			if (OnTryClaim != null)
			{
				var isAllowed = true;
				OnTryClaim(this, ref isAllowed);
				return isAllowed;
			}

			return true;
		}

		public bool ClaimDrop(bool _one = false)
		{
			if (drop == null || drop.Count == 0)
				return false;

			return ClaimDrop(drop[0], _one);
		}

		public bool ClaimDrop(EntityDrop _drop, bool _one = false, DisplayType _type = DisplayType.Normal, bool _byType = false)
		{
			// Only a drop that is currently in the list can be claimed, and only when no
			// OnTryClaim handler vetoes the claim.
			if (!drop.Contains(_drop) || !IsClaimAllowed()) return false;

			var status = true;

			var dropId = _drop.AsItem.id;

			// The loop ends when an inventory add fails, which leaves status false, or when no
			// next drop is chosen.
			while (status && _drop != null)
			{
				var count = _one ? 1 : _drop.Count;
				status = Entity.Controller.Player.Items.AddItem(_drop.ID,
					count,
					Entity.ViewGameObject,
					StatisticTag.REQUEST_FINISH,
					ProcessMethod.ForceAdd,
					_type);

				if (status)
				{
					_drop.Count = Math.Max(0, _drop.Count - count);
					if (_drop.Count <= 0) drop.Remove(_drop);

					// Experience is expOnUse times the claimed count, rounded, with a minimum of
					// 1; for example, 0.2 × 2 = 0.4 rounds to 0 and is raised to 1.
					if (_drop.AsItem.expOnUse > 0) 
						Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(_drop.AsItem.expOnUse * count), 1),
							Entity.ViewGameObject, StatisticTag.REQUEST_FINISH, ProcessMethod.DirectAdd, DisplayType.Normal);

					OnDropUpdate.Execute(this);
					OnGlobalDropUpdate.Execute(this);
					OnDropClaimed.Execute(this, _drop);
					OnGlobalDropClaimed.Execute(this, _drop);

					if (drop == null || drop.Count == 0)
					{
						OnDropsClaimed.Execute(this);
						OnGlobalDropsClaimed.Execute(this);
					}

					// With _byType set and _one unset, claiming moves on to the next drop of the
					// same item id, so one call collects every stack of that item.
					if (_byType && !_one)
					{
						_drop = drop.Find(d => d.AsItem.id == dropId);
					}
					else
					{
						_drop = null;
					}
				}
			}

			return status;
		}

		public bool ClaimDropAll(bool _onlyAll = true, Dictionary<ItemData, float> _dropCountKoefs = null, DisplayType _type = DisplayType.Normal)
		{
			if (drop == null || drop.Count == 0) return false;

			var enough = true;
			var items = Entity.Controller.Player.Items;

			// Pre-check: every drop must accept at least one unit under Reject. If any fails and
			// _onlyAll is set, the storage dialog opens for the first drop and nothing is claimed.
			foreach (var d in drop)
			{
				if (!items.CanAddItem(d.ID, 1, ProcessMethod.Reject))
					enough = false;
			}

			if (!enough && _onlyAll)
			{
				UIExtendStorageInterface.Show(drop[0]);
				return false;
			}

			var changed = false;
			// Claims drops in list order and stops at the first failed add, which leaves that drop
			// and every later one in place.
			for (var i = 0; i < drop.Count; i++)
			{
				var d = drop[i];

				var value = d.Count;
				
				if (_dropCountKoefs != null)
				{
					// Coefficients scale the granted amount per item and default to 1; for
					// example, Count 4 with 1.5 grants 6. The experience below still uses the
					// unscaled Count.
					value = Mathf.RoundToInt(value * _dropCountKoefs.GetOrDefault(d.AsItem, 1f));
				}

				if (!items.AddItem(
					d.ID, 
					value,
					Entity.ViewGameObject, 
					StatisticTag.RECIPE,
					ProcessMethod.ForceAdd, 
					_type))
				{
					break;
				}
				
				if (d.AsItem.expOnUse > 0) 
					Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(d.AsItem.expOnUse * d.Count), 1),
						Entity.ViewGameObject, StatisticTag.REQUEST_FINISH, ProcessMethod.DirectAdd, DisplayType.Normal);

				OnDropClaimed.Execute(this, d);
				OnGlobalDropClaimed.Execute(this, d);

				changed = true;

				drop.RemoveAt(i--);
			}

			if (changed)
			{
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);

				if (drop.Count == 0)
				{
					OnDropsClaimed.Execute(this);
					OnGlobalDropsClaimed.Execute(this);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Finishes the head job now by moving every queued end time earlier by the head's
		/// remaining time, which keeps the later gaps. For example, at time 100 with end times 130
		/// and 150, a shift of 30 gives 100 and 120, and then UpdateSecond(0) completes the head.
		/// </summary>
		public void DoCurrentJob()
		{
			var job = GetCurrentJob();
			if (job != null)
			{
				var time = job.endingTime - Clocks.time;
				foreach (var j in jobs)
					j.endingTime -= time;
				job.endingTime = Clocks.time;
				UpdateSecond(0);
			}
		}

		public bool SpeedUp()
		{
			var job = GetCurrentJob();
			if (job == null) return false;

			var price = GamePricing.SpeedUpPrice(job);
			var items = Entity.Player.Items;

			if (items.RemoveItem(items.Gems.id, price, Entity.ViewGameObject, StatisticTag.SPEED_UP_JOB, DisplayType.Normal))
			{
				DoCurrentJob();
				return true;
			}

			return false;
		}

		#endregion

		#region Virtual controls

		public override void UpdateSecond(float _delta)
		{
			var job = GetCurrentJob();
			if (job == null) return;

			// Loops so that several overdue jobs can complete in a single call, each one producing
			// its own drop.
			while (job != null && job.CheckJobDone())
			{
				if (job.ID >= 0)
				{
					// Only jobs with a non-negative ID produce a drop. When queueSlotsMax is above
					// zero, drops pile up; when it is zero, the list keeps only the latest drop.
					if (Settings.queueSlotsMax > 0)
					{
						if (drop == null)
							drop = new List<EntityDrop>();
						drop.Add(new EntityDrop(job));
					}
					else
					{
						if (drop == null)
							drop = new List<EntityDrop>();
						else
							drop.Clear();
						drop.Add(new EntityDrop(job));
					}
				}

				// The job is dequeued before the finish events fire, so handlers already see the
				// next job as current.
				jobs.Dequeue();
				OnProduceFinish.Execute(this, job);
				OnGlobalProduceFinish.Execute(this, job);

				job = GetCurrentJob();

				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);

				if (job != null)
				{
					OnProduceBegin.Execute(this, job);
					OnGlobalProduceBegin.Execute(this, job);
				}
			}

			// An empty queue clears the tail reference and resets the entity state that MakeJob
			// set; otherwise the head's progress is reported.
			if (jobs.Count == 0)
			{
				lastAddedJob = null;
				Entity.StateReset(this);
			}
			else OnProduceUpdate.Execute(this, job);
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			if (GotJob())
			{
				OnProduceBegin.Execute(this, jobs.Peek());
				OnGlobalProduceBegin.Execute(this, jobs.Peek());
			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Returns null when there are no jobs, no drops and no extra slots; the keys are jb for
		/// jobs, dr for drops and s for slots.
		/// </summary>
		public override JsonObject Serialize()
		{
			JsonObject data = null;

			if (jobs != null && jobs.Count > 0)
			{
				data = new JsonObject();
				var jsonJobs = new JsonArray(jobs.Count);
				foreach (var entityJob in jobs)
				{
					jsonJobs.Add(entityJob.Serialize());
				}

				data.Add("jb", jsonJobs);
			}

			if (drop != null && drop.Count > 0)
			{
				if (data == null)
					data = new JsonObject();

				var jsonDrop = new JsonArray(drop.Count);
				foreach (var entityDrop in drop)
				{
					jsonDrop.Add(entityDrop.Serialize());
				}

				data.Add("dr", jsonDrop);
			}

			if (queueSlots > Settings.queueSlotsBasic)
			{
				if (data == null) data = new JsonObject();
				data["s"] = queueSlots;
			}

			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			// The last job read becomes the tail, so jobs added later chain after the restored
			// schedule.
			lastAddedJob = null;
			jobs = new Queue<EntityJob>();

			var jsonJobs = JSONHelper.Get<JsonArray>(_data, "jb");
			if (jsonJobs != null)
			{
				foreach (JsonObject job in jsonJobs)
				{
					var jb = new EntityJob(job);

					lastAddedJob = jb;

					jobs.Enqueue(jb);
				}
			}

			var jsonDrop = JSONHelper.Get<JsonArray>(_data, "dr");
			// The drop list is replaced only when dr is present; otherwise the current drops stay.
			if (jsonDrop != null)
			{
				if (drop == null)
					drop = new List<EntityDrop>();
				else
					drop.Clear();
				// The loop variable shadows the field, hence this.drop.
				foreach (JsonObject drop in jsonDrop)
				{
					this.drop.Add(new EntityDrop(drop));
				}
			}

			// A missing s falls back to the basic count, and the result is clamped to the range
			// from basic to max.
			queueSlots = (byte)Mathf.Clamp(JSONHelper.Get(_data, "s", Settings.queueSlotsBasic), Settings.queueSlotsBasic, Settings.queueSlotsMax);
		}

		#endregion

		#region Slots Controul

		public int SlotPrice(int _slotNumber)
		{
			// Prices only the next slot, queueSlots + 1, and only within queueSlotsMax; i counts
			// slots above basic. For example, with basic 2, current 2 and slot 3, i = 1, and the
			// default expression i * 10 gives a price of 10. Any other slot returns -1.
			if (_slotNumber <= Settings.queueSlotsMax && _slotNumber == queueSlots + 1)
				return (int)Settings.SlotPrice.Evaluate(new Expression.Arg("i", _slotNumber - Settings.queueSlotsBasic));

			return -1;
		}

		public bool SlotPurchase()
		{
			var price = SlotPrice(queueSlots + 1);

			if (price <= 0) return false;

			var items = Entity.Player.Items;
			if (items.RemoveItem(items.Gems, price, Entity.ViewGameObject, StatisticTag.JOB_QUEUE_SLOT_PRICE, DisplayType.Normal))
			{
				queueSlots++;
				OnQueueUpdate.Execute();
				return true;
			}

			return false;
		}

		#endregion
	}

	public sealed class EntityJob : EntityProduction
	{
		public long endingTime;
		public int Length { get; private set; }

		public EntityJob(long _endingTime)
		{
			endingTime = _endingTime;
			// Length is the gap from now to the end time, so for a chained job it includes the
			// wait behind earlier jobs: at time 100, behind a job ending at 130, a duration of 20
			// ends at 150 with Length 50.
			Length = (int) (_endingTime - Clocks.time);
		}

		public EntityJob(ItemCraftData _item, long _endingTime) : this(_endingTime)
		{
			AsItem = _item.Item.Data;
			Count  = (int) _item.Item.Count;
		}

		public EntityJob(int _id, int _count, long _endingTime) : this(_endingTime)
		{
			ID    = _id;
			Count = _count;
		}

		public EntityJob([NotNull] JsonObject _data)
		{
			Deserialize(_data);
		}

		public int Timer { get { return (int) (endingTime - Clocks.time); } }

		public bool CheckJobDone()
		{
			// A job counts as done once Clocks.time reaches endingTime; the OnJobDone hook it
			// calls is empty.
			if (IsDone())
			{
				OnJobDone();
				return true;
			}

			return false;
		}

		private bool IsDone()       { return Clocks.time >= endingTime; }


		#region Events

		void OnJobDone()
		{
		}

		#endregion

		#region Serialization

		public override JsonObject Serialize()
		{
			var data = base.Serialize();
			data.Add("t", endingTime);
			data.Add("l", Length);
			return data;
		}

		public override void Deserialize([NotNull] JsonObject _data)
		{
			base.Deserialize(_data);
			// A missing end time defaults to now, so the job is done at the next check; a missing
			// length defaults to _int.minus1.
			endingTime = JSONHelper.Get(_data, "t", Clocks.time);
			Length     = JSONHelper.Get(_data, "l", _int.minus1);
		}

		#endregion
	}

	public sealed class EntityDrop : EntityProduction
	{
		public EntityDrop(ItemCraftData _drop) : base(_drop)
		{
		}

		public EntityDrop(EntityProduction _drop) : base(_drop)
		{
		}

		public EntityDrop(EntityDrop _drop, int _count) : base(_drop)
		{
			Count = _count;
		}

		public EntityDrop(ItemData _item, int _count)
		{
			AsItem = _item;
			Count  = _count;
		}

		public EntityDrop([NotNull] JsonObject _data)
		{
			Deserialize(_data);
		}
	}

	public class EntityProduction : ISerializable<JsonObject>
	{
		protected ItemData asItem;
		public    int    Count;
		protected int id = _int.minus1;

		public EntityProduction()
		{
		}

		public EntityProduction(EntityProduction _drop)
		{
			id = _drop.ID;
			asItem = _drop.AsItem;
			Count = _drop.Count;
		}

		public EntityProduction(ItemCraftData _data)
		{
			asItem = _data.Item.Data;
			id = AsItem.id;
			Count = (int)_data.Item.Count;
		}

		/// <summary>
		/// Setting ID looks the item up in the database; setting AsItem stores the item's id, or
		/// _int.minus1 for null.
		/// </summary>
		public int ID { get { return id; } set { id = value; asItem = Db.instance[id]; } }

		public ItemData AsItem { get { return asItem; } set { asItem = value; id = asItem != null ? asItem.id : _int.minus1; } }

		[Obsolete("Use field Count")]
		public int GetCount()
		{
			return Count;
		}

		public static implicit operator Item(EntityProduction _prod)
		{
			return new Item(_prod.AsItem, _prod.Count);
		}

		public virtual JsonObject Serialize()
		{
			var data = new JsonObject();
			data.Add("i", ID);
			if (Count > 0) data.Add("c", Count);
			return data;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			ID    = JSONHelper.Get(_data, "i", _int.minus1);
			Count = JSONHelper.Get(_data, "c", _int.minus1);

			// An unset or negative count falls back to the output count of the item's recipe, or
			// to 1 when there is no item.
			if (Count < 0)
			{
				if (AsItem != null)
					Count = (int)AsItem.GetRecipe((EntityData)null).Item.Count;
				else
					Count = 1;
			}
		}
	}

	/// <summary>
	/// These extension lookups pick another of the owner's entities whose queue being busy or idle
	/// matches _mustHaveJob; the calling entity itself is excluded.
	/// </summary>
	static class _ComponentJobQueueDataHelper
	{
		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob)
		{
			var entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category);
			entities.Remove(_entity);

			return GetNext(entities, _mustHaveJob);
		}

		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob, int productId)
		{
			// A builder is matched among all builders, and productId is ignored; other entities
			// are narrowed down by the product's tag mask.
			if (_entity is EntityBuilder)
			{
				var entities = _entity.Player.Entities.GetEntities<EntityBuilder>();
				entities.Remove((EntityBuilder) _entity);

				return GetNext(entities, _mustHaveJob);
			}
			else
			{
				var dbItem = ItemDatabase.instance[productId];
				if (dbItem == null)
					return null;

				var category = dbItem.TagMask;

				var entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category, category);
				entities.Remove(_entity);

				return GetNext(entities, _mustHaveJob, productId);
			}
		}

		[CanBeNull]
		public static EntityBase GetNextByKind(this EntityBase _entity, bool _mustHaveJob)
		{
			var entities = _entity.Player.Entities.GetEntities(_entity.EntityData);
			entities.Remove(_entity);

			return GetNext(entities, _mustHaveJob);
		}

		[CanBeNull]
		static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob)
		{
			foreach (var entity in _list)
			{
				var data = entity.GetData<ComponentJobQueueData>();
				if (data != null && data.GotJob() == _mustHaveJob)
					return entity;
			}

			return null;
		}

		[CanBeNull]
		static EntityBase GetNext(List<EntityBuilder> _list, bool _mustHaveJob)
		{
			foreach (var entity in _list)
			{
				var data = entity.GetData<ComponentJobQueueData>();
				if (data != null && data.GotJob() == _mustHaveJob)
					return entity;
			}

			return null;
		}

		[CanBeNull]
		static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob, int productId)
		{
			var jobs = new SortedDictionary<int, EntityBase>();
			EntityBase next = null;

			foreach (var entity in _list)
			{
				var data = entity.GetData<ComponentJobQueueData>();
				if (data != null && data.GotJob() == _mustHaveJob)
				{
					// An entity with no current job, or one already making productId, is returned
					// at once.
					if (data.GetCurrentJob() == null || data.GetCurrentJob().ID == productId)
					{
						return entity;
					}

					if (!jobs.ContainsKey(data.GetCurrentJob().ID))
						jobs.Add(data.GetCurrentJob().ID, entity);
				}
			}

			var closestId = productId;
			// Keys are in ascending order, so the first key above productId is the nearest larger
			// one; failing that, the smallest key is chosen. For example, productId 5 with jobs 2,
			// 3, 8 and 9 returns the entity on 8; with only 2 and 3, it returns the one on 2.
			foreach (var keyValuePair in jobs)
			{
				if (keyValuePair.Key > productId)
				{
					return keyValuePair.Value;
				}
				else if (keyValuePair.Key < closestId)
				{
					closestId = keyValuePair.Key;
				}
			}

			if (closestId != productId)
			{
				next = jobs[closestId];
			}

			return next;
		}
	}
}
