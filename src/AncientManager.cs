/*
 * Tracks which mob each ancient is researching, saves that list with the player, and turns a
 * finished research into item rewards. A research is added for an ancient and mob pair and can be
 * looked up from either side. It is removed when the ancient is collected or its reward is
 * granted. Rewards start from the ancient's level bonus list, are adjusted by the explorer
 * settings matched to the researched mob, and are then rolled against each bonus chance. After an
 * ancient is collected, a coroutine waits for a spell with no key held, then moves the camera to
 * an ancient whose job timer has run out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Game;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Skills;
using Mimenia.SDK.Achievements;
using Mimenia.SDK.GUI;
using Prime31;

/// <summary>
/// A bonus item with a stored chance. Chance clamps that value to 0..100, so -5 reads as 0 and 150
/// reads as 100.
/// </summary>
[System.Serializable]
public class AncientBonus
{
    [SerializeField] public Item bonusItem;
    [SerializeField] private int chance;
    /// <summary>
    /// Set true only for the extra item drawn from an explorer category in GenerateBonus, not for
    /// the level bonuses.
    /// </summary>
    [HideInInspector] public bool isExplorerBonus;

    public AncientBonus(Item bonusItem, int currentChance)
    {
        this.bonusItem = bonusItem;
        chance = currentChance;
        isExplorerBonus = false;
    }

    public AncientBonus(Item bonusItem, int currentChance, bool isExplorerBonus)
    {
        this.bonusItem = bonusItem;
        chance = currentChance;
        this.isExplorerBonus = isExplorerBonus;
    }

    /// <summary>
    /// Builds the item from its id and count. isExplorerBonus keeps its default of false.
    /// </summary>
    public AncientBonus(int id, int count, int chance)
    {
        bonusItem = new Item(id, count);
        this.chance = chance;
    }

    public int Chance
    {
        get
        {
            if (chance < 0)
                return 0;

            return chance > 100 ? 100 : chance;
        }
    }
}

/// <summary>
/// Explorer entry for one mob. Level gates research against the player level, and AddedChance,
/// Category and Tag shape the reward in GenerateBonus.
/// </summary>
[System.Serializable]
public class ExplorerSettings
{
	[DatabaseEntryFilter("Customer")]
    public EntityData Mob;
    public Sprite IconSprite;
	public ItemCategory Category;
    public string Tag;
    public int AddedChance;
    public int Level;
}

/// <summary>
/// One ancient researching one mob. It is stored in JSON as the mob id and the ancient's entity ID.
/// </summary>
public class Research
{
    public EntityData Mob;
    public EntityBase Ancient;

    public Research(EntityBase ancient, EntityData mob)
    {
        Ancient = ancient;
        Mob = mob;
    }

    /// <summary>
    /// Resolves the ids through the entity database and the player's entities. A missing key
    /// defaults to -1 for the mob and 0 for the ancient.
    /// </summary>
    public Research(Player player, JsonObject _data)
    {
        var mob = JSONHelper.Get(_data, "m_id", -1);
        var ancient = JSONHelper.Get<ushort>(_data, "a_id", 0);
        var mData = EntityDatabase.instance[mob];
        var aData = player.Entities.GetEntityByID(ancient);
        Ancient = aData;
        Mob = mData;
    }

    public JsonObject Serialize()
    {
        var res = new JsonObject();
        res["m_id"] = Mob.id;
        res["a_id"] = Ancient.ID;
        return res;
    }
}

public class AncientManager : MonoBehaviour
{
    /// <summary>
    /// Explorer entries, matched to mobs by MobLevel, RandomMob, ResearchSettings, Bonus and
    /// ExplorerBonusIcon.
    /// </summary>
    [SerializeField]
    [Tooltip("Настройки исследователя")]
    private List<ExplorerSettings> _explorerSettings;

    public static AncientManager Instance;
    /// <summary>
    /// Active researches. They are saved under ancientResearch and the whole list is replaced on
    /// load.
    /// </summary>
    private List<Research> currentResearches = new List<Research>();
    /// <summary>
    /// Ancient entities cached when the player loads. Check, FindNext and CurrentEntityAncient walk
    /// this list.
    /// </summary>
    private List<EntityBase> _allAncient = new List<EntityBase>();
    /// <summary>
    /// Handle of the running wait coroutine, kept so that a new collect can stop the previous wait.
    /// </summary>
    private Coroutine _waitRoutine;

    /// <summary>
    /// Sets the singleton and hooks loading, save data and the collect event. The wait-timer hook
    /// is added only after a player has loaded.
    /// </summary>
    void Awake()
    {
        Instance = this;

        Player.OnLoaded += PlayerOnLoaded;
        PlayerData.SerializationSubscribe<JsonObject>("ancientResearch", Serialize, Deserialize);
        EntityAncient.OnGlobalCollect += ReleaseMob;
    }

    void OnDestroy()
    {
        Player.OnLoaded -= PlayerOnLoaded;
        EntityAncient.OnGlobalCollect -= ReleaseMob;
        EntityAncient.OnGlobalCollect -= StartWaitTimer;
    }
    
    /// <summary>
    /// Builds a fresh list from the cR array. A null payload leaves the current list as it is.
    /// </summary>
    private void Deserialize(Player _player, JsonObject _data)
    {
        if (_data == null)
            return;

        var researches = JSONHelper.Get<JsonArray>(_data, "cR", null);
        currentResearches = new List<Research>();
        foreach (JsonObject item in researches)
        {
            currentResearches.Add(new Research(_player, item));
        }
    }

    /// <summary>
    /// Writes every research into the cR array, in the shape Deserialize reads back.
    /// </summary>
    private JsonObject Serialize(Player _player)
    {
        var res = new JsonObject();
        var array = new JsonArray();

        foreach (var item in currentResearches)
            array.Add(item.Serialize());

        res.Add("cR", array);
        return res;
    }

    /// <summary>
    /// Returns true when the mob is not already being researched and the player has reached the
    /// level of its settings entry. A null mob is replaced by a random eligible one, which is used
    /// only for this check.
    /// </summary>
    public bool CanResearch(EntityBase ancient, EntityData mob)
    {
        if (mob == null)
            mob = RandomMob();

        if (mob == null)
            return false;

        var r = currentResearches.Find(delegate (Research e)
        {
            return e.Mob.Equals(mob);
        });

        // A mob with no settings entry has no level requirement, as MobLevel gives it -1.
        var s = _explorerSettings.Find(delegate (ExplorerSettings m) { return m.Mob == mob; });
        return (r == null && (s == null || Player.Current.level >= s.Level));
    }

    /// <summary>
    /// Drops researches whose ancient is not an EntityAncient or has no current job. Stepping i
    /// back makes the loop re-check the item that shifted into the removed slot.
    /// </summary>
    public void CleanUp()
    {
        for (int i = 0; i < currentResearches.Count; i++)
        {
            var item = currentResearches[i].Ancient as EntityAncient;
            if (item == null || item.CurrentJob == null)
            {
                currentResearches.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Adds with no duplicate check. CanResearch is where a mob that is already being researched
    /// gets rejected.
    /// </summary>
    public void RegisterResearch(EntityBase ancient, EntityData mob)
    {
        currentResearches.Add(new Research(ancient, mob));
    }

    /// <summary>
    /// Runs on the global collect event and removes every research held by the collected ancient.
    /// </summary>
    protected void ReleaseMob(EntityBase ancient)
    {
        currentResearches.RemoveAll(delegate (Research r)
        {
            return r.Ancient == ancient;
        });
    }

    /// <summary>
    /// Returns the level of the mob's settings entry, or -1 when the mob has none.
    /// </summary>
    public int MobLevel(EntityData mob)
    {
        var m = _explorerSettings.Find(delegate (ExplorerSettings e) { return e.Mob.Equals(mob); });
        return m == null ? -1 : m.Level;
    }

    /// <summary>
    /// Returns the mob of the first settings entry with exactly this level, or null.
    /// </summary>
    public EntityData NewMob(int level)
    {
        var m = _explorerSettings.Find(delegate (ExplorerSettings e) { return e.Level == level; });
        return m == null ? null : m.Mob;
    }

    /// <summary>
    /// Picks uniformly among settings whose level the player has reached and whose mob is not being
    /// researched. Returns null when none qualify.
    /// </summary>
    public EntityData RandomMob()
    {
        var m = _explorerSettings.FindAll(delegate (ExplorerSettings e)
        {
            return e.Level <= Player.Current.level && currentResearches.Find(delegate (Research r)
            {
                return r.Mob.Equals(e.Mob);
            }) == null;
        });

        return m.Count > 0 ? m[Random.Range(0, m.Count)].Mob : null;
    }

    /// <summary>
    /// Returns the settings for the mob this ancient researches. Null when the ancient has no
    /// research or its mob has no entry.
    /// </summary>
    private ExplorerSettings ResearchSettings(EntityBase ancient)
    {
        var res = currentResearches.Find(delegate (Research e) { return e.Ancient.Equals(ancient); });
        if (res == null)
            return null;

        return _explorerSettings.Find(delegate (ExplorerSettings e)
        {
            return e.Mob.Equals(res.Mob);
        });
    }

    /// <summary>
    /// Returns the current job of the ancient researching this mob, or null when no research holds
    /// the mob.
    /// </summary>
    public EntityJob MobTimer(EntityData mob)
    {
        var td = currentResearches.Find(delegate (Research e) { return e.Mob.Equals(mob); });

        return td == null ? null : (td.Ancient as EntityAncient).CurrentJob;
    }

    public EntityData GetMob(EntityAncient currentAncient)
    {
        var research = currentResearches.Find(delegate (Research e) { return e.Ancient.Equals(currentAncient); });

        return research == null ? null : research.Mob;
    }

    public Sprite ExplorerBonusIcon(EntityData mobData)
    {
        var setting = _explorerSettings.Find(delegate (ExplorerSettings e)
        {
            return e.Mob.Equals(mobData);
        });

        return setting == null ? null : setting.IconSprite;
    }

    /// <summary>
    /// BonusNext reads GetNewBonus at CurrentLevel, and BonusGained reads it one level lower.
    /// </summary>
    public ComponentLevelBonusSettings.LevelUpData BonusNext(EntityAncient ancient)
    {
        return ancient.GetNewBonus(ancient.CurrentLevel);
    }

    public ComponentLevelBonusSettings.LevelUpData BonusGained(EntityAncient ancient)
    {
        return ancient.GetNewBonus(ancient.CurrentLevel - 1);
    }

    /// <summary>
    /// Builds a preview list for the given mob. Chances are not rolled here, but any explorer item
    /// is still drawn at random.
    /// </summary>
    public List<AncientBonus> Bonus(EntityAncient ancient, EntityData mobData)
    {
        var researhSettings = _explorerSettings.Find(delegate (ExplorerSettings e)
        {
            return e.Mob.Equals(mobData);
        });

        return GenerateBonus(ancient.GetBonusList(ancient.CurrentLevel), researhSettings);
    }

    /// <summary>
    /// Rolls the ancient's bonus list. A chance of 100 always drops; otherwise an item drops when
    /// Random.Range(0, 100) falls below its chance, so a chance of 30 drops on 30 of the 100
    /// outcomes.
    /// </summary>
    private List<Item> GenerateBonus(EntityAncient ancient)
    {
        var researhSettings = ResearchSettings(ancient);
        var bonusInfo = GenerateBonus(ancient.GetBonusList(ancient.CurrentLevel), researhSettings);

        var res = new List<Item>();
        foreach (var item in bonusInfo)
        {
            if (item.Chance >= 100)
            {
                res.Add(item.bonusItem);
                continue;
            }

            if (Random.Range(0, 100) < item.Chance)
                res.Add(item.bonusItem);
        }

        return res;
    }

    /// <summary>
    /// Without settings, returns a plain copy of the list. With settings, each bonus becomes a new
    /// item with the same id and count, gaining one more when AddedChance is exactly 100 and the
    /// category matches (count 2 becomes 3). When AddedChance is below 100, one random item of the
    /// settings category, filtered by Tag if Tag is not empty, is added with AddedChance as its
    /// chance.
    /// </summary>
    private List<AncientBonus> GenerateBonus(List<AncientBonus> ancientBonusList, ExplorerSettings researhSettings)
    {
        var res = new List<AncientBonus>(ancientBonusList);
        var addBonus = new List<AncientBonus>();

        if (researhSettings != null)
        {
            foreach (var item in res)
            {
                // A fresh Item, so the count bump never changes the entries in the ancient's own
                // list.
                var newItem = new Item(item.bonusItem.id, (int)item.bonusItem.Count);
                if (researhSettings.AddedChance == 100 && researhSettings.Category.Equals(item.bonusItem.Category))
                    newItem.Count++;

                // Uses the clamped chance. These copies have isExplorerBonus set to false.
                addBonus.Add(new AncientBonus(newItem, item.Chance));
            }

            if (researhSettings.AddedChance < 100)
            {
                var items = ItemDatabase.instance.getByCategory(researhSettings.Category);

                if (!researhSettings.Tag.Equals(string.Empty))
                    items.RemoveAll(delegate (DatabaseEntry e) { return !((ItemData)e).GotTag(researhSettings.Tag); });

                if (items.Count > 0)
                {
                    var explortItem = new Item(items[Random.Range(0, items.Count)].id, 1);
                    addBonus.Add(new AncientBonus(explortItem, researhSettings.AddedChance, true));
                }
            }
        }

        // Falls back to the copied list when nothing was added.
        return addBonus.Count > 0 ? addBonus : res;
    }

    /// <summary>
    /// Rolls the rewards. An empty roll returns false and keeps the research. Otherwise the
    /// research is removed, the items go to the player at the ancient's view object, and AddItems'
    /// result is returned.
    /// </summary>
    public bool GiveBonus(EntityAncient ancient)
    {
        var bonus = GenerateBonus(ancient).ToArray();
        if (bonus.Length == 0)
            return false;

        currentResearches.Remove(currentResearches.Find(delegate (Research e)
        {
            return e.Ancient.Equals(ancient);
        }));
        return Player.Current.Items.AddItems(bonus, ancient.ViewGameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Normal);
    }

    /// <summary>
    /// Rolls its own set, so the count can differ from what a later GiveBonus grants.
    /// </summary>
    public int DropLength(EntityAncient ancient)
    {
        var bonus = GenerateBonus(ancient);
        return bonus.Count;
    }

    /// <summary>
    /// Caches the ancients, and only from this point listens for collects to start the wait timer.
    /// </summary>
    private void PlayerOnLoaded(Player player, bool b)
    {
        _allAncient = Player.Current.Entities.GetEntities(EntityCategory.ANCIENT);
        EntityAncient.OnGlobalCollect += StartWaitTimer;
    }

    /// <summary>
    /// Stops any earlier wait, so only the latest collect is timed.
    /// </summary>
    private void StartWaitTimer(EntityBase entityBase)
    {
        if (_waitRoutine != null)
            StopCoroutine(_waitRoutine);
        _waitRoutine = StartCoroutine(Wait());
    }

    /// <summary>
    /// Runs once per frame until any key is held, passing the elapsed Clocks.time to Check. A key
    /// press ends the wait without moving the camera.
    /// </summary>
    private IEnumerator Wait()
    {
        long startTime = Clocks.time;

        while (!Input.anyKey)
        {
            Check(Clocks.time - startTime);
            yield return null;
        }
    }

    /// <summary>
    /// Once the elapsed time reaches 3.5, stops the wait and focuses the first cached ancient whose
    /// job timer is at or below zero. If none is found, the camera does not move.
    /// </summary>
    private void Check(float time)
    {
        if (time >= 3.5f)
        {
            if (_waitRoutine != null)
                StopCoroutine(_waitRoutine);
            _waitRoutine = null;

            EntityBase ancient = null;
            foreach (var e in _allAncient)
            {
                EntityAncient a = (EntityAncient)e;
                if (a.CurrentJob != null && a.CurrentJob.Timer <= 0)
                {
                    ancient = a;
                    break;
                }
            }
            ShowEntity(ancient);
        }
    }

    /// <summary>
    /// Does nothing for null. Otherwise the camera follows the entity and zooms to DIVISION.
    /// </summary>
    private void ShowEntity(EntityBase entity)
    {
        if (entity == null)
            return;

        GameCamera.instance.Follow(entity.ViewObjectTransform);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.DIVISION);
    }

    public void ShowCurrentAncient()
    {
        var ancient = CurrentEntityAncient();
        if (ancient == null)
            return;

        ShowEntity(ancient);
    }

    /// <summary>
    /// Follows the chain of ancients linked by PrevEntity and returns the first level-0 ancient
    /// after current, or null. When several ancients point to current, the last one in the list
    /// wins. Example: A at level 2, B after A at level 1, C after B at level 0; FindNext(A) finds
    /// B, recurses and returns C.
    /// </summary>
    public EntityAncient FindNext(EntityAncient current)
    {
        EntityAncient result = null;

        foreach (var e in _allAncient)
        {
            EntityAncient a = (EntityAncient)e;
            if (a.PrevEntity.id == current.EntityData.id && a.EntityData.id != current.EntityData.id)
                result = a;
        }

        if(result != null && result.CurrentLevel != 0)
            return FindNext(result);

        return result;
    }

    /// <summary>
    /// The chain head is the ancient whose PrevEntity is its own data. Returns the head if it is at
    /// level 0, otherwise the first level-0 ancient further along, or null when there is no head.
    /// </summary>
    public EntityAncient CurrentEntityAncient()
    {
        EntityAncient startAncient = null;

        foreach (var e in _allAncient)
        {
            EntityAncient a = (EntityAncient)e;
            if (a.PrevEntity.Equals(a.EntityData))
                startAncient = a;
        }

        if (startAncient == null)
            return null;

        if (startAncient.CurrentLevel == 0)
            return startAncient;

        else
            return FindNext(startAncient);
    }
}
