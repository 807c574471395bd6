/*
 * Opens a dialog window with a title, body text, an optional portrait and a pooled row of buttons
 * built from ButtonInfo entries. The Show methods open the window at once, and the ShowQueued
 * methods open it through the manager's queue; both then fill it through Init. Each button first
 * clears onClose, then runs its own action and closes the window. Actions flagged CallOnClose are
 * also added to onClose, which OnHide runs and clears, so they fire when the window closes without
 * a button press.
 */
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = System.Random;

public class UIDialog : WindowBase
{
    public Text TitleText;
    public Text DialogText;
    public GroupLayoutPool Buttons;
    public Image NPCPortrait;

    /// <summary>
    /// One button's label, click action, sprite style, and whether its action also runs when the
    /// dialog is closed some other way.
    /// </summary>
    public struct ButtonInfo
    {
        public string Text;
        public UnityAction OnPressed;
        public ButtonType Type;
        public bool CallOnClose;

        public ButtonInfo(string _text, UnityAction _onPressed = null, ButtonType _type = ButtonType.Default, bool _callOnClose = false)
        {
            Text = _text;
            OnPressed = _onPressed;
            Type = _type;
            CallOnClose = _callOnClose;
        }
    }

    public enum ButtonType
    {
        Default,
        Blue,
        Red
    }

    [HideInInspector]
    public Sprite[] ButtonSprites;

    private Action onClose;



    private void Init(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        // Passes the portrait's current sprite, so it stays unchanged.
        Init(_title, _dialog, NPCPortrait != null ? NPCPortrait.sprite : null, _buttons);
    }

    private void Init(string _title, string _dialog, Sprite _npcPortrait, params ButtonInfo[] _buttons)
    {
        TitleText.text = _title;
        DialogText.text = _dialog;
        if (Language.ReverseWrap) DialogText.ReWrap();
        if (NPCPortrait != null)
        {
            NPCPortrait.sprite = _npcPortrait;
        }

        Buttons.Clear();
        for (int i = 0; i < _buttons.Length; i++)
        {
            var ui = Buttons.getElement(i, true, true).GetComponent<UIDialogButton>();
            var info = _buttons[i];
            // info is declared inside the loop, so each closure captures its own button's entry
            // rather than the last one.
            if (info.CallOnClose && info.OnPressed != null) onClose += () => info.OnPressed();
            ui.Button.onClick.RemoveAllListeners();
            // Clearing onClose first keeps a pressed button from also firing the CallOnClose
            // actions when the window hides.
            ui.Button.onClick.AddListener(() => onClose = null);
            if (info.OnPressed != null) ui.Button.onClick.AddListener(info.OnPressed);
            ui.Button.onClick.AddListener(() => Close());
            // The enum's numeric value indexes ButtonSprites: Default 0, Blue 1, Red 2.
            ui.Image.sprite = ButtonSprites[(byte)info.Type];
            ui.Text.text = info.Text;
        }
    }

    public override void OnHide()
    {
        onClose.Execute();
        onClose = null;
    }

    public static void Show(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        GUIManager.Instanse.OpenWindow<UIDialog>().Init(_title, _dialog, _buttons);
    }

    public static void Show(string _title, string _dialog, Sprite _npcPortrait, params ButtonInfo[] _buttons)
    {
        GUIManager.Instanse.OpenWindow<UIDialog>().Init(_title, _dialog, _npcPortrait, _buttons);
    }

    public static void ShowQueued(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        GUIManager.Instanse.OpenWindowQueued<UIDialog>(false, false, false).Init(_title, _dialog, _buttons);
    }

    public static void ShowQueued(string _title, string _dialog, Sprite _npcPortrait, params ButtonInfo[] _buttons)
    {
        GUIManager.Instanse.OpenWindowQueued<UIDialog>(false, false, false).Init(_title, _dialog, _npcPortrait, _buttons);
    }
}
