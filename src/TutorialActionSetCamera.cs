/*
 * Switches the active game camera to a camera found under the current targets, or back to the main
 * game camera. The step always completes within Begin.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSetCamera : TutorialAction
{
    public const string Name = "Camera/ChangeCamera";

    public enum Mode
    {
        Set,
        Reset
    }

    public Mode SetMode;
    protected override void Begin()
    {
        switch (SetMode)
        {
            case Mode.Set:
                // Entity targets are searched before UI targets, and the first camera found
                // anywhere in a target's children wins. Entities that have no view object are
                // skipped.
                foreach (EntityBase entity in Owner.Targets)
                {
                    if (entity.ViewObject == null)
                    {
                        continue;
                    }

                    Camera camera = entity.ViewObject.GetComponentInChildren<Camera>();
                    if (camera != null)
                    {
                        GameCamera.instance.CameraActive = camera;
                        Complete();
                        return;
                    }
                }

                foreach (GameObject entity in Owner.UITargets)
                {
                    Camera camera = entity.GetComponentInChildren<Camera>();
                    if (camera != null)
                    {
                        GameCamera.instance.CameraActive = camera;
                        Complete();
                        return;
                    }
                }
                // When no target holds a camera, the active camera is left unchanged and the step
                // completes below.
                break;
            case Mode.Reset:
                // Reset restores the game camera's own camera as the active one.
                GameCamera.instance.CameraActive = GameCamera.instance.camera;
                break;
        }

        Complete();
    }
}
