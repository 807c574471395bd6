using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// The node that shows a stage in the tutorial's graph.
    /// </summary>
    public class TutorialStageView
    {
        public Transform Transform;
    }
}
