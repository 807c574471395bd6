/*
 * Selects as targets the scene objects registered as dynamic targets under a name. It can also
 * point a floating arrow at the first of them. Begin hooks the dynamic-target enable and disable
 * events and checks at once. It completes right away when the name is empty, a match exists or
 * WaitToAppear is off; otherwise it completes when a match appears. When AutoUpdate is set, End
 * keeps the event handlers. Targets then keep refreshing until the root stops, when TrueEnd
 * unhooks them and hides the root's floating GUI.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSetTargetDynamic : TutorialAction
{
    public const string Name = "Targets/SetTargetDynamic";

    public StringHashed TargetName = "testTarget";

    public bool ApplyArrow;

    [ConditionVisible("ApplyArrow", "true")]
    public Vector3 Side = Vector3.zero;
    [ConditionVisible("ApplyArrow", "true")]
    public float ArrowRotation;

    public bool AutoUpdate;

    public bool WaitToAppear = true;

    /// <summary>
    /// Result of the last lookup. ReCheckTargets reads it to react only when one of these objects
    /// is disabled.
    /// </summary>
    private List<DynamicTarget> found;

    protected override void Begin()
    {
        // A TrueEnd handler left by an earlier run is dropped here; End adds it again if needed.
        Root.OnStopEvent -= TrueEnd;
        Owner.Targets.Clear();
        Owner.UITargets.Clear();

        GameCamera.UpdateRestrictions();

        // Removing the handlers before adding them keeps one subscription per event for this
        // instance.
        DynamicTarget.OnEnabled -= CheckTargets;
        DynamicTarget.OnDisabled -= ReCheckTargets;
        DynamicTarget.OnEnabled += CheckTargets;
        DynamicTarget.OnDisabled += ReCheckTargets;

        // A lookup that fails while WaitToAppear is true leaves the action waiting for an enable
        // event.
        if (TargetName.Value == string.Empty || CheckTargets() || !WaitToAppear)
        {
            Complete();
        }
    }

    protected override void End()
    {
        // With AutoUpdate on, the handlers outlive the step and are removed only when the root
        // controller stops.
        if (AutoUpdate)
        {
            Root.OnStopEvent += TrueEnd;
        }
        else
        {
            DynamicTarget.OnEnabled -= CheckTargets;
            DynamicTarget.OnDisabled -= ReCheckTargets;
        }
    }

    private void TrueEnd(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= TrueEnd;

        DynamicTarget.OnEnabled -= CheckTargets;
        DynamicTarget.OnDisabled -= ReCheckTargets;

        FloatingGUI.Hide(_tutorialStageController);
    }

    private void CheckTargets(DynamicTarget _dynamicTarget)
    {
        CheckTargets();
    }

    private void ReCheckTargets(DynamicTarget _dynamicTarget)
    {
        // Disabling an object that is not among the current targets triggers no re-check.
        if (found != null && found.Contains(_dynamicTarget))
        {
            CheckTargets();
        }
    }

    private bool CheckTargets()
    {
        found = DynamicTarget.Find(TargetName);

        // The root's floating GUI is hidden before each lookup. An arrow shown earlier disappears
        // when no match remains.
        FloatingGUI.Hide(Root);

        if (found != null && found.Count > 0)
        {
            // Once targets exist, each re-check rebuilds both target lists and calls Complete
            // again.
            found = found.ToList();

            if (ApplyArrow)
            {
                DynamicTarget main = found.First();
                FloatingGUI.ArrowShow(Root, main.transform, Side, ArrowRotation);
            }

            Owner.Targets.Clear();
            Owner.UITargets.Clear();

            foreach (DynamicTarget target in found)
            {
                // Objects carrying an EntityView become entity targets; any other object is
                // treated as a UI target.
                EntityView entityTarget = target.GetComponent<EntityView>();
                if (entityTarget != null)
                {
                    Owner.Targets.Add(entityTarget.Entity);
                }
                else
                {
                    Owner.UITargets.Add(target.gameObject);
                }
            }

            GameCamera.UpdateRestrictions();
            Complete();
            return true;
        }

        return false;
    }
}
