/*
 * Subcategory header with an icon and next and previous buttons that run the actions passed to
 * Init. The buttons are wired on enable and cleared on disable, while the stored actions persist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopSubCategoryItem : MonoBehaviour {
    [SerializeField]
    private Button next;

    [SerializeField]
    private Button prev;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Image mask;

    private Action onClickNext = null;
    private Action onClickPrev = null;

    public Button Next {
        get {
            return next;
        }
    }

    public Button Prev {
        get {
            return prev;
        }
    }

    void OnEnable() {
        next.onClick.AddListener(OnClickNext);
        prev.onClick.AddListener(OnClickPrev);
    }

    /// <summary>
    /// This also removes any listeners added elsewhere through Next or Prev.
    /// </summary>
    void OnDisable() {
        next.onClick.RemoveAllListeners();
        prev.onClick.RemoveAllListeners();
    }

    public void Init(Sprite Icon, System.Action nextClick, System.Action prevClick) {
        image.sprite = Icon;
        onClickNext = nextClick;
        onClickPrev = prevClick;
    }

    /// <summary>
    /// The flag shows or hides the element and its mask together.
    /// </summary>
    public void ElementsActive(bool hide) {
        gameObject.SetActive(hide);
        mask.gameObject.SetActive(hide);
    }

    private void OnClickPrev() {
        if (onClickPrev != null) {
            onClickPrev();
        }
    }

    private void OnClickNext() {
        if (onClickNext != null) {
            onClickNext();
        }
    }
}
