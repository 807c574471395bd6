/*
 * Opens the training animation window and keeps the step running until that window closes. Begin
 * closes every other window. It then registers a camera allowance that names the window's OK
 * button, and hooks Complete to the window's close event. End removes both registrations.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionShowAnimation : TutorialAction
{
    public const string Name = "Windows/ShowAnimation";

    public const string Description =
        @"Открывает окно с анимацией.";

    [Tooltip("Тип анимации")]
    public TraningAnimationEnum typeAnim;
    [Tooltip("Если ложь - анимацию нельзя пропустить пока она не просмотрена хотя бы 1 раз")]
    public bool CanSkip;

    protected override void Begin()
    {
        GUIManager.Instance.CloseAllWindows(true);

        // This action instance is the key for the allowance, and End releases it with
        // Disallow(this).
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, UITraningAnim.instance.okButton.gameObject);

        UITraningAnim.instance.PlayAnim(typeAnim, CanSkip);
        // Completion comes only from the window's close event, so the step stays active while the
        // animation plays.
        UITraningAnim.instance.OnThisClosed += Complete;
    }

    protected override void End()
    {
        UITraningAnim.instance.OnThisClosed -= Complete;
        GameCamera.Disallow(this);
    }
}
