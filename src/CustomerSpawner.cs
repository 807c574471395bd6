using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

/// <summary>
/// Компонент управляющий нпс-клиентами в игре.
/// </summary>
[ExecuteInEditMode]
public class CustomerSpawner : MonoBehaviour
{
    /// <summary>
    /// Список объектов, занимающих пул
    /// </summary>
    public static List<object> ActivePool = new List<object>();

    /// <summary>
    /// Максимум заказов
    /// </summary>
    private static int currentQuestPool;

    /// <summary>
    /// Событие на изменение пула заказов
    /// </summary>
    public static Action<int> OnQuestPoolChanged;
        
    /// <summary>
    /// Время обновления пула заказов
    /// </summary>
    private long questPoolUpdateTime;

    /// <summary>
    /// Точка телепортации
    /// </summary>
    public UnitPath PlayerBase;
    
    /// <summary>
    /// Информация о путях телепортации для нпс-клиентов
    /// </summary>
    [SerializeField] private List<UnitPathInfo> Pathes;

    /// <summary>
    /// Максимум мобов, которые могут просить товары одновременно
    /// </summary>
    [SerializeField] [Tooltip("Максимум мобов, которые могут просить товары одновременно")] 
    private byte maxCustomers = 2;

    /// <summary>
    /// Максимум заказов, которые игрок сможет выполнить подряд
    /// </summary>
    [SerializeField] [Tooltip("Максимум заказов, которые игрок сможет выполнить подряд")] 
    [ExpressionArgument("L", 1, "Уровень игрока")]
    private Expression questPoolSize = new Expression("floor(3 + L*0.1)");
    
    /// <summary>
    /// Время в секундах на восстановление одного заказа в пуле
    /// </summary>
    [SerializeField] [Tooltip("Время в секундах на восстановление одного заказа в пуле")]
    [ExpressionArgument("L", 1, "Уровень игрока")]
    private Expression questPoolCooldown = new Expression("300");

    /// <summary>
    /// Единственный экземпляр объекта на сцене
    /// </summary>
    private static CustomerSpawner instance;

    /// <summary>
    /// Корутина ожидания восстановления заказа
    /// </summary>
    private Coroutine cooldownRoutine;

    #region Статические запросы
    
    /// <summary>
    /// Максимум нпс-клиентов, которые могут одновременно просить у игрока товары
    /// </summary>
    public static byte MaxCustomers
    {
        get { return instance.maxCustomers; }
    }

    /// <summary>
    /// Максимальное количество заказов
    /// </summary>
    public static int QuestPoolSize
    {
        // Default formula floor(3 + L*0.1): at level 25 this gives 5 orders.
        get { return instance.questPoolSize.EvaluateToInt(new Expression.Arg("L", Player.Active.level)); }
    }

    /// <summary>
    /// Время восстановления одного заказа
    /// </summary>
    public static int QuestPoolCooldown
    {
        // Default is 300 seconds per order, whatever the level.
        get { return instance.questPoolCooldown.EvaluateToInt(new Expression.Arg("L", Player.Active.level)); }
    }

    /// <summary>
    /// Количество заказов доступных игроку
    /// </summary>
    public static int CurrentQuestPool
    {
        get { return currentQuestPool; }
        private set
        {
            // The change event fires only when the value really changes.
            if (value == currentQuestPool) return;
            currentQuestPool = value;
            OnQuestPoolChanged.Execute(value);
        }
    }

    /// <summary>
    /// Спрашивает, нужно ли игроку выполнить просьбу нпс-клиента
    /// </summary>
    /// <param name="_object"></param>
    /// <param name="_onlyTradeSpace"></param>
    /// <returns></returns>
    public static bool CanTakePosition(object _object, bool _onlyTradeSpace = false)
    {
        // Trade-space requests skip the order-count check but are still bound by the customer
        // limit and by duplicates.
        return (currentQuestPool > 0 || _onlyTradeSpace) && ActivePool.Count < MaxCustomers && !ActivePool.Contains(_object);
    }

    /// <summary>
    /// Игрок попросил что-то у нпс-клиента
    /// </summary>
    /// <param name="_object"></param>
    /// <param name="_forFree"></param>
    public static void TakePosition(object _object, bool _forFree = false)
    {
        // Free positions occupy a customer slot without spending an order.
        ActivePool.Add(_object);
        if (_forFree == false)
        {
            CurrentQuestPool--;
        }
    }

    /// <summary>
    /// Нпс-клиент все еще просит что-то у игрока?
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public static bool IsActive(object _object)
    {
        return ActivePool.Contains(_object);
    }

    /// <summary>
    /// Освобождает пул и возвращает пункт заказа игроку
    /// </summary>
    /// <param name="_object"></param>
    public static void FreePosition(object _object, bool _redeemPoint = false)
    {
        if (ActivePool.Contains(_object))
        {
            ActivePool.Remove(_object);

            // Without a refund the event still fires, so the cooldown check runs again after the
            // slot is freed.
            if (_redeemPoint)
                CurrentQuestPool++;
            else
                OnQuestPoolChanged.Execute(CurrentQuestPool);
        }
    }

    #endregion

    /// <summary>
    /// Присваивает нпс-клиенту путь к базе игрока
    /// </summary>
    /// <param name="_entity"></param>
    private void FillData(EntityBase _entity)
    {
        EntityCustomer mob = _entity as EntityCustomer;
        if (mob == null) return;

        // Customers without a configured path are left without one.
        UnitPathInfo _unitPath = Pathes.Find(t => t.Unit == mob.EntityData);
        if (_unitPath == null) return;

        // The customer's own quest point is used when set and not empty; otherwise the player base
        // is used.
        mob.SetPath(_unitPath.CustomQuestPoint != null && !_unitPath.CustomQuestPoint.IsEmtpy() ? _unitPath.CustomQuestPoint : PlayerBase, _unitPath.Path);
    }

    /// <summary>
    /// Добавляет пути для нпс-клиентов, которых не хватает на сцене
    /// </summary>
    private void AddLackingNPC()
    {
        // Adds an entry for each customer in the database that has no path yet; existing entries
        // are kept.
        List<DatabaseEntry> customerBases = EntityDatabase.instance.GetByCategory(EntityCategory.CUSTOMER);

        foreach (EntityData customer in customerBases)
        {
            var _exist = Pathes.Find(t => t.Unit == customer);
            if (_exist != null)
                continue;

            UnitPathInfo _info = new UnitPathInfo
            {
                Unit = customer,
            };

            Pathes.Add(_info);
        }
    }

    #region Mono

    private void Awake()
    {
        // In edit mode the component runs only for path editing and does not register as the
        // instance.
        if (Application.isPlaying == false) return;
        instance = this;

        OnQuestPoolChanged += StartCooldown;
    }

    private void OnDestroy()
    {
        OnQuestPoolChanged -= StartCooldown;
    }

    private void StartCooldown(int _i)
    {
        // No cooldown is needed when available orders plus busy slots already fill the pool.
        if (_i >= QuestPoolSize - ActivePool.Count)
            return;

        // An ongoing countdown is kept, so repeated calls do not push the refill time back.
        if (Clocks.time >= questPoolUpdateTime)
        {
            questPoolUpdateTime = Clocks.time + QuestPoolCooldown;
        }

        this.StartCoroutine(CooldownRoutine(), ref cooldownRoutine);
    }

    private IEnumerator CooldownRoutine()
    {
        // Waits one frame so a restart from the event does not act at once.
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1f);
        while (Clocks.time < questPoolUpdateTime)
        {
            yield return waiter;
        }

        cooldownRoutine = null;
        // Adds one order and then starts the next countdown while the pool is still not full.
        CurrentQuestPool = CurrentQuestPool + 1;
        StartCooldown(CurrentQuestPool);
    }

    private void OnEnable()
    {
        EntityBase.OnEntityCreate += FillData;
        Player.OnLevelUp += OnPlayerLeveled;

        PlayerData.SerializationSubscribe<JsonObject>("cswn", Serialize, Deserialize);
    }

    private void OnDisable()
    {
        if (Application.isPlaying == false) return;
        EntityBase.OnEntityCreate -= FillData;
        Player.OnLevelUp -= OnPlayerLeveled;
        
        PlayerData.SerializationUnsubscribe("cswn");
    }

    private void OnPlayerLeveled(Player _player)
    {
        // A level-up grants one order, and if the pool is still not full it brings the next refill
        // to within 60 seconds.
        if (CurrentQuestPool < QuestPoolSize)
        {
            CurrentQuestPool++;
        }
        if (CurrentQuestPool < QuestPoolSize)
        {
            questPoolUpdateTime = Math.Min(Clocks.time + 60, questPoolUpdateTime);
        }

        StartCooldown(currentQuestPool);
    }

    private JsonObject Serialize(Player _player)
    {
        JsonObject _obj = new JsonObject();
        // The refill time is saved only while it lies in the future.
        if (questPoolUpdateTime > Clocks.time)
            _obj["t"] = questPoolUpdateTime;

        // Busy slots are saved as available orders, so they come back after a reload.
        _obj["c"] = CurrentQuestPool + ActivePool.Count;

        return _obj;
    }

    private void Deserialize(Player _player, JsonObject _data)
    {
        this.StopCoroutine(ref cooldownRoutine);

        int _size = QuestPoolSize;
        // Saved count is capped at the current pool size; with no data the pool starts full.
        currentQuestPool = Mathf.Min(_data.Get("c", _size), _size);
        questPoolUpdateTime = _data.Get("t", 0L);
        // Catches up on refills that fell due offline: each elapsed cooldown adds one order and
        // moves the deadline on by one period.
        while (CurrentQuestPool < _size)
        {
            questPoolUpdateTime = questPoolUpdateTime <= 0L ? Clocks.time + QuestPoolCooldown : questPoolUpdateTime;
            if (Clocks.time > questPoolUpdateTime)
            {
                currentQuestPool++;
                questPoolUpdateTime += QuestPoolCooldown;
            }
            else break;
        }
        
        StartCooldown(currentQuestPool);
    }
    #endregion

    /// <summary>
    /// Информация о пути нпс-клиента
    /// </summary>
    [Serializable]
    public class UnitPathInfo
    {
        /// <summary>
        /// Нпс-клиент
        /// </summary>
        [Header("NPC")]
        public EntityData Unit;

        /// <summary>
        /// Путь телепортации нпс-клиента к игроку
        /// </summary>
        [Header("Points")]
        public UnitPath Path;

        /// <summary>
        /// Индивидуальная точка заказа
        /// </summary>
        [CanBeNull]
        public UnitPath CustomQuestPoint;

        public UnitPathInfo()
        {
            Path = new UnitPath();
        }
    }
}
