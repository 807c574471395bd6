/*
 * Fills the stage's entity target list from the player's entities by ID, by entity type or by
 * category, and can reorder the list. Begin selects the targets, creates their views, requests
 * colliders, refreshes the camera and completes. When AutoUpdate is set, the action registers
 * itself under its root controller. From then on, every entity creation or destruction in the game
 * re-runs the same query into that owner's target list, until the root stops. The static
 * constructor hooks the entity events once for the whole class, and the Listeners map holds at
 * most one action per root.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionSetTarget : TutorialAction
{
    public const string Name = "Targets/EntitySelect";

    public const string Description =
        @"Выбирает сущность/сущности на карте по определённому условию. Найденные сущности используются в других функциях.";

    public enum SortType : byte
    {
        ByEntity,
        ByID,
        ByCategory
    }

    public enum OrderType : byte
    {
        /// <summary>
        /// The numeric values do not follow the declaration order, so changing them would change
        /// the meaning of values already stored.
        /// </summary>
        NoChanged = 0,

        Reversed = 4,
        LeftToRight = 1,
        RightToLeft = 2,
        Random = 3,
        CameraDistance = 5
    }

    public SortType Type;
    public OrderType Order;
    [Tooltip("Автоматически обновлять список целей при изменении их числа на карте")]
    public bool AutoUpdate;

    /// <summary>
    /// Each entry is read according to Type: as an entity ID, as an index into the entity database,
    /// or as an entity category value.
    /// </summary>
    public ushort[] Data = new ushort[1];

    /// <summary>
    /// Keyed by root controller. A later auto-updating action under the same root replaces the
    /// earlier one.
    /// </summary>
    private static readonly Dictionary<ITutorialStageController, TutorialActionSetTarget> Listeners;

    static TutorialActionSetTarget()
    {
        Listeners = new Dictionary<ITutorialStageController, TutorialActionSetTarget>(32);

        EntityBase.OnEntityCreate += OnCreate;
        EntityBase.OnEntityDestroy += OnDestroy;
    }

    protected override string Autoname()
    {
        // Only the first entry of Data is shown in the generated name.
        if (Data.Length == 0)
        {
            return base.Autoname();
        }

        switch (Type)
        {
            case SortType.ByID:
                return base.Autoname() + ": " + Data[0];
            case SortType.ByEntity:
                return base.Autoname() + ": " + EntityDatabase.instance[Data[0]];
            case SortType.ByCategory:
                return base.Autoname() + ": " + (EntityCategory)Data[0];
        }

        return base.Autoname();
    }

    protected override void Begin()
    {
        GetTargets(Owner.Targets, Type, Order, Data);

        foreach (EntityBase entity in Owner.Targets)
        {
            // Views are created before the collider request, because entities whose view is still
            // null are skipped.
            entity.ViewObjectCreate();

            if (entity.ViewObject == null)
            {
                continue;
            }

            ComponentMapObjectData objectData = entity.GetData<ComponentMapObjectData>();
            if (objectData != null)
            {
                objectData.mapObject.RequestColliders();
            }
        }

        GameCamera.UpdateRestrictions();
        Complete();

        // This runs after Complete. A non-auto-updating action removes any listener registered
        // earlier under the same root, so targets stop refreshing.
        if (!AutoUpdate)
        {
            Root.OnStopEvent -= OnStop;
            Listeners.Remove(Root);
        }
        else
        {
            Root.OnStopEvent += OnStop;
            // Re-subscribing each time is harmless for the list, because Replace keeps a single
            // entry per root.
            Listeners.Replace(Root, this);
        }
    }

    #region Статика
    private static void OnDestroy(EntityBase _entityBase, bool _b)
    {
        // Every registered listener is refreshed on any entity event, whatever the entity is.
        UpdateTargets();
    }

    private static void OnCreate(EntityBase _entityBase)
    {
        UpdateTargets();
    }

    private static void OnStop(ITutorialStageController _tutorialStageController)
    {
        Listeners.Remove(_tutorialStageController);
        _tutorialStageController.OnStopEvent -= OnStop;
    }

    private static void UpdateTargets()
    {
        // Each listener recomputes its owner's target list with its own stored Type, Order and
        // Data.
        foreach (var listener in Listeners.Values)
        {
            GetTargets(listener.Owner.Targets, listener.Type, listener.Order, listener.Data);
        }
    }

    public static void GetTargets(List<EntityBase> _list, SortType Type, params ushort[] Data)
    {
        // The list is cleared first, so the result holds only this query. Results for several Data
        // entries are appended in Data order. A repeated entry adds the same entities again.
        _list.Clear();

        foreach (ushort target in Data)
        {
            switch (Type)
            {
                case SortType.ByID:

                    // An ID with no matching entity contributes nothing.
                    EntityBase entity = Mimenia.SDK.Player.Current.Entities.GetEntityByID(target);
                    if (entity != null)
                    {
                        _list.Add(entity);
                    }
                    break;
                case SortType.ByEntity:
                    List<EntityBase> entities = Mimenia.SDK.Player.Current.Entities.GetEntities(EntityDatabase.instance[target]);
                    if (entities != null)
                    {
                        _list.AddRange(entities);
                    }
                    break;
                case SortType.ByCategory:
                    List<EntityBase> categories = Mimenia.SDK.Player.Current.Entities.GetEntities((EntityCategory)target);
                    if (categories != null)
                    {
                        _list.AddRange(categories);
                    }
                    break;
            }
        }
    }

    public static void GetTargets(List<EntityBase> _list,
                                   SortType Type,
                                   OrderType _order,
                                   params ushort[] Data)
    {
        GetTargets(_list, Type, Data);
        SortTargets(_list, _order);
    }

    public static void SortTargets(List<EntityBase> _list, OrderType _order)
    {
        // NoChanged leaves the list in query order.
        if (_order == OrderType.NoChanged)
        {
            return;
        }

        switch (_order)
        {
            case OrderType.Random://Данные в случайном порядке
                {
                    // Shuffle by drawing without replacement: each pass moves one random element
                    // from the copy to the list until the copy is empty.
                    List<EntityBase> copy = new List<EntityBase>(_list);
                    _list.Clear();
                    while (copy.Count > 0)
                    {
                        int i = UnityEngine.Random.Range(0, copy.Count);
                        _list.Add(copy[i]);
                        copy.RemoveAt(i);
                    }
                    break;
                }
            case OrderType.Reversed:
                {
                    List<EntityBase> copy = new List<EntityBase>(_list);
                    _list.Clear();
                    for (int i = copy.Count - 1; i >= 0; i--)
                    {
                        _list.Add(copy[i]);
                    }
                    break;
                }
            case OrderType.CameraDistance:
                // The camera pivot is read once, so every comparison in this sort uses the same
                // point.
                Vector3 pivot = GameCamera.instance.GetPivot();
                // Nearest first, by squared distance to the pivot.
                _list.Sort((_l, _r) => SortByDistance(_l, _r, pivot));
                break;
            case OrderType.LeftToRight:
                _list.Sort(SortL2R);
                break;
            case OrderType.RightToLeft:
                // Swapping the arguments reverses the left-to-right order.
                _list.Sort((e1, e2) => SortL2R(e2, e1));
                break;
        }
    }

    private static int SortL2R(EntityBase _e1, EntityBase _e2)
    {
        // The sort key is each position projected onto the camera's right axis. For example, with
        // right = (1,0,0), x positions 2 and 5 give -3, so the sign is -1 and the entity at x = 2
        // comes first.
        Vector3 right = GameCamera.instance.camera.transform.right;
        float  dist = Vector3.Dot(right, _e1.ViewObjectPosition) - Vector3.Dot(right, _e2.ViewObjectPosition);
        return Math.Sign(dist);
    }

    private static int SortByDistance(EntityBase _e1, EntityBase _e2, Vector3 _center)
    {
        // Squared lengths keep the same order as true distances without taking a square root.
        float dist = (_center - _e1.ViewObjectPosition).sqrMagnitude - (_center - _e2.ViewObjectPosition).sqrMagnitude;
        return Math.Sign(dist);
    }
    #endregion
}
