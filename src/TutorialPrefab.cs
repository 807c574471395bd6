/*
 * Runs child stages one after another, advancing stageIndex in TryContinue as each finishes. Begin
 * snapshots Stages and End restores that snapshot, destroying stages added during the run.
 * Subclasses hook in through OnBegin, OnEnd, OnStageChanged, ContinueOnEmpty and
 * OnStageChangedLast. At the end of the list OnStageChangedLast can continue, repeat or pause the
 * branch. StateChange jumps to a chosen stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialPrefab : TutorialBranch<TutorialStage>
{
    public override event Action<ITutorialStageController> OnStartEvent;
    public override event Action<ITutorialStageController> OnStopEvent;

    protected string instanceName
    {
        get
        {
            // A quest root gives quest id, the actions' index in Orders (-1 without Orders) and
            // the autoname. A tutorial root gives the first four characters of its name, so that
            // name needs at least four characters: "Intro" becomes "Intr_Linear" for this class's
            // Name.
            QuestActions actions = Root as QuestActions;
            if (actions != null)
            {
                return actions.OwnerQuest.id + "_"
                       + (actions.Orders != null ? actions.Orders.Acts.IndexOf(actions) : -1)
                       + "_" + this.Autoname();
            }
            TutorialBase tutorial = Root as TutorialBase;
            if (tutorial != null)
            {
                return tutorial.name.Substring(0, 4) + "_" + this.Autoname();
            }
            return this.name;
        }
    }

    public const string Name = "Branch/Linear";

    protected TutorialAction AddDialog(StringLocale _string, bool _hideNextButton,
        UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.TopLeft, bool _doNotWait = false, GameObject _speaker = null)
    {
        // An assigned string adds a configured dialog; otherwise a weak dialog-close stage is
        // added. Either is returned.
        if (_StringLocale.IsAssigned(_string))
        {
            TutorialStageDialog dialog = this.AddStage<TutorialStageDialog>();
            dialog.SpeakerObject = _speaker;
            dialog.Text = _string;
            dialog.HideNextButton = _hideNextButton;
            dialog.Position = _position;
            dialog.DoNotWait = _doNotWait;
            dialog.CloseOnAnyClick = false;
            return dialog;
        }
        else
        {
            var action = this.AddStage<TutorialStageDialogClose>();
            action.Weak = true;
            return action;
        }
    }

    protected void AddPause()
    {
        this.AddStage<TutorialActionPause>();
    }

    public override int GetCost()
    {
        // An empty branch counts as 2. While playing, emptiness is judged by the snapshot, but the
        // sum covers the current list.
        if (this.IsPlaying)
        {
            return this.sourceStages == null || this.sourceStages.Count == 0 ? 2 : base.GetCost();
        }
        else
        {
            return this.Stages.Count == 0 ? 2 : base.GetCost();
        }
    }

    private List<TutorialStage> sourceStages = null;
    private bool paused;

    protected override sealed void Begin()
    {
        // The snapshot is taken before OnBegin, so stages that OnBegin adds are removed again at
        // End.
        this.sourceStages = new List<TutorialStage>(this.Stages);

        this.OnStartEvent.Execute(this);
        this.OnBegin();
        // When ContinueOnEmpty returns false for an empty list, nothing starts until TryContinue
        // is called again.
        if (this.Stages.Count == 0 && this.ContinueOnEmpty())
        {
            this.TryContinue();
        }
        else
        {
            this.paused = false;
            this.stageIndex = 0;
            if (this.currentStage != null) this.currentStage.StageBegin();
        }
    }

    protected virtual bool ContinueOnEmpty()
    {
        return true;
    }

    protected override sealed void End()
    {
        if (this.currentStage != null) this.currentStage.StageEnd();
        GameCamera.Disallow(this);
        GameCamera.Unblock(this);
        this.OnEnd();
        this.OnStopEvent.Execute(this);
        // Sets stageIndex to -1 through the setter.
        this.currentStage = null;

        if (this.sourceStages != null)
        {
            // Destroys stages added during the run, then restores the original list and order.
            for (int i = this.Stages.Count - 1; i >= 0; i--)
            {
                if (!this.sourceStages.Contains(this.Stages[i]))
                    this.Stages[i].Destroy();
            }

            this.Stages.Clear();
            this.Stages.AddRange(this.sourceStages);
            this.sourceStages = null;
        }
    }

    protected virtual void OnBegin()
    {
    }

    protected virtual void OnEnd()
    {
    }

    protected enum StateRes
    {
        Continue,
        Repeat,
        Stop,
    }

    /// <summary>
    /// Called when the index passes the last stage. Repeat calls it again, Stop pauses the branch,
    /// and Continue lets it complete unless stages were added.
    /// </summary>
    protected virtual StateRes OnStageChangedLast()
    {
        return StateRes.Continue;
    }

    protected virtual void OnStageChanged(TutorialStage _completeStage)
    {
    }

    /// <summary>
    /// Ends the current stage and jumps to the given one. All stages after it are reset so they run
    /// again. A null stage or one outside the list completes the branch.
    /// </summary>
    public override void StateChange(TutorialStage _newStage)
    {
        if (this.currentStage != null)
        {
            this.currentStage.StageEnd();
            this.OnStageChanged(this.currentStage);
        }
        this.currentStage = _newStage;
        for (var i = this.stageIndex + 1; i < this.Stages.Count; i++)
        {
            this.Stages[i].ResetComplete();
        }
        if (this.currentStage != null)
        {
            this.currentStage.StageBegin();
        }
        else
        {
            this.currentStage = null;
            this.Complete();
        }
    }

    public override void TryContinue()
    {
        // With stages A and B, A's completion ends A and moves the index to 1, so B starts. B's
        // completion moves it to 2, which equals Count, so OnStageChangedLast decides. After a
        // Stop, the next call skips the ending and advancing and starts whatever now sits at
        // stageIndex.
        if (!this.paused)
        {
            if (!ReferenceEquals(this.currentStage, null))
            {
                this.currentStage.StageEnd();
                this.OnStageChanged(this.currentStage);
                this.stageIndex++;
            }

            if (this.stageIndex == this.Stages.Count)
            {
                StateRes res;
                do
                {
                    res = this.OnStageChangedLast();
                }
                while (res == StateRes.Repeat);

                if (res == StateRes.Stop)
                {
                    this.paused = true;
                    return;
                }
            }
        }

        this.paused = false;
        if (this.stageIndex >= 0 && this.stageIndex < this.Stages.Count)
        {
            this.currentStage = this.Stages[this.stageIndex];
            // An already complete stage is skipped. Paused stays true while more stages remain, so
            // the recursive call neither ends nor advances again. After the last one, paused is
            // false and OnStageChangedLast is consulted.
            if (this.currentStage.IsComplete)
            {
                this.stageIndex++;
                this.paused = this.stageIndex < this.Stages.Count;
                this.TryContinue();
            }
            else
            {
                this.currentStage.StageBegin();
            }
        }
        else
        {
            this.currentStage = null;
            this.Complete();
        }
    }
}
