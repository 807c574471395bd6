/*
 * Quest step that counts how many times a production job for Item is enqueued anywhere, completing
 * at Count. OnStart looks up the producing entity for Show and attaches the global enqueue
 * listener, which OnEnd removes. The tally is saved under the key "p".
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Prime31;
using UnityEngine;

public class QuestLogicUseRecipe : QuestLogic
{
    public const string Name = "Quests/UseRecipe";

    public const string Description = "Запустить рецепт для указанного предмета указанное число раз.";

    [Tooltip("Запуск рецепта для указанного предмета")]
    public ItemData Item;
    /// <summary>
    /// With the default of 0 the step completes as soon as it starts, because a progress of 0
    /// already meets it.
    /// </summary>
    public int Count = 0;


    EntityData producer;

    int progress;


    protected override string Autoname()
    {
        return "Use Recipe: " + (Item != null ? Item.name : "null");
    }

    protected override void OnStart()
    {
        // The producer is looked up here rather than at load, so Show has a target only after the
        // step has started.
        producer = EntityDatabase.instance.GetProducer(Item.id);

        ComponentJobQueueData.OnGlobalProduceEnqueue += CheckBegin;

        if (progress >= Count) Complete();
    }


    protected override void OnEnd()
    {
        ComponentJobQueueData.OnGlobalProduceEnqueue -= CheckBegin;
    }

    void CheckBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
    {
        // Only jobs that make this Item count, and each enqueue adds one, so with Count 3 the
        // third enqueue completes the step.
        if (entityJob.AsItem != Item) return;
        progress++;

        onProgressUpdate.Execute();

        if (progress >= Count) Complete();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestUseRecipe") + ": " + Item.name.CapitalLocalize() + " x " + Count,
            GetItemHint(Item), Item.icon, progress, Count);
    }

    public override void Show()
    {
        // Without a known producer, only a "not found" caption is shown.
        if (producer != null) ShowObject(producer, true);
        else
        {
            SoaringText.instance.Init(Language.Get("QuestProducerNotFound"));
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject _data = base.Serialize();
        _data["p"] = progress;
        return _data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        progress = _data.Get<int>("p", 0);
    }
}
