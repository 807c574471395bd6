using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Prime31;
using JsonObject = Prime31.JsonObject;
using UnityEngine;

/// <summary>
/// Тиражная сущность-здание, конструируемое на карте
/// </summary>
[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentMapObject))]
public class EntityBuilder : EntityBase, TentGenerator.ITent
{
    /// <summary>
    /// Hides the base field; the property IsComplete keeps it in step with the tent ribbon, so set
    /// it through the property.
    /// </summary>
    private new bool isComplete;                        // Строительство завершено
    public int EntityID;                                // ID строимой сущности
    private ComponentJobQueueData jobs;                 // Данные о задачах

    /// <summary>
    /// Cached once per run by DatabaseEntry; every builder is created from this one template and
    /// then given its target entity.
    /// </summary>
    private static EntityData databaseEntry;            // Образец объекта в базе, по которому строятся другие постройки

    //Событие, сигнализирующее о появлении нового строящегося здания на карте
    public static event System.Action<EntityBuilder> OnGlobalPlaced;
    //Событие, сигнализирующее о подтверждении или отказе в платеже за постройку глобально
    public static event System.Action<EntityBuilder, bool> OnGlobalConfirm;
    //Событие, сигнализирующее о завершении конструирования на глобальном уровне
    public static event System.Action<EntityBase, bool> OnGlobalBuilt;
    //Событие, сигнализирующее об открытии попапа окончательной покупки здания глобально
    public static event System.Action<EntityBase> OnGlobalUnpack;

    static EntityBuilder()
    {
        // Runs on every confirm or decline, so the drag hooks added in CreateDraggable are removed
        // once payment is decided and no other drag keeps them.
        OnGlobalConfirm += (_builder, _b) => {
            Map.BeforeDragCancel -= TryCancel;
            Map.BeforeDragEnd -= NoConfirm;
        };
    }

    //Событие, сигнализирующее о появлении нового строящегося здания на карте и локально
    public event System.Action OnPlaced;
    //Событие, сигнализирующее о подтверждении или отказе в платеже за постройку локально
    public event System.Action<bool> OnConfirm;
    //Событие, сигнализирующее о завершении конструирования на локальном уровне
    public event System.Action<bool> OnBuilt;
    /// <summary>
    /// Событие, вызываемое при касании у готового для открытия объекта, который перед этим не вызывал Entity.OnClick
    /// </summary>
    public event System.Action OnFinalClick;

    /// <summary>
    /// Обработчик Map.BeforeDragEnd: отключает подтверждение
    /// </summary>
    private static void NoConfirm(ref bool _showConfirm)
    {
        _showConfirm = false;
    }

    /// <summary>
    /// Обработчик Map.BeforeDragCancel
    /// </summary>
    private static void TryCancel(ref bool _isAllowed, bool _failedToAccept)
    {
        // An open window always allows cancelling, whatever the camera restrictions or purchase
        // refusal say.
        if (GUIManager.Instanse.AnyWindowsOpened())
        {
            _isAllowed = true; // если что-то открыто, то всегда разрешать
            return;
        }
        // Only narrows the answer: with building forbidden or purchase refused, cancelling stays
        // allowed only if it already was and the purchase was not refused.
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.NoBuilding) > 0 || _failedToAccept)
        {
            // если запрещено строить или пользователь запретил закупку
            _isAllowed = _isAllowed && !_failedToAccept;
        }
    }

    /// <summary>
    /// Этот метод на полностью собранном здании вызывает завершение конструирования на всех уровнях
    /// </summary>
    public void Build()
    {
        // Clicks are turned off first so a tap cannot open the building a second time while it is
        // being replaced.
        ViewObject.GetComponent<MapObject>().isClickable = false;
        BuiltEntity(true);
    }

    /// <summary>
    /// Until placement is confirmed the builder shows as its own template; after that it reports
    /// the target entity.
    /// </summary>
    public override EntityData EntityData { get { return IsSet ? Entity : base.EntityData; } }

    public bool IsComplete
    {
        get { return isComplete; }
        private set
        {
            isComplete = value;
            if (ViewObject == null) return;
            var gen = ViewObject.GetComponent<TentGenerator>();
            if (gen == null) return;
            gen.RibbonVisible = value;
        }
    }

    public bool IsSet { get; private set; }

    /// <summary>
    /// Reads through the database each time, so it is null if EntityID is not present there.
    /// </summary>
    public EntityData Entity { get { return EntityDatabase.instance[EntityID]; } set { EntityID = value.id; } }

    public EntityBuildData Pack { get; private set; }

    /// <summary>
    /// Перегрузить чтобы изменить настройки таймера
    /// Вызывается в Awake
    /// </summary>
    protected override void Init()
    {
        jobs = GetData<ComponentJobQueueData>();
        IsComplete = false;
        // Unsubscribed in SendCompleteEvent, so the unpack event fires at most once for each
        // builder.
        OnFinalClick += SendCompleteEvent;
    }

    /// <summary>
    /// По сути, событие открытия здания на глобальном и локальном уровнях
    /// </summary>
    public void SendCompleteEvent()
    {
        OnGlobalUnpack.Execute(this);
        OnFinalClick -= SendCompleteEvent;
    }

    /// <summary>
    /// Возвращает ссылку на образец объекта в базе, по которому конструируются другие объекты
    /// </summary>
    public static EntityData DatabaseEntry
    {
        get
        {
            if (databaseEntry == null)
            {
                var data = EntityDatabase.instance.GetByBehaviour<EntityBuilder>();
                if (data == null || data.Count == 0) { Debug.LogError("Can't find object with EntityBuilder behaviour in the database!"); return null; }
                // Only the first entry with this behaviour is used, even if there are several.
                databaseEntry = (EntityData)data[0];
            }
            return databaseEntry;
        }
    }

    /// <summary>
    /// Создание перетягиваемого объекта строительства
    /// </summary>
    /// <param name="_entity">Тип изображаемого объекта</param>
    public static EntityBuilder CreateDraggable(EntityData _entity)
    {
        // Hooks are static and removed by the OnGlobalConfirm handler, so each drag must end in a
        // confirm or decline.
        Map.BeforeDragCancel += TryCancel;
        Map.BeforeDragEnd += NoConfirm;

        var point = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);
        // Snapping uses the target entity's size, not the builder template's.
        point = Map.SnapToNavGrid(point, _entity.GetSettings<ComponentMapObjectSettings>().Size);
        var entity = (EntityBuilder)EntityBase.Create(DatabaseEntry, point);
        entity.ApplyEntity(_entity);
        if (entity.Pack == null)
        {
            Debug.LogError("Building entity that does not have a Shop Pack!");
            entity.Destroy();
            return null;
        }

        var center = entity.ViewObjectCreate(_entity);
        
        // Dropping the object starts payment and the timer; cancelling the drag goes through
        // PayDecline, which destroys the builder.
        center.GetComponent<MapObject>().StartDrag(() => entity.BuildTimerStart(entity.Pack.time), () => entity.PayDecline());
        entity.OnPlaced.Execute();
        OnGlobalPlaced.Execute(entity);
        return entity;
    }

    /// <summary>
    /// Создание летающего и зависающего в точке объекта
    /// </summary>
    /// <param name="_entity">Тип объекта</param>
    /// <param name="_position">Координата объекта в навигационной сетке</param>
    public static EntityBuilder CreateStatic(EntityData _entity, Vector3 _position)
    {
        _position = Map.SnapToNavGrid(_position, _entity.GetSettings<ComponentMapObjectSettings>().Size);
        var entity = (EntityBuilder)EntityBase.Create(DatabaseEntry, _position);
        entity.ApplyEntity(_entity);
        // A static builder is already paid for, so IsSet is marked before the view is made and the
        // view uses the template.
        entity.IsSet = true;
        if (entity.Pack == null) 
        {
            Debug.LogError("Building entity that does not have a Shop Pack!");
            entity.Destroy();
            return null;
        }
        
        entity.ViewObjectCreate(_entity);
        // A zero-length job run at once moves the entity to its finished state without a timer.
        entity.jobs.AddJob(0);
        entity.jobs.DoCurrentJob();
        return entity;
    }

    /// <summary>
    /// Вызывается, когда объект стоит
    /// </summary>
    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        if (!IsSet)
        {
            var go = new GameObject("root");
            // The root stays inactive so the map does not move or register the object before the
            // drag starts.
            go.SetActive(false); // чтобы не перемещалось в таком состоянии
            var v = base.ViewObjectInstantiate(_entity);
            v.transform.SetParent(go.transform, false);
            v.transform.position = Vector3.zero;
            v.SetActive(true);
            return go;
        }
        return base.ViewObjectInstantiate(base.EntityData);
    }

    /// <summary>
    /// Заключает в себе модель сущности, экземпляр которой содержит здание
    /// </summary>
    public void ApplyEntity(EntityData _entity)
    {
        Entity = _entity;
        Pack = _entity.GetPack(Player);
        var map = GetData<ComponentMapObjectData>();
        var settings = _entity.GetSettings<ComponentMapObjectSettings>();
        // Height comes from TentHeight, so the footprint matches the target but the tent has its
        // own height.
        map.CustomMapSize = new Vector3(settings.Size.x, settings.TentHeight, settings.Size.z);
        // отобразить логику передвижения на другие объекты
        ApplyLogic();
    }

    /// <summary>
    /// Отображает логику передвижения на другие данные объекта
    /// </summary>
    private void ApplyLogic()
    {
        var settings = Entity.GetSettings<ComponentMapObjectSettings>();
        if (settings != null)
        {
            var data = GetData<ComponentMapObjectData>();
            var logic = settings.GetDragLogic();
            if (logic != null)
            {
                // The drag check is given the target entity rather than the data passed in, so
                // placement follows the building being built.
                data.IsNodeAvailable = (_o, _data, _arg3) => logic(_o, Entity, _arg3);
            }
            data.GroupMask = settings.AreaGroupMask;
        }
    }

    /// <summary>
    /// Когда объект стоит
    /// </summary>
    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        var tent = ViewObject.GetComponent<TentGenerator>();
        if (tent != null)
        {
            var data = GetData<ComponentMapObjectData>();
            // The tent is sized to the footprint that ApplyEntity set.
            tent.Size = data.MapSize;
            data.OnSelectFirst += OnSelect;
            tent.RibbonVisible = IsComplete;
        }
    }

    /// <summary>
    /// Открытие здания
    /// </summary>
    public void OpenUp()
    {
        OnSelect(true);
    }

    /// <summary>
    /// Если готово, открывает объект (без проверки случайного согласия на прерывание процесса!!!)
    /// </summary>
    private bool OnSelect(bool _isSelf)
    {
        if (!_isSelf || !IsComplete) return false;
        // A subscriber to OnFinalClick takes over the opening; only with none does tapping build
        // the entity straight away.
        if (OnFinalClick != null) OnFinalClick();
        else BuiltEntity();
        return true;
    }

    /// <summary>
    /// Запускает и продолжает конструировать объект
    /// </summary>
    public void BuildTimerStart(int _time, bool _forced = false)
    {
        if (EntityID < 0)
        {
            Debug.LogError("Can't start constuction. Entity is not assigned!");
            Destroy();
            return;
        }

        // A second call while a job runs is ignored, so payment is never taken twice.
        if (jobs.GetCurrentJob() != null)
        {
            Debug.LogWarning("Trying to set build timer even though it's already set.");
            return;
        }

        // брать оплату и определить, вне кошелька ли она
        if (!_forced && !TakeMoney()) return;
        
        // если времени на постройку нет, то строим сразу
        if (_time <= 0)
        {
            // With no build time the entity is built at once after confirming, so no job or tent
            // view is made.
            IsSet = true;
            OnConfirm.Execute(true);
            OnGlobalConfirm.Execute(this, true);
            BuiltEntity();
            return;
        }
        // задать внутренний таймер
        IsSet = true;
        // The view is rebuilt because with IsSet true ViewObjectInstantiate uses the template
        // instead of the dragged preview.
        ViewObjectDestroy();
        ViewObjectCreate(ViewObjectPosition);
        jobs.AddJob(_time);
        OnConfirm.Execute(true);
        OnGlobalConfirm.Execute(this, true);
    }

    /// <summary>
    /// Семантически определяет, кому и сколько надо платить по этому ордеру
    /// </summary>
    private bool TakeMoney()
    {
        // Without a pack this charges zero of the basic currency.
        int currencyId = Pack != null ? Pack.itemType.id : ItemDatabase.instance.basicCurrencyId;
        int total = Pack != null ? Pack.price : 0;
        if (!Player.Items.RemoveItem(currencyId, total, ViewGameObject, StatisticTag.BUILDING_PAYMENT))
        {
            // если покупка условного внутреннего бюджета игрока, то показываем платежное окно
            Payment.Pay(new Item(currencyId, total), StatisticTag.BUILDING_PAYMENT, () => BuildTimerStart(Pack != null ? Pack.time : 0, true), PayDecline, ViewGameObject);
            return false;
        }
        return true;
    }

    private void PayDecline()
    {
        OnConfirm.Execute(false);
        OnGlobalConfirm.Execute(this, false);
        // Buildings with no build time also report a failed build, since for them confirm and
        // build are the same step.
        if (Pack.time == 0) { OnBuilt.Execute(false); OnGlobalBuilt.Execute(this, false); }
        ViewObjectDestroy();
        Destroy();
    }

    /// <summary>
    /// Закончить конструирование объекта
    /// </summary>
    public void BuildTimerComplete()
    {
        jobs.DoCurrentJob();
    }

    /// <summary>
    /// Завершение конструирования и переход на постоянную игровую логику
    /// </summary>
    /// <param name="_leaveObject">Оставить ли тент для этого объекта, призвавшего конструирование экземпляра</param>
    public void BuiltEntity(bool _leaveObject = false)
    {
        BuildTimerComplete();
        var entity = Entity;
        if (entity == null) { Debug.LogError("Entity with ID " + EntityID + " does not exists. Can't build it"); Destroy(); return; }
        // The finished entity takes the builder's position and controller; the builder itself is
        // then destroyed.
        var spawn = EntityBase.Create(entity, ViewObjectPosition, _controller: Controller);
        spawn.ViewObjectCreate(); 
        // For instant builds the finished entity's selection runs straight through to its end, so
        // its own first action happens at once.
        if (Pack.time <= 0) // если самоконструирование или же сразу конструировалась готовая сущность, то делаем сразу на ней дело
        {
            var map = spawn.GetData<ComponentMapObjectData>();
            if (map != null)
            {
                map.mapObject.Select();
                map.mapObject.SelectSkipToEnd();
                map.mapObject.Deselect();
            }
        }
        if (Pack != null && Pack.expOnBuild > 0) Mimenia.SDK.Player.Current.Items.AddItem(ItemDatabase.instance.expId, Pack.expOnBuild, ViewGameObject, StatisticTag.OPEN_BUILDING);
        // With _leaveObject true the view stays on the map; Build turns its clicks off beforehand.
        Destroy(false, !_leaveObject);
        OnBuilt.Execute(true);
        OnGlobalBuilt.Execute(spawn, true);
    }

    /// <summary>
    /// Перегрузить ограничение смены состояния при работающем таймере и так далее
    /// </summary>
    protected override EntityState OnStateChanged(EntityState _newState)
    {
        var oldState = CurrentEntityState;
        switch (oldState)
        {
            case EntityState.PRODUCE: // если достроилось, то в готовое состояние, иначе нельзя
                {
                    // Leaving PRODUCE means the timer has ended: any other state is changed to
                    // IDLE and the site becomes ready to open.
                    if (_newState != EntityState.PRODUCE) { _newState = EntityState.IDLE; IsComplete = true; }
                }
                break;
            default: return _newState;
        }
        return _newState;
    }

    public override JsonObject Serialize()
    {
        // Unplaced drags are not saved; a null result means the entity is skipped.
        if (!IsSet || Entity == null) return null;
        var json = base.Serialize();
        // sId keeps the builder template and bld the target, so loading restores both.
        json["sId"] = base.EntityData.id; // переопределить
        json["bld"] = EntityID; // переопределить
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        EntityID = _data.Get("bld", 0);
        // No pending job after loading means construction had already finished.
        IsComplete = jobs.GetCurrentJob() == null;
        Pack = Entity.GetPack(Player);
        IsSet = true;
        ApplyLogic();                // записать логику передвижения в объекты
    }
}
