/*
 * Applies camera and input restrictions owned by this action's Owner. It blocks the Restrictions
 * flags, Everything by default, then allows the Permissions flags together with the target lists
 * when their flags are set, and completes at once.
 */
using Mimenia.SDK.Tutorial;

/// <summary>
/// Set camera restrictions.
/// </summary>
public class TutorialActionCtrl : TutorialAction
{
    #region — Constants —

    public const string Name = "Camera/SetRestrictions";
    public const string Description = "Устанавливает ограничения на управление, привязанные к данному туториалу. Они автоматически отменяются в конце туториала.";

    #endregion

    #region — Fields#

    public GameCamera.Restrictions
        Permissions;

    public GameCamera.Restrictions
    	Restrictions = GameCamera.Restrictions.Everything;
    
    public bool
        AllowTargets = true,
        AllowUITargets = true;

    #endregion

    protected override void Begin()
    {
        GameCamera.Block((UnityEngine.Object)Owner, Restrictions);
        // A cleared flag passes null instead of that target list.
        GameCamera.Allow((UnityEngine.Object)Owner, Permissions, AllowTargets ? Owner.Targets : null, AllowUITargets ? Owner.UITargets : null);

        Complete();
    }
}
