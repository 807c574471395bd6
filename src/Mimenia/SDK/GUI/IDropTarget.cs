using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Where dropped resources fly to, and the animator trigger played when they arrive.
    /// </summary>
    public interface IDropTarget
    {
        GameObject GetTarget();
        Animator GetAnimator();
        string GetAnimatorDropTriggerName();
    }
}
