/*
 * Stores confirm and cancel callbacks through Set and runs each with Execute when Confirm or
 * Cancel is called.
 */
using UnityEngine;

public class ConfirmBubble : Bubble {
	[SerializeField]
	BubbleButton confirmButton;

	[SerializeField]
	BubbleButton cancelButton;
	
	System.Action onConfirm;
	System.Action onCancel;
	
	public void Set(System.Action onConfirm, System.Action onCancel) {
		this.onConfirm = onConfirm;
		this.onCancel = onCancel;
	}

	public void Confirm() { onConfirm.Execute(); }
	public void Cancel() { onCancel.Execute(); }
}
