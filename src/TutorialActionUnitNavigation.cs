/*
 * Instant tutorial stage that switches navigator-based movement on or off for the owner's targets.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionUnitNavigation : TutorialAction
{
    public const string Name = "Misc/UnitNavigationMode";

    public bool UseNavigator = true;

    #region Tutorial action

    protected override void Begin()
    {
        foreach (var entity in Owner.Targets)
        {
            // Entities without a view object are skipped.
            if (entity.ViewObject == null)
                continue;

            TownUnit unit = entity.ViewObject.GetComponent<TownUnit>();

            if (unit != null)
            {
                unit.MoveAroundWithNavigator = UseNavigator;
            }
        }
        
        // UI targets are handled the same way; objects without a TownUnit are ignored, and the
        // stage completes once both lists are walked.
        foreach (var viewObject in Owner.UITargets)
        {
            var unit = viewObject.GetComponent<TownUnit>();
            if (unit != null)
            {
                unit.MoveAroundWithNavigator = UseNavigator;
            }
        }

        Complete();
    }
	
    #endregion
}
