/*
 * Models an ancient building on the map that the player researches with recipe items, and that
 * gains experience toward level bonuses. Init gathers the level-bonus, map-object and job-queue
 * data, takes the first recipe as RepairInfo and reads the previous entity from the filter locals.
 * Tapping the map object runs checks in order, and the result may be a collected drop, a camera
 * jump to the prerequisite, or the UIAncient window. TryResearch spends components or routes to
 * payment, then either queues a timed job or finishes at once; both paths end in OnResearch, which
 * adds progress and can raise the level. Collect hands out the drop and announces a new ancient or
 * a new level, and level and progress persist under the keys r and p.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Prime31;
using Mimenia.SDK.Plugins;
using Entities = Mimenia.SDK.Entities;
using UnityEngine;

public class EntityAncient : Entities.EntityBase
{
    private ComponentJobQueueData _job;
    private ComponentMapObjectData _map;
    private ComponentLevelBonusData _bonus;
    private AncientView _view;
    private int _ancientLevel;
    private int _ancientProgress;
    private EntityData _prevEntryData;

    public static event Action<Entities.EntityBase> OnEntityResearched;
    public static event Action<Entities.EntityBase> NewAncient;
    public event Action OnBeforeRewardCollected;
    public event Action OnRewardReady;
    public event Action OnRewardCollected;
    public static event Action<EntityData, Vector3> UseMob;
    public static event Action<Entities.EntityBase> OnGlobalCollect;
    public static event Action<Entities.EntityBase> NewLevelAncient;

    public EntityAncient()
    {
    }

    /// <summary>
    /// Only levels already reached are scanned, meaning indices below _ancientLevel. At level 2,
    /// for example, only levels[0] and levels[1] count, so an unlock_entity entry for id at
    /// levels[2] still returns false.
    /// </summary>
    public bool IsUnlocked(int id)
    {
        for (int i = 0; i < _ancientLevel && i < _bonus.Settings.levels.Count; i++)
        {
            if (_bonus.Settings.levels[i].type == ComponentLevelBonusSettings.LevelUpType.unlock_entity &&
                _bonus.Settings.levels[i].id == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when this entity is its own predecessor, as the first in the chain is, or when the
    /// previous ancient has reached a level that unlocks this entity's id. The cast requires that
    /// the entity found for _prevEntryData be an EntityAncient.
    /// </summary>
    public bool CanResearch
    {
        get
        {
            EntityAncient ancient = (EntityAncient) Player.Entities.GetEntity(_prevEntryData);
            return _prevEntryData.Equals(EntityData) || ancient.IsUnlocked(EntityData.id);
        }
    }

    public EntityData PrevEntity { get { return _prevEntryData; } }

    /// <summary>
    /// Returns the 1-based level of the first unlock_entity entry, so if levels[2] is the first one
    /// the result is 3. Returns -1 when no such entry exists. Collect compares this value with
    /// CurrentLevel.
    /// </summary>
    public int OpeningLevel
    {
        get
        {
            for (int i = 0; i < _bonus.Settings.levels.Count; i++)
            {
                if (_bonus.Settings.levels[i].type == ComponentLevelBonusSettings.LevelUpType.unlock_entity)
                {
                    return i + 1;
                }
            }

            return -1;
        }
    }

    public int CurrentLevel
    {
        get { return _ancientLevel; }
    }

    public int CurrentProgress { get { return _ancientProgress; } }

    public List<AncientBonus> GetBonusList(int level)
    {
        return _bonus.Settings.GetBonus(level);
    }

    /// <summary>
    /// Returns the experience needed at the current level, not a level number, and -1 when
    /// GetUpgrade has no entry for the current level.
    /// </summary>
    public int NextBonusLevel
    {
        get
        {
            var bonus = _bonus.Settings.GetUpgrade(_ancientLevel);
            return bonus == null ? -1 : bonus.expToGet;
        }
    }

    public ComponentLevelBonusSettings.LevelUpData GetNewBonus(int level)
    {
        return _bonus.Settings.GetUpgrade(level);
    }

    private ItemCraftData RepairInfo { get; set; }

    public bool HaveRewards
    {
        get { return !_job.GotDrop(); }
    }

    public int RewardsCount
    {
        get { return _job.GotDrop() ? AncientManager.Instance.DropLength(this) : 0; }
    }

    /// <summary>
    /// NeedLevel, NeedTime and NeedItems all read RepairInfo, which stays null when Init found no
    /// job queue data.
    /// </summary>
    public int NeedLevel
    {
        get { return RepairInfo.Level; }
    }

    public int NeedTime
    {
        get { return RepairInfo.Time; }
    }

    public ItemCraftData NeedItems
    {
        get { return RepairInfo; }
    }

    public EntityJob CurrentJob { get { return _job.GetCurrentJob(); } }
    public ComponentJobQueueData Job { get { return _job; } }

    public bool SpeedUp()
    {
        return _job.SpeedUp();
    }

    /// <summary>
    /// Returns 0 when there is no job queue or no running job, without asking GamePricing for a
    /// price.
    /// </summary>
    public int SpeedUpPrice()
    {
        return _job == null || _job.GetCurrentJob() == null ? 0 : GamePricing.SpeedUpPrice(_job.GetCurrentJob());
    }

    /// <summary>
    /// The checks run in order: manager permission, then recipe and predecessor present, then
    /// CanResearch. Unless _forced is set, it removes the recipe components; if that fails, it
    /// opens payment and returns false, and the payment callback re-enters with _forced true so the
    /// removal is skipped.
    /// </summary>
    public bool TryResearch(EntityData mob, bool _forced = false)
    {
        if (!AncientManager.Instance.CanResearch(this, mob))
            return false;

        if (RepairInfo == null || _prevEntryData == null)
            return false;

        if (!CanResearch)
        {
            return false;
        }

        if (!_forced &&
            !Player.Items.RemoveItems(RepairInfo.Components, null, StatisticTag.RECIPE, DisplayType.Normal))
        {
            Payment.Pay(RepairInfo.Components, StatisticTag.RECIPE, delegate { TryResearch(mob, true); });
            return false;
        }

        // A positive time registers the research with the manager, fires UseMob at the map
        // object's position and queues the recipe, and OnProduceFinish calls OnResearch later. A
        // time of zero or less grants the recipe item and calls OnResearch immediately.
        if (RepairInfo.Time > 0)
        {
            AncientManager.Instance.RegisterResearch(this, mob);
            UseMob.Execute(mob, _map.mapObject.transform.position);
            _job.AddJob(RepairInfo);
        }
        else
        {
            Player.Items.AddItem(RepairInfo.Item, null, StatisticTag.RECIPE);
            OnResearch();
        }

        return true;
    }

    /// <summary>
    /// The parameters match the OnProduceFinish handler signature and are not read. Progress grows
    /// only while GetUpgrade returns an entry for the current level. For example, with expToGet 3
    /// and progress 2, one more research makes 3, so progress becomes 0 and the level goes up by
    /// one.
    /// </summary>
    void OnResearch(ComponentJobQueueData job = null, EntityJob entityJob = null)
    {
        OnEntityResearched.Execute(this);

        ComponentLevelBonusSettings.LevelUpData bonus = _bonus.Settings.GetUpgrade(_ancientLevel);
        if (bonus != null)
        {
            _ancientProgress++;
            if (_ancientProgress >= bonus.expToGet)
            {
                _ancientProgress -= bonus.expToGet;
                _ancientLevel++;
            }
        }

        OnRewardReady.Execute();
    }

    /// <summary>
    /// Does nothing without a drop, and the drop is cleared before the bonus is given. A progress
    /// of zero is treated as a fresh level: reaching OpeningLevel announces the next ancient from
    /// FindNext, and otherwise, while bonus levels remain, it announces a new level of this
    /// ancient.
    /// </summary>
    void Collect()
    {
        if (_job.GotDrop())
        {
            _job.ClearDrop();
            OnBeforeRewardCollected.Execute();
            AncientManager.Instance.GiveBonus(this);
            OnRewardCollected.Execute();
            OnGlobalCollect.Execute(this);
            if (_ancientProgress == 0)
            {
                if (OpeningLevel == CurrentLevel)
                {
                    NewAncient.Execute(AncientManager.Instance.FindNext(this));
                }
                else if (_bonus.Settings.levels.Count > CurrentLevel)
                {
                    NewLevelAncient.Execute(this);
                }
            }
        }
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        IEntityView[] views = ViewObject.ViewInterfaces;
        if (views != null && views.Length > 0)
        {
            // The foreach casts each element to AncientView, so every entry must be one; the first
            // non-null entry is kept.
            foreach (AncientView i in views)
            {
                if (i != null)
                {
                    _view = i;
                    break;
                }
            }
        }
    }

    protected override void Init()
    {
        base.Init();
        _bonus = GetData<ComponentLevelBonusData>();
        _map = GetData<ComponentMapObjectData>();
        // The OnSelectFirst handler returns false on every path, and each branch shows a message,
        // collects a drop, waits for an animation, points the camera, or opens the window.
        if (_map != null)
            _map.OnSelectFirst += (b) =>
            {
                if (!b || RepairInfo == null)
                    return false;
                // A recipe level at or beyond the number of player levels can never be reached, so
                // the handler shows the not-buyable text.
                if (RepairInfo.Level >= PlayerExperience.instance.levels.Length)
                {
                    SoaringText.instance.Init("FailNotBuyable".Localize());
                    return false;
                }

                if (RepairInfo.Level > Player.level)
                {
                    SoaringText.instance.Init(RepairInfo.Level, 1.0f);
                    return false;
                }

                // Collecting a finished drop takes precedence over every later branch.
                if (_job.GotDrop())
                {
                    Collect();
                    return false;
                }

                if (_view != null && _view.isPlayingAnim)
                {
                    return false;
                }

                // Runs only when no job is active and the predecessor has not unlocked this
                // ancient. The camera then follows the previous entity and zooms to normal.
                if (_job.GetCurrentJob() == null && _prevEntryData != null && !CanResearch)
                {
                    EntityBase ent = Player.Entities.GetEntity(_prevEntryData);
                    SoaringText.instance.Init("research".Localize() + " " + ent.EntityData.name.Localize());
                    GameCamera.instance.Follow(ent.ViewObjectTransform);
                    GameCamera.instance.Zoom(GameCamera.ZoomLevel.NORMAL);
                    return false;
                }

                Mimenia.SDK.GUI.GUIManager.Instanse.GetWindow<UIAncient>().Open(this);

                return false;
            };
        // This is assigned after the handler above; the handler reads the field when it is
        // invoked, not when it is attached.
        _job = GetData<ComponentJobQueueData>();
        if (_job != null)
        {
            RepairInfo = _job.Settings.RecipeList.First(null);
            _job.OnProduceFinish += OnResearch;
        }

        // Without filter locals for this entity, _prevEntryData stays null, which makes
        // TryResearch return false.
        FilterValuesLocalData filter = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EntityData);
        if (filter == null)
            return;
        _prevEntryData = filter.GetValue("PrevEntity", (EntityData) null);
    }

    /// <summary>
    /// Only level and progress are added to the base data, and Deserialize reads them back with 0
    /// as the default for missing keys.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject data = base.Serialize();
        data["r"] = _ancientLevel;
        data["p"] = _ancientProgress;
        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        _ancientLevel = JSONHelper.Get(_data, "r", 0);
        _ancientProgress = JSONHelper.Get(_data, "p", 0);
    }
}
