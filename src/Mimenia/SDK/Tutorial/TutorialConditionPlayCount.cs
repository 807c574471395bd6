/*
 * Completes a tutorial step based on how many times another tutorial, identified by its save-game
 * key, has been played. The key is the stored identity, and the Target property resolves it to a
 * Tutorial object on demand, caches it and keeps the key in step when assigned. Begin tests the
 * count once; if that fails or the tutorial is running, it listens to Tutorials.OnEnd until End
 * removes the handler. Every test goes through CheckCondition.
 */
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    public class TutorialConditionPlayCount : TutorialCondition
    {
        public const string Name = "Conditions/TutorialPlayCount";

        [SerializeField]
        private string tutorialKey;

        [SerializeField]
        private Tutorial target;

        /// <summary>
        /// The getter searches all loaded Tutorial objects for the first whose SavegameKey equals
        /// tutorialKey, caches it in target and logs an error if none matches; with an empty key it
        /// returns null without searching. Assigning null clears the key to an empty string.
        /// </summary>
        public Tutorial Target
        {
            get
            {
                if (target == null && !string.IsNullOrEmpty(tutorialKey))
                {
                    var _tutorials = Resources.FindObjectsOfTypeAll<Tutorial>();
                    foreach (var tutorial in _tutorials)
                    {
                        if (tutorial.SavegameKey != tutorialKey)
                            continue;

                        target = tutorial;
                        break;
                    }
                    if (target == null)
                        Debug.LogError("Tutorial with key " + tutorialKey + " not found!");
                }

                return target;
            }

            set
            {
                target = value;
                tutorialKey = target != null ? target.SavegameKey : string.Empty;
            }
        }

        public ConditionType Type;
        public short Count;

        /// <summary>
        /// Unity calls this in the editor when values change, so an assigned target rewrites
        /// tutorialKey and the two cannot drift apart.
        /// </summary>
        private void OnValidate()
        {
            if (target != null)
                tutorialKey = Target.SavegameKey;
        }

        /// <summary>
        /// While the tutorial is playing, completion waits for its end even if the count already
        /// matches. Begin reads tutorialKey directly and does not resolve Target.
        /// </summary>
        protected override void Begin()
        {
            if (!Tutorials.IsPlaying(tutorialKey) && CheckCondition(Tutorials.PlayCount(tutorialKey)))
            {
                Complete();
            }
            else
            {
                Tutorials.OnEnd += OnTutorial;
            }
        }

        protected override void End()
        {
            Tutorials.OnEnd -= OnTutorial;
        }

        /// <summary>
        /// For example, with Type MoreThan and Count 2, a play count of 3 passes and 2 fails.
        /// NotPlayed and Played ignore Count, and a value outside the listed cases yields false.
        /// </summary>
        private bool CheckCondition(int _playCount)
        {
            var _value = false;
            switch (Type)
            {
                case ConditionType.NotPlayed:
                    _value = _playCount == 0;
                    break;
                case ConditionType.Played:
                    _value = _playCount > 0;
                    break;
                case ConditionType.ExactValue:
                    _value = _playCount == Count;
                    break;
                case ConditionType.MoreThan:
                    _value = _playCount > Count;
                    break;
                case ConditionType.LessThan:
                    _value = _playCount < Count;
                    break;
            }
            return _value;
        }

        /// <summary>
        /// The int from OnEnd is treated as the play count. Reading Target here runs the lookup and
        /// logs when the key resolves to nothing, and events for other tutorials are filtered out
        /// by key.
        /// </summary>
        private void OnTutorial(Tutorial _tutorial, int _i)
        {
            if (Target == null)
                Debug.LogError("Tutorial not specified or missing! " + tutorialKey);

            if (_tutorial.SavegameKey != tutorialKey)
                return;

            if (CheckCondition(_i))
                Complete();
        }

        public enum ConditionType
        {
            NotPlayed,
            Played,
            ExactValue,
            MoreThan,
            LessThan,
        }
    }
}
