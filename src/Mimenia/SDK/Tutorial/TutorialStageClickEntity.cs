/*
 * Waits until the player selects any of the owner's targets. Begin lifts camera restrictions for
 * those targets and subscribes to each target's ComponentMapObjectData select event. End withdraws
 * the camera permission and removes the same subscriptions. HighPriority chooses OnSelectFirst,
 * which fires on any click, over OnSelectSecond.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    public class TutorialStageClickEntity : TutorialCondition
    {
        [Tooltip("Если установить галочку, то нажатие будет срабатывать при любом клике. Если оставить false, то только при клике, который открывает интерфейс.")]
        public bool HighPriority;

        public const string Name = "Conditions/OnEntityClick";
        public const string Description = "Ждёт нажатия на любую из целей.";

        /// <summary>
        /// Records which data components got a handler, so End unsubscribes exactly those. End
        /// picks the event by HighPriority, so that flag must not change between Begin and End.
        /// </summary>
        private List<ComponentMapObjectData> SubscribedTo;

        protected override void Begin()
        {
            // With no targets there is nothing to click, so the stage finishes at once.
            if (this.Owner.Targets.Count == 0)
            {
                this.Complete();
                return;
            }

            this.SubscribedTo = new List<ComponentMapObjectData>();

            // The permission is keyed by this stage and removed by Disallow(this) in End.
            GameCamera.Allow(this, GameCamera.Restrictions.None, Owner.Targets, null);

            foreach (EntityBase target in this.Owner.Targets)
            {
                ComponentMapObjectData t = target.GetData<ComponentMapObjectData>();
                // Targets without map object data get no handler.
                if (t == null)
                {
                    continue;
                }

                this.SubscribedTo.Add(t);
                if (this.HighPriority)
                {
                    t.OnSelectFirst += this.OnFirstSelect;
                }
                else
                {
                    t.OnSelectSecond += this.OnSelect;
                }
            }
        }

        protected override void End()
        {
            GameCamera.Disallow(this);
            if (this.SubscribedTo != null)
            {
                foreach (ComponentMapObjectData o in this.SubscribedTo)
                {
                    if (this.HighPriority)
                    {
                        o.OnSelectFirst -= this.OnFirstSelect;
                    }
                    else
                    {
                        o.OnSelectSecond -= this.OnSelect;
                    }
                }
            }

            this.SubscribedTo = null;
        }

        private bool OnFirstSelect(bool _b)
        {
            this.Complete();
            // Passes the incoming value back unchanged, so the click goes on as it would have.
            return _b;
        }

        private void OnSelect(bool _b)
        {
            this.Complete();
        }
    }
}
