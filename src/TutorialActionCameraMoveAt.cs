/*
 * Stops camera following, then slides the camera from its current position to
 * CameraTransformPosition over about Duration seconds; End stops the slide.
 */
using Mimenia.SDK.Tutorial;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves camera towards abstract position.
/// </summary>
public class TutorialActionCameraMoveAt : TutorialAction
{
    #region Constants

    public const string Name = "Camera/MoveAt";

    #endregion

    #region — Fields —

    public Vector3 CameraTransformPosition;
    public float
        Duration;

    #endregion

    protected override void Begin()
    {
        GameCamera.instance.StopFollow();

        StartCoroutine(Mover());
    }

    protected override void End()
    {
        StopAllCoroutines();
    }

    private IEnumerator Mover()
    {
        var trans = GameCamera.instance.transform;
        var startPos = trans.position;
        var progress = 0f;

        // progress is capped at 1. The loop ends once the camera is within 0.5 units of the goal
        // (squared distance 0.25), and after one more frame the camera is snapped exactly onto it.
        do
        {
            progress = Mathf.Min(progress + Time.deltaTime / Duration, 1f);

            GameCamera.instance.MoveTo(Vector3.Lerp(startPos, CameraTransformPosition, progress));

            yield return null;
        }
        while ((trans.position - CameraTransformPosition).sqrMagnitude > 0.25f);

        yield return null;

        GameCamera.instance.MoveTo(CameraTransformPosition);

        Complete();
    }
}
