/*
 * Instant tutorial stage that creates or destroys the view objects of all the owner's entity
 * targets according to IsVisible; UI targets are not touched.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Resource;
using Mimenia.SDK.Tutorial;

public class TutorialActonVisibility : TutorialAction
{
    public const string	Name = "Entities/SetVisible";

    public bool IsVisible;

    #region Tutorial action

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            if (IsVisible)
            {
                target.ViewObjectCreate();
            }
            else
            {
                target.ViewObjectDestroy();
            }
        }

        Complete();
    }
	
    #endregion
}
