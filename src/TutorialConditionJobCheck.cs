/*
 * Completes the step when the owner's targets that carry a ComponentJobQueueData reach a chosen
 * job and drop state. Begin collects those components, subscribes the event overloads that lead
 * into CheckConditions, then checks once immediately. End detaches everything and nulls the list,
 * which also makes any late event a no-op.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialConditionJobCheck : TutorialCondition {
    public const string Name = "Conditions/JobCheck";

    public CheckType GotJob = CheckType.Yes;
    public CheckType GotDrop = CheckType.Any;
    public bool OneIsEnough = true;

    private List<ComponentJobQueueData> targetedJobs;

    /// <summary>
    /// Yes and No require the corresponding state to be true or false, while Any drops that test
    /// entirely.
    /// </summary>
    public enum CheckType : byte {
        No,
        Yes,
        Any,
    }

    protected override void Begin() {
        targetedJobs = new List<ComponentJobQueueData>(Owner.Targets.Count);

        foreach (var targetsEntity in Owner.Targets) {
            var _data = targetsEntity.GetData<ComponentJobQueueData>();
            if (_data != null)
                targetedJobs.Add(_data);
        }

        // Events are subscribed only for tests that are not Any, since other changes cannot alter
        // the result.
        foreach (var data in targetedJobs) {

            if (GotJob != CheckType.Any) {
                data.OnProduceBegin += CheckConditions;
                data.OnProduceFinish += CheckConditions;
            }
            if (GotDrop != CheckType.Any) {
                data.OnDropUpdate += CheckConditions;
            }
        }

        CheckConditions();
    }

    private void CheckConditions() {
        if (targetedJobs == null)
            return; //If one object completes condition and ends tutorial. other objects will continue test

        int getCount = 0;
        foreach (var q in targetedJobs) {
            if (GotJob != CheckType.Any && q.GotJob() != ToBool(GotJob))
                continue;
            if (GotDrop != CheckType.Any && q.GotDrop() != ToBool(GotDrop))
                continue;

            getCount++;
        }
        // OneIsEnough needs a single matching component; otherwise all must match. For example,
        // with GotJob Yes, GotDrop No and three components of which only one has a job and no
        // drop, the step passes only when OneIsEnough is true. With no components and OneIsEnough
        // false, 0 equals 0 and the step completes.
        if (OneIsEnough) {
            if (getCount > 0)
                Complete();
        }
        else {
            if (getCount == targetedJobs.Count)
                Complete();
        }
    }

    private bool ToBool(CheckType _check) {
        return _check == CheckType.Yes;
    }

    /// <summary>
    /// Removing a handler that was never added is a no-op in C#, so all three events are detached
    /// regardless of which were subscribed.
    /// </summary>
    protected override void End() {
        if (targetedJobs != null) {
            foreach (var data in targetedJobs) {
                data.OnProduceBegin -= CheckConditions;
                data.OnProduceFinish -= CheckConditions;
                data.OnDropUpdate -= CheckConditions;
            }
            targetedJobs = null;
        }

    }

    private void CheckConditions(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        CheckConditions();
    }

    private void CheckConditions(ComponentJobQueueData _componentJobQueueData) {
        CheckConditions();
    }
}
