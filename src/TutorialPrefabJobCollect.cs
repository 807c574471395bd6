/*
 * Job tutorial variant that completes once the targets' drops have been claimed. A target counts
 * as done when its job queue has no drop, and each global drops-claimed event re-runs the base
 * completion check.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialPrefabJobCollect : TutorialPrefabJobAction
{
    public const string Name = "Entities/JobCollectDrop";
    private Action checkEvent;

    protected override void Subscribe(Action _callThis)
    {
        // Clears Item so that the recipe-selection stage, added after Subscribe, gets no recipe in
        // this variant.
        Item = null;
        checkEvent = _callThis;
        ComponentJobQueueData.OnGlobalDropsClaimed += Callback;
    }

    protected override void Unsubscribe()
    {
        ComponentJobQueueData.OnGlobalDropsClaimed -= Callback;
    }

    private void Callback(ComponentJobQueueData _componentJobQueueData)
    {
        checkEvent();
    }

    protected override bool CheckComplete(ComponentJobQueueData _job)
    {
        return !_job.GotDrop();
    }
    protected override void ShowTapArrow()
    {
        AddStage<TutorialActionExecute>(-1).Action = () =>
        {
            FloatingGUI.Hide(Root);

            var t = Owner.Targets.First(null);
            if(t == null) return;
            // Points at the bubble node when it has children, otherwise at the entity itself; with
            // no target, no arrow is shown.
            if (t.BubbleNode.childCount > 0)
            {
                FloatingGUI.ArrowShow(Root, t.BubbleNode, Vector2.up);
            }
            else
            {
                FloatingGUI.ArrowShow(Root, t, Vector2.up);
            }
        };
    }
}
