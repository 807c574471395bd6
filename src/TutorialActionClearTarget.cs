/*
 * Empties the owner's entity and UI target lists as the flags select, then asks GameCamera to
 * update its restrictions, since camera permissions can be granted per target list, and completes.
 */
using Mimenia.SDK.Tutorial;

/// <summary>
/// Clears targets list.
/// </summary>
public class TutorialActionClearTarget : TutorialAction
{
    #region — Constants —
    public const string Name = "Targets/Clear";
    public const string Description = "Сбрасывает список целей.";
    #endregion

    #region — Fields —
    public bool
        ClearEntities = true,
        ClearUIs = true;
    #endregion

    protected override void Begin()
    {
        if (ClearEntities)
        {
            Owner.Targets.Clear();
        }
        if (ClearUIs)
        {
            Owner.UITargets.Clear();
        }
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
