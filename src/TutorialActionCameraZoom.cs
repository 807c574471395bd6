/*
 * Sets the camera to the chosen zoom level, Normal by default, and completes at once.
 */
using Mimenia.SDK.Tutorial;

/// <summary>
/// Sets camera zoom level.
/// </summary>
public class TutorialActionCameraZoom : TutorialAction
{
    #region — Constants —

    public const string Name = "Camera/Zoom";

    #endregion

    #region — Fields —

    public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;

    #endregion

    protected override void Begin()
    {
        GameCamera.instance.Zoom(Zoom);
        Complete();
    }
}
