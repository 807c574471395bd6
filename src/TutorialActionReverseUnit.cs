using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Заставляет юнит смотреть в правую или левую сторону
/// </summary>
public class TutorialActionReverseUnit : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Visual/FaceDirection";
    /// <summary>
    /// Будет ли он смотреть справо, или слева. В целом вопрос дизайна. 
    /// </summary>
    public bool IsReversed = true;

    protected override void Begin()
    {
        foreach (var entity in Owner.Targets)
        {
            var ap = entity.GetViewComponent<UnitAppearance>();
            if (ap != null)
            {
                // Entity views and UI objects both get the same facing flag.
                ap.Reverted = IsReversed;
            }
        }
        foreach (var go in Owner.UITargets)
        {
            var ap = go.GetComponent<UnitAppearance>();
            if (ap != null)
            {
                ap.Reverted = IsReversed;
            }
        }
        Complete();
    }
}
