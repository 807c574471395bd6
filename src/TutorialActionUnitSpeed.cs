/*
 * Instant tutorial stage that sets Speed on the Unit component of each entity target's view object
 * and of each UI target, then completes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionUnitSpeed : TutorialAction
{
    public const string Name = "Misc/UnitSetSpeed";

    public float Speed = 1f;

    #region Tutorial action

    protected override void Begin()
    {
        foreach (var entity in Owner.Targets)
        {
            Apply(entity.ViewGameObject);
        }

        foreach (var viewObject in Owner.UITargets)
        {
            Apply(viewObject);
        }

        Complete();
    }
    #endregion

    private void Apply(GameObject _object)
    {
        // Null objects and objects without a Unit are skipped.
        Unit unit = _object != null ? _object.GetComponent<Unit>() : null;

        if (unit == null)
            return;

        unit.Speed = Speed;
    }
}
