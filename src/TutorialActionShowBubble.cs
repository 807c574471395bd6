/*
 * Shows a bubble above the current targets: an icon bubble or a custom bubble prefab, optionally
 * timed. Entity targets are handled before UI targets. With FirstTargetOnly set, only the first
 * eligible target gets a bubble. The step always completes within Begin.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionShowBubble : TutorialAction
{
    public const string Name = "Visual/Bubble";

    [Tooltip("Иконка для показа стандартного иконного пузырька")]
    public Sprite Icon;

    [Header("Нестандартный пузырек. Icon игнорируются когда он указан")]
    public Bubble CustomBubble;

    [Tooltip("Если не проставлена - иконки появяться над всеми указанными целями")]
    public bool FirstTargetOnly = true;

    [Tooltip("Время жизни пузырька")]
    public float Time = 5f;

    protected override void Begin()
    {
        foreach (EntityBase entity in Owner.Targets)
        {
            // Entities that are null or have no view object are skipped and do not count as the
            // first target.
            if (entity == null || entity.ViewObject == null)
            {
                continue;
            }

            ApplyBubble(entity.ViewObjectTransform);

            // When an entity gets a bubble, no UI target receives one.
            if (FirstTargetOnly)
            {
                Complete();
                return;
            }
        }

        foreach (GameObject target in Owner.UITargets)
        {
            ApplyBubble(target.transform);

            if (FirstTargetOnly)
            {
                Complete();
                return;
            }
        }

        Complete();
    }

    private void ApplyBubble(Transform target)
    {
        // Without a custom bubble, a null Icon hides the bubble at the node instead of showing
        // one.
        if (CustomBubble == null)
        {
            if (Icon == null)
            {
                Bubbles.Hide(Bubbles.GetBubbleNode(target));
            }
            else if (Time > 0)
            {
                Bubbles.ShowIcon(Bubbles.GetBubbleNode(target), Icon, Time, null);
            }
            else
            {
                Bubbles.ShowIcon(Bubbles.GetBubbleNode(target), Icon, null);
            }
        }
        else
        {
            BubbleGroup group = Bubbles.ShowCustom(Bubbles.GetBubbleNode(target), Bubbles.BPrefab(CustomBubble.gameObject));
            // A custom bubble lasts until Time elapses when Time is positive; otherwise it is not
            // destroyed here.
            if (Time > 0)
            {
                UnityEngine.Object.Destroy(group.gameObject, Time);
            }

            // Only the first bubble in the group receives Icon, and only when it is an IconBubble.
            // Icon may be null here.
            IconBubble iconBubble = group.bubbles[0] as IconBubble;
            if (iconBubble != null)
            {
                iconBubble.Set(Icon, null);
            }
        }
    }
}
