/*
 * Confirmation window: Init sets a localized question, and either button closes the window and
 * then runs its confirm or cancel action. Awake registers the static Instance, which OnShow and
 * OnHide toggle.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIConfirmAction : WindowBase {
    
    public static UIConfirmAction Instance = null;

    public Button CancelButton;
    public Button ConfirmButton;
    public Text Question;
	
	protected override void Awake() {
        Instance = this;
        base.Awake();
    }
	
    public void Init(UnityAction onConfirm, UnityAction onCancel = null,
        string questionTag = "") {
        Question.text = Language.Get(questionTag);
		// Listeners are replaced so an earlier question's actions can't fire again.
		ConfirmButton.onClick.RemoveAllListeners();
		ConfirmButton.onClick.AddListener(Close);
        ConfirmButton.onClick.AddListener(onConfirm);

		CancelButton.onClick.RemoveAllListeners();
		CancelButton.onClick.AddListener(Close);
        CancelButton.onClick.AddListener(onCancel);
    }

    public override void OnShow() {
        Instance.gameObject.SetActive(true);
    }

    public override void OnHide() {
        Instance.gameObject.SetActive(false);
    }

    public override void ShowShadow() {
        WindowBackground.ShowTransparent(this);
    }
}
