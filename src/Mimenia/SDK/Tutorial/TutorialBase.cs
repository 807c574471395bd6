using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// Root of a tutorial or a quest stage: runs its stages in order, one at a time; the stages are
    /// components on the same GameObject and report back through TryContinue or StateChange.
    /// </summary>
    public abstract class TutorialBase : MonoBehaviour, ITutorialStageController
    {
        /// <summary>
        /// Roots that are running now, in the order they began.
        /// </summary>
        public static readonly List<TutorialBase> Active = new List<TutorialBase>();

        public static event Action<TutorialBase> OnGlobalStartEvent;
        public static event Action<TutorialBase> OnGlobalStopEvent;
        public static event Action<TutorialBase, int> OnGlobalContinueEvent;

        public event Action<ITutorialStageController> OnStartEvent;
        public event Action<ITutorialStageController> OnStopEvent;

        [HideInInspector] public List<TutorialStage> Stages = new List<TutorialStage>();

        /// <summary>
        /// A weak root does not block saving.
        /// </summary>
        [SerializeField] protected bool isWeak;

        private int stageIndex = -1;
        private bool playing;

        private readonly List<EntityBase> targets = new List<EntityBase>();
        private readonly List<GameObject> uiTargets = new List<GameObject>();
        private readonly List<Func<bool>> conditions = new List<Func<bool>>();

        public List<EntityBase> Targets { get { return this.targets; } }

        public List<GameObject> UITargets { get { return this.uiTargets; } }

        public List<Func<bool>> Conditions { get { return this.conditions; } }

        public ITutorialStageController Root { get { return this; } }

        public virtual bool IsWeak
        {
            get { return this.isWeak; }
            set { this.isWeak = value; }
        }

        /// <summary>
        /// The running stage, or null when the root is not running.
        /// </summary>
        public TutorialStage currentStage
        {
            get { return this.stageIndex >= 0 && this.stageIndex < this.Stages.Count ? this.Stages[this.stageIndex] : null; }
        }

        public TutorialStage Stage { get { return this.currentStage; } }

        public virtual bool IsPlaying()
        {
            return this.playing;
        }

        /// <summary>
        /// Starts from the first stage; a root that is already running is left alone.
        /// </summary>
        public void Begin()
        {
            if (this.playing) return;

            this.playing = true;
            Active.Add(this);
            this.stageIndex = -1;
            this.targets.Clear();
            this.uiTargets.Clear();
            this.conditions.Clear();
            this.RefreshLinks();
            foreach (TutorialStage stage in this.Stages)
            {
                if (stage != null) stage.ResetComplete();
            }

            this.OnBegin();
            // OnBegin may have stopped it already.
            if (this.playing) this.NextStage();
        }

        /// <summary>
        /// Ends the running stage and the root; a root that is not running is left alone.
        /// </summary>
        public void Stop()
        {
            if (!this.playing) return;

            TutorialStage stage = this.currentStage;
            this.stageIndex = -1;
            if (stage != null && stage.IsPlaying) stage.StageEnd();

            this.playing = false;
            Active.Remove(this);
            GameCamera.Disallow(this);
            GameCamera.Unblock(this);
            this.OnStop();
        }

        protected virtual void OnBegin()
        {
            this.OnStartEvent.Execute(this);
            OnGlobalStartEvent.Execute(this);
        }

        protected virtual void OnStop()
        {
            this.OnStopEvent.Execute(this);
            OnGlobalStopEvent.Execute(this);
        }

        /// <summary>
        /// Stage links are not serialized, so they are rebuilt each time the component is enabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            this.RefreshLinks();
        }

        /// <summary>
        /// A destroyed root is no longer running.
        /// </summary>
        protected virtual void OnDestroy()
        {
            this.playing = false;
            Active.Remove(this);
        }

        /// <summary>
        /// Ends the current stage and starts the next one; after the last one the root stops.
        /// </summary>
        public void TryContinue()
        {
            if (!this.playing) return;

            TutorialStage stage = this.currentStage;
            if (stage != null) stage.StageEnd();
            this.NextStage();
        }

        /// <summary>
        /// Jumps to the given stage (null stops the root); the stages after it run again even if
        /// they were finished before.
        /// </summary>
        public void StateChange(TutorialStage _stage)
        {
            if (!this.playing) return;

            TutorialStage stage = this.currentStage;
            if (stage != null) stage.StageEnd();

            int index = _stage != null ? this.Stages.IndexOf(_stage) : -1;
            if (index < 0)
            {
                this.stageIndex = -1;
                this.Stop();
                return;
            }
            for (int i = index; i < this.Stages.Count; i++)
            {
                if (this.Stages[i] != null) this.Stages[i].ResetComplete();
            }
            this.stageIndex = index - 1;
            this.NextStage();
        }

        private void NextStage()
        {
            this.stageIndex++;
            // Missing and already finished stages are skipped.
            while (this.stageIndex < this.Stages.Count
                   && (this.Stages[this.stageIndex] == null || this.Stages[this.stageIndex].IsComplete))
            {
                this.stageIndex++;
            }

            if (this.stageIndex >= this.Stages.Count)
            {
                this.stageIndex = -1;
                this.Stop();
                return;
            }

            OnGlobalContinueEvent.Execute(this, this.stageIndex);
            this.Stages[this.stageIndex].StageBegin();
        }

        public void RefreshLinks()
        {
            foreach (TutorialStage stage in this.Stages)
            {
                if (stage != null)
                {
                    stage.Owner = this;
                    ITutorialStageController controller = stage as ITutorialStageController;
                    if (controller != null) controller.RefreshLinks();
                }
            }
        }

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
}
