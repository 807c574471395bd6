/*
 * A map object that must be repaired by paying a recipe's components, either instantly or through
 * a timed job shown as a tent. Init picks the recipe from the job queue, marks the object repaired
 * when the job finishes, and routes first-select clicks. Those clicks claim a drop, show progress,
 * unlock the area, warn about level, or open the repair window. Setting IsRepaired refreshes the
 * view mode and raises OnEntityRepaired. Repair state is saved as "r", and an unrepaired object
 * left at its default spot saves nothing.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[RequireComponent(typeof (ComponentJobQueueData))]
public class EntityRepairable : EntityBase , TentGenerator.ITent {
	
	/// <summary>
	/// Raised with true after a timed repair is queued and the view has been rebuilt.
	/// </summary>
	public event Action<bool> OnConfirm;
	public virtual event Action OnFinalClick;

	public bool IsRepaired {
		get {
			return isRepaired;
		}
		protected set {

			// Refresh runs only when the value changes, but OnEntityRepaired fires on every
			// assignment of true, including when a repaired object loads.
			bool lastValue = isRepaired;
			isRepaired = value;
			if( lastValue != value ) {
				Refresh();
			}

			if( value) {
				OnEntityRepaired.Execute(this);
			}
		}
	}

	public static event Action<EntityBase> OnEntityRepaired;
	
	protected bool isRepaired;
	public ItemCraftData RepairInfo { get; protected set; }
	protected ComponentJobQueueData Job;
	/// <summary>
	/// True while a job is queued or its drop is waiting to be claimed.
	/// </summary>
	public bool IsRepairing {
		get {
			return Job != null && (Job.GotJob() || Job.GotDrop() );
		}
	}

	protected ComponentMapObjectData Map;

	public bool TryRepair( bool _forced = false ) {
		// Without _forced, the components are removed first. If that fails, Payment.Pay tries to
		// cover them and retries with _forced true, and the forced call skips removal.
		if( isRepaired || IsRepairing || RepairInfo == null ) {
			return false;
		}
		const StatisticTag test = StatisticTag.NONE;
		if( !_forced && !Player.Items.RemoveItems(RepairInfo.Components, null, test) ) {
			Payment.Pay( RepairInfo.Components, test, () => TryRepair(true) );
			return false;
		}
		// A positive time queues a job and rebuilds the view, which is now built as the tent
		// because IsRepairing holds. A time of zero grants the item and finishes at once.
		if( RepairInfo.Time > 0 ) {
			Job.AddJob(RepairInfo);
			if( ViewObject != null ) {
				ViewObjectDestroy();
				ViewObjectCreate();
				OnConfirm.Execute(true );
			}
		} else {
            Player.Items.AddItem(RepairInfo.Item, null, test );
			IsRepaired = true;
		}
		return true;
	}

	protected override void Init() {
		base.Init();

		Job = GetData<ComponentJobQueueData>();
		if( Job != null ) {
			Job.OnProduceFinish += (_data, _job) => {
				if( ViewObject != null ) {
					var generator = ViewObject.GetComponent<TentGenerator>();
					if( generator != null ) {
						generator.RibbonVisible = true;
					}
				}
				IsRepaired = true;
			};
			// The recipe matching expId is preferred; otherwise the first recipe in the list is
			// used.
			RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First();
		}

		Map = GetData<ComponentMapObjectData>();
		if( Map != null ) {
			Map.IsDraggable = false;
			// The area is looked up once, from the position at Init.
			var area = AreaManager.FindArea(ViewObjectPosition);
			Map.IsClickableSet(this, true);
			Map.OnSelectFirst += _b => {
				// The click is ignored when _b is false or there is no recipe.
				if( !_b || RepairInfo == null ) {
					return true;
				}
				if( IsRepairing ) {
					// A ready drop is claimed all at once and clicks are blocked. isRepaired is
					// set on the field directly, which bypasses the setter's Refresh and event.
					if( Job.GotDrop() ) {
						Map.IsClickableSet(this, false, 200);
						Job.ClaimDropAll(true);
						isRepaired = true;
						OnFinalClick.Execute();
					} else {
						WindowBase.Open<UIProgressInterface>().Open( this );
					}
					return true;
				}
				if( IsRepaired ) {
					return false;
				}
				// The required level is the greater of the area minimum and the recipe level. For
				// example, area 5 and recipe 3 give 5; with no area, the recipe level is used.
				int areaReq = area != null ? Mathf.Max( area.Data.minLevel, RepairInfo.Level ) : RepairInfo.Level;
				// A locked area is only activated when its border is enabled, with a level warning
				// if the player is below the requirement. A locked area with a disabled border
				// does nothing.
				if( area != null && !area.Unlocked ) {
					if( area.ZoneBorder.enabled ) {
						AreaManager.instance.Activate(area.GetIndex);
						GUIManager.Instanse.OnAreaSelect( area );
						if( Player.level < areaReq ) {
							SoaringText.instance.Init(areaReq);
						}
					}
				}
				else if( Player.level < areaReq ) {
					SoaringText.instance.Init( areaReq );
				} else {
					WindowBase.Open <UIRepairableInterface>()
						.Open(RepairInfo.Components , () => TryRepair(true),
							ViewGameObject, StatisticTag.REPAIR, ""
						);
				}
				return true;
			};
		}
	}

	void Refresh() {
		if( ViewObject == null ) return;
		 
		var switcher = ViewObject.GetComponentInChildren<ModeSwitcher>();
		if( switcher != null ) {
			// Mode 1 shows the repaired look and mode 0 the broken one.
			switcher.Mode = isRepaired ? 1 : 0;
		}
	}
	
	#region VIEW
	protected override GameObject ViewObjectInstantiate(EntityData _entity) {
		// While repairing, the view is built from the builder's DatabaseEntry instead of the
		// entity's own data.
		return base.ViewObjectInstantiate(IsRepairing ? EntityBuilder.DatabaseEntry : _entity);
	}

	protected override void OnViewEnable() {
		if( !IsRepairing ) {
			Refresh();
		} else {
			var tent = ViewObject.GetComponent<TentGenerator>();
			if( tent != null ) {
				tent.Size = Map.Settings.WorldSize;
				// The ribbon shows once no job remains, which matches the OnProduceFinish handler.
				tent.RibbonVisible = !Job.GotJob();
			}
		}
	}

	#endregion

	public override void Deserialize( Prime31.JsonObject _data ) {
		base.Deserialize( _data );
		 
		// A missing "r" key yields false. The value goes through the setter, so the view
		// refreshes.
		IsRepaired = _data.Get("r", false);
	}

	public override Prime31.JsonObject Serialize() {
		if( !isRepaired && !IsRepairing ) {
			var oldPos = EntitiesController.GetDefaultPosition( ID );
			if( oldPos.HasValue ) {
				// A squared distance under 0.05 means within about 0.22 units of the default
				// position. An unrepaired, idle object there returns null instead of save data.
				if( (oldPos.Value - ViewObjectPosition).sqrMagnitude < 0.05f ) {
					// old place
					return null;
				}
			}
		}
		var jsonObject = base.Serialize();
		if( isRepaired ) {
			jsonObject["r"] = true;
		}
		return jsonObject;
	}

	public void Build() {
		// The reference is dropped without destroying the old view before a fresh view is created.
		ViewObject = null;
		ViewObjectCreate();
		Map.IsClickableReset( this );
	}
}
