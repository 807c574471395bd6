/*
 * Defines a job objective: start production or collect output at buildings chosen either by one
 * category or by a type picked at random from a list. OnGenerate fills the
 * QuestLogicDoJob_Objective with a target type and a required Count scaled to how many matching
 * buildings the player owns. OnQuestBegin subscribes to one of two global job-queue events
 * according to Job, and OnEnd unsubscribes the same one. Each event runs through AddProgress,
 * which filters by type or category and completes when Progress reaches Count. Count and Progress
 * live on the objective and are persisted through its JSON keys.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Prime31;
using UnityEngine;
using Logic = global::QuestLogic;

public class QuestLogicDoJob : QuestLogic<QuestLogicDoJob_Objective>
{
    public const string Name = "Quests/DoJob";
    public const string Description = "Запустить производство/ Собрать урожай для категории в целом.";

    [Serializable]
    public class EntityDataList
    {
        public List<EntityData> List = new List<EntityData>();

        public Int32 Count { get { return List.Count; } }

        public EntityData this[Int32 _i]
        {
            get { return List[_i]; }
            set { List[_i] = value; }
        }
    }

    public enum JobKind
    {
        [Tooltip("Запустить таймер: загрузить бизнес, посадить пшеницу и т.д.")]BeginJob,
        [Tooltip("Собрать произведенные предметы")]CollectDrop
    }
    public enum SelectionKind
    {
        ByCategory,
        ByType
    }
    
    public SelectionKind QuestKind  = SelectionKind.ByType;
    [Tooltip("Категория, здания которого типа будут учитываться.")]
    [ConditionVisible("QuestKind", "ByCategory")]
    public EntityCategory Category = EntityCategory.Factory;
    [Tooltip("Сущность, выбираемая из списка случайных образом.")]
    [ConditionVisible("QuestKind", "ByType")]
    public EntityDataList Entities = new EntityDataList();
    
    [Tooltip("BeginJob - Запустить таймер: загрузить бизнес, посадить пшеницу и т.д.CollectDrop - Собрать произведенные предметы.")]
    public JobKind Job = JobKind.CollectDrop;

    [Tooltip("Награда за каждое дейсвие, увеличивающее счетчик.")]
    public ItemFloat[] RewardPerAction = new ItemFloat[0];
    
    public override Item[] GetBonusReward()
    {
        // The bonus reward is the per-action reward converted for the generated Count of actions.
        return ItemHelper.Convert(RewardPerAction, Obj.Count);
    }

    protected override void OnGenerate()
    {
        // Without an objective instance nothing is generated, so the error is logged and the quest
        // keeps its defaults.
        if (Obj == null)
        {
            Debug.LogError("Objective in DoJob is Null for " + name);
            return;
        }
        switch (QuestKind)
        {
            case SelectionKind.ByCategory:
                Obj.Generate(Category);
                break;
            case SelectionKind.ByType:
                List<EntityData> availables = new List<EntityData>(Entities.Count);
                // A candidate is eligible when the player's level reaches its minimum level or the
                // player already owns one, so an owned building stays eligible below its level.
                // Null entries are logged and skipped.
                for (Int32 i = Entities.Count - 1; i >= 0; --i)
                {
                    EntityData entityData = Entities[i];
                    if (entityData == null)
                        Debug.LogError("Entity for DoJob Quest is not specified! " + name);
                    else if (Player.Current.level >= entityData.GetMinLevel() || Player.Current.Entities.GetEntity(entityData) != null)
                        availables.Add(entityData);
                }
                Obj.Generate(availables.GetRandom());
                break;
        }
    }

    public override string GetObjectivesCorrect()
    {
        // Returns null when there is nothing to check or for ByCategory, and an error string for
        // an empty list. Otherwise it returns a string that stays empty when every entry is set
        // and within the quest level.
        if (OwnerActions == null) return null;
        string errors = null;
        switch (QuestKind)
        {
            case SelectionKind.ByType:
                if (Entities.Count == 0)
                    return "Entities are not specified!";
                errors = string.Empty;
                for (Int32 i = Entities.Count - 1; i >= 0; --i)
                {
                    if(Entities[i] == null)
                        errors += "Entity at position " + i + " is not specified!\n";
                    else if (OwnerActions.OwnerQuest.Level < Entities[i].GetMinLevel())
                        errors += "Entity " + Entities[i].name + " got level " + Entities[i].GetMinLevel() + " while quest got level " + OwnerActions.OwnerQuest.Level + "\n";
                }
                break;
        }
        return errors;
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        switch (Job)
        {
            case JobKind.BeginJob:
                // Only the event matching Job is hooked, so one quest counts either started jobs
                // or claimed drops, never both.
                ComponentJobQueueData.OnGlobalProduceEnqueue += OnBeginJob;
                break;
            case JobKind.CollectDrop:
                ComponentJobQueueData.OnGlobalDropsClaimed += OnCollectDrop;
                break;
        }
    }

    public override Boolean ShouldAbandon()
    {
        // Count stays 0 when generation received no type, since Generate(EntityData) returns
        // early, and such a quest is abandoned.
        return Obj.Count <= 0;
    }

    protected override void OnStart()
    {
        if (Obj.Progress >= Obj.Count)
            Complete();
    }

    protected override void OnEnd()
    {
        base.OnEnd();
        switch (Job)
        {
            case JobKind.BeginJob:
                ComponentJobQueueData.OnGlobalProduceEnqueue -= OnBeginJob;
                break;
            case JobKind.CollectDrop:
                ComponentJobQueueData.OnGlobalDropsClaimed -= OnCollectDrop;
                break;
        }
    }

    void OnCollectDrop(ComponentJobQueueData _componentJobQueueData)
    {
        AddProgress(_componentJobQueueData.Entity.EntityData);
    }

    void OnBeginJob(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        AddProgress(_componentJobQueueData.Entity.EntityData);
    }

    void AddProgress(EntityData _data)
    {
        // Ignores events from entities without data, of another type in ByType mode or of another
        // category in ByCategory mode. Each remaining event adds exactly one.
        if (_data == null)
            return;
        switch (QuestKind)
        {
            case SelectionKind.ByType:
                if (_data != Obj.EntityType)
                    return;
                break;
            case SelectionKind.ByCategory:
                if (_data.Category != Category)
                    return;
                break;
        }
        ++Obj.Progress;
        onProgressUpdate.Execute();
        if(Obj.Progress >= Obj.Count)
            Complete();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        switch (QuestKind)
        {
            case SelectionKind.ByType:
                return new QuestActions.Objective(this,
                    string.Format(Language.Get("QuestDoJob_" + Job), Obj.EntityType ? Obj.EntityType.name.CapitalLocalize() : "null"), 
                    Language.Get(Obj.EntityType ? Obj.EntityType.name + "_info" : "null"),
                    Obj.EntityType ? Obj.EntityType.icon : null,
                    Obj.Progress, Obj.Count
                );
            case SelectionKind.ByCategory:
                // ByCategory has no single entity, so the icon comes from the first database entry
                // of that category.
                EntityData tmp = (EntityData)EntityDatabase.instance.GetByCategory(Category).First();
                return new QuestActions.Objective(this,
                    string.Format(Language.Get("QuestDoJob_" + Job), Category.ToString().CapitalLocalize()),
                    Language.Get(Category + "_hint"),
                    tmp ? tmp.icon : null, Obj.Progress, Obj.Count
                );
        }
        return null;
    }

    public override void Show()
    {
        switch (QuestKind)
        {
            // Buildings the player owns are highlighted. If there are none, the shop opens on the
            // type or category so one can be bought.
            case SelectionKind.ByType:
                var entities = Player.Current.Entities.GetEntities(Obj.EntityType);
                if (entities.Count > 0)
                    ShowObject(entities);
                else
                    ShopWindow.Show(Obj.EntityType);
                break;
            case SelectionKind.ByCategory:
                entities = Player.Current.Entities.GetEntities(Category);
                if (entities.Count > 0)
                    ShowObject(entities);
                else
                    ShopWindow.Show(Category);
                break;
        }
    }
}

[Serializable]
public class QuestLogicDoJob_Objective : Objective
{
    [Tooltip("Коэффициент, показывающий процент от текущего количества зданий нужного типа с которыми требуется провести действия.Т.е. 1.0 - Это значит, что действие нужно произвести 1.0 * Количество зданий раз.")]
    public Single Koef;

    [NonSerialized]
    public Int32 Count;

    [NonSerialized]
    public Int32 Progress;

    [NonSerialized]
    public EntityData EntityType;

    [Tooltip("Минимальное количесто дполнительно требуемых кликов.")]
    public Int32 MinAdd = 1;

    [Tooltip("Максимальное количесто дполнительно требуемых кликов.")]
    public Int32 MaxAdd = 3;

    public void Generate(EntityCategory _category)
    {
        List<EntityBase> entities = Player.Current.Entities.GetEntities(_category);
        // Example: 4 matching buildings with Koef 0.5 give CeilToInt(2.0) = 2. Random.Range with
        // an int upper bound of MaxAdd + 1 adds 1 to 3 for the defaults, so Count is 3 to 5, and
        // Mathf.Max keeps it at least 1.
        Count = Mathf.Max(1, Mathf.CeilToInt(entities.Count * Koef) + UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
    }

    public void Generate(EntityData _type)
    {
        if (_type == null)
            return;
        EntityType = _type;
        // With a non-positive Koef the owned count is skipped and only the random extra applies.
        if (Koef > 0)
        {
            List<EntityBase> entities = Player.Current.Entities.GetEntities(_type);
            Count = Mathf.Max(1, Mathf.CeilToInt(entities.Count * Koef) + UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
        }
        else
            Count = Mathf.Max(1, UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
    }

    public override JsonObject Serialize()
    {
        JsonObject output = base.Serialize();
        // Count, Progress and the type id are written here because those fields are marked
        // NonSerialized.
        output["c"] = Count;
        output["p"] = Progress;
        if (EntityType != null)
            output["e"] = EntityType.id;
        return output;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        // Missing keys keep the current values.
        Count = _data.Get("c", Count);
        Progress = _data.Get("p", Progress);
        EntityType = EntityDatabase.instance[_data.Get("e", -1)];
    }
}
