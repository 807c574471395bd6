/*
 * Shows bubbles over NPC customers in response to static EntityNPC events. A sale shows a smile
 * that hides after 3, and a quest reminder shows one item icon per task that hides after 2. The
 * public overload lets other code show a single sprite after clearing the node's bubbles. Every
 * path does nothing for customers without a view object.
 */
using Mimenia.SDK.Quests;
using UnityEngine;

namespace Mimenia.SDK
{
    public static class CustomerBubbleCreator
    {
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            EntityNPC.OnQuestRemind += ShowBubble;
            EntityNPC.OnGlobalSold += OnSell;
        }

        private static void OnSell(EntityNPC _customer, QuestInfo _questInfo)
        {
            if (_customer.ViewObject == null)
                return;

            var group = Bubbles.ShowCustom(_customer.BubbleNode, Bubbles.BSmile());
            Bubbles.Hide(group, 3);
        }

        private static void ShowBubble(EntityNPC _customer, QuestInfo _quest)
        {
            if (_customer.ViewObject == null || _quest.tasks.Count == 0)
                return;

            var bubbles = new Bubble[_quest.tasks.Count];

            // Fills from the end, but each icon still lands at its task's index, so bubble order
            // matches task order.
            for (var i = bubbles.Length - 1; i >= 0; i--)
            {
                var itemData = ItemDatabase.instance[_quest.tasks[i].itemID];
                bubbles[i] = Bubbles.BIcon(itemData.icon);
            }

            var group = Bubbles.ShowCustom(_customer.BubbleNode, bubbles);
            Bubbles.Hide(group, 2f);
        }

        public static void ShowBubble(EntityNPC _customer, Sprite sprite)
        {
            if (_customer.ViewObject == null || sprite == null)
                return;

            Bubbles.HideAll(_customer.BubbleNode, false);
            var group = Bubbles.ShowCustom(_customer.BubbleNode, Bubbles.BIcon(sprite));
            Bubbles.Hide(group, 2f);
        }
    }
}
