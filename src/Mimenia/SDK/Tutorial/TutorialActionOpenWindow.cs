/*
 * Asks GUIManager for the window of the configured type and opens it if one is found. The stage
 * completes in the same call either way.
 */
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Tutorial
{
    [System.Serializable]
    public class TutorialActionOpenWindow : TutorialAction
    {
        public const string Name = "Windows/OpenWindow";
        public const string Description = "Открывает окно заданное типа";

        /// <summary>
        /// Restricted to WindowBase types and cast to System.Type when the stage begins.
        /// </summary>
        [TypeSerialisedFilter(typeof(WindowBase), false)]
        public TypeSerialized Type;

        protected override void Begin()
        {
            WindowBase window = GUIManager.Instanse.GetWindow((System.Type)this.Type);
            if (window != null)
            {
                window.Open();
            }
            this.Complete();
        }
    }
}
