/*
 * Shows a tutorial dialog text either as a speech bubble over an entity on the map or in the
 * tutorial interface window, and decides when the stage completes. Begin resolves the speaker and
 * the final position, falling back from OverHead to TopLeft when the speaker is forced into the
 * UI, when another window is open or when no target is found, and then shows one of the two views.
 * Completion comes from OnNext when the player presses the button, or at once when HideNextButton
 * or DoNotWait is set. Both paths register a GameCamera allowance for this action tied to the
 * shown object, and End withdraws it.
 */
using System;
using Mimenia.SDK.DEBUG;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

namespace Mimenia.SDK.Tutorial
{
	[Serializable]
	public class TutorialStageDialog : TutorialAction
	{
		public const string 	Name		= "Windows/Dialog";
		public const string 	Description	= "Отображает диалоговое окно.";

		public StringLocale		Text				= new StringLocale(string.Empty);
		[Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
        public bool				HideNextButton		= false;
		[Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
        public bool				DoNotWait		= false;
	    [Tooltip("Позиция окна диалога на экране")]
	    public UITutorialInterface.TutorialPosition Position    = UITutorialInterface.TutorialPosition.OverHead;
	    [Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")]
	    public bool CloseOnAnyClick;
	    [Tooltip("Если истина - персонаж всегда будет отображаться в интерфейсе, даже если он есть на карте")]
	    public bool ForceUISpeaker   = false;
		[HideInInspector]
	    public GameObject       SpeakerObject;

		protected override string Autoname()
		{
			// The autoname uses the text's tag when a locale string is assigned, otherwise the
			// base name.
			return _StringLocale.IsAssigned(Text) ? "Dialog: " + Text.Tag : base.Autoname();
		}
        public override int GetCost()
        {
            // A stage the player has to click through costs 1; one that moves on without a click
            // costs 0.
            return HideNextButton || DoNotWait ? 0 : 1;
        }
        protected override void Begin()
		{
		    // With ForceUISpeaker the target stays null, so the text goes to the interface window;
		    // otherwise the speaker is resolved from the owner's first target and SpeakerObject.
		    EntityBase  target  = ForceUISpeaker ? null : BubbleDialog.GetTarget(Owner.Targets.First(), SpeakerObject);
            UITutorialInterface.TutorialPosition    position    = Position;
            // A forced UI speaker cannot be drawn over a head, so OverHead becomes TopLeft; other
            // positions are kept.
            if (ForceUISpeaker && position == UITutorialInterface.TutorialPosition.OverHead)
            {
                position    = UITutorialInterface.TutorialPosition.TopLeft;
            }
		    if (position == UITutorialInterface.TutorialPosition.OverHead)
		    {
		        UITutorialInterface.Hide(true);
                // A bubble is not used while another window is open; the text moves to the TopLeft
                // window instead.
                if (GUIManager.Instance.AnyWindowsOpened(true))
                {
                    position = UITutorialInterface.TutorialPosition.TopLeft;
                }
                else
                {
                    if (target != null)
                    {
                        // When no click is awaited the bubble gets no callback, and completion
                        // happens right below instead.
                        BubbleDialog    dialog  = BubbleDialog.Show(target, Root, Text, CloseOnAnyClick, !HideNextButton, 
                            DoNotWait || HideNextButton ? (Action)null : OnNext);
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null, dialog.gameObject);
                        if (DoNotWait || HideNextButton)
                        {
                            Complete();
                        }
                        // Returning here skips the window path below.
                        return;
                    }
                    else
                    {
                        position    = UITutorialInterface.TutorialPosition.TopLeft;
                    }
                }
		    }
            // Removes any bubble left for this root before the window is shown.
            BubbleDialog.Hide(Root);
            // HideNextButton forces the button off and any other case forces it on; the speaker
            // shown is the resolved target, or SpeakerObject when there is none.
            UITutorialInterface.Show(
                Text,
                DoNotWait || HideNextButton ? (Action)null : OnNext,
                position,
                _forceButton: HideNextButton ? TriLogic.No : TriLogic.Yes,
                mob:(UnityEngine.Object)target ?? SpeakerObject,
                _closeOnAnyClick: CloseOnAnyClick);
            GameCamera.Allow(this, GameCamera.Restrictions.None, null, GUIManager.Instance.GetWindow<UITutorialInterface>().gameObject);
            if (DoNotWait || HideNextButton)
            {
                Complete();
            }
		}

	    private void OnNext()
	    {
            Complete();
	    }

	    protected override void End()
		{
            // Withdraws the camera allowance made in Begin, whichever path made it.
            GameCamera.Disallow(this);
		}
	}
}
