/*
 * Pops up a single recipe hint near the pointer. Awake stores the instance in the static Instance.
 * ShowSowing opens the window, and OnShow hides every section and subscribes to window-closed
 * events. LoadData then brings the hint to the front, positions it, waits a frame and runs
 * ShowReciept, which fills the count, time, title and components before starting the show
 * animation. Closing any window or clicking the hint closes it, and a click also plays a shrink
 * tween on the icon that opened it.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHintInterface : WindowBase, IPointerClickHandler
{
    [SerializeField] private GUIList componentsItems;
    [SerializeField] private Text titleText;
    [SerializeField] private Text timeText;
    [SerializeField] private Text descriptionText;
    [SerializeField] private Text currentCountText;
    [SerializeField] private RectTransform hintTransform;
    [SerializeField] private Transform hintBG;

    public static UIHintInterface Instance;
    private Canvas _myCanvas;
    private const string LocaleKey = "made_by";
    /// <summary>
    /// This holds the tween passed to SetPosition; MinIcon plays it once and then drops it.
    /// </summary>
    private TweenScale _iconScaleTweener;

    private IEnumerator ShowReciept(int id)
    {
        componentsItems.gameObject.SetActive(true);
        // The owned count is shown only when the item's producer is in the Factory category.
        bool countTextActive = EntityDatabase.instance.GetProducer(id) != null && EntityDatabase.instance.GetProducer(id).Category == EntityCategory.Factory;
        if (countTextActive)
        {
            currentCountText.transform.parent.gameObject.SetActive(true);
            currentCountText.text = Player.Current.Items.ItemCount(id).ToString();
        }
        EntityData producer = EntityDatabase.instance.GetProducer(id);
        // The recipe is looked up even when producer is null, but its Time is read only when a
        // producer exists.
        var recipe = ItemDatabase.instance[id].GetRecipe(producer);
        if (producer != null)
        {
            timeText.gameObject.SetActive(true);
            timeText.text = Clocks.SecToTime(recipe.Time);
        }
        yield return new WaitForEndOfFrame();
        // When the recipe yields more than one unit, the count goes on a second line; a yield of 3
        // gives the name, then "x3".
        titleText.text = recipe != null && recipe.Item.Count > 1 ? ItemDatabase.instance[id].name.CapitalLocalize() + "\r\nx" + recipe.Item.Count : ItemDatabase.instance[id].name.CapitalLocalize();
        int i = 0;
        // Each recipe component gets its own list element, in order, starting at index 0.
        if (recipe != null)
            foreach (var b in recipe.Components)
                (componentsItems.getElement(i++, true) as ItemPrefab).Init(b);
        StartAnimation();
    }

    private IEnumerator ShowDescription(int id, ItemDescription.Type type)
    {
        EntityData producer = EntityDatabase.instance.GetProducer(id);
        var recipe = ItemDatabase.instance[id].GetRecipe(producer);
        titleText.text = recipe.Item.Count > 1 ? ItemDatabase.instance[id].name.CapitalLocalize() + "\r\nx" + recipe.Item.Count : ItemDatabase.instance[id].name.CapitalLocalize();
        descriptionText.gameObject.SetActive(true);
        descriptionText.text = producer != null ? Language.Get(LocaleKey, producer.name.CapitalLocalize()) : ItemDatabase.instance[id].GetDecription(type);
        yield return new WaitForEndOfFrame();
        if (producer != null)
        {
            timeText.gameObject.SetActive(true);
            timeText.text = Clocks.SecToTime(recipe.Time);
        }
        StartAnimation();
    }

    private void StartAnimation()
    {
        // Other coroutines still running on this window are stopped before the show animation
        // begins.
        StopAllCoroutines();
        animator.enabled = true;
        BeforeShow();
    }

    private IEnumerator LoadData(TweenScale scale, IEnumerator action)
    {
        // Making this the last sibling draws the hint above the other children of its parent.
        transform.SetAsLastSibling();
        SetPosition(scale);
        // Filling waits one frame after positioning.
        yield return new WaitForEndOfFrame();
        StartCoroutine(action);
    }

    private void StartShowReciepe(int id, TweenScale scale)
    {
        Open();
        StartCoroutine(LoadData(scale, ShowReciept(id)));
    }

    public static void ShowSowing(int id, TweenScale scale)
    {
        Instance.StartShowReciepe(id, scale);
    }

    public override void OnShow()
    {
        // This subscription is removed in OnHide, so each open adds exactly one handler.
        GUIManager.OnWindowClosed += GuiManagerOnOnWindowClosed;
        componentsItems.gameObject.SetActive(false);
        descriptionText.gameObject.SetActive(false);
        currentCountText.transform.parent.gameObject.SetActive(false);
        timeText.gameObject.SetActive(false);
        componentsItems.Clear();
    }

    private void GuiManagerOnOnWindowClosed(WindowBase windowBase)
    {
        Close();
    }

    public override void OnHide()
    {
        GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
    }

    protected override void Awake()
    {
        Instance = this;
        Settings = WindowSettingPopup;
        _myCanvas = UIMainInterface.MainInterface.myCanvas;
        base.Awake();
    }

    public override void AnimatorFinish()
    {
        animator.enabled = false;
        // After the animator finishes, the hint is left at zero scale.
        hintTransform.localScale = Vector3.zero;
        base.AnimatorFinish();
    }

    private void MinIcon()
    {
        if (_iconScaleTweener == null)
            return;
        _iconScaleTweener.to = Vector3.one;
        // The icon is scaled from 1.3 back to 1; clearing the field afterwards stops a second
        // click from replaying the tween.
        _iconScaleTweener.from = Vector3.one * 1.3f; ;
        _iconScaleTweener.ResetToBeginning();
        _iconScaleTweener.PlayForward();
        _iconScaleTweener = null;
    }

    public void SetPosition(TweenScale scale)
    {
        // Without a tween, the hint keeps its previous position.
        if (scale == null)
            return;
        _iconScaleTweener = scale;
        var canvasScaler = new Vector2(Screen.width, Screen.height);
        var finger = new Vector2(Input.mousePosition.x / canvasScaler.x, Input.mousePosition.y / canvasScaler.y);
        // Pivot x is 0 on the left half of the screen and 1 on the right, so the hint opens toward
        // the centre; pivot y follows the pointer's height.
        var pivot = new Vector2(finger.x < 0.5f ? 0f : 1f, finger.y);
        Vector2 viewportPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(hintTransform.parent as RectTransform, Input.mousePosition, HUD.camera, out viewportPosition);

        hintTransform.pivot = pivot;
        // The offset pushes the hint away from the pointer toward the centre. For a pointer at
        // (0.25, 0.75), the pivot is (0, 0.75) and the offset is (-1, 0.5) * 8 = (-8, 4), so the
        // hint sits 8 units right and 4 units down of the pointer.
        hintTransform.localPosition = viewportPosition - new Vector2((pivot.x - 0.5f) * 2, (finger.y - 0.5f) * 2) * 8f;
    }

    /// <summary>
    /// The null default lets code close the hint without a pointer event.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData = null)
    {
        MinIcon();
        Close();
    }

}
