/*
 * Abstract tutorial prefab that guides the player through a job on target entities, with the
 * subclass deciding when a job counts as done. OnBegin keeps only the targets whose job is
 * unfinished, then builds a linear chain of stages: a tap hint, an action hint with recipe
 * selection, a wait stage, and a fail branch that jumps back. While the wait stage is current,
 * window open and close events and recipe drags re-evaluate progress. The subclass hooks its own
 * game event through Subscribe to call the completion check. OnEnd undoes every subscription and
 * restores the original targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class TutorialPrefabJobAction : TutorialPrefab, ISerializationCallbackReceiver
{
    /// <summary>
    /// While true, OnAfterDeserialize forces RequiredActions to 1 and then clears this flag.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool OneIsEnough = true;

    public static event Action<string> TutorialJobActionFail;
    public static event Action<string, int> TutorialJobActionSuccess;

    public ItemData Item;

    [Tooltip("Со скольки сущностями необходимо взаимодействовать игроку")]
    public int RequiredActions = -1;

    [Tooltip("Когда требуется нажать на объект.")]
    public StringLocale TextTap;

    [Tooltip("Когда требуется выполнить действие (сбор, покупка и т.д.)")]
    public StringLocale TextAction;

    [Tooltip("Когда игрок сделал что-то не то (не засадил все грядки, не поставил производство и т.д.)")]
    public StringLocale TextFail;

    [HideInInspector]
    public GameObject SpeakerObject;

    [Header("Misc")]
    public bool UnblockOpenPart;
    public bool DoNotCloseWindow;

    private List<ComponentJobQueueData> jobs;

    protected static TypeSerialized[] WindowsUsed =
    {
        typeof(UIFeedBase),
        typeof(FactoryInterface),
    };

    /// <summary>
    /// These are stage markers recorded while OnBegin builds the chain and used as StateChange
    /// targets. repeatStageLater re-enters at the action dialog.
    /// </summary>
    private TutorialStage waitStage;
    private TutorialStage failStage;
    private TutorialStage repeatStageLater;
    private List<EntityBase> inTargets;

    /// <summary>
    /// Set by Fail. When true, the fail branch jumps back to the tap hint instead of the action
    /// dialog.
    /// </summary>
    private bool isEpicFail;
    private int requiredTargetCount;

    /// <summary>
    /// A window that is not an ITargetedWindow counts as targeted; otherwise its targets must
    /// contain the owner's targets.
    /// </summary>
    private bool IsRightTargeted(WindowBase _wnd)
    {
        var targeted = _wnd as ITargetedWindow;
        return targeted == null || targeted.GetTargets().Contains(Owner.Targets);
    }

    /// <summary>
    /// Returns false as soon as one open window of a used type targets the owner's targets, so true
    /// means no relevant window is open.
    /// </summary>
    protected virtual bool CheckFailed()
    {
        for (var i = WindowsUsed.Length - 1; i >= 0; i--)
        {
            var wnds = GUIManager.Instance.GetWindows(WindowsUsed[i]);

            foreach (var wndBase in wnds)
            {
                if (!wndBase.IsOpened)
                {
                    continue;
                }

                if (IsRightTargeted(wndBase))
                {
                    return false;
                }
            }
        }

        return true;
    }

    protected sealed override void OnBegin()
    {
        inTargets = new List<EntityBase>(Owner.Targets);
        FilterTargets();

        // This is the number of targets that may remain unfinished, counted after filtering.
        // Example: 5 unfinished targets with RequiredActions 2 gives 3, so the step completes once
        // 3 or fewer remain. RequiredActions of zero or less gives 0, so every target must finish.
        requiredTargetCount = RequiredActions <= 0 ? 0 : Mathf.Max(0, Owner.Targets.Count - RequiredActions);

        // When enough targets are already finished, the step completes and no stages are added.
        if (Owner.Targets.Count <= requiredTargetCount)
        {
            Complete();
            return;
        }

        Subscribe(CheckConditionsNR);

        // If a relevant window is already open, the chain skips straight to the action part.
        AddStage<TutorialActionExecute>(-1).Action = () =>
        {
            if (!CheckFailed())
            {
                StateChange(repeatStageLater);
            }
        };

        if (UnblockOpenPart)
        {
            AddStage<TutorialActionExecute>(-1).Action = () => GameCamera.Allow(this, GameCamera.Restrictions.Everything);
        }

        AddDialog(TextTap, !UnblockOpenPart, UITutorialInterface.TutorialPosition.Top, true, SpeakerObject);

        AddStage<TutorialActionCameraZoom>(-1).Zoom = GameCamera.ZoomLevel.Close;
        AddStage<TutorialActionExecute>(-1).Action = FollowAll;

        ShowTapArrow();

        // Re-entry point after a severe failure, so the player sees the tap hint again.
        var repeatStage = LastStage();
        AddPause();

        if (UnblockOpenPart)
        {
            AddStage<TutorialActionExecute>(-1).Action = () => GameCamera.Disallow(this);
        }

        AddDialog(TextAction, true, UITutorialInterface.TutorialPosition.TopRight, true, SpeakerObject);
        // Re-entry point used when a relevant window is already open, or after an ordinary
        // failure.
        repeatStageLater = LastStage();
        AddStage<TutorialActionSelectReceipe>(-1).Data = Item;
        AddStage<TutorialActionArrow>(-1).ArrowMode = TutorialActionArrow.Mode.UI2Entity;
        waitStage = AddStage<TutorialActionPause>(-1);
        AddStage<TutorialActionPause>(-1);
        var clearTarget = AddStage<TutorialActionClearTarget>(-1);
        clearTarget.ClearUIs = true;
        clearTarget.ClearEntities = true;
        // The fail branch starts here. It clears targets and UI markers, hides the arrow, closes
        // windows unless DoNotCloseWindow is set, and shows TextFail.
        failStage = clearTarget;
        AddStage<TutorialActionArrow>(-1).ArrowMode = TutorialActionArrow.Mode.Hide;

        if (!DoNotCloseWindow)
        {
            AddStage<TutorialActionExecute>(-1).Action = () =>
            {
                var ops = GUIElement<WindowBase>.Opened;
                for (var i = WindowsUsed.Length - 1; i >= 0; i--)
                {
                    if (ops.Count == 0)
                    {
                        break;
                    }
                    var wt = (Type)WindowsUsed[i];
                    for (var j = ops.Count - 1; j >= 0; j--)
                    {
                        if (wt.IsInstanceOfType(ops[j]) && IsRightTargeted(ops[j]))
                        {
                            ops[j].Close();
                        }
                    }
                }
            };
        }
        AddDialog(TextFail, true, UITutorialInterface.TutorialPosition.Top, true, SpeakerObject);

        // End of the fail branch: it recomputes the unfinished targets, refocuses the camera and
        // loops back to the tap or action stage depending on isEpicFail.
        AddStage<TutorialActionExecute>(-1).Action = () =>
        {
            FilterTargets();
            FollowAll();
            StateChange(isEpicFail ? repeatStage : repeatStageLater);
        };

        GameCamera.Allow(waitStage, GameCamera.Restrictions.None, inTargets);
        GUIElement<WindowBase>.OnOpened += CheckWindow;
        GUIElement<WindowBase>.OnClosed += CheckWindow;
        UIEventManager.onReciepeDragEnd += OnReciepeDragEnd;
    }

    protected virtual void ShowTapArrow()
    {
        AddStage<TutorialActionArrow>(-1).Set(TutorialActionArrow.Mode.FirstEntity, Vector2.up);
    }

    private void FollowAll()
    {
        List<Transform> targets = new List<Transform>(GameCamera.CurrentZoomTargets.Count + 1);
        targets.AddRange(GameCamera.CurrentZoomTargets);
        if (Owner.Targets.Count > 0)
        {
            targets.Add(Owner.Targets[0].ViewObjectTransform);
        }

        if (targets.Count > 0)
        {
            GameCamera.instance.Follow(targets);
        }
    }

    private void CheckWindow(WindowBase _windowBase)
    {
        // Windows that are not of a used type, or are not aimed at the owner's targets, are
        // ignored.
        if (!WindowsUsed.Contains(t=> t.Type.IsInstanceOfType(_windowBase)))
        {
            return;
        }

        if (!IsRightTargeted(_windowBase))
        {
            return;
        }

        // Outside the wait stage, a window change jumps to the action dialog if a relevant window
        // is open, or to the fail branch if none is.
        if (!CheckWindow())
        {
            StateChange(!CheckFailed() ? repeatStageLater : failStage);
        }
    }

    private void OnReciepeDragEnd(int _id)
    {
        this.CallTimeout(() => CheckWindow(), 0);
    }

    /// <summary>
    /// Returns true whenever the wait stage is current and the step is not complete. If some job is
    /// still pending, it fails; the failure is severe unless DoNotCloseWindow is set and a relevant
    /// window is still open.
    /// </summary>
    private bool CheckWindow()
    {
        if (currentStage != waitStage || IsComplete)
        {
            return false;
        }

        if (!CheckConditions())
        {
            Fail(!DoNotCloseWindow || CheckFailed());
        }

        return true;
    }

    /// <summary>
    /// Fail filters the targets again first. If enough are done, it reports success with the
    /// remaining count and completes instead of failing.
    /// </summary>
    private void Fail(bool _isEpic)
    {
        FilterTargets();
        if (Owner.Targets.Count <= requiredTargetCount)
        {
            TutorialJobActionSuccess.Execute(instanceName, Owner.Targets.Count);
            Complete();
            return;
        }

        // The failure is also severe when no relevant window is open; only a severe failure closes
        // all windows here.
        isEpicFail = _isEpic || CheckFailed();
        TutorialJobActionFail.Execute(instanceName);
        if (_isEpic)
        {
            GUIManager.Instance.CloseAllWindows(false);
        }

        StateChange(failStage);
    }

    protected sealed override void OnEnd()
    {
        UIEventManager.onReciepeDragEnd -= OnReciepeDragEnd;
        GUIElement<WindowBase>.OnOpened -= CheckWindow;
        GUIElement<WindowBase>.OnClosed -= CheckWindow;
        GameCamera.Disallow(waitStage);
        UITutorialInterface.Hide(true);
        FloatingGUI.Hide(Root);
        RestoreTargets();
        inTargets = null;
        Unsubscribe();
        jobs = null;
        if (!DoNotCloseWindow)
        {
            GUIManager.Instance.CloseAllWindows(false);
        }
    }

    protected abstract bool CheckComplete(ComponentJobQueueData _job);
    /// <summary>
    /// The subclass hooks its game event so that _callThis re-runs CheckConditions; Unsubscribe
    /// must detach that same event.
    /// </summary>
    protected abstract void Subscribe(Action _callThis);
    protected abstract void Unsubscribe();

    /// <summary>
    /// Resets Owner.Targets from inTargets and drops each target that lacks a job queue or whose
    /// job already passes CheckComplete; jobs keeps the queues still pending. Iterating backward
    /// keeps RemoveAt indices aligned with inTargets.
    /// </summary>
    private void FilterTargets()
    {
        jobs = new List<ComponentJobQueueData>(inTargets.Count);

        Owner.Targets.Clear();
        Owner.Targets.AddRange(inTargets);

        for (var i = inTargets.Count - 1; i >= 0; i--)
        {
            var job = inTargets[i].GetData<ComponentJobQueueData>();
            if (job != null && !CheckComplete(job))
            {
                jobs.Add(job);
            }
            else
            {
                Owner.Targets.RemoveAt(i);
            }
        }
    }

    private void RestoreTargets()
    {
        Owner.Targets.Clear();
        Owner.Targets.AddRange(inTargets);
    }

    private void CheckConditionsNR()
    {
        CheckConditions();
    }

    /// <summary>
    /// completeResult becomes true as soon as one job is still pending. Only when none is pending
    /// does the step close windows (unless DoNotCloseWindow is set) and complete, and only then
    /// does the method return true. An empty jobs list completes at once.
    /// </summary>
    private bool CheckConditions()
    {
        var completeResult = false;

        for (var i = jobs.Count - 1; i >= 0; i--)
        {
            if (!CheckComplete(jobs[i]))
            {
                completeResult = true;
                break;
            }
        }

        if (!completeResult)
        {
            if (!DoNotCloseWindow)
            {
                GUIManager.Instance.CloseAllWindows(false);
            }

            Complete();
        }

        return !completeResult;
    }


    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// The flag is cleared after forcing RequiredActions to 1, so this happens on one load only and
    /// later values stay.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (OneIsEnough)
        {
            RequiredActions = 1;
            OneIsEnough = false;
        }
    }
}
