/*
 * Tutorial stage that waits a number of seconds, or one frame when Seconds is zero or less, then
 * completes. With TemporaryRemoveTargets it moves the owner's target lists into private copies for
 * the wait and puts them back in End, recomputing camera restrictions both times.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionWait : TutorialAction
{
    public bool         TemporaryRemoveTargets;
    public const string		Name = "Misc/Wait";

    public float			Seconds	= 1f;

    private List<EntityBase>    targets;
    private List<GameObject>    uiTargets;
    #region Tutorial action

    protected override string Autoname()
    {
        // E.g. Seconds 2.5 gives " for 2.5 seconds", while 0 gives " for update".
        if (Seconds > 0)
        {
            return base.Autoname() + " for " + Seconds + " seconds";
        }

        return base.Autoname() + " for update";
    }
	
    protected override void Begin()
    {
        if (TemporaryRemoveTargets)
        {
            targets     = new List<EntityBase>(Owner.Targets);
            uiTargets   = new List<GameObject>(Owner.UITargets);
            Owner.Targets.Clear();
            Owner.UITargets.Clear();
            GameCamera.UpdateRestrictions();
        }
        StartCoroutine(WaitForTimer());
    }
	
    protected override void End()
    {
        // Stops the pending timer so an ended stage cannot complete later.
        StopAllCoroutines();

        if (TemporaryRemoveTargets)
        {
            // Restored entries are appended, so anything added to the owner during the wait stays
            // ahead of them.
            Owner.Targets.AddRange(targets);
            Owner.UITargets.AddRange(uiTargets);
            targets     = null;
            uiTargets   = null;
            GameCamera.UpdateRestrictions();
        }
    }

    private IEnumerator WaitForTimer()
    {
        if (Seconds > 0)
        {
            yield return new WaitForSeconds(Seconds);
        }
        else
        {
            yield return null;
        }
        Complete();
    }
    #endregion
}
