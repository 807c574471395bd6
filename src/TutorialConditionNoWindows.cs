/*
 * Completes the step through GUIManager's call queue, passing the three Ignore flags along with
 * the Complete callback.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialConditionNoWindows : TutorialCondition
{
	public const string Name = "Conditions/NoWindowsOpened";

	public bool IgnoreDrag = true;
	public bool IgnorePopup = true;
	public bool IgnoreRestrictions = true;

	protected override void Begin()
	{
		GUIManager.Instance.CallInQueue(Complete, IgnoreDrag, IgnorePopup, IgnoreRestrictions);
	}
}
