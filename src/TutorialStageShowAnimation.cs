/*
 * Tutorial step that closes all open windows, passes the animation window's OK button to
 * GameCamera.Allow, plays the chosen animation and hooks Complete to that window's OnThisClosed
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStageShowAnimation : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/ShowAnimation_LEGACY";
	public const string Description = "Открывает окно с анимацией.";

	[Tooltip("Тип анимации")]
	public TraningAnimationEnum typeAnim;

	protected override void Begin()
	{
		Mimenia.SDK.GUI.GUIManager.Instance.CloseAllWindows( true );
		GameCamera.Allow( this, GameCamera.Restrictions.None, null, UITraningAnim.instance.okButton.gameObject );
		// Skipping is left off, so the OK button stays locked until the clip unlocks it.
		UITraningAnim.instance.PlayAnim( typeAnim );
		UITraningAnim.instance.OnThisClosed += Complete;
	}
}
