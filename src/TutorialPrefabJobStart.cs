/*
 * Job tutorial variant that completes once production has begun on the targets. Subscribe can
 * first grant the player, hidden and tagged as tutorial, any recipe components they lack for all
 * targets. It then hooks the global produce-begin event to re-run the base completion check.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class TutorialPrefabJobStart : TutorialPrefabJobAction
{
    public const string Name = "Entities/JobStart";

    private Action checkEvent;
    public bool AddLacking;

    protected override void Subscribe(Action _callThis)
    {
        if (AddLacking && Owner.Targets.Count > 0)
        {
            // Components of each target's recipe are merged without duplicates, and targets
            // without a recipe are skipped.
            var sum = new List<Item>();
            foreach (var target in Owner.Targets)
            {
                var recipe = Item.GetRecipe(target);
                if (recipe == null) continue;
                PlayerItems.AddItemsToListWithoutDuplicates(recipe.Components, sum);
            }
            var lacking = Player.Current.Items.NotEnought(sum);
            if (lacking != null && lacking.Count > 0)
            {
                Player.Current.Items.AddItems(lacking, null, StatisticTag.TUTORIAL, ProcessMethod.NoCheck, DisplayType.Hidden);
            }
        }
        checkEvent = _callThis;
        ComponentJobQueueData.OnGlobalProduceBegin += Callback;
    }

    protected override void Unsubscribe()
    {
        ComponentJobQueueData.OnGlobalProduceBegin -= Callback;
    }

    private void Callback(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        checkEvent();
    }

    protected override bool CheckComplete(ComponentJobQueueData _job)
    {
        // A job is not done while any window is open, unless DoNotCloseWindow is set. Farms also
        // count as done when they already hold a drop.
        if (!DoNotCloseWindow && GUIManager.Instance.AnyWindowsOpened(false, true))
        {
            return false;
        }

        if (_job.Entity is EntityFarm || _job.Entity.EntityData.Category == EntityCategory.Farm)
        {
            return _job.GotJob() || _job.GotDrop();
        }

        return _job.GotJob();
    }


}
