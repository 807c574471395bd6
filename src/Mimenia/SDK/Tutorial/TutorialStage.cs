/*
 * Base component for every tutorial step. A controller (Owner) starts it with StageBegin, and the
 * stage works in Begin or StageUpdate. It finishes through Complete or CompleteDelayed, which ask
 * the owner to TryContinue, and the owner then calls StageEnd. Targets and UI targets are read
 * through the owner chain. The display name is customName or the last segment of the type's static
 * Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;
using UnityEngine.Events;

namespace Mimenia.SDK.Tutorial
{
    public interface ITutorialStage
    {
    }

    public abstract class TutorialStage : MonoBehaviour, ITutorialStage
    {
        /// <summary>
        /// Not serialized, so controllers set it again through AddStage or RefreshLinks. Complete
        /// also has a fallback search for it.
        /// </summary>
        [NonSerialized] public ITutorialStageController Owner;

        [NonSerialized] public TutorialStageView View;

        public const string Name = "";

        public const string Description = "";

        public ITutorialStageController Root
        {
            get
            {
                // Follows the owner chain up; a stage without an owner has no root.
                return this.Owner != null ? this.Owner.Root : null;
            }
        }

        public static event Action<TutorialStage> OnStageBegin;

        protected virtual List<EntityBase> Targets
        {
            get
            {
                return this.Owner.Targets;
            }
        }

        protected virtual List<GameObject> UITargets
        {
            get
            {
                return this.Owner.UITargets;
            }
        }

        /// <summary>
        /// Returns the first target of type T in list order, or null if none matches.
        /// </summary>
        protected T GetTarget<T>() where T : EntityBase
        {
            foreach (EntityBase target in this.Targets)
            {
                T t = target as T;
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        public bool IsComplete { get; protected set; }

        public bool IsPlaying { get; protected set; }

        public virtual void ResetComplete()
        {
            this.IsComplete = false;
        }

        protected void Complete()
        {
            // Repeated calls do nothing once the stage is complete.
            if (this.IsComplete)
            {
                return;
            }
            this.IsComplete = true;
            // Without an owner, it searches controllers on the same GameObject for one whose stage
            // list contains this stage.
            if (this.Owner == null)
            {
                Debug.LogError("Owner is not assigned: " + this.name);
                ITutorialStageController[] controllers = GetComponents<ITutorialStageController>();
                foreach (ITutorialStageController controller in controllers)
                {
                    if (controller.GetStages().Contains(this))
                    {
                        this.Owner = controller;
                        break;
                    }
                }

                if (this.Owner == null)
                {
                    Debug.LogError("Owner not found in components!");
                    return;
                }
            }
            // Continues only when this is the owner's current stage or the owner has none.
            // TutorialParallel reports no current stage, so each finishing substage reaches its
            // TryContinue.
            if (this.Owner.currentStage == this || this.Owner.currentStage == null)
            {
                this.Owner.TryContinue();
            }
        }

        protected void CompleteDelayed(float _time = 0f)
        {
            // Skips an already complete stage and an inactive player object, since Unity cannot
            // start a coroutine on an inactive behaviour.
            if (this.IsComplete || !Player.Current.isActiveAndEnabled) return;

            Player.Current.StartCoroutine(this.completeDelayed(_time));
        }
        
        private IEnumerator completeDelayed(float _time = 0f)
        {
            // Marked complete before the wait, so Complete calls during the delay are ignored.
            // Unlike Complete, it then calls Owner.TryContinue without checking which stage is
            // current.
            this.IsComplete = true;
            // A negative time yields null, which still waits one frame.
            yield return _time >= 0f ? new WaitForSeconds(_time) : null;//Ждём необходимое время, если укажем -1 - то сразу перейдём к следующему этапку
            this.Owner.TryContinue();
        }

        protected void EnableUpdate()
        {
            // StageEnd removes this subscription.
            Tutorials.OnUpdate += this.StageUpdate;
        }

        public void StageBegin()
        {
            // Clears completion before Begin runs, so Begin may complete the stage synchronously.
            this.IsPlaying = true;
            this.IsComplete = false;
            TutorialStage.OnStageBegin.Execute(this);
            this.Begin();
        }

        public void StageEnd()
        {
            this.IsPlaying = false;
            // A stage cut short by its owner also ends up marked complete.
            this.IsComplete = true;
            Tutorials.OnUpdate -= this.StageUpdate;
            this.End();
        }

        protected virtual void Reset()
        {
            // Unity calls Reset when the component is added, so new stages stay out of the
            // hierarchy and inspector.
            this.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        protected virtual void Begin()
        {
        }

        protected virtual void StageUpdate()
        {
        }

        protected virtual void End()
        {
        }

        public void Destroy()
        {
            // Passes true so the component can also be removed from assets.
            DestroyImmediate(this, true);
        }

        [HideInInspector] public string customName;

        protected virtual string Autoname()
        {
            // Reads the most derived static Name: "Conditions/OnEntityClick" yields
            // "OnEntityClick", and the base empty Name yields an empty string.
            string fullName = this.GetType().GetStaticFieldValue<string>("Name",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            var names = fullName.Split('/');
            return names[names.Length - 1];
        }
        /// <summary>
        /// Hides UnityEngine.Object.name, so only references typed as a stage see this version.
        /// </summary>
        public new string name
        {
            get
            {
                return string.IsNullOrEmpty(this.customName) ? this.Autoname() : this.customName;
            }
            set
            {
                this.customName = value;
            }
        }
        public abstract int GetCost();
    }
}
