/*
 * Coordinates collectible clickers of two kinds: EntityGroup, which holds entity data whose live
 * EntityClicker instances the player owns, and PrefabGroup, which holds prefab object entries
 * spawned through linked ClickerArea spawners. A group is activated only after its unlock level
 * and quest checks pass. Activation then picks random available entities or areas, and a click
 * lowers the group's Usages, records the click on the player and schedules more activation. Item
 * ids are also mapped to the group indexes that produce them, and the daily coin and gem bonus is
 * computed here. The entity-to-group and group-to-area dictionaries are flattened into
 * serializable lists before saving and rebuilt from them after loading.
 */
#pragma warning disable 0219

using System;
using System.Collections.Generic;
using System.Linq;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Serialization;
using UnityEngine;

[ExecuteInEditMode]
public class ClickerManager : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// Pair of amounts returned by DailyBonusFind; the parameterless default holds zero coins and
    /// zero gems.
    /// </summary>
    public struct Bonus
    {
        public int Coins;
        public int Gems;

        public Bonus(int _coins, int _gems)
        {
            Coins = _coins;
            Gems = _gems;
        }
    }
    
    //data
    [SerializeField, HideInInspector]
    private int maxGroup = 0;

    /// <summary>
    /// Last id handed out by GetNextId; starting at -1 makes the first id 0.
    /// </summary>
    [SerializeField, HideInInspector]
    private int maxId = -1;
    [SerializeField, HideInInspector]
    private List<ClickerArea> areas = new List<ClickerArea>();
    /// <summary>
    /// Maps each entity data to the group containing it; rebuilt in OnAfterDeserialize and read by
    /// FindGroup(EntityData).
    /// </summary>
    private Dictionary<EntityData, EntityGroup> groupLinks;
    /// <summary>
    /// Backing cache for Group2Areas; stays null until first read.
    /// </summary>
    private Dictionary<PrefabGroup, ClickerArea[]> group2Areas;

    //config
    [Tooltip("Базовый ежедневный бонус игрока. Зависит от уровня игрокаL - Уровень, K - Значение для текущего дня из массива бонусов")]
    public Expression DailyBonusPlayer = new Expression("K + L * 5");
    /// <summary>
    /// Evaluated once per friend with that friend's level as L, and each result is added to the
    /// coin bonus; for example L = 12 gives ceil(12/5) = 3.
    /// </summary>
    [Tooltip("Дополнительный бонус за каждого другаL - Уровень, K - Значение для текущего дня из массива бонусов")]
    public Expression DailyBonusFriend = new Expression("ceil(L/5)");
    /// <summary>
    /// DailyBonusFind picks the entry at the day number modulo this array's length.
    /// </summary>
    [Tooltip("Ежедневный бонус. Значение из этого массива посылается в формулу в качестве аргумента K." +
             "Для рубинов значение формулой не обрабатывается.")]
    public Item[] DailyBonus = new Item[1];

    /// <summary>
    /// Wraps an int array so that an array of them can be stored by Unity's serializer; the
    /// conversion from a null Producer yields an empty array.
    /// </summary>
    [Serializable]
    class Producer
    {
        public int[] List;

        public static implicit operator int[](Producer _prod)
        {
            return _prod != null ? _prod.List : new int[0];
        }

        public static implicit operator Producer(int[] _list)
        {
            return new Producer {List = _list};
        }
    }
    /// <summary>
    /// Indexed by item id; each entry lists the group indexes whose dropper keys include that item;
    /// filled by FindProducers.
    /// </summary>
    [SerializeField, HideInInspector]
    private Producer[] producers = new Producer[0];

    /// <summary>
    /// Shared settings and counters for both group kinds; Owner must be set for Index to assign
    /// itself.
    /// </summary>
    [Serializable]
    public abstract class ClickerGroup {
        public ClickerManager Owner;

        [SerializeField, PropertyBackingField("Name")]
        private string name;
        /// <summary>
        /// Lazily assigns an index when the stored value is 0 or below: it takes the owner's
        /// maxGroup + 1 and writes that back, so with maxGroup = 4 the group gets 5 and maxGroup
        /// becomes 5.
        /// </summary>
        public int Index
        {
            get
            {
                if (index <= 0 && Owner != null)
                    index = Owner.maxGroup = Owner.maxGroup + 1;
                return index;
            }
        }
        /// <summary>
        /// An empty stored name falls back to Autoname, and assigning the Autoname text stores
        /// null, so the name keeps following Autoname.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(name) ? Autoname : name; }
            set { name = string.IsNullOrEmpty(value) || value == Autoname ? null : value; }
        }
        protected virtual string Autoname
        {
            get { return "New Group"; }
        }
        /// <summary>
        /// Computes min(MaxCount, cached CollectCount minus clicks the player already made on this
        /// group) minus Usages, floored at 0; e.g. MaxCount 10, CollectCount 19, 12 clicks and
        /// Usages 3 give min(10, 7) - 3 = 4.
        /// </summary>
        public int AvailableCount
        {
            get
            {
                return Math.Max(0, Math.Min(MaxCount, CollectCount.Value - Player.Active.Clickers.GetClicks(this)) - Usages);
            }
        }
        [SerializeField, PropertyBackingField("Index")]
        public int index = -1;
        /// <summary>
        /// Count of entities or objects currently activated for this group; not saved, and reset to
        /// 0 by DoClear.
        /// </summary>
        [NonSerialized]
        public int Usages = 0;

        public QuestData QuestRequired;
        public string CollectSound = string.Empty;
        public int MaxCount = 10;
        public int UnlockLevel = 1;
        public StringLocale NotFoundMessage = new StringLocale(string.Empty);
        [Header("L - Player Level;" +
                "U - unlock Level;" +
                "Elementary arithmetic [ + - * / ];" +
                "Power [ ^ ];" +
                "Brackets ( );" +
                "Most function from System.Math (abs, sin, round, floor, min, ...);" +
                "Constants ( e, PI )")]
        [Tooltip("Число доступных сборов")]
        public ExpressionCache CollectCount = new ExpressionCache("15 + L * 2");
        [Tooltip("Интервалы восстановления сборов в минутах. Меньше - быстрее.")]
        public ExpressionCache RestoreSpeed = new ExpressionCache("2");

        /// <summary>
        /// Holds a per-level table of integer results of Expression; Value and ValueFor only read
        /// this table, so Refresh must run after Expression changes.
        /// </summary>
        [Serializable]
        public class ExpressionCache
        {
            [SerializeField]
            public string Expression = "20";
            /// <summary>
            /// Entry i holds the value for level i + 1.
            /// </summary>
            [SerializeField, HideInInspector]
            int[] values = new int[1];

            string expressionPrevCurve;
            UnityEngine.AnimationCurve curve;

            string expressionPrevExp;
            B83.ExpressionParser.Expression exp;

            public ExpressionCache()
            {}

            public ExpressionCache(string _expression)
            {
                Expression = _expression;
            }

            public int Value { get { return ValueFor(Player.Active.level); } }
        
            /// <summary>
            /// A null cache converts to -1.
            /// </summary>
            public static implicit operator int(ExpressionCache _cache)
            {
                return _cache != null ? _cache.Value : -1;
            }


            /// <summary>
            /// Clamps the level into the table, so level 0 or below reads the first entry and
            /// levels past the end read the last; an empty or null table yields -1.
            /// </summary>
            public int ValueFor(int _level)
            {
                if (values == null || values.Length == 0)
                    return -1;
                return values[Mathf.Clamp(_level-1, 0, values.Length-1)];
            }

            /// <summary>
            /// Table size comes from the experience level count, else the current table length,
            /// else 20; each level 1..n is evaluated with U = unlock level and floored, so a failed
            /// evaluation stores -1.
            /// </summary>
            public void Refresh(int _unlockLevel)
            {
                int levelsNum = PlayerExperience.instance != null ? PlayerExperience.instance.levels.Length : (values != null ? values.Length : 20);
                values = new int[levelsNum];
                for (int i = levelsNum - 1; i >= 0; i--)
                {
                    values[i] = Mathf.FloorToInt((float)Evaluate(i+1, _unlockLevel));
                }
            }

            /// <summary>
            /// Adds a key at x = level for every level and, after the first, another key at level -
            /// 0.001 with the same value; the curve is rebuilt when it is null or Expression
            /// differs from expressionPrevCurve.
            /// </summary>
            public AnimationCurve GetCurve()
            {
                if (curve == null || expressionPrevCurve != Expression)
                {
                    curve = new AnimationCurve();
                    for (int i = values.Length  - 1; i >= 0; i--)
                    {
                        curve.AddKey(i + 1, values[i]);
                        if (i > 0)
                            curve.AddKey(i + 0.999f, values[i]);
                    }
                }
                return curve;
            }

            /// <summary>
            /// Reparses only when the expression text differs from the last parsed text; L and U
            /// are set only if the expression uses them, and any exception returns -1.
            /// </summary>
            double Evaluate(int _level, int _unlockLevel)
            {
                try
                {
                    if (exp == null || Expression != expressionPrevExp)
                    {
                        expressionPrevExp = Expression;
                        exp = B83.ExpressionParser.Expression.Parse(Expression);
                    }

                    if (exp.Parameters.ContainsKey("L"))
                        exp.Parameters["L"].Value = _level;
                    if (exp.Parameters.ContainsKey("U"))
                        exp.Parameters["U"].Value = _unlockLevel;

                    return exp.Value;
                }
                catch
                {
                    return -1;
                }
            }
        }
    }

    [Serializable]
    public class ClickerGroup<T> : ClickerGroup
        where T : class
    {
        public List<T> Clickers = new List<T>();
    }

    /// <summary>
    /// Auto-name is the name of the first non-null entity data, else the base "New Group".
    /// </summary>
    [Serializable]
    public class EntityGroup : ClickerGroup<EntityData>
    {
        protected override string Autoname
        {
            get
            {
                foreach (var c in Clickers)
                {
                    if (c != null)
                        return c.name;
                }
                return base.Autoname;
            }
        }
    }

    /// <summary>
    /// One spawnable entry of a prefab group; Start uses Object as the pooled prefab when it is a
    /// MonoBehaviour, and DefaultObject otherwise.
    /// </summary>
    [Serializable]
    public class ClickerObjectInfo {
        public enum Mode {Item, Object}

        public Mode ObjectMode = Mode.Item;
        public UnityEngine.Object Object;
        public Sprite Icon;
        public string Postfix = string.Empty;
    }

    [Serializable]
    public class PrefabGroup : ClickerGroup<ClickerObjectInfo>
    { }

    [HideInInspector]
    public List<EntityGroup> groups = new List<EntityGroup>();
    [HideInInspector]
    public List<PrefabGroup> temps = new List<PrefabGroup>();
    /// <summary>
    /// Parallel lists holding groupLinks for serialization; values are positions in the groups
    /// list, not group Index numbers.
    /// </summary>
    [SerializeField, HideInInspector]
    private List<EntityData> _groupLinks_keys = new List<EntityData>();
    [SerializeField, HideInInspector]
    private List<int> _groupLinks_values = new List<int>();

    public ClickerObject DefaultObject;
    
    /// <summary>
    /// Saved link of a prefab group, by Index, to the Index numbers of its areas; -1 stands for a
    /// missing area.
    /// </summary>
    [Serializable]
    struct TempLinkElem
    {
        public int GroupId;
        public int[] AreaId;

        public TempLinkElem(int _groupId, int[] _areaId)
        {
            GroupId = _groupId;
            AreaId = _areaId;
        }
    }
    
    [SerializeField, HideInInspector]
    List<TempLinkElem> _tempsLinksSaved = new List<TempLinkElem>();

    /// <summary>
    /// Increments before returning, so successive calls give 0, 1, 2, ...
    /// </summary>
    public int GetNextId()
    {
        return maxId += 1;
    }
    public List<ClickerArea> Areas { get { return areas; } }
    /// <summary>
    /// Looks an area up by its Index, not its list position, and returns null if none matches.
    /// </summary>
    public ClickerArea this[int _index] { get { return areas.Find(t => t.Index == _index); } }

    /// <summary>
    /// The day wraps around the array, so with 7 entries day 9 uses entry 2. A basic-currency entry
    /// yields coins from DailyBonusPlayer with K = count, and any other item yields its count as
    /// gems unchanged. Friend bonuses are always added to coins.
    /// </summary>
    public Bonus DailyBonusFind(int _day)
    {
        if (DailyBonus == null || DailyBonus.Length == 0)
        {
            Debug.LogError("Daily bonus data not found!");
            return new Bonus();
        }

        _day = _day % DailyBonus.Length;
        Item bonus = DailyBonus[_day];
        int bonusGems = 0;
        int bonusCoins = 0;

        if (bonus.Data.id == ItemDatabase.instance.basicCurrencyId)
            bonusCoins = (int)DailyBonusPlayer.Evaluate(Expression.Arg.Make("L", Player.Active.level), Expression.Arg.Make("K", (int)bonus.Count));
        else
            bonusGems = (int)bonus.Count;
            
        foreach (var v in Mimenia.SDK.SocialPlatforms.SocialManager.friends)
        {
            bonusCoins += (int)DailyBonusFriend.Evaluate(Expression.Arg.Make("L", v.level), Expression.Arg.Make("K", (int)bonus.Count));
        }

        return new Bonus(bonusCoins, bonusGems);
    }

    /// <summary>
    /// Uses the cached producers entry when the id is in range; otherwise computes the list now
    /// without storing it.
    /// </summary>
    public int[] GetProducer(int _itemId)
    {
        if (producers.IsInRange(_itemId))
            return producers[_itemId];
        return FindProducer(ItemDatabase.instance[_itemId]);
    }

    /// <summary>
    /// Sizes the cache to maxID + 1 so item ids index it directly; does nothing when no item
    /// database exists.
    /// </summary>
    void FindProducers()
    {
        var itemDB = ItemDatabase.instance;
        if (itemDB == null)
            return;
        producers = new Producer[itemDB.maxID+1];
        for (int i = producers.Length - 1; i >= 0; i--)
            producers[i] = FindProducer(itemDB[i]);
    }

    /// <summary>
    /// Matches the item's dropper keys against each group's Index written as a string, checking
    /// entity groups and then prefab groups; AddOnce keeps each index once. Reading Index can
    /// assign missing indexes.
    /// </summary>
    int[] FindProducer(ItemData _item)
    {
        if (_item == null)
            return new int[0];

        var keys = new List<string>(ToolsDropper.GetDropperKeys(_item));
        if (keys.Count == 0)
            return new int[0];

        var result = new List<int>();

        foreach (var g in groups)
        {
            if (keys.Contains(g.Index.ToString()))
                result.AddOnce(g.Index);
        }

        foreach (var g in temps)
        {
            if (keys.Contains(g.Index.ToString()))
                result.AddOnce(g.Index);
        }

        return result.ToArray();
    }

    /// <summary>
    /// On first read, rebuilds the map from _tempsLinksSaved, resolving area ids through Index; an
    /// id with no matching area leaves a null slot, which the activation methods later skip.
    /// </summary>
    Dictionary<PrefabGroup, ClickerArea[]> Group2Areas
    {
        get
        {
            if (group2Areas == null)
            {
                group2Areas = new Dictionary<PrefabGroup, ClickerArea[]>(_tempsLinksSaved.Count);
                foreach (var elem in _tempsLinksSaved)
                {
                    var area = new ClickerArea[elem.AreaId.Length];
                    for (int i = area.Length  - 1; i >= 0; i--)
                    {
                        area[i] = areas.Find(t => t.Index == elem.AreaId[i]);
                    }
                    group2Areas.Add(FindGroup<PrefabGroup>(elem.GroupId), area);
                }
            }
            return group2Areas;
        }
        set { group2Areas = value; }
    }

    /// <summary>
    /// Returns null for a null entity or one linked to no group.
    /// </summary>
    public EntityGroup FindGroup(EntityData _entity)
    {
        if (_entity == null)
            return null;
        return groupLinks.GetOrDefault(_entity);
    }

    /// <summary>
    /// Searches prefab groups first, then entity groups; a match of the wrong type casts to null
    /// and the search continues.
    /// </summary>
    public T FindGroup<T>(int _index) where T : ClickerGroup
    {
        T res = temps.Find(t => t.Index == _index) as T;
        if (res == null)
        {
            res = groups.Find(t => t.Index == _index) as T;
        }
        return res;
    }

    public List<EntityClicker> GetGroupEntities(EntityData _entity)
    {
        return GetGroupEntities(FindGroup(_entity));
    }

    /// <summary>
    /// Gathers every live EntityClicker the player owns for each entity data in the group.
    /// </summary>
    public List<EntityClicker> GetGroupEntities(EntityGroup _group)
    {
        if (_group == null)
            return new List<EntityClicker>(0);
        var entities = new List<EntityClicker>();
        foreach (var v in _group.Clickers)
        {
            entities.AddRange(Player.Active.Entities.GetEntities<EntityClicker>(v));
        }
        return entities;
    }

    /// <summary>
    /// Filters the existing clicker objects down to those whose Group is this exact instance.
    /// </summary>
    public List<ClickerObject> GetGroupEntities(PrefabGroup _group)
    {
        if (_group == null)
            return new List<ClickerObject>(0);
        var entities = new List<ClickerObject>();
        foreach (var v in ClickerObject.Existing)
        {
            if (v.Group == _group)
                entities.Add(v);
        }

        return entities;
    }

    public List<GameObject> GetGroupEntities(ItemData _item, bool _readyOnly = true)
    {
        return GetGroupEntities(GetProducer(_item.id), _readyOnly);
    }

    public List<GameObject> GetGroupEntities(IEnumerable<int> _indexes, bool _readyOnly = true)
    {
        var result = new List<GameObject>();
        foreach (var i in _indexes)
        {
            result.AddRange(GetGroupEntities(i, _readyOnly));
        }
        return result;
    }

    /// <summary>
    /// Compares the raw index field, so groups without an assigned index never match. Entity groups
    /// are searched first and honor _readyOnly; prefab group objects are returned regardless of it.
    /// </summary>
    public List<GameObject> GetGroupEntities(int _index, bool _readyOnly = true)
    {
        var res = new List<GameObject>();
        var group = groups.Find(t => t.index == _index);
        if (@group != null)
        {
            var entities = GetGroupEntities(@group);

            foreach (var v in entities)
            {
                if (!_readyOnly || v.IsActive)
                    res.Add(v.ViewGameObject);
            }
            return res;
        }

        var temp = temps.Find(t => t.index == _index);
        if (temp != null)
        {
            var clickers = GetGroupEntities(temp);
            foreach (var v in clickers)
            {
                res.Add(v.gameObject);
            }
            return res;
        }

        return res;
    }

    /// <summary>
    /// Returns null when no prefab group has this index or the group has no area link.
    /// </summary>
    public ClickerArea[] GetSpawner(int _index)
    {
        var group = FindGroup<PrefabGroup>(_index);
        if (group == null)
            return null;
        var res = Group2Areas.GetOrDefault(group);
        return res;
    }

    public int GetMaxCount(EntityData _entity)
    {
        var group = FindGroup(_entity);
        return group != null ? group.MaxCount : 0;
    }

    /// <summary>
    /// Raised before a click is accepted; when Execute returns false the click is dropped.
    /// </summary>
    public static event Func<ClickerGroup, object, GameObject, bool> OnClicked;

    /// <summary>
    /// Order matters: veto check, sound, Usages lowered by one, click recorded, then the group
    /// refilled while excluding the clicked entity so it is not picked again at once.
    /// </summary>
    public bool DoClick(EntityClicker _entity)
    {
        var group = FindGroup(_entity.EntityData);
        if (group == null)
        {
            Debug.LogWarning("Clicker " + _entity.EntityData.name + " is not in any groups!");
            return false;
        }

        //ask for confirmation
        if (OnClicked.Execute(group, _entity, _entity.ViewGameObject) == false)
        {
            return false;
        }

        AudioController.Play(group.CollectSound);

        Deactivate(group);
        
        Player.Active.Clickers.AddClick(group);
        Activate(group, _entity);
        return true;
    }

    /// <summary>
    /// The veto runs before the null-group check, so a groupless object still asks handlers and
    /// then returns true with nothing more done. Otherwise the object leaves its area and one
    /// replacement is spawned after a random 5 to 10 second delay.
    /// </summary>
    public bool DoClick(ClickerObject _object)
    {
        if (OnClicked.Execute(_object.Group, _object.Info, _object.gameObject) == false)
        {
            return false;
        }

        if (_object.Group == null)
            return true;
        
        AudioController.Play(_object.Group.CollectSound);
        Deactivate(_object.Group);
        _object.Area.Deactivate(_object);

        Player.Active.Clickers.AddClick(_object.Group);

        Extensions.CallTimeout(this, () => ActivateOne(_object.Group), UnityEngine.Random.Range(5f, 10f));
        return true;
    }

    /// <summary>
    /// Refills every entity group and every prefab group, with no exception entity.
    /// </summary>
    public void Activate()
    {
        foreach (var g in groups)
        {
            Activate(g, null);
        }

        foreach (var g in temps)
        {
            Activate(g, null);
        }
    }

    public void Activate(EntityClicker _exception)
    {
        Activate(_exception.EntityData, _exception);
    }

    public void Activate(EntityData _data, EntityClicker _exception = null)
    {
        var group = FindGroup(_data);

        if (group == null)
        {
            Debug.LogWarning("Clicker " + _data.name + " is not in any groups!");
            return;
        }
        Activate(group, _exception);
    }

    /// <summary>
    /// Fails below the unlock level. With a required quest, it passes only if some quest entry has
    /// it complete or active; otherwise the group is queued in subscribed, and the quest-begin
    /// handler is hooked when the first group enters the queue.
    /// </summary>
    private bool CheckConditions(ClickerGroup _group)
    {
        if (Player.Active.level < _group.UnlockLevel)
            return false;

        if (_group.QuestRequired != null)
        {
            bool isActived = false;
            foreach (var v in Player.Active.Quests.AllQuests)
            {
                if (v.IsComplete(_group.QuestRequired) || v.GetActive(_group.QuestRequired))
                {
                    isActived = true;
                    break;
                }
            }

            if (!isActived)
            {
                if (subscribed.Contains(_group) == false)
                {
                    if (subscribed.Count == 0)
                        CBQuestManager.OnQuestBegin += TryLaunch;
                    subscribed.Add(_group);
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Groups waiting for their required quest; TryLaunch retries them.
    /// </summary>
    private readonly List<ClickerGroup> subscribed = new List<ClickerGroup>();

    /// <summary>
    /// Walks backwards so RemoveAt does not skip entries; each group that now passes is activated
    /// and dequeued, and the handler is unhooked once the queue is empty.
    /// </summary>
    private void TryLaunch(QuestActionsOrder _questActionsOrder)
    {
        for (int i = subscribed.Count - 1; i >= 0; i--)
        {
            var g = subscribed[i];
            if (CheckConditions(g))
            {
                ActivateAuto(g);
                subscribed.RemoveAt(i);
            }
        }
        if (subscribed.Count == 0)
            CBQuestManager.OnQuestBegin -= TryLaunch;
    }

    /// <summary>
    /// Activates up to AvailableCount random entities that are not active yet and are available,
    /// adding one to Usages for each. With 3 slots and 2 candidates, slots 2 and 1 are filled, slot
    /// 0 stays null and is skipped, and Usages rises by 2.
    /// </summary>
    public void Activate(EntityGroup _group, EntityClicker _exception = null)
    {
        if (!CheckConditions(_group))
            return;

        int availableNum = _group.AvailableCount;
        if (availableNum <= 0)
            return;

        var entities = GetGroupEntities(_group);
        if (_exception != null)
            entities.Remove(_exception);
        
        if (entities.Count == 0)
            return;

        for (int i = entities.Count -1; i >= 0; i--)
        {
            if (entities[i].IsActive || !entities[i].IsAvailable)
                entities.RemoveAt(i);
        }

        // Filled from the end because availableNum counts down as each slot is taken.
        var activated = new EntityClicker[availableNum];
        while (availableNum > 0)
        {
            var item = entities.GetRandom();
            if (item == null)
                break;
            entities.Remove(item);
            activated[--availableNum] = item;
        }

        for (int i = activated.Length - 1; i >= 0; i--)
        {
            if (activated[i] != null)
            {
                activated[i].IsActive = true;
                _group.Usages++;
            }
        }
    }

    /// <summary>
    /// Lowers Usages by one, never below 0; null is ignored.
    /// </summary>
    public void Deactivate(ClickerGroup _group)
    {
        if (_group != null)
            _group.Usages = Math.Max(_group.Usages - 1, 0);
    }

    /// <summary>
    /// Visits every linked area once in random order and calls Activate(index, false) on each; null
    /// slots are logged and skipped.
    /// </summary>
    public void Activate(PrefabGroup _group, EntityClicker _exception = null)
    {
        if (!CheckConditions(_group))
            return;

        var spawners = Group2Areas.GetOrDefault(_group);
        if (spawners == null || spawners.Length == 0)
            return;

        indexList.Clear();
        for (int i = spawners.Length - 1; i >= 0; i--)
        {
            indexList.Add(i);
        }

        while (indexList.Count > 0)
        {
            var rnd = UnityEngine.Random.Range(0, indexList.Count);
            var index = indexList[rnd];
            if (spawners.Length < 1)
            {
                Debug.LogError("Link lenght = 0 ");
            }
            else if (spawners[index] == null)
            {
                Debug.Log("link not initialized");
            }
            else
            {
                spawners[index].Activate(_group.Index, false);
            }
            indexList.RemoveAt(rnd);
        }
    }

    /// <summary>
    /// Scratch list reused by every call, so activation must not run concurrently.
    /// </summary>
    readonly List<int> indexList = new List<int>(32);
    /// <summary>
    /// Calls Activate(index, true) on one randomly chosen non-null area of the group.
    /// </summary>
    public void ActivateOne(PrefabGroup _group, EntityClicker _exception = null)
    {
        if (!CheckConditions(_group))
            return;

        var spawners = Group2Areas.GetOrDefault(_group);
        if (spawners == null || spawners.Length == 0)
            return;

        var spawner = spawners.Where(t => t != null).ToList().GetRandom();
        if (spawner != null)
            spawner.Activate(_group.Index, true);
    }

    /// <summary>
    /// Routes to the entity or prefab overload; other group types are ignored.
    /// </summary>
    public void ActivateAuto(ClickerGroup _group, EntityClicker _exception = null)
    {
        EntityGroup eg = _group as EntityGroup;
        if (eg != null)
        {
            Activate(eg);
            return;
        }

        PrefabGroup pg = _group as PrefabGroup;
        if (pg != null)
        {
            Activate(pg);
            return;
        }
    }

    /// <summary>
    /// Acts only on prefab groups and forces only their first linked area; entity groups and a null
    /// first slot do nothing.
    /// </summary>
    public void ActivateForced(ClickerGroup _group, EntityClicker _exception = null)
    {
        PrefabGroup pg = _group as PrefabGroup;
        if (pg != null)
        {
            if (!CheckConditions(pg))
                return;

            var spawners = Group2Areas.GetOrDefault(pg);
            if (spawners == null || spawners.Length == 0 || spawners[0] == null)
                return;

            spawners[0].ActivateForce();
        }
    }

    //singleton
    private static ClickerManager instance;
    /// <summary>
    /// Falls back to a scene search when Awake has not stored an instance yet.
    /// </summary>
    public static ClickerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ClickerManager>();
            }

            return instance;
        }
        private set { instance = value; }
    }

    /// <summary>
    /// Registers this component as the instance and resets counters whenever a player is about to
    /// load.
    /// </summary>
    void Awake()
    {
        Instance = this;
        Player.OnBeforeLoad += DoClear;
    }

    /// <summary>
    /// Runs only in play mode, since the component also executes in the editor. It finds or creates
    /// the pool, then creates a pool preloading 2 instances for each distinct prefab, skipping
    /// entries with no Object.
    /// </summary>
    void Start()
    {
        if (!Application.isPlaying)
            return;
        SpawnPool pool = null;
            
        //try to find pool
        if (!PoolManager.Pools.ContainsKey("clickers"))
        {
            var pools = FindObjectsOfType<SpawnPool>();
            foreach (var p in pools)
            {
                if (p.poolName == "clicker")
                {
                    pool = p;
                    break;
                }
            }

            if (pool == null)
                pool = PoolManager.Pools.Create("clickers");
        }
        else
        {
            pool = PoolManager.Pools["clickers"];
        }

        pool.dontReparent = false;

        foreach (var g in temps)
        {
            foreach (var co in g.Clickers)
            {
                if (co.Object == null)
                    continue;
                var clickerPrefab = co.Object as MonoBehaviour ?? DefaultObject;
                if (clickerPrefab != null && pool.GetPrefabPool(clickerPrefab.gameObject) == null)
                {
                    pool.CreatePrefabPool(new PrefabPool(clickerPrefab.transform)
                    {
                        preloadAmount = 2
                    });
                }
            }
        }
    }

    /// <summary>
    /// Drops every group's Usages to 0 and clears each area, so the coming load starts without
    /// stale activations.
    /// </summary>
    private void DoClear(Player _player, bool _b)
    {
        foreach (ClickerGroup g in groups)
        {
            g.Usages = 0;          
        }

        foreach (ClickerGroup g in temps)
        {
            g.Usages = 0;          
        }

        foreach (ClickerArea a in Areas)
        {
            a.Clear();
        }
    }

    #region ===Unity.ISerializationCallbackReceiver===////

    /// <summary>
    /// Stores each link as the group's position in groups. Reading Group2Areas here builds it if it
    /// was never read, so saving keeps the loaded area links.
    /// </summary>
    public void OnBeforeSerialize()
    {
        _groupLinks_keys = new List<EntityData>(groupLinks.Count);
        _groupLinks_values = new List<int>(groupLinks.Count);
        foreach (var kv in groupLinks)
        {
            _groupLinks_keys.Add(kv.Key);
            _groupLinks_values.Add(groups.IndexOf(kv.Value));
        }

        _tempsLinksSaved = new List<TempLinkElem>(Group2Areas.Count);
        foreach (var kv in Group2Areas)
        {
            var areas = new int[kv.Value.Length];
            for (int i = kv.Value.Length - 1; i >= 0; i--)
            {
                areas[i] = kv.Value[i] != null ? kv.Value[i].Index : -1;
            }
            _tempsLinksSaved.Add(new TempLinkElem(kv.Key.Index, areas));
        }
    }

    /// <summary>
    /// Owner is restored first so Index can assign itself. On a key and value count mismatch the
    /// rebuild is skipped; links whose position yields no group are dropped with a warning.
    /// </summary>
    public void OnAfterDeserialize()
    {
        foreach (var v in this.groups)
        {
            v.Owner = this;
        }
        foreach (var v in this.temps)
        {
            v.Owner = this;
        }

        if (_groupLinks_keys.Count != _groupLinks_values.Count)
        {
            Debug.LogError("groupLinks deserialization error!");
            return;
        }
        groupLinks = new Dictionary<EntityData, EntityGroup>(_groupLinks_keys.Count);
        for (int i = _groupLinks_keys.Count - 1; i >= 0; i--)
        {
            var g = groups.Get(_groupLinks_values[i]);
            if (g == null)
            {
                Debug.LogWarning("Group got lost somewhere during serialization!");
                continue;
            }
            groupLinks.Add(_groupLinks_keys[i], g);
        }
    }

    #endregion


}
