/*
 * Completes the step when any of the owner's NPC targets is waiting for a quest whose ready flag
 * is set. Begin filters the targets to EntityNPC instances, then rechecks all of them whenever the
 * player's items change or one of them arrives. End detaches both kinds of handler and drops the
 * list.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionQuestDone : TutorialCondition {
    public const string Name = "Conditions/QuestDoneCustomer";

    private List<EntityNPC> customers;

    protected override void Begin() {

        // With no targets, or none that are EntityNPC, the step logs an error and completes so the
        // tutorial does not stall.
        if (Owner.Targets.Count == 0) {
            Debug.LogError("No targets selected. Can't select a quest");
            Complete();
            return;
        }

        customers = new List<EntityNPC>();

        // The reverse walk lists customers from last target to first, which affects only which
        // match is checked first.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--) {
            var _customer = Owner.Targets[i] as EntityNPC;
            if (_customer != null)
                customers.Add(_customer);
        }

        if (customers.Count == 0) {
            Debug.LogError("No customers selected! Aborting!");
            Complete();
            return;
        }

        Player.Current.Items.ItemsUpdatedEvent += ItemsCheck;

        // A customer that is already ready completes the step before later customers are
        // subscribed. End still detaches every customer, which is harmless for those never added.
        foreach (var customer in customers) {
            if (customer.IsWaitingForQuest && customer.Quest.ready) {
                Complete();
                return;
            }
            customer.OnArrived += CustomerCheck;
        }
    }

    private void ItemsCheck(int _pId, int _pCount, StatisticTag pStatisticTag) {
        Check();
    }

    private void CustomerCheck(EntityNPC _entityCustomer) {
        Check();
    }

    private void Check() {
        foreach (var customer in customers) {
            if (customer.IsWaitingForQuest && customer.Quest.ready) {
                Complete();
                return;
            }
        }
    }

    protected override void End() {
        Player.Current.Items.ItemsUpdatedEvent -= ItemsCheck;
        foreach (var customer in customers) {
            customer.OnArrived -= CustomerCheck;
        }
        customers = null;
    }
}
