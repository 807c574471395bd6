/*
 * Tutorial stage with empty Begin and End, so it never calls Complete itself.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPause : TutorialAction
{
    #region Tutorial action

    protected override void Begin()
    {
    }

    protected override void End()
    {
    }
    #endregion
}
