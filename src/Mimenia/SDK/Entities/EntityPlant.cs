/*
 * A collectable plant with a limited number of lives, each life growing one fruit through the job
 * queue. Start begins growing. Harvesting claims the drop, starts the next growth and plays the
 * harvest animation. When lives reach zero and no job or drop remains, the plant is dead: the
 * animator shows it and it becomes collectable.
 */
using System;
using System.Runtime.CompilerServices;
using Mimenia.SDK.Entities;
using Prime31;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.Entities {

	[RequireComponent(typeof(ComponentJobQueue))]
	public class EntityPlant : EntityCollectable {
		public bool IsDead {
			get {
				// Dead needs all three conditions: no lives left, no running job and no unclaimed
				// drop.
				return Lives == 0 && jobs.GetCurrentJob() == null && !jobs.GotDrop();
			}
		}

		public ItemData Fruit { get; private set; }

		protected ComponentJobQueueData jobs;

		protected override void Init() {
			base.Init();
			
			jobs = GetData<ComponentJobQueueData>();
			var map = GetData<ComponentMapObjectData>();
			map.OnSelectFirst += _b => {
				// Claims only on a selection with a claimable drop, and returns the inverse of
				// ClaimDrop's result.
				if (_b && jobs.GotDrop() && jobs.IsClaimAllowed()) return !jobs.ClaimDrop(true);

				return false;
			};
			map.OnSelectSecond += _b => UIPlantsInterface.Show(this);

			jobs.OnProduceFinish += (_data, _job) => {
				OnStateChanged(EntityState.IDLE);
			};

			 
			jobs.OnDropClaimed += OnHarvest;
			
			// With no recipe, Fruit stays null after logging, but the handlers are already
			// attached.
			if (jobs.Settings.RecipeList.Count == 0) {
				Debug.LogError("Fruit for " + EntityData.name + " is not specified!");
				return;
			}
			Fruit = jobs.Settings.RecipeList[0].Item.Data;
		}


		public override void Start() {
			base.Start();
			StartGrow();
		}


		void StartGrow() {
			// Each growth start costs one life, so a plant with 3 lives yields three fruits.
			if (!jobs.GotDrop() & !jobs.GotJob() && Lives > 0) {
				Lives--;
				jobs.AddJob(Fruit);
			}
		}
		
		protected void OnHarvest(ComponentJobQueueData _componentJobQueueData, EntityDrop _drop) {
			CurrentEntityState = EntityState.NONE;

			// Runs after the claim, so the drop is gone and the next job can be queued.
			StartGrow();
			anims.SwitchToState( "harvest" );
		}

		protected override EntityState OnStateChanged( EntityState _newState ) {
			// Without a view the state passes through unchanged. NONE and IDLE update either the
			// IsDead flag or the IsReady flag.
			if( ViewObject == null ) return _newState;
			 
			switch (_newState) {
				case EntityState.NONE:
				case EntityState.IDLE:
					if( IsDead ) {
						anims.SetBool( "IsDead", true );
					} else {
						anims.SetBool("IsReady", jobs.GotDrop());
					}
					break;
			}

			return _newState;
		}


		#region COLLECTOR
		/// <summary>
		/// Only dead plants can be collected; CanCollect and Collect enforce this before the base
		/// checks.
		/// </summary>
		public override bool IsCollectable {
			get {
				return IsDead;
			}
		}

		public override bool CanCollect() {
			return IsDead && base.CanCollect();
		}

		public override bool Collect(bool _forced = false) {
			if( !IsDead ) {
				return false;
			}
			return base.Collect(_forced);
		}
		#endregion
	}
}
