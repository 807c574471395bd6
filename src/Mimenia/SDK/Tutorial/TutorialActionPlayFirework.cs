/*
 * Opens the FestivalFireworks singleton and completes at once, without waiting for the effect.
 */
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    [System.Serializable]
    public class TutorialActionPlayFirework : TutorialAction
    {
        public const string Name = "Visual/Firework";
        public const string Description = "Запускает фейрверк";

        protected override void Begin()
        {
            FestivalFireworks.Instance.Open();
            this.Complete();
        }
    }
}
