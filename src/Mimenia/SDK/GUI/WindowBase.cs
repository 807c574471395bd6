using System;
using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A window of the GUI: an inactive child of GUIManager that Open shows and Close hides again.
    /// Open asks CanOpen, closes the other windows unless NoCloseallOnOpen, plays the show state,
    /// puts the backdrop behind it unless HideDarkBack, raises GUIManager's opened event, runs
    /// OnShow and then raises OnThisOpened.
    /// Close may be refused by TryClose (unless forced); it runs OnHide and plays the hide state
    /// and, once that has run (AnimationTime, or at once without an animator), AnimatorFinish turns
    /// the window off and raises the closed events.
    /// </summary>
    public class WindowBase : GUIElement<WindowBase>
    {
        [Flags]
        public enum WindowSettings
        {
            None = 0,
            /// <summary>Only closed by its own buttons or by force, not by CloseAllWindows(false)
            /// or when another window opens.</summary>
            ManualCloseOnly = 1,
            /// <summary>Opening it leaves the other windows open.</summary>
            NoCloseallOnOpen = 2,
            /// <summary>No backdrop is put behind it.</summary>
            HideDarkBack = 4,
            /// <summary>The main interface is hidden while it is open.</summary>
            HideMainUILayer = 8,
            /// <summary>Opened over another window, as its helper.</summary>
            SecondaryWindow = 16,
            Secondary = SecondaryWindow,
            /// <summary>The backdrop behind it is see-through (it still catches taps).</summary>
            TransparentBack = 32,
        }

        /// <summary>
        /// A small window shown over the others: it closes none of them and has no backdrop.
        /// </summary>
        public const WindowSettings WindowSettingPopup = WindowSettings.NoCloseallOnOpen | WindowSettings.HideDarkBack;

        /// <summary>
        /// Settings a window reads for its layout.
        /// </summary>
        public static class SettingsGUI
        {
            /// <summary>The window is opened over another one, so its panel moves up out of the
            /// way.</summary>
            public const WindowSettings MoveUp = WindowSettings.SecondaryWindow;
        }

        /// <summary>
        /// Animator state played when the window shows.
        /// </summary>
        public const string SHOW_TRIGGER = "Show";
        const string HIDE_TRIGGER = "Hide";

        [SerializeField]
        private WindowSettings settings;

        [SerializeField]
        private float animationTime = 0.5f;

        [SerializeField]
        protected Animator animator;

        /// <summary>
        /// True from Close until the window has turned off.
        /// </summary>
        [NonSerialized]
        public bool isClosing;

        /// <summary>
        /// Set by windows while they fill their content.
        /// </summary>
        [NonSerialized]
        public bool isLoading;

        /// <summary>
        /// Counts the closes, so a wait for the hide state that a later Open interrupted does
        /// nothing.
        /// </summary>
        private int closeCount;

        public event Action OnThisOpened;
        public event Action OnThisClosed;

        /// <summary>
        /// Asked before the window opens; any handler returning false keeps it closed.
        /// </summary>
        public event Func<WindowBase, bool> CanOpen;

        public WindowSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Seconds the show and hide states take.
        /// </summary>
        public float AnimationTime
        {
            get { return animationTime; }
        }

        /// <summary>
        /// Shown and not closing.
        /// </summary>
        public bool IsOpened
        {
            get { return gameObject.activeSelf && !isClosing; }
        }

        /// <summary>
        /// The window of type T among GUIManager's windows, to be opened by the caller.
        /// </summary>
        public static T Open<T>() where T : WindowBase
        {
            return GUIManager.Instance.GetWindow<T>();
        }

        public static T GetElement<T>() where T : WindowBase
        {
            return GUIManager.Instance.GetWindow<T>();
        }

        /// <summary>
        /// Turns the window on and off once, so its Awake runs while it stays closed; an open
        /// window stays as it is.
        /// </summary>
        public override void Init()
        {
            if (gameObject.activeSelf)
                return;
            gameObject.SetActive(true);
            gameObject.SetActive(false);
        }

        protected virtual void Awake()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
        }

        private Animator Anim
        {
            get
            {
                if (animator == null)
                    animator = GetComponent<Animator>();
                return animator;
            }
        }

        public virtual void Open()
        {
            if (!AskCanOpen())
                return;

            if (!Settings.IsNoCloseallOnOpen())
                CloseOthers();

            // A window still closing has not left Opened, so opening it again announces nothing.
            bool wasOpened = Opened.Contains(this);
            // A close still running is given up: the window stays on (its OnHide ran as the close
            // began, so the OnShow below follows one).
            isClosing = false;
            closeCount++;

            gameObject.SetActive(true);
            BeforeShow();
            if (!Settings.IsHideDarkBack())
                ShowShadow();
            if (Settings.IsHideMainUI())
                UIEventManager.SetUIHidden(true);

            MarkOpened();
            if (!wasOpened)
                GUIManager.RaiseWindowOpened(this);
            OnShow();
            // After OnShow, which may subscribe to it.
            if (!wasOpened && OnThisOpened != null)
                OnThisOpened();
        }

        /// <summary>
        /// Windows opened for an entity take it here; by default the window just opens.
        /// </summary>
        public virtual void Open(EntityBase _entity)
        {
            Open();
        }

        public virtual void Close()
        {
            CloseWindow(false);
        }

        /// <summary>
        /// With force, TryClose is not asked.
        /// </summary>
        public void Close(bool force)
        {
            CloseWindow(force);
        }

        /// <summary>
        /// Closes without waiting for the hide state and without asking TryClose.
        /// </summary>
        public void CloseNow()
        {
            if (IsOpened)
                CloseWindow(true);
            AnimatorFinish();
        }

        private void CloseWindow(bool _force)
        {
            if (!IsOpened)
                return;
            if (!_force && !TryClose())
                return;

            BeforeClose();
            isClosing = true;
            int count = ++closeCount;

            ReleaseBackdrop();
            if (Settings.IsHideMainUI() && FindOpened(w => w.Settings.IsHideMainUI()) == null)
                UIEventManager.SetUIHidden(false);
            OnHide();

            // No clip runs here: the hide state is taken to end after AnimationTime.
            if (Anim != null && AnimationTime > 0f && gameObject.activeInHierarchy)
            {
                MonoBehaviour runner = GUIManager.Instance != null && GUIManager.Instance.isActiveAndEnabled ? (MonoBehaviour)GUIManager.Instance : this;
                runner.StartCoroutine(FinishAfterHide(count));
            }
            else
            {
                AnimatorFinish();
            }
        }

        private IEnumerator FinishAfterHide(int _count)
        {
            yield return new WaitForSeconds(AnimationTime);
            if (isClosing && closeCount == _count)
                AnimatorFinish();
        }

        /// <summary>
        /// The end of the hide state: the window turns off and the closed events are raised.
        /// </summary>
        public virtual void AnimatorFinish()
        {
            if (!isClosing)
                return;
            isClosing = false;
            gameObject.SetActive(false);
            MarkClosed();
            if (OnThisClosed != null)
                OnThisClosed();
            GUIManager.RaiseWindowClosed(this);
        }

        /// <summary>
        /// Called when the window has been opened.
        /// </summary>
        public virtual void OnShow()
        {
        }

        /// <summary>
        /// Called when the window begins to close.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// Puts the backdrop behind this window: dark, or see-through with TransparentBack.
        /// </summary>
        public virtual void ShowShadow()
        {
            if (Settings.IsTransparentBack())
                WindowBackground.ShowTransparent(this);
            else
                WindowBackground.Show(true, this);
        }

        /// <summary>
        /// Plays the show state.
        /// </summary>
        protected virtual void BeforeShow()
        {
            if (Anim != null)
                Anim.CrossFade(SHOW_TRIGGER, 0f);
        }

        /// <summary>
        /// Plays the hide state.
        /// </summary>
        protected virtual void BeforeClose()
        {
            if (Anim != null && Anim.isActiveAndEnabled)
                Anim.CrossFade(HIDE_TRIGGER, 0f);
        }

        /// <summary>
        /// Asked by Close (not by a forced close); false keeps the window open.
        /// </summary>
        protected virtual bool TryClose()
        {
            return true;
        }

        /// <summary>
        /// Shows _part inside _text and, once the text is laid out, puts _icon just before where
        /// _part starts.
        /// </summary>
        protected IEnumerator PlaceBeforeText(Text _text, string _part, Transform _icon)
        {
            int index = _text.text.IndexOf(_part, StringComparison.Ordinal);
            yield return new WaitForEndOfFrame();
            if (index < 0)
                yield break;

            TextGenerator textGen = _text.cachedTextGenerator;
            if (index >= textGen.characters.Count)
                yield break;
            UICharInfo start = textGen.characters[index];
            // The generator works in the text's own space, so its cursor is a local point of it.
            Vector3 world = _text.rectTransform.TransformPoint(new Vector3(start.cursorPos.x, start.cursorPos.y - _text.fontSize * 0.5f, 0f));
            RectTransform iconRect = _icon as RectTransform;
            float halfWidth = iconRect != null ? iconRect.rect.width * 0.5f * iconRect.lossyScale.x : 0f;
            _icon.position = new Vector3(world.x - halfWidth, world.y, _icon.position.z);
        }

        private bool AskCanOpen()
        {
            if (CanOpen == null)
                return true;
            foreach (Func<WindowBase, bool> handler in CanOpen.GetInvocationList())
            {
                if (!handler(this))
                    return false;
            }
            return true;
        }

        private void CloseOthers()
        {
            foreach (WindowBase window in Opened.ToArray())
            {
                if (window != null && window != this && window.IsOpened && !window.Settings.IsManualCloseOnly())
                    window.Close();
            }
        }

        /// <summary>
        /// The backdrop goes behind the last other window that has one, or away.
        /// </summary>
        private void ReleaseBackdrop()
        {
            WindowBase below = FindOpened(w => !w.Settings.IsHideDarkBack());
            if (below != null)
                below.ShowShadow();
            else
                WindowBackground.Close();
        }

        /// <summary>
        /// The last opened window, other than this one, that matches.
        /// </summary>
        private WindowBase FindOpened(Predicate<WindowBase> _match)
        {
            for (int i = Opened.Count - 1; i >= 0; i--)
            {
                WindowBase window = Opened[i];
                if (window != null && window != this && window.IsOpened && _match(window))
                    return window;
            }
            return null;
        }
    }
}
