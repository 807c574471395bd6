/*
 * Cycles a bubble over the animals of one yard. When an animal's job queue holds a drop, the
 * bubble shows a collect icon, and when the queue has no current job it shows a recipe icon; then
 * it hides again. Init stores the yard and starts the Check coroutine, and OnEnable restarts it
 * after OnDisable stopped it. The static produce-begin and drops-claimed events are subscribed
 * only while a bubble is up. Their handlers hide the bubble early when the event concerns the job
 * queue held in _job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class AnimalBubble : Bubble
{
    public SpriteRenderer image;
    public Transform MyTransform;
    public Transform AnimationTransform;
    public Animation MyAnimation;
    private const int minSkipGlobal = 10;
    private EntityYard _yard;
    private ComponentJobQueueData _job;

    /// <summary>
    /// How long a shown bubble stays before Check moves on to the next animal.
    /// </summary>
    private WaitForSeconds delay = new WaitForSeconds(3f);
    /// <summary>
    /// Wait after hiding a bubble, or after a pass in which nothing was shown.
    /// </summary>
    private WaitForSeconds pause = new WaitForSeconds(10f);

    /// <summary>
    /// Clocks.time before which Check visits no animal; -1 means it is not set yet, and each shown
    /// bubble pushes it 10 ahead.
    /// </summary>
    private long nextPlayGlobal = -1;

    public static event Action<EntityBase> OnYardNotification;

    /// <summary>
    /// Each call starts another Check loop, so calling Init twice runs two loops on the same
    /// bubble.
    /// </summary>
    public void Init(EntityYard yard)
    {
        _yard = yard;
        StartCoroutine(Check());
    }

    private IEnumerator Check()
    {
        if (nextPlayGlobal < 0)
            nextPlayGlobal = Clocks.time + UnityEngine.Random.Range(2, 5);

        while (true)
        {
            // Works on a new list built from the units, so changes to the yard between yields
            // don't disturb the foreach.
            var animals = new List<EntityAnimal>(_yard.Units);
            var noPlay = true;
            _job = null;

            if (animals.Count == 0)
                MyAnimation.Play("Idle");

            foreach (var animal in animals)
            {
                // Drops the previous animal's subscriptions before each animal, so a handler is
                // never attached twice.
                ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
                ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;

                // Waits out the rest of the cooldown; with nextPlayGlobal 105 and Clocks.time 100
                // it waits 5 seconds.
                if (Clocks.time < nextPlayGlobal)
                    yield return new WaitForSeconds(nextPlayGlobal - Clocks.time);

                if (animal.BubbleNode != null)
                {
                    MyTransform.position = animal.BubbleNode.position;
                    _job = animal.GetData<ComponentJobQueueData>();

                    // Only the first recipe decides; if its level is above the player's, the
                    // continue also skips the Hide check below.
                    var reciepe = _job.Settings.RecipeList[0];

                    if (reciepe.Level > Player.Current.level)
                        continue;

                    // A pending drop takes priority over showing an idle animal's recipe.
                    if (_job.GotDrop())
                    {
                        OnYardNotification?.Invoke(_yard);
                        AudioController.Play(_yard.UnitType.soundOnPurchase, animal.ViewObjectTransform);
                        ComponentJobQueueData.OnGlobalDropsClaimed += ComponentJobQueueDataOnOnGlobalDropsClaimed;
                        image.sprite = _job.Settings.CollectorImage;
                        MyAnimation.Play("Show");
                        nextPlayGlobal = Clocks.time + 10;
                        noPlay = false;
                        yield return delay;
                    }
                    else
                    if (_job.GetCurrentJob() == null)
                    {
                        OnYardNotification?.Invoke(_yard);
                         AudioController.Play(_yard.UnitType.soundOnPurchase, animal.ViewObjectTransform);
                        var items = reciepe.Components;
                        // Uses the first component's icon, or the output item's icon when the
                        // recipe has no components.
                        image.sprite = items.Count == 0 ? reciepe.Item.Data.icon : items[0].Data.icon;
                        MyAnimation.Play("Show");
                        nextPlayGlobal = Clocks.time + 10;
                        ComponentJobQueueData.OnGlobalProduceBegin += ComponentJobQueueDataOnOnGlobalProduceBegin;
                        noPlay = false;
                        yield return delay;
                    }
                }

                // A scale above 0.5 means the bubble is visible, so Hide plays only then, followed
                // by the 10-second pause.
                if (AnimationTransform.localScale.x > 0.5f)
                {
                    MyAnimation.Play("Hide");
                    yield return pause;
                }
            }

            // Without this yield, a pass that shows nothing, such as an empty yard, would spin the
            // while loop within one frame.
            if (noPlay)
                yield return pause;
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnEnable()
    {
        if (_yard != null)
            StartCoroutine(Check());
    }

    private void OnDestroy()
    {
        ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;
        ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
    }

    private void ComponentJobQueueDataOnOnGlobalProduceBegin(ComponentJobQueueData componentJobQueueData,
        EntityJob entityJob)
    {
        // Ignores events from any job queue other than the one currently shown.
        if (!Equals(_job, componentJobQueueData))
            return;

        if (AnimationTransform.localScale.x > 0.5f)
            MyAnimation.Play("Hide");

        // The handler unsubscribes itself after its first match, so it hides at most once per
        // showing.
        ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;
    }

    private void ComponentJobQueueDataOnOnGlobalDropsClaimed(ComponentJobQueueData componentJobQueueData)
    {
        if (!Equals(_job, componentJobQueueData))
            return;

        if (AnimationTransform.localScale.x > 0.5f)
            MyAnimation.Play("Hide");

        ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
    }
}
