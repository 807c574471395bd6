/*
 * Moves the camera frame by frame along a smoothed iTween curve through the path points. An empty
 * path completes at once, and End stops the movement.
 */
using Mimenia.SDK.Tutorial;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves camera along the set path.
/// </summary>
public class TutorialActionCameraPath : TutorialAction
{
    public const string Name = "Camera/Path";

    [SerializeField]
    private PathElement[]
        path = new PathElement[0];

    protected override void Begin()
    {
        if (path.Length == 0)
        {
            Complete();
            return;
        }

        StartCoroutine(PathRoutine());
    }

    protected override void End()
    {
        StopAllCoroutines();
    }

    private IEnumerator PathRoutine()
    {
        float totalTime = 0;
        var tempPath = new Vector3[path.Length];
        for (int i = tempPath.Length - 1; i >= 0; --i)
        {
            tempPath[i] = path[i].Position;
            totalTime += path[i].Time;
        }
        tempPath = iTween.PreparePath(tempPath);

        // Only the sum of the element times matters. Times 1, 2 and 1 give a totalTime of 4, so p
        // grows by deltaTime/4 and the whole curve takes about 4 seconds at an even parameter
        // rate.
        var timestep = 1f / totalTime;
        var p = 0f;
        while (p < 1f)
        {
            GameCamera.instance.ShowInstant(iTween.Interp(tempPath, p));

            p += Time.deltaTime * timestep;

            yield return null;
        }

        Complete();
    }

    [System.Serializable]
    private class PathElement
    {
        [VectorPositioner]
        public Vector3 Position;

        public float Time = 1.0f;
    }
}
