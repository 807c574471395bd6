/*
 * An abstract map entity that can hold at most one citizen quest and reports its lifecycle through
 * static and per-instance events. Init makes its map data dynamic and non-draggable, hooks the
 * second selection to the shop interface, and raises OnNPCCreate. Completing or rejecting a quest
 * captures the quest, clears it together with isMoving through CompleteQuest, and then raises the
 * global event before the per-instance one. The view is spawned from a shared "Mobs" pool with a
 * TownUnit, and while the view is enabled the unit's OnStop drives the arrival and reminder
 * events. The quest is saved under the "qst" key.
 */
using System;
using Mimenia.SDK.Entities;
using PathfinderNS;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

[RequireComponent(typeof (ComponentMapObject))]
public abstract class EntityNPC : EntityBase {
	
	/// <summary>
	/// Raised at the end of Init for every NPC. Because the event is static, one subscriber sees
	/// all NPCs.
	/// </summary>
	public static event Action<EntityNPC> OnNPCCreate;

	/// <summary>
	/// Raised from Destroy after any held quest has been rejected and before the base teardown
	/// runs.
	/// </summary>
	public static event Action<EntityNPC> OnNPCDestroy;
	
	
	/// <summary>
	/// True only while a quest is held and the NPC is not flagged as moving.
	/// </summary>
	public virtual bool IsWaitingForQuest {
		get {
			return Quest != null && !isMoving;
		}
	}
	
	protected static Action<EntityNPC, QuestInfo> onGlobalSold;

	/// <summary>
	/// Static variants are shared by every NPC. They fire before the matching per-instance event,
	/// and removal is skipped when nothing is subscribed.
	/// </summary>
	public static event Action<EntityNPC, QuestInfo> OnGlobalSold {
		add {
			onGlobalSold += value;
		}
		remove {
			if (onGlobalSold != null) {
				onGlobalSold -= value;
			}
		}
	}

	protected Action<EntityNPC, QuestInfo> onSold;

	public event Action<EntityNPC, QuestInfo> OnSold {
		add {
			onSold += value;
		}
		remove {
			if (onSold != null) {
				onSold -= value;
			}
		}
	}

	protected static Action<EntityNPC, QuestInfo> onGlobalRejected;

	public static event Action<EntityNPC, QuestInfo> OnGlobalRejected {
		add {
			onGlobalRejected += value;
		}
		remove {
			if (onGlobalRejected != null) {
				onGlobalRejected -= value;
			}
		}
	}

	protected Action<EntityNPC, QuestInfo> onRejected;

	public event Action<EntityNPC, QuestInfo> OnRejected {
		add {
			onRejected += value;
		}
		remove {
			if (onRejected != null) {
				onRejected -= value;
			}
		}
	}
	
	protected static Action<EntityNPC> onGlobalArrived;

	public static event Action<EntityNPC> OnGlobalArrived {
		add {
			onGlobalArrived += value;
		}
		remove {
			if (onGlobalArrived != null) {
				onGlobalArrived -= value;
			}
		}
	}

	protected Action<EntityNPC> onArrived;

	public event Action<EntityNPC> OnArrived {
		add {
			onArrived += value;
		}
		remove {
			if (onArrived != null) {
				onArrived -= value;
			}
		}
	}

	/// <summary>
	/// Null means the NPC has no quest. It is set by subclasses or Deserialize and cleared by
	/// CompleteQuest.
	/// </summary>
	public QuestInfo Quest { get; protected set; }
	protected ComponentMapObjectData map { get; private set; }

	protected static Action<EntityNPC, QuestInfo> onQuestRemind;

	public static event Action<EntityNPC, QuestInfo> OnQuestRemind {
		add {
			onQuestRemind += value;
		}
		remove {
			if (onQuestRemind != null) {
				onQuestRemind -= value;
			}
		}
	}

	/// <summary>
	/// Assigned in ViewObjectInstantiate, so it stays null until a view exists. The movement
	/// methods and the view hooks check for this.
	/// </summary>
	protected TownUnit unit;
	/// <summary>
	/// Cleared by CompleteQuest and OnStop. OnStop raises the arrival events only while this is
	/// still true.
	/// </summary>
	protected bool isMoving;

	
	protected override void Init() {
		base.Init();

		
		map = GetData<ComponentMapObjectData>();
		map.IsDynamic = true;
		map.IsDraggable = false;
		// The lambda reads Quest when the click happens, so the shop opens only if a quest is held
		// at that moment.
		map.OnSelectSecond += _b => { if( Quest != null ) UIShopInTouristZoneInterface.Show(this); };

		 
		OnNPCCreate.Execute(this );
	}

	#region QUEST

	/// <summary>
	/// Returns false when there is no quest; otherwise the player's citizen quest tracker decides
	/// whether the quest is finished.
	/// </summary>
	protected virtual bool CheckComplete() {
		if( Quest == null ) {
			return false;
		}
		return Controller.Player.CitizenQuests.complete(Quest);
	}

	public virtual bool TryCompleteQuest() {
		if( !CheckComplete() ) {
			return false;
		}
		// The quest is captured first because CompleteQuest nulls Quest, yet the events must still
		// receive it. TakeReward must also run before CompleteQuest because it reads
		// Quest.rewards.
		var quest = Quest ;
		TakeReward();
		CompleteQuest();
		
		onGlobalSold.Execute(this, quest);
			
		onSold.Execute(this, quest);
		return true;
	}

	protected virtual void TakeReward() {
		// Each reward goes to the current player's items, using this NPC's view object as the
		// source and tagged NpcQuest.
		foreach( var reward in Quest.rewards ) {
			Mimenia.SDK.Player.Current.Items.AddItem(reward.itemID, reward.itemCount, ViewGameObject, StatisticTag.NpcQuest, ProcessMethod.Reward, GetRewardVisibility(reward));
		}
	}

	protected virtual DisplayType GetRewardVisibility(QuestReward _reward) {
		// Hidden rewards map to DisplayType.Hidden; any other visibility displays normally.
		return _reward.visibility == QuestRewardVisibility.Hidden ? DisplayType.Hidden : DisplayType.Normal;
	}

	/// <summary>
	/// Forces the tracker to drop the quest without giving rewards, then does the same cleanup and
	/// event order as completion.
	/// </summary>
	public virtual bool TryRejectQuest() {
		if( Quest == null ) {
			return false;
		}
		var quest = Quest ;
		Controller.Player.CitizenQuests.forceReject(Quest);
		CompleteQuest();
		
		onGlobalRejected.Execute(this, quest);
			
		onRejected.Execute(this, quest);
		return true;
	}

	protected virtual void CompleteQuest() {
		Quest = null;
		isMoving = false;
	}
	#endregion

	#region MOVEMENT

	/// <summary>
	/// Only hooked while the view is enabled. Clearing isMoving first means arrival events fire
	/// once per move. The reminder fires on every stop that has a quest, moving or not.
	/// </summary>
	protected virtual void OnStop(Unit _unit) {
		if( isMoving ) {
			isMoving = false;
			map.IsClickableReset(this);

			 
			onGlobalArrived.Execute(this );

			 
			onArrived.Execute(this );
		}
        
		if( Quest != null && onQuestRemind != null && _unit != null ) {
			onQuestRemind(this, Quest);
		}
	}

	/// <summary>
	/// The base NPC cannot be sent anywhere; subclasses override this and report whether sending
	/// succeeded.
	/// </summary>
	public virtual bool TrySendToQuest(bool _instant) {
		return false;
	}

	#endregion

	#region VIEW
	/// <summary>
	/// Creates the shared "Mobs" pool on first use with reparenting enabled. Each prefab name gets
	/// its own prefab pool preloaded with one instance, and the spawn happens at the origin.
	/// </summary>
	protected override GameObject ViewObjectInstantiate(EntityData _entity) {
		SpawnPool pool;
		if( !PoolManager.Pools.TryGetValue("Mobs", out pool) ) {
			pool = PoolManager.Pools.Create("Mobs");
			pool.dontReparent = false;
		}
		PrefabPool pp;
		if( !pool.prefabPools.TryGetValue(_entity.prefab.name, out pp) ) {
			pp = new PrefabPool( _entity.prefab.transform ) { preloadAmount = 1 };
			pool.CreatePrefabPool(pp);
		}
		var tr = pool.Spawn( _entity.prefab.transform, Vector3.zero, Quaternion.identity );
		unit = tr.GetComponent<TownUnit>();
		// Prefabs without a TownUnit get one added, so a spawned view always has a unit for
		// movement and OnStop.
		if( unit == null ) {
			unit = tr.gameObject.AddComponent<TownUnit>();
		}
		if( unit != null ) {
			unit.InitManual();
		}
		return tr.gameObject;
	}

	public override void Destroy( bool _isClearing = false, bool _removeViewObject = true ) {
		
		// Any held quest is dropped first, so rejection events fire before OnNPCDestroy.
		TryRejectQuest();
		OnNPCDestroy.Execute(this );
		base.Destroy( _isClearing, _removeViewObject );
	}

	protected override void ViewObjectDestructor() {
		// The entity link is cleared and bubbles are hidden before the view goes back to the pool,
		// so a reused instance carries nothing over. If the pool is gone, base destruction is used
		// instead.
		ViewObject.Entity = null;
		Bubbles.HideAll( ViewObjectTransform, false );
		SpawnPool pool;
		if( PoolManager.Pools.TryGetValue("Mobs", out pool) ) {
			pool.Despawn( ViewObjectTransform, pool.transform );
		} else {
			base.ViewObjectDestructor();
		}
	}

	protected override void OnViewEnable() {
		base.OnViewEnable();
		if( unit != null ) {
			// Paired with the unsubscribe in OnViewDisable, so a pooled unit stops calling a
			// disabled NPC.
			unit.OnStop += OnStop;
		}
	}

	protected override void OnViewDisable() {
		base.OnViewDisable();
		if( unit != null ) {
			unit.OnStop -= OnStop;
		}
	}
	#endregion


	#region DATA STORE
	public override void Deserialize( Prime31.JsonObject _data ) {
		base.Deserialize( _data );
		var questObj = _data.Get<Prime31.JsonObject>("qst");
		// When the "qst" key is absent, Quest keeps its current value.
		if( questObj != null ) {
			Quest = Player.CitizenQuests.LoadQuest(questObj);
		}
	}

	public override Prime31.JsonObject Serialize() {
		var data = base.Serialize();
		// The key is written only while a quest is held, which matches the null check in
		// Deserialize.
		if( Quest != null ) {
			data["qst"] = Quest.Serialize();
		}
		return data;
	}
	
	#endregion

	public void MoveStart() {
		StartMoving();
	}

	protected virtual void StartMoving() {
		// Returns early without a unit or while the unit already moves. Beyond that, the base
		// version only raises the quest reminder, and only when both a quest and a view exist.
		if( unit == null || unit.IsMoving ) {
			return;
		}

		if( Quest != null && ViewObject != null ) {
			
			onQuestRemind.Execute(this, Quest );
		}
	}


	public void MoveStop() {
		StopMoving();
	}

	protected virtual void StopMoving() {
		// Calls Stop only on a unit that is currently moving.
		if( unit == null || !unit.IsMoving ) {
			return;
		}
		unit.Stop();
	}
}
