/*
 * Container stage that is also a controller for child stages of type T, which are kept as hidden
 * components on the same GameObject. Its cost is the sum of its children's costs. It forwards
 * targets and conditions from its own Owner unless privateTargetStorage gives it separate lists.
 * RefreshLinks points children back at it. Subclasses choose the run order through TryContinue and
 * StateChange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public abstract class TutorialBranch<T> : TutorialAction, ITutorialStageController where T : TutorialStage
{
    protected int stageIndex;

    public virtual TutorialStage currentStage
    {
        get
        {
            // Derived from stageIndex; an index outside the list means no current stage.
            return this.stageIndex >= 0 && this.stageIndex < this.Stages.Count ? this.Stages[this.stageIndex] : null;
        }
        protected set
        {
            // Stores IndexOf, so null or a stage outside the list gives -1 and hence no current
            // stage.
            this.stageIndex = this.Stages.IndexOf(value as T);
        }
    }

    /// <summary>
    /// Passes straight through to the owner.
    /// </summary>
    public bool IsWeak { get { return this.Owner.IsWeak; } set { this.Owner.IsWeak = value; } }

    public override int GetCost()
    {
        int result = 0;

        foreach (T stage in this.Stages)
        {
            if (stage != null)
            {
                result += stage.GetCost();
            }
        }

        return result;
    }

    /// <summary>
    /// Adds the stage as a component on this GameObject, links it to this branch, and appends it
    /// when the position is negative.
    /// </summary>
    public virtual TutorialStage AddStage(Type _type, int _position = -1)
    {
        var t = this.gameObject.AddComponent(_type) as TutorialStage;
        t.hideFlags = HideFlags.HideInInspector;
        t.Owner = this;
        if (_position < 0)
        {
            this.Stages.Add(t as T);
        }
        else
        {
            this.Stages.Insert(_position, t as T);
        }
        return t;
    }

    public TP AddStage<TP>(int _position = -1) where TP : TutorialStage
    {
        return (TP)AddStage(typeof(TP), _position);
    }

    protected TutorialStage LastStage()
    {
        if (this.Stages.Count == 0) return null; else return this.Stages[this.Stages.Count - 1];
    }

    public void RemoveStage(TutorialStage _stage)
    {
        // Only stages found in the list are destroyed.
        if (!this.Stages.Remove(_stage as T))
        {
            return;
        }
        _stage.Destroy();
    }

    public void RemoveStage(int _position)
    {
        // An index outside the list throws ArgumentOutOfRangeException.
        this.RemoveStage(this.Stages[_position]);
    }

    [SerializeField] [HideInInspector] [Tooltip("Если истина - компонент использует собственный список целей вместо списка целей родителя")] private bool privateTargetStorage;

    [HideInInspector] public List<T> Stages = new List<T>();

    /// <summary>
    /// Null means the owner's lists are used; OnEnable fills it only with privateTargetStorage.
    /// </summary>
    [NonSerialized] public List<EntityBase> targets = null;

    [NonSerialized] public List<GameObject> uiTargets = null;

    public void UpdateFromObjects()
    {
    }

    public List<EntityBase> Targets
    {
        get
        {
            return this.targets ?? this.Owner.Targets;
        }
    }

    public List<GameObject> UITargets
    {
        get
        {
            return this.uiTargets ?? this.Owner.UITargets;
        }
    }

    public List<Func<bool>> Conditions { get { return Owner.Conditions; } }
    
    /// <summary>
    /// Resets every child as well, down through nested branches.
    /// </summary>
    public override void ResetComplete()
    {
        base.ResetComplete();

        foreach (T stage in this.Stages)
        {
            stage.ResetComplete();
        }
    }

    public Transform GetNode()
    {
        return View.Transform;
    }

    /// <summary>
    /// Runs on every enable. It relinks children because Owner is not serialized, and replaces any
    /// private target lists with empty ones.
    /// </summary>
    protected virtual void OnEnable()
    {
        this.RefreshLinks();
        if (this.privateTargetStorage)
        {
            this.targets = new List<EntityBase>();
            this.uiTargets = new List<GameObject>();
        }
    }

    public abstract event Action<ITutorialStageController> OnStartEvent;
    public abstract event Action<ITutorialStageController> OnStopEvent;
    public abstract void StateChange(TutorialStage _stage);
    public abstract void TryContinue();

    /// <summary>
    /// Recurses so nested controllers relink their own children too.
    /// </summary>
    public void RefreshLinks()
    {
        foreach (T childStage in this.Stages)
        {
            if (childStage != null)
            {
                childStage.Owner = this;
                ITutorialStageController controller = childStage as ITutorialStageController;
                if (controller != null) controller.RefreshLinks();
            }
        }
    }

    /// <summary>
    /// Returns a new list; TutorialStage.Complete searches it when a stage has lost its owner.
    /// </summary>
    public List<ITutorialStage> GetStages()
    {
        var result = new List<ITutorialStage>(this.Stages.Count);
        foreach (TutorialStage stage in this.Stages)
        {
            result.Add(stage);
        }
        return result;
    }
}
