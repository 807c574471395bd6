/*
 * Keeps track of every placed entity, the entities held in the player's storage, and the
 * scene-defined default entities. It hands out packed IDs and saves and restores all of this as
 * JSON. IDs come from two counters plus a list of freed non-default IDs that are reused first.
 * Entities announced through RegisterStart are started, and their views created, by two coroutines
 * spread over several frames, after which OnLoaded fires. Removed default IDs are remembered so
 * that the defaults are not recreated on load. Destroying a default spawns the defaults it owns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Login;
using Mimenia.SDK.Plugins;
using VelneNix.McDLT;
using Prime31;
using UnityEngine;

public class EntitiesController : PlayerStored
{
    /// <summary>
    /// Scene-authored description of one default entity. Owns lists the default IDs spawned when
    /// this one is destroyed. A non-zero Parent means this entry is only created on load once that
    /// parent is in the removed list.
    /// </summary>
    [Serializable] public class EntityDefault
    {
        public ushort ID;
        public EntityData Entity;
        public Vector3 Position;
        public Transform HierarchyParent;
        public ushort[] Owns;
        public ushort Parent;
    }

    public const ushort START_ID = 10;
    public const string NameShort = "en";
    public const string NameFull = "Entities";

    public static event Action<EntitiesController> OnLoaded;

    [SerializeField][HideInInspector] private ushort maxId = START_ID;
    /// <summary>
    /// Counter for default IDs, kept only by Unity serialization; Serialize writes maxId but never
    /// this field.
    /// </summary>
    [SerializeField][HideInInspector] private ushort maxIdDef = START_ID;
    [SerializeField][HideInInspector] private EntityDefault[] defaults;
    private static Dictionary<ushort, EntityDefault> defaultsSearch;
    /// <summary>
    /// Defaults always take maxIdDef. Other entities first reuse the oldest freed ID from the front
    /// of freeIDs, otherwise they take maxId. The postfix ++ returns the old value: with maxId 10
    /// and no free IDs this yields 10 and leaves maxId at 11. The raw number is then packed with
    /// the default flag.
    /// </summary>
    public ushort GetNextID(bool _isDefault)
    {
        ushort value;
        if (_isDefault)
        {
            value = maxIdDef++;
        }
        else if (freeIDs.Count > 0)
        {
            value = freeIDs[0];
            freeIDs.RemoveAt(0);
        }
        else
        {
            value = maxId++;
        }

        return EntityID.GetValue(value, _isDefault);
    }
    public override string GetNameShort() { return NameShort; }
    public override string GetNameFull() { return NameFull; }
    
    /// <summary>
    /// Holds unpacked non-default IDs that can be handed out again by GetNextID.
    /// </summary>
    private readonly List<ushort> freeIDs = new List<ushort>(32);
    /// <summary>
    /// Stores entity types (EntityData), not instances, so duplicates are allowed and each one
    /// counts as a separate stored item.
    /// </summary>
    private readonly List<EntityData> entitiesInStorage = new List<EntityData>();
    private readonly List<EntityBase> entities = new List<EntityBase>();
    /// <summary>
    /// Packed IDs of default entities the player removed, so that Deserialize does not recreate
    /// them.
    /// </summary>
    private readonly List<ushort> removed = new List<ushort>();
    [HideInInspector] public Transform Transform;
    
    
    public int storageCount() { return entitiesInStorage.Count; }
    public List<EntityData> GetEntitiesInStorage(EntityCategory _category) { return entitiesInStorage.FindAll(_e => _e.Category == _category); }
    public List<EntityData> GetEntitiesInStorage(int id) { return entitiesInStorage.FindAll(_e => _e.id == id); }

    /// <summary>
    /// Unless forced, the storage capacity is checked first. If one more item would exceed Size,
    /// the extend-storage UI is shown and nothing is stored. Otherwise the placed instance is
    /// destroyed and only its data is kept.
    /// </summary>
    public void AddEntityInStorage(EntityBase entity, bool _forced = false)
    {
        var storage = Player.Current.Items.GetStorage();

        if (!_forced && storage.CurrentAmount + 1 > storage.Size)
        {
            UIExtendStorageInterface.Show(storage);
            return;
        }

        entity.Destroy(false, true);
        entitiesInStorage.Add(entity.EntityData);
    }
    
    public void RemoveEntityFromStorage(EntityBase entity)
    {
        entitiesInStorage.Remove(entity.EntityData);
    }
    public void RemoveEntityFromStorage(EntityData entity)
    {
        entitiesInStorage.Remove(entity);
    }

    public void SaleEntity(EntityBase entity, Item priceItem, bool isClearing = false)
    {
        entity.Destroy(isClearing, true);
        Player.Items.AddItem(priceItem, entity.ViewGameObject, StatisticTag.EntitySale);
    }


    /// <summary>
    /// An ID of 0 means unassigned; entities restored with an ID keep it.
    /// </summary>
    public void AddEntity(EntityBase _entity)
    {
        if (_entity.ID == 0)
        {
            _entity.ID = GetNextID(_entity.IsDefault);
        }
        entities.Add(_entity);
    }

    /// <summary>
    /// Returns the 1-based rank of pEntity by ID among entities of the same data id, counting
    /// itself. For example, with IDs 12, 15 and 20, entity 15 gives 2. The comparison is on packed
    /// values.
    /// </summary>
    public int GetEntityNo(EntityBase pEntity)
    {
        List<EntityBase> entities = GetEntities(pEntity.EntityData.id);

        int cnt = 0;
        string ids = string.Empty;
        for (int i = entities.Count-1; i >= 0; --i)
        {
            if (entities[i].ID < pEntity.ID)
            {
                ++cnt;
                ids += " " + entities[i].ID + " ";
            }
            else if (entities[i].ID == pEntity.ID)
            {
                ++cnt;
                ids += " [" + entities[i].ID + "] ";
            }
            else
            {
                ids += " (" + entities[i].ID + ") ";
            }
        }

        return cnt;
    }

    /// <summary>
    /// Clearing skips all ID bookkeeping. Otherwise a default's packed ID goes to removed, and a
    /// non-default's unpacked ID is returned to freeIDs through AddOnce.
    /// </summary>
    public void RemoveEntity(EntityBase _entity, bool _isClearing = false)
    {
        if (!_isClearing && _entity.IsDefault)
        {
            removed.Add(_entity.ID);
        }

        if (!_entity.IsDefault && !_isClearing)
        {
            var id = EntityID.GetID(_entity.ID);
            freeIDs.AddOnce(id);
        }

        entities.Remove(_entity);
    }

    public EntityBase GetEntityByID(ushort _id) { return entities.Find(_e => _e.ID == _id); }
    /// <summary>
    /// Returns the live internal list, so callers that modify it change the controller's state.
    /// </summary>
    public List<EntityBase> GetEntities() { return entities; }
    public EntityBase GetEntity(string _name) { return entities.Find(t => t.EntityData.name == _name); }
    public EntityBase GetEntity(EntityData _data) { return entities.Find(t => t.EntityData == _data); }
    public EntityBase GetEntity(EntityCategory _category) { return entities.Find(t => t.EntityData.Category == _category); }
    public T GetEntity<T> () where T : class { return entities.Find(t => t is T) as T; }
    
    public EntityBase GetEntity<T> (EntityCategory _category) where T : class { return entities.Find(t => t.EntityData.Category == _category && t is T); }

    public List<EntityBase> GetEntities(int id) { return entities.FindAll(_e => _e.EntityData.id == id); }
    public List<EntityBase> GetEntities(EntityCategory _category) { return entities.FindAll(_e => _e.EntityData.Category == _category); }
    
    /// <summary>
    /// Every entity in the category must carry ComponentJobQueueData. An entity matches when any
    /// recipe's item shares at least one TagMask bit with _tagMask.
    /// </summary>
    public List<EntityBase> GetEntities(EntityCategory _category, int _tagMask) {
        List<EntityBase> res = entities.FindAll(_e => _e.EntityData.Category == _category && _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find(t=>(t.Item.Data.TagMask & _tagMask) > 0) != null); return res; }

    /// <summary>
    /// A null entry yields an empty list instead of matching entities whose data is null.
    /// </summary>
    public List<EntityBase> GetEntities(DatabaseEntry _shopItem)
    {
        if (_shopItem == null)
        {
            return new List<EntityBase>(0);
        }

        return entities.FindAll(_e => _e.EntityData == _shopItem);
    }
    
    public List<TBehaviour> GetEntities<TBehaviour> (DatabaseEntry _shopItem) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var t in entities)
        {
            if (t.EntityData != _shopItem)
            {
                continue;
            }

            TBehaviour test = t as TBehaviour;
            if (test != null)
            {
                res.Add(test);
            }
        }

        return res;
    }
    
    public List<TBehaviour> GetEntities<TBehaviour> (EntityCategory _category) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var t in entities)
        {
            if (t.EntityData.Category != _category)
            {
                continue;
            }

            TBehaviour test = t as TBehaviour;
            if (test != null)
            {
                res.Add(test);
            }
        }

        return res;
    }
    
    public List<TBehaviour> GetEntities<TBehaviour> () where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var t in entities)
        {
            TBehaviour test = t as TBehaviour;
            if (test != null)
            {
                res.Add(test);
            }
        }

        return res;
    }

    public List<EntityBase> GetEntities(Type _type) { return entities.FindAll(_type.IsInstanceOfType); }
    public List<EntityBase> GetEntities(Predicate<EntityBase> _match) { return entities.FindAll(_match); }
    public EntityBase GetEntity(Predicate<EntityBase> _match) { return entities.Find(_match); }

    private List<iComponent> components;
    private static Coroutine showRoutine;
    private static Coroutine startRoutine = null;

    /// <summary>
    /// Caches the transform and initialises every component from the entity database once. Update
    /// and ForceUpdate then drive the same list.
    /// </summary>
    private void Awake()
    {
        Transform = transform;
        components = EntityDatabase.instance.Components.GetComponents();
        foreach (var com in components)
        {
            com.Init();
        }
    }

    /// <summary>
    /// True while the view-creation coroutine is still running, i.e. until OnLoaded has fired.
    /// </summary>
    public static bool Loading { get { return showRoutine != null; } }
    private readonly List<EntityBase> entitiesToStart = new List<EntityBase>(100);
    private readonly List<EntityBase> entitiesToShow = new List<EntityBase>(100);
    private readonly List<EntityBase> entitiesToShowLast = new List<EntityBase>(20);
    /// <summary>
    /// Lazily starts both coroutines on first registration. Animals, customers and tourists get
    /// their views last. While noInsert is false (the first frame of CallShow), non-default or
    /// Special entities are inserted at the front of the show queue; later registrations are all
    /// appended.
    /// </summary>
    public void RegisterStart(EntityBase _entity)
    {
        if (showRoutine == null)
        {
            showRoutine = StartCoroutine(CallShow());
        }
        
        if (startRoutine == null)
        {
            startRoutine = StartCoroutine(CallStart());
        }
        entitiesToStart.Add(_entity);
        switch (_entity.EntityData.Category)
        {
            case EntityCategory.Animal:
            case EntityCategory.Customer:
            case EntityCategory.Tourist:
                entitiesToShowLast.Add(_entity);
                break;
            default:
                if (noInsert || _entity.IsDefault && _entity.EntityData.Category != EntityCategory.Special)
                {
                    entitiesToShow.Add(_entity);
                }
                else
                {
                    entitiesToShow.Insert(0, _entity);
                }
                break;
        }
        
        
    }

    /// <summary>
    /// Waits for the end of the frame and one more frame, so that entities registered in the same
    /// frame are started together. The loop re-reads Count, so entities added during Start also
    /// run. Each exception is logged per entity, and the remaining entities still start.
    /// </summary>
    IEnumerator CallStart()
    {
        yield return new WaitForEndOfFrame();
        yield return null;
        for (int i = 0; i < entitiesToStart.Count; i++)
        {
            if (entitiesToStart[i] != null)
            {
                try
                {
                    entitiesToStart[i].Start();
                }
                catch (Exception _e)
                {
                    Debug.LogError(entitiesToStart[i].EntityData.name + ": " + _e);
                }
            }
        }
        
        entitiesToStart.Clear();
        
        startRoutine = null;
    }

    private bool noInsert = false;
    /// <summary>
    /// After one frame, front insertion is switched off. View creation yields after every 5
    /// creations; the counter carries over between the two queues. The outer loop repeats because
    /// entities registered during a yield land in the queues and must be shown before OnLoaded is
    /// raised.
    /// </summary>
    IEnumerator CallShow()
    {
        noInsert = false;
        yield return null;
        noInsert = true;

        while (entitiesToShow.Count > 0 || entitiesToShowLast.Count > 0)
        {
            int cnt = 0;
            for (int i = 0; i < entitiesToShow.Count; i++)
            {
                if (entitiesToShow[i] == null) continue;
                try
                {
                    entitiesToShow[i].ViewObjectCreate();
                }
                catch (Exception _e)
                {
                    Debug.LogError(entitiesToShow[i].EntityData.name + ": " + _e);
                }

                if (++cnt >= 5)
                {
                    cnt = 0;
                    yield return null;
                }
            }
            
            entitiesToShow.Clear();
            
            for (int i = 0; i < entitiesToShowLast.Count; i++)
            {
                if (entitiesToShowLast[i] == null) continue;
                try
                {
                    entitiesToShowLast[i].ViewObjectCreate();
                }
                catch (Exception _e)
                {
                    Debug.LogError(entitiesToShowLast[i].EntityData.name + ": " + _e);
                }

                if (++cnt >= 5)
                {
                    cnt = 0;
                    yield return null;
                }
            }
            
            
            entitiesToShowLast.Clear();
        }
        
        entitiesToShowLast.Clear();
        entitiesToShow.Clear();
        showRoutine = null;
        noInsert = false;
        
        OnLoaded.Execute(this);
    }

    private void Update()
    {
        foreach (var com in components)
        {
            com.Update();
        }
    }

    private void ForceUpdate()
    {
        foreach (var com in components)
        {
            com.ForceUpdate();
        }
    }

    /// <summary>
    /// Reads the defaults of the current player's controller, not necessarily this instance.
    /// </summary>
    private static EntityDefault[] Defaults { get { return Player.Current.Entities.defaults; } }
    
    /// <summary>
    /// The first pass collects the unpacked IDs of temporary non-default entities and calls
    /// BeforeSerialize on all others. The second pass writes only non-temporary entities, dropping
    /// null results. Temporary IDs are appended to "fid", so they are reused after loading instead
    /// of being lost. Storage is saved as data ids, and "v" marks format 3.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject res = new JsonObject();
        res["max"] = maxId;

        var tite = new List<ushort>();
        JsonArray list = new JsonArray(entities.Count);
        foreach (var t in entities)
        {
            if (t.IsTemporary && !t.IsDefault)
            {
                tite.Add(EntityID.GetID(t.ID));
            }
            else
            {
                t.BeforeSerialize();
            }
        }
        
        foreach (var t in entities)
        {
            if (t.IsTemporary) continue;
            var te = t.Serialize();
            if (te != null) list.Add(te);
        }
        
        res["list"] = list;
        list = new JsonArray(entitiesInStorage.Count);
        foreach (var t in entitiesInStorage)
        {
            list.Add(t.id);
        }
        
        res["stlist"] = list;
        list = new JsonArray(removed.Count);
        foreach (var t in removed)
        {
            list.Add(t);
        }
        
        res["rem"] = list;

        list = new JsonArray(freeIDs.Count);
        foreach (var t in freeIDs)
        {
            list.Add(t);
        }
        
        foreach (var t in tite)
        {
            list.Add(t);
        }
        res["fid"] = list;

        res["v"] = 3;
        return res;
    }

    /// <summary>
    /// A missing version counts as 1, and a missing max falls back to 10, matching START_ID. Pre-3
    /// data uses AddOnce to drop duplicate free and removed IDs. Then come the defaults, the stored
    /// data, the saved entities, AfterDeserialize and finally a component ForceUpdate.
    /// </summary>
    public override void Deserialize(JsonObject _data)
    {
        int version = _data.Get("v", 1);

        maxId = _data.Get<ushort>("max", 10);

        JsonArray l;
        if (version < 3)
        {
            l = _data.GetForced<JsonArray>("fid");
            foreach (var t in l)
            {
                freeIDs.AddOnce(t.Cast<ushort>());
            }
        
            l = _data.GetForced<JsonArray>("rem");
            foreach (var t in l)
            {
                removed.AddOnce(t.Cast<ushort>());
            }
        }
        else
        {
            l = _data.GetForced<JsonArray>("fid");
            foreach (var t in l)
            {
                freeIDs.Add(t.Cast<ushort>());
            }
        
            l = _data.GetForced<JsonArray>("rem");
            foreach (var t in l)
            {
                removed.Add(t.Cast<ushort>());
            }
        }

        foreach (var t in Defaults)
        {
            // A default is skipped if it was removed, or if it has a parent that has not been
            // removed; an owned default only exists after its owner is gone.
            if (removed.Contains(t.ID) || t.Parent > 0 && !removed.Contains(t.Parent)) continue;

            var init = EntityBase.Create(t.Entity, t.Position, t.ID, this);
            init.Defaults = t;
        }

        l = _data.Get<JsonArray>("stlist", null);
        if (l != null)
        {
            foreach (var t in l)
            {
                // Unknown or unreadable data ids (cast fallback -1) find no database entry and are
                // silently dropped.
                var test = EntityDatabase.instance[t.Cast(-1)];
                if (test != null)
                {
                    entitiesInStorage.Add(test);
                }
            }
        }

        l = _data.Get<JsonArray>("list", null);
        if (l != null)
        {
            // Pre-3 saves could list an in-use ID as free. Each such ID is taken out of freeIDs so
            // GetNextID cannot hand it out twice. The database lookup only serves the log message.
            if (version < 3)
            {
                foreach (JsonObject t in l)
                {
                    ushort id = t.Get<ushort>("eId", 0);
                    
                    ushort fixedID = EntityID.GetID(id);
                    int idx = freeIDs.IndexOf(fixedID);

                    if (idx >= 0)
                    {
                        var sId = t.Get("sId", -1);
                        var entity = EntityDatabase.instance[sId];

                        if (entity == null)
                        {
                            var temp = GetEntityByID(id);
                            if (temp != null)
                            {
                                entity = temp.EntityData;
                            }
                        }
                        Debug.LogError("Fixing existing ID found in FreeIDs: " + fixedID + " for entity " + (entity != null ? entity.name : "null"));
                        freeIDs.RemoveAt(idx);
                    }
                }
            }
            
            
            foreach (JsonObject t in l)
            {
                EntityBase.Create(t, this);
            }

            // AfterDeserialize runs only after every entity in the list has been created.
            foreach (var t in entities)
            {
                if (t.JSONData != null)
                {
                    t.AfterDeserialize(t.JSONData);
                }
            }
        }

        ForceUpdate();
    }

    /// <summary>
    /// Destroys entities from a snapshot array rather than the live list, then empties every list
    /// and stops both loading coroutines so a load starts from nothing.
    /// </summary>
    public override void BeforeDeserialize()
    {
        var entitiesTemp = entities.ToArray();

        foreach (var t in entitiesTemp)
        {
            t.Destroy(true, true);
        }
        
        entities.Clear();
        entitiesInStorage.Clear();
        removed.Clear();
        freeIDs.Clear();
        entitiesToStart.Clear();
        entitiesToShow.Clear();
        entitiesToShowLast.Clear();
        this.StopCoroutine(ref startRoutine);
        this.StopCoroutine(ref showRoutine);
    }

    /// <summary>
    /// Tearing down the component reuses the same full reset.
    /// </summary>
    void OnDestroy()
    {
        BeforeDeserialize();
    }

    /// <summary>
    /// Only the view objects are destroyed; the entities and their IDs stay registered.
    /// </summary>
    public override void OnDeactivated()
    {
        foreach (var t in entities)
        {
            t.ViewObjectDestroy();
        }
    }

    public override void OnActivated()
    {
        
    }

    void OnDisable()
    {
        if (!Application.isPlaying) return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
    }
    
    /// <summary>
    /// Unsubscribing first keeps repeated enables from attaching the handler twice. Edit-mode
    /// enables do nothing.
    /// </summary>
    void OnEnable()
    {
        if (!Application.isPlaying) return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
        EntityBase.OnEntityDestroy += UpdateHiddens;
    }

    /// <summary>
    /// Clearing destroys are ignored; a normal destroy looks up the entity's default entry by its
    /// ID.
    /// </summary>
    private void UpdateHiddens(EntityBase _entityBase, bool _isClearing)
    {
        if (_isClearing) return;
        var def = GetDefaults(_entityBase.ID);
        UpdateHiddens(def);
    }
    /// <summary>
    /// Every owned default that has not itself been removed is created at its authored position
    /// with its authored ID.
    /// </summary>
    private void UpdateHiddens(EntityDefault _def)
    {
        if (_def == null || _def.Owns.CountSafe() == 0) return;
        
        foreach (var o in _def.Owns)
        {
            if (removed.Contains(o)) continue;
            var ownDef = GetDefaults(o);

            EntityBase.Create(ownDef.Entity, ownDef.Position, o, this);
        }
    }

    public static Vector3? GetDefaultPosition(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? (Vector3?) null : def.Position;
    }

    public static Transform GetOriginalParent(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? null : def.HierarchyParent;
    }

    /// <summary>
    /// The lookup dictionary is built from Defaults on first call and kept in a static field
    /// without being rebuilt. Add throws if two defaults share an ID. An unknown ID returns null.
    /// </summary>
    private static EntityDefault GetDefaults(ushort _id)
    {
        if (defaultsSearch == null)
        {
            EntityDefault[] def = Defaults;
            defaultsSearch = new Dictionary<ushort, EntityDefault>(def.Length);
            
            for (int i = def.Length-1; i >= 0; --i)
            {
                defaultsSearch.Add(def[i].ID, def[i]);
            }
        }

        EntityDefault res;
        if (defaultsSearch.TryGetValue(_id, out res))
        {
            return res;
        }

        return null;
    }

}
