/*
 * Shows tutorial pointers for the owner's targets through FloatingGUI, all keyed by the stage
 * root. Begin first hides whatever the root already shows. Then, by mode, it draws either a static
 * arrow on the first non-null target or a hand gesture built from HandBegin and HandAppend calls,
 * and completes at once. Set configures mode, side offset and rotation in one chained call.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Adds arrow that points to first object within targets.
/// </summary>
public class TutorialActionArrow : TutorialAction
{
    #region — Constants —

    public const string Name = "Misc/Arrow";
    /// <summary>
    /// FirstEntity and FirstUI draw an arrow. UI2Entity and Entity2UI start a hand on the first
    /// item of one list and move it over every item of the other. UIs and Entities only append hand
    /// steps. SwapClear traces a zig-zag over the first entity. Hide has no case, so it only
    /// clears.
    /// </summary>
    public enum Mode : byte
    {
        FirstEntity,
        FirstUI,
        UI2Entity,
        Entity2UI,

        Hide,
        UIs,
        Entities,

        SwapClear
    }

    #endregion

    #region — Fields —

    public Mode ArrowMode;
    /// <summary>
    /// Arrow offset in the arrow modes, and the per-axis scale of the SwapClear zig-zag; left at
    /// zero, every SwapClear point lands on the target itself.
    /// </summary>
    public Vector3 Side = Vector3.zero;
    public float ArrowRotation;

    #endregion

    protected override void Begin()
    {
        // в любом случае прячем
        FloatingGUI.Hide(Root);

        switch (ArrowMode)
        {
            case Mode.FirstEntity:
                {
                    // The break after the first drawn arrow keeps a single arrow, while null
                    // entries are skipped rather than ending the search.
                    foreach (var target in Owner.Targets)
                    {
                        if (target == null) continue;
                        FloatingGUI.ArrowShow(Root, target, Side, ArrowRotation);
                        break;
                    }
                }
                break;

            case Mode.FirstUI:
                {
                    foreach (var ui in Owner.UITargets)
                    {
                        if (ui == null) continue;
                        FloatingGUI.ArrowShow(Root, ui.transform, Side, ArrowRotation);
                        break;
                    }
                }
                break;

            case Mode.UI2Entity:
                {
                    foreach (var ui in Owner.UITargets)
                    {
                        if (ui == null) continue;
                        FloatingGUI.HandBegin(Root, ui.transform);
                        break;
                    }
                    foreach (var target in Owner.Targets)
                    {
                        // Entity steps get a half-unit lift and a circular ease, whereas the UI
                        // steps in Entity2UI get no offset or easing.
                        if (target != null) FloatingGUI.HandAppend(Root, target, Easing.easeInOutCirc, Vector3.up * 0.5f);
                    }
                }
                break;

            case Mode.Entity2UI:
                {
                    foreach (var target in Owner.Targets)
                    {
                        if (target == null) continue;
                        FloatingGUI.HandBegin(Root, target.ViewObjectTransform);
                        break;
                    }
                    foreach (var ui in Owner.UITargets)
                    {
                        if (ui != null) FloatingGUI.HandAppend(Root, ui.transform, null, default(Vector3));
                    }
                }
                break;

            case Mode.Entities:
                {
                    foreach (var entity in Owner.Targets)
                    {
                        if (entity != null) FloatingGUI.HandAppend(Root, entity, Easing.easeInOutCirc, Vector3.up * 0.5f);
                    }
                }
                break;

            case Mode.UIs:
                {
                    foreach (var ui in Owner.UITargets)
                    {
                        if (ui != null) FloatingGUI.HandAppend(Root, ui.transform, Easing.easeInOutBack, default(Vector3));
                    }
                }
                break;

            case Mode.SwapClear:
                {
                    foreach (var ui in Owner.UITargets)
                    {
                        if (ui == null) continue;
                        FloatingGUI.HandBegin(Root, ui.transform);
                        break;
                    }
                    var target = Owner.Targets.First();
                    if (target != null)
                    {
                        // a takes 0, π, 2π, 3π, 4π, giving five steps. x and z swap between (0.71,
                        // -0.71) and (-0.71, 0.71), while cos(a/5) lowers the height 1, 0.81,
                        // 0.31, -0.31, -0.81, each scaled by Side.
                        for (float a = 0; a < Mathf.PI * 5.0f; a += Mathf.PI)
                        {
                            FloatingGUI.HandAppend(Root, target, Easing.easeInOutCirc, Vector3.Scale(new Vector3(Mathf.Cos(-Mathf.PI * 0.25f + a), Mathf.Cos(a / 5f), Mathf.Sin(-Mathf.PI * 0.25f + a)), Side));
                        }
                    }
                }
                break;
        }

        Complete();
    }

    public TutorialActionArrow Set(Mode _arrowMode = Mode.FirstEntity, Vector3 _side = default(Vector3), float _rotation = 0)
    {
        ArrowMode = _arrowMode;
        Side = _side;
        ArrowRotation = _rotation;
        return this;
    }
}
