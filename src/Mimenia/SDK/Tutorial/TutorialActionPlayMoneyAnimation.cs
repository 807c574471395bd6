/*
 * Switches the money tree on EntityDaily.Current to the configured grow animation and completes at
 * once.
 */
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    [System.Serializable]
    public class TutorialActionPlayMoneyAnimation : TutorialAction
    {
        public const string Name = "Misc/MoneyTreeAnimation";
        public const string Description = "Переключает анимацию у денежного дерева";

        /// <summary>
        /// Passed unchanged to PlayGrowAnim.
        /// </summary>
        public MoneyTreeState state;

        protected override void Begin()
        {
            EntityDaily.Current.PlayGrowAnim(this.state);
            this.Complete();
        }
    }
}
