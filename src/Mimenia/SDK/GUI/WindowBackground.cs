/*
 * Manages one shared backdrop image that sits directly beneath the open window or menu in sibling
 * order. The static Show, ShowTransparent and Close look up the instance lazily among GUIManager's
 * children, including inactive ones, if Awake has not set it. Show fades the backdrop in with
 * TweenAlpha, dark for windows or transparent. Close only disables the image, and the GameObject
 * stays active. Clicks on the backdrop close open windows and then the backdrop. While the road
 * edit interface is active, clicks are raised as MapClick instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.GUI
{
    [RequireComponent(typeof(Image))]
    public class WindowBackground : MonoBehaviour, IPointerClickHandler
    {
        public static WindowBackground Instance { get; private set; }

        private Image backImage;
        private TweenAlpha alphaTweener;

        /// <summary>
        /// A 40% black shade used for dark backdrops.
        /// </summary>
        private static Color shadow = new Color(0, 0, 0, 0.4f);
        private static Color transparent = new Color(0, 0, 0, 0);

        public delegate void MapClickHandler(Vector2 worldPoint);
        /// <summary>
        /// Handlers receive PointerEventData.position, the pointer's screen position.
        /// </summary>
        public event MapClickHandler MapClick;

        private void Awake()
        {
            // Only the first instance takes the Instance role and the image, but every instance
            // configures its own tweener.
            if (Instance == null)
            {
                Instance = this;
                backImage = GetComponent<Image>();
            }
            alphaTweener = GetComponent<TweenAlpha>();
            alphaTweener.duration = 0.2f;
         }

        public void OnPointerClick(PointerEventData eventData)
        {
            // With no active road edit interface, a click dismisses windows.
            if ((UIRoadEditInterface.Instance == null || !UIRoadEditInterface.Instance.isActiveAndEnabled))
            {
                if (GUIManager.Instanse.AnyWindowsOpened(false, true))
                {
                    GUIManager.Instanse.CloseAllWindows(false);
                }
                // The backdrop hides itself only once no WindowBase is open and its image is still
                // showing.
                if (GUIElement<WindowBase>.Opened.Count == 0 && backImage.enabled)
                {
                    Close();
                }
            }
            else
            {
                // In road editing, the click goes to MapClick listeners rather than closing
                // anything.
                MapClick(eventData.position);
            }
        }


        public void Show(RectTransform windowTransform, bool black)
        {
            
            // Only a freshly activated backdrop restarts its fade from the beginning. An active
            // one plays forward from its current alpha.
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
                alphaTweener.ResetToBeginning();
            }
        
            backImage.enabled = true;
            backImage.color = black ? shadow : transparent;
            // Clearing onFinished keeps an earlier finished-callback from firing after this fade.
            alphaTweener.onFinished = null;
            alphaTweener.PlayForward();
            // The backdrop is moved into the window's parent, one place before it, so it draws
            // just underneath. If it was already earlier in that parent, the target index allows
            // for the shift caused by removing it.
            Instance.transform.SetParent(windowTransform.parent);
            int targetIndex = windowTransform.GetSiblingIndex();
            // Example: window at index 3 and backdrop at index 1 give a target of 2. After removal
            // the window sits at 2, and inserting at 2 pushes it to 3, directly above the
            // backdrop.
            if (Instance.transform.GetSiblingIndex() < targetIndex)
                targetIndex--;
            Instance.transform.SetSiblingIndex(targetIndex);
        }

        /// <summary>
        /// False closes the backdrop. True shows it darkened under the window.
        /// </summary>
        public static void Show(bool show, WindowBase window)
        {
            if (!show)
            {
                Close();
                return;
            }
            if (Instance == null)
            {
                WindowBackground[] wbs = GUIManager.Instanse.gameObject.GetComponentsInChildren<WindowBackground>(true);
                if (wbs != null && wbs.Length > 0)
                {
                    Instance = wbs[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform parentRectTransform = window.transform as RectTransform;
            Instance.Show(parentRectTransform, true);
        }
        /// <summary>
        /// The backdrop is enabled but fully transparent.
        /// </summary>
        public static void ShowTransparent(WindowBase window)
        {
            if (Instance == null)
            {
                WindowBackground[] wbs = GUIManager.Instanse.gameObject.GetComponentsInChildren<WindowBackground>(true);
                if (wbs != null && wbs.Length > 0)
                {
                    Instance = wbs[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform parentRectTransform = window.transform as RectTransform;
            Instance.Show(parentRectTransform, false);
        }

        /// <summary>
        /// Menus always get the transparent backdrop.
        /// </summary>
        public static void Show(bool show, MenuBase menu)
        {
            if (!show)
            {
                Close();
                return;
            }
            if (Instance == null)
            {
                WindowBackground[] wbs = GUIManager.Instanse.gameObject.GetComponentsInChildren<WindowBackground>(true);
                if (wbs != null && wbs.Length > 0)
                {
                    Instance = wbs[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform parentRectTransform = menu.transform as RectTransform;
            Instance.Show(parentRectTransform, false);
        }

        public static void Close()
        {
            if (Instance == null)
            {
                WindowBackground[] wbs = GUIManager.Instanse.gameObject.GetComponentsInChildren<WindowBackground>(true);
                if (wbs != null && wbs.Length > 0)
                {
                    Instance = wbs[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else
                {
                    return;
                }
            }
            // The GameObject stays active, so the next Show does not reset the tween.
            Instance.backImage.enabled = false;
            Instance.backImage.color = transparent;
        }
    }
}
