/*
 * Road-editing window: Init binds the confirm and cancel buttons to the given actions, and
 * UpdateText shows a payment. Neither button closes the window itself here.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIRoadEditInterface : WindowBase {
    
    public static UIRoadEditInterface Instance = null;

    public Button CancelButton;
    public Button ConfirmButton;

    public Text PaymentText;

    protected override void Awake() {
        Instance = this;
        base.Awake();
    }

    public void Init(UnityAction onConfirm, UnityAction onCancel) {
		// Replacing listeners keeps repeated Init calls from stacking handlers.
		ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(onConfirm);

		CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(onCancel);
    }

    public override void OnShow() {
        Instance.gameObject.SetActive(true);
    }

    public void UpdateText(int payment) {
        PaymentText.text = payment.ToString();
    }

    public override void ShowShadow() {
        WindowBackground.ShowTransparent(this);
    }
}
