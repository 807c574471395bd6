/*
 * Makes the arrow bob: each enable replaces the FloatLinearTweener on the first child with a new
 * one. The tween value passes through tweenerCurve and lerps that child's scale, local position
 * and Image colour between the from and to fields. Each finished run starts the opposite
 * direction, so the motion plays back and forth.
 */
using UnityEngine;

public class TutorialArrow : FloatingElement
{
    [SerializeField]
    AnimationCurve tweenerCurve;
    [SerializeField]
    Vector3 fromScale = new Vector3(0.9f, 1.1f, 1f), toScale = new Vector3(1.1f, 0.9f, 1f);
    [SerializeField]
    Vector3 fromPosition = new Vector3(0f, -20f, 0f), toPosition = new Vector3(0f, 20f, 0f);
    [SerializeField]
    Color fromColor, toColor;

    FloatLinearTweener tweener;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Destroy takes effect at the end of the frame, so the old tweener can briefly exist
        // beside the new one.
        if (tweener) Destroy(tweener);
        SetupTweener();

        tweener.PlayForward();
    }

    private void SetupTweener()
    {
        var transformTweenTarget = transform.GetChild(0);
        var graphicTarget = transformTweenTarget.gameObject.GetComponent<UnityEngine.UI.Image>();

        tweener = transformTweenTarget.gameObject.AddComponent<FloatLinearTweener>();
        tweener.Set(0, 0, 1, 3, 3, value =>
        {
            value = tweenerCurve.Evaluate(value);
            transformTweenTarget.localScale = Vector3.Lerp(fromScale, toScale, value);
            transformTweenTarget.localPosition = Vector3.Lerp(fromPosition, toPosition, value);
            graphicTarget.color = Color.Lerp(fromColor, toColor, value);
        }, repeats =>
        {
            if (tweener.direction)
            {
                tweener.PlayReverse();
            }
            else
            {
                tweener.PlayForward();
            }
        });
    }
}
