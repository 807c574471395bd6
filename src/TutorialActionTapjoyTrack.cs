/*
 * Instant tutorial stage that sends a Tapjoy event in the "Tutorial" category with the configured
 * EventName and a value of 0, then completes.
 */
using UnityEngine;
using TapjoyUnity;
using Mimenia.SDK.Tutorial;

public class TutorialActionTapjoyTrack : TutorialAction
{
    public const string     Name = "Statistics/TapjoyTrack";

    public string EventName = "TutorialEvent";

    #region Tutorial action

    protected override void Begin()
    {
        Tapjoy.TrackEvent("Tutorial", EventName, 0L);
        Complete();
    }
	
    #endregion
}
