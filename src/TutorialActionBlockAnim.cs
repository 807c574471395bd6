/*
 * Turns the animation components on the owner's entity views and UI targets on or off according to
 * IsEnabled, then completes at once.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Blocks animation of animator components on target entities and ui.
/// </summary>
public class TutorialActionBlockAnim : TutorialAction
{
    #region — Constants —

    public const string Name = "Visual/AllowAnim";

    #endregion

    #region — Fields —

    public bool
        IsEnabled = true;

    #endregion

    protected override string Autoname()
    {
        return "AllowAnim: " + IsEnabled;
    }

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
            PlayOn(target.ViewGameObject);

        foreach (var ui in Owner.UITargets)
            PlayOn(ui);

        Complete();
    }

    private void PlayOn(GameObject _target)
    {
        if (!_target)
            return;

        // An Animator anywhere in the children takes precedence. The Spine SkeletonAnimation is
        // toggled only when no Animator is found, and an object with neither just logs a warning.
        var mecAnim = _target.GetComponentInChildren<Animator>();
        if (mecAnim)
        {
            mecAnim.enabled = IsEnabled;
            return;
        }

        var spineAnim = _target.GetComponentInChildren<SkeletonAnimation>();
        if (spineAnim)
        {
            spineAnim.enabled = IsEnabled;
            return;
        }

        Debug.LogWarning($"Object {_target.name} does not have MechAnim/Spine animator components!");
    }
}
