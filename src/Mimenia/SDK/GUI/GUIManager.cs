using System;
using System.Collections.Generic;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Sits on the GUI canvas; its children hold every window (inactive until opened). Windows are
    /// found by type. At Awake every window is initialised, so the statics they set in their own
    /// Awake are there before the players load.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        public enum SpriteMode
        {
            Normal,
            Additive,
        }

        public static GUIManager Instance { get; private set; }

        public static GUIManager Instanse
        {
            get { return Instance; }
        }

        public static event Action<WindowBase> OnWindowOpened;
        public static event Action<WindowBase> OnWindowClosed;

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private Material additiveMaterial;

        private readonly List<WindowBase> windows = new List<WindowBase>();

        /// <summary>
        /// Calls waiting until no window blocks them.
        /// </summary>
        private readonly List<QueuedCall> queue = new List<QueuedCall>();

        private class QueuedCall
        {
            public Action Call;
            public bool IgnoreDrag;
            public bool IgnorePopup;
            public bool IgnoreRestrictions;
        }

        public Canvas Canvas
        {
            get
            {
                if (canvas == null)
                    canvas = GetComponentInParent<Canvas>();
                return canvas;
            }
        }

        /// <summary>
        /// Every window of the GUI.
        /// </summary>
        public IList<WindowBase> Windows
        {
            get { return windows.AsReadOnly(); }
        }

        private void Awake()
        {
            Instance = this;
            // Windows of an earlier GUI that are gone no longer count as open.
            WindowBase.Opened.RemoveAll(w => w == null);
            FindWindows();
            foreach (WindowBase window in windows.ToArray())
                window.Init();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        private void Update()
        {
            for (int i = 0; i < queue.Count; i++)
            {
                QueuedCall queued = queue[i];
                if (!CanCall(queued))
                    continue;
                // One call a frame, so a window it opens blocks the next ones.
                queue.RemoveAt(i);
                queued.Call();
                return;
            }
        }

        private void FindWindows()
        {
            windows.Clear();
            windows.AddRange(GetComponentsInChildren<WindowBase>(true));
        }

        public T GetWindow<T>() where T : WindowBase
        {
            return (T)GetWindow(typeof(T));
        }

        /// <summary>
        /// The first window that is a _type; null when there is none.
        /// </summary>
        public WindowBase GetWindow(Type _type)
        {
            List<WindowBase> found = GetWindows(_type);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Every window that is a _type.
        /// </summary>
        public List<WindowBase> GetWindows(Type _type)
        {
            List<WindowBase> found = FindAll(_type);
            if (found.Count == 0)
            {
                // Windows added to the GUI since Awake are picked up here.
                FindWindows();
                found = FindAll(_type);
            }
            return found;
        }

        private List<WindowBase> FindAll(Type _type)
        {
            List<WindowBase> found = new List<WindowBase>();
            if (_type == null)
                return found;
            foreach (WindowBase window in windows)
            {
                if (window != null && _type.IsInstanceOfType(window))
                    found.Add(window);
            }
            return found;
        }

        public T OpenWindow<T>() where T : WindowBase
        {
            T window = GetWindow<T>();
            window.Open();
            return window;
        }

        /// <summary>
        /// Opens the window as soon as no window blocks it (see CallInQueue); the window is returned
        /// at once, so it can be filled before it opens.
        /// </summary>
        public T OpenWindowQueued<T>(bool ignoreDrag, bool ignorePopup, bool ignoreRestrictions) where T : WindowBase
        {
            T window = GetWindow<T>();
            CallInQueue(window.Open, ignoreDrag, ignorePopup, ignoreRestrictions);
            return window;
        }

        /// <summary>
        /// Runs _call on a later frame, once no window is open (popups count unless ignorePopup),
        /// nothing is being dragged on the map (unless ignoreDrag) and the camera may move (unless
        /// ignoreRestrictions). Waiting calls run in the order they came, one a frame.
        /// </summary>
        public void CallInQueue(Action _call, bool ignoreDrag = false, bool ignorePopup = false, bool ignoreRestrictions = false)
        {
            if (_call == null)
                return;
            queue.Add(new QueuedCall
            {
                Call = _call,
                IgnoreDrag = ignoreDrag,
                IgnorePopup = ignorePopup,
                IgnoreRestrictions = ignoreRestrictions,
            });
        }

        private bool CanCall(QueuedCall _queued)
        {
            if (AnyWindowsOpened(false, _queued.IgnorePopup))
                return false;
            if (!_queued.IgnoreDrag && Map.instance != null && Map.instance.DraggedObject != null)
                return false;
            if (!_queued.IgnoreRestrictions && (GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) != GameCamera.Restrictions.None)
                return false;
            return true;
        }

        /// <summary>
        /// Closes the open windows; without force, ManualCloseOnly windows stay and TryClose may keep
        /// a window open.
        /// </summary>
        public void CloseAllWindows(bool force = false)
        {
            foreach (WindowBase window in WindowBase.Opened.ToArray())
            {
                if (window == null || !window.IsOpened)
                    continue;
                if (force)
                    window.Close(true);
                else if (!window.Settings.IsManualCloseOnly())
                    window.Close();
            }
        }

        /// <summary>
        /// Whether a window is open (a closing one does not count); secondary windows and popups
        /// may be left out.
        /// </summary>
        public bool AnyWindowsOpened(bool ignoreSecondary = false, bool ignorePopup = false)
        {
            foreach (WindowBase window in WindowBase.Opened)
            {
                if (window == null || !window.IsOpened)
                    continue;
                if (ignoreSecondary && window.Settings.IsSecondary())
                    continue;
                if (ignorePopup && window.Settings.IsPopup())
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The open window of exactly _type; null when none is.
        /// </summary>
        public static WindowBase GetOpened(Type _type)
        {
            foreach (WindowBase window in WindowBase.Opened)
            {
                if (window != null && window.IsOpened && window.GetType() == _type)
                    return window;
            }
            return null;
        }

        /// <summary>
        /// The open windows, in the order they opened.
        /// </summary>
        public static List<WindowBase> GetOpened()
        {
            return WindowBase.Opened.FindAll(w => w != null && w.IsOpened);
        }

        /// <summary>
        /// A tap on a locked area opens its purchase window.
        /// </summary>
        public void OnAreaSelect(Area _area)
        {
            UIExtendAreaInterface.Show(_area);
        }

        public static void ToggleSpriteMode(Image _image, SpriteMode _mode)
        {
            if (_image == null)
                return;
            _image.material = _mode == SpriteMode.Additive ? AdditiveMaterial : null;
        }

        public static void ToggleSpriteMode(Image[] _images, SpriteMode _mode)
        {
            if (_images == null)
                return;
            foreach (Image image in _images)
                ToggleSpriteMode(image, _mode);
        }

        private static Material additive;

        /// <summary>
        /// The material that adds an image's colour onto what is under it.
        /// </summary>
        private static Material AdditiveMaterial
        {
            get
            {
                if (Instance != null && Instance.additiveMaterial != null)
                    return Instance.additiveMaterial;
                if (additive == null)
                {
                    additive = new Material(Shader.Find("UI/Additive"));
                    additive.name = "Additive";
                }
                return additive;
            }
        }

        /// <summary>
        /// Shows the rewards one to a row (count and item icon); rows past the last shown reward,
        /// and rewards hidden from the player, are left out.
        /// </summary>
        public static void SetupRewardList(Text[] _labels, Image[] _icons, IList<QuestReward> _rewards)
        {
            int row = 0;
            if (_rewards != null)
            {
                foreach (QuestReward reward in _rewards)
                {
                    if (reward.visibility == QuestRewardVisibility.Hidden)
                        continue;
                    if (row >= _labels.Length && row >= _icons.Length)
                        break;
                    if (row < _labels.Length)
                    {
                        _labels[row].gameObject.SetActive(true);
                        _labels[row].text = reward.itemCount.ToString();
                    }
                    if (row < _icons.Length)
                    {
                        _icons[row].gameObject.SetActive(true);
                        _icons[row].sprite = reward.Data.icon;
                    }
                    row++;
                }
            }
            for (int i = row; i < _labels.Length; i++)
                _labels[i].gameObject.SetActive(false);
            for (int i = row; i < _icons.Length; i++)
                _icons[i].gameObject.SetActive(false);
        }

        internal static void RaiseWindowOpened(WindowBase _window)
        {
            if (OnWindowOpened != null)
                OnWindowOpened(_window);
        }

        internal static void RaiseWindowClosed(WindowBase _window)
        {
            if (OnWindowClosed != null)
                OnWindowClosed(_window);
        }
    }
}
