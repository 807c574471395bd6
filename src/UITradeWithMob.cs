/*
 * Window with cancel and remind-later buttons; Awake attaches their handlers before the base
 * window's Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;

public class UITradeWithMob : WindowBase {

    [SerializeField]
    private Button cancelButton;

    [SerializeField]
    private Button remindLaterButton;

    protected override void Awake() {
        // Awake runs once per component, so these listeners are added once.
        cancelButton.onClick.AddListener(Cancel);
        remindLaterButton.onClick.AddListener(RemindLater);
        base.Awake();
    }

    private void Cancel() {
        
    }

    private void RemindLater() {
        
    }

    private void OnEnabled() {
        
    }

    private void OnDisable() {
        
    }
}
