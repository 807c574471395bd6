/*
 * Drives bubbles over crafter entities through static EntityCrafter events and ignores crafters of
 * any player but the current one. Ready shows one drop bubble per distinct drop ID. Collect and
 * start clear the node when nothing is left to drop; otherwise they recheck after 1.2 seconds.
 * Idle with no job and no drop shows an indicator after one second. Delayed steps run as
 * coroutines on the bubble node's MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public static class FactoryBubbleCreator
{
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        EntityCrafter.OnReady += ShowBubble;
        EntityCrafter.OnIdle += OnIdle;
        EntityCrafter.OnCollect += OnStart;
        EntityCrafter.OnStart += OnStart;
    }

    private static void OnStart(EntityCrafter _entityProducer)
    {
        if (!_entityProducer.Player.IsCurrent() || _entityProducer.ViewObject == null)
            return;

        if (!_entityProducer.jobs.GotDrop())
        {
            Bubbles.StopNodeRoutines(_entityProducer.BubbleNode);
            Bubbles.HideAll(_entityProducer.BubbleNode);
            return;
        }

        var mono = Bubbles.GetBubbleNodeMono(_entityProducer.BubbleNode);
        // The check runs 1.2 seconds later on the node's MonoBehaviour.
        mono.StartCoroutine(Timeout(checkAfterDelay, _entityProducer, 1.2f));
    }

    private static void checkAfterDelay(EntityCrafter _entityProducer)
    {
        if (!_entityProducer.Player.IsCurrent() || _entityProducer.ViewObject == null)
            return;
        
        // Counts distinct drop item ids; drops with ids 5, 5 and 7 give 2, so three icon bubbles
        // shown means a rebuild.
        var bubbles = new List<int>();

        foreach (var drop in _entityProducer.jobs.GetDrop())
        {
            if (!bubbles.Contains(drop.AsItem.id))
                bubbles.Add(drop.AsItem.id);
        }
        
        if (Bubbles.GetBubbles<IconBubble>(_entityProducer.BubbleNode).Count > bubbles.Count)
        {
            Bubbles.HideAll(_entityProducer.BubbleNode);
            ShowBubble(_entityProducer);
        }
    }

    private static void OnIdle(EntityCrafter _entityProducer)
    {
        if (_entityProducer.ViewObject == null || !_entityProducer.Player.IsCurrent())
            return;

        if (_entityProducer.jobs.GotJob() || _entityProducer.jobs.GotDrop())
            return;

        var mono = Bubbles.GetBubbleNodeMono(_entityProducer.BubbleNode);
        // Cancels any pending delayed check or earlier idle timer on this node before starting the
        // new one.
        mono.StopAllCoroutines();
        mono.StartCoroutine(Timeout(ChangeBubble, _entityProducer));
    }

    /// <summary>
    /// Runs the action with its argument after the delay and skips a null action.
    /// </summary>
    private static IEnumerator Timeout<T>(System.Action<T> _action, T _argument, float _timeout = 1f)
    {
        yield return new WaitForSeconds(_timeout);
        _action?.Invoke(_argument);
    }

    private static void ChangeBubble(EntityCrafter _entityProducer)
    {
        // Clears the "ind" group first so only one indicator is shown.
        Bubbles.Hide(_entityProducer.BubbleNode, "ind");

        switch (_entityProducer.EntityData.Category)
        {
            default:
                Bubbles.ShowCustom(_entityProducer.BubbleNode, "ind", Bubbles.BZzz(5));
                break;
        }
    }

    private static void ShowBubble(EntityCrafter _house)
    {
        if (!_house.Player.IsCurrent()) return;
        
        var node = _house.BubbleNode;
        if (node == null) return;

        if (_house.ViewObject != null) Bubbles.StopNodeRoutines(node);

        var drops = _house.jobs.GetDrop();
        if (drops.Length == 0) return;

        var bubbles = new List<Bubble>(drops.Length);
        var ids = new List<int>(drops.Length);

        for (var i = 0; i < drops.Length; i++)
        {
            var dr = drops[i];

            // Drops sharing an ID get a single bubble.
            if (ids.Contains(dr.ID)) continue;
            ids.Add(dr.ID);

            var bbl = Bubbles.BDrop(dr.AsItem.icon);
            // The click collects the captured drop and fades that bubble only when TryCollect
            // succeeds.
            bbl.onClick = () =>
            {
                if (_house.TryCollect(dr))
                    bbl.StartCoroutine(HideBubble(bbl.transform));
            };

            bubbles.Add(bbl);
        }

        Bubbles.ShowCustom(_house.BubbleNode, "ind", 2, bubbles.ToArray());
    }

    private static IEnumerator HideBubble(Transform node)
    {
        // Plays "off" at once on every child Animator and destroys the bubble after one second, or
        // immediately if it has no Animator.
        var animators = node.GetComponentsInChildren<Animator>();

        if (animators != null && animators.Length > 0)
        {
            foreach (var a in animators)
                a.CrossFade("off", 0);

            yield return new WaitForSeconds(1);
        }

        Object.DestroyImmediate(node.gameObject);
    }
}
