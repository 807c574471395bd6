using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;

using UnityEngine;

/// <summary>
/// Простое действие для Удаления второстепенных зданий, которые могут мешать интерфейсу
/// </summary>
public class TutorialActionDropSecondaryTargets : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Targets/DropSecondary";

    protected override void Begin()
    {
        // The loop stops at index 1, so only the first target is kept. With five targets, indices
        // 4 through 1 are removed.
        for (int i = Owner.Targets.Count - 1; i > 0; i--)
        {
            Owner.Targets.RemoveAt(i);
        }
        // The camera limits depend on the target list, so they are recomputed after it shrinks.
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
