/*
 * Tracks a build objective by counting the player's entities that match either one entity type or
 * one category, and completes once that count reaches Count. EntityBuilder entries count only when
 * IncludeIncomplete is set. OnStart either completes at once or subscribes to the two global
 * builder events, and OnOwnerEnd removes those handlers. Each event goes through a CheckComplete
 * overload into the shared EntityData check, which recounts from scratch through GetProgress
 * rather than keeping a stored counter.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

public class QuestLogicBuild : QuestLogic
{
    public const string Name = "Quests/Build";
    public const string Description = "Построить указанное количество зданий.";

    public enum Kind { ByKind, ByCategory }

    [Tooltip("Тип выбора")]
    public Kind SelectionType = Kind.ByKind;
    
    public EntityData Data;
    public EntityCategory Category;

    [Tooltip("Требуемое количество сущностей")]
    public int Count = 1;

    [Tooltip("Вкючать ли незавершенные строения в расчет")]
    public bool IncludeIncomplete;

    protected override String Autoname()
    {
        return "Build: " + GetObjectiveName();
    }

    protected override void OnStart()
    {
        // Meeting the target already at start completes immediately, and no handlers are attached
        // in that case.
        if (GetProgress() >= Count)
            Complete();
        else
        {
            EntityBuilder.OnGlobalConfirm += CheckComplete;
            EntityBuilder.OnGlobalBuilt += CheckComplete;
        }
    }

    protected override void OnOwnerEnd()
    {
        EntityBuilder.OnGlobalConfirm -= CheckComplete;
        EntityBuilder.OnGlobalBuilt -= CheckComplete;
    }

    void CheckComplete(EntityBase _entityBase, Boolean _b)
    {
        CheckComplete(_entityBase.EntityData);
    }

    void CheckComplete(EntityBuilder _entityBuilder, Boolean _b)
    {
        CheckComplete(_entityBuilder.Entity);
    }

    void CheckComplete(EntityData _data)
    {
        // Since && binds tighter than ||, this reads as a category match in ByCategory mode or an
        // exact data match in ByKind mode, so events for unrelated entities are ignored.
        if (SelectionType == Kind.ByCategory && _data.Category == Category ||
            SelectionType == Kind.ByKind && _data == Data)
        {
            if (GetProgress() >= Count)
                Complete();
            onProgressUpdate.Execute();
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("QuestBuild") + ": " + GetObjectiveName().CapitalLocalize() + " x " + Count,
            Language.Get(GetObjectiveName() + "_info"),
            SelectionType == Kind.ByKind ? Data ? Data.icon : null : null,
            GetProgress(), Count
        );
    }

    public override void Show()
    {
        List<EntityBuilder> e = SelectionType == Kind.ByKind ? Player.Current.Entities.GetEntities<EntityBuilder>(Data) : Player.Current.Entities.GetEntities<EntityBuilder>(Category);
        if (e.Count > 0)
            ShowObject(GameCamera.instance.FindNearest(e), false);
        else if (SelectionType == Kind.ByKind)
            ShopWindow.Show(Data);
        else
            ShopWindow.Show();
    }

    public int GetProgress()
    {
        List<EntityBase> e = SelectionType == Kind.ByKind ? Player.Current.Entities.GetEntities(Data) : Player.Current.Entities.GetEntities(Category);
        // Entities still held as EntityBuilder are dropped from the count unless IncludeIncomplete
        // is set, so 2 finished and 1 in progress give 2, or 3 with the flag.
        if (!IncludeIncomplete)
            e.RemoveAll(t => t is EntityBuilder);
        return e.Count;
    }

    String GetObjectiveName()
    {
        return SelectionType == Kind.ByCategory ? Category.ToString() : Data ? Data.name : "null";
    }
}
