/*
 * Runs a tutorial component that can start itself when the player profile loads and reports its
 * start and stop to the static Tutorials registry. It also raises global begin and end events
 * carrying SavegameKey. OnEnable and OnDisable attach and detach the load handler on the static
 * Player.OnAfterLoaded event. The AutoStart choice and the registry's play count together decide
 * whether a load starts the tutorial.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    //Tutorial - представляет последовательность действий (этапов) для объяснения игроку его функционала (частей его)
    //NB: Название класса, который является компонентом, должен совпадать с названием скрипта для возможности добавления через инспектор
    [Serializable]
    [ExecuteInEditMode]
    public sealed class Tutorial : TutorialBase
    {
        /// <summary>
        /// Passed as the argument of OnGlobalTutorialBegin and OnGlobalTutorialEnd.
        /// </summary>
        public string SavegameKey = string.Empty;

        /// <summary>
        /// None never starts on load, EveryTime starts on every load of the current player, and
        /// Once starts only while Tutorials.PlayCount for this tutorial is 0.
        /// </summary>
        private enum AutoStartType
        {
            None,
            EveryTime,
            Once,
        }

        [SerializeField]
        [Tooltip("Если true, то будет автоматически запущен при загрузке профиля игрока.")]
        private AutoStartType AutoStart;

        protected override void OnEnable()
        {
            Player.OnAfterLoaded += this.OnLoad;
            base.OnEnable();
        }

        private void OnDisable()
        {
            Player.OnAfterLoaded -= this.OnLoad;
        }

        public static event Action<string> OnGlobalTutorialBegin;
        public static event Action<string> OnGlobalTutorialEnd;

        public override bool IsWeak
        {
            set
            {
                // Acts only on a real change while the registry reports this tutorial as playing.
                // Turning weak lowers the play count by one and turning strong raises it by one;
                // for example, a count of 1 goes to 0 on becoming weak.
                if (this.isWeak != value)
                {
                    if (Tutorials.IsPlaying(this))
                    {
                        if (value)
                        {
                            Tutorials.PlayeCountSet(this, Tutorials.PlayCount(this) - 1);
                        }
                        else
                        {
                            Tutorials.PlayeCountSet(this, Tutorials.PlayCount(this) + 1);
                        }
                    }
                }
                base.IsWeak = value;
            }
        }

        public override bool IsPlaying()
        {
            // Counts as playing if either the base state or the registry says so.
            return base.IsPlaying() || Tutorials.IsPlaying(this);
        }

        protected override void OnBegin()
        {
            // The global event fires before the registry and base class are told.
            Tutorial.OnGlobalTutorialBegin.Execute(this.SavegameKey);
            Tutorials.Begin(this);
            base.OnBegin();
        }

        protected override void OnStop()
        {
            Tutorial.OnGlobalTutorialEnd.Execute(this.SavegameKey);
            Tutorials.Stop(this, true);
            base.OnStop();
        }

        /// <summary>
        /// Loads of any player other than the current one are ignored.
        /// </summary>
        private void OnLoad(Player _player, bool _isFirstLoad)
        {
            if (_player.IsCurrent())
            {
                if ((this.AutoStart == AutoStartType.EveryTime)
                    || (this.AutoStart == AutoStartType.Once && Tutorials.PlayCount(this) == 0))
                {
                    this.Begin();
                }
            }
        }

        public void TryBegin()
        {
            // Reuses the load rule with the current player, so with AutoStart set to None this
            // call starts nothing.
            if (this.IsPlaying()) return; 

            this.OnLoad(Player.Current, false);
        }
    }
}
