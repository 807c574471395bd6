/*
 * Points the camera at the owner's targets and applies the Zoom level. Entity targets take
 * priority: without Follow the camera is shown at an averaged point, and with Follow it tracks
 * their view transforms. Otherwise, a first UI target that is a world object rather than a
 * RectTransform is shown or followed. With neither, nothing moves, and every branch completes at
 * once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Moves camera towards first targeted object.
/// </summary>
public class TutorialActionCameraMove : TutorialAction
{
    #region — Constants —
    public const string Name = "Camera/Move";
    public const string Description = "Двигает камеру к цели.";
    #endregion

    #region — Fields —
    public bool
        Follow,
        ShowAll;
    public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;
    #endregion

    protected override void Begin()
    {
        if (Owner.Targets.Count > 0)
        {
            if (!Follow)
            {
                var point = Vector3.zero;

                // ShowAll averages over every target, otherwise only the first; each point is the
                // view position plus the map object's center offset when one exists. Two plain
                // targets at (0, 0, 0) and (4, 0, 2) give (2, 0, 1).
                var counter = ShowAll
                    ? Owner.Targets.Count
                    : 1;

                for (var i = 0; i < counter; ++i)
                {
                    var entity = Owner.Targets[i];

                    var data = entity.GetData<ComponentMapObjectData>();
                    var obj = data?.mapObject;

                    point += entity.ViewObjectWorldPosition + (obj != null ? GameCamera.instance.GetCenterOffset(obj) : Vector3.zero);
                }

                point /= counter;

                GameCamera.instance.Show(point);
            }
            else
            {
                // Follow ignores ShowAll and always tracks every target.
                if (Owner.Targets.Count == 1)
                {
                    GameCamera.instance.Follow(Owner.Targets[0].ViewObjectTransform);
                }
                else
                {
                    var transforms = new Transform[Owner.Targets.Count];
                    for (int i = Owner.Targets.Count - 1; i >= 0; --i)
                    {
                        transforms[i] = Owner.Targets[i].ViewObjectTransform;
                    }
                    GameCamera.instance.Follow(transforms);
                }
            }
            GameCamera.instance.Zoom(Zoom);
            Complete();
        }
        else if (Owner.UITargets.Count > 0 && !(Owner.UITargets[0].transform is RectTransform))
        {
            if (!Follow)
            {
                GameCamera.instance.Show(Owner.UITargets[0].transform.position);
            }
            else
            {
                GameCamera.instance.Follow(Owner.UITargets[0].transform);
            }
            GameCamera.instance.Zoom(Zoom);
            Complete();
        }
        else
        {
            Complete();
        }
    }
}
