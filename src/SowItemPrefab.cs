/*
 * A draggable recipe or basket cell for sowing and production windows. OnEnable freezes its
 * animators and restarts them after a delay that grows with index, so cells start animating one
 * after another. Init shows either a resource count or, for items above the player's level, the
 * required level in a locked state. The drag handlers move the icon under the pointer, raise
 * UIEventManager.onReciepeDragStart with the product id, and show the hint on a click without a
 * drag.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using UnityEngine.EventSystems;
using System.Collections;

public class SowItemPrefab : DragItemPrefab
{
    [SerializeField]
    protected Transform itemCountTransform;
    [SerializeField]
    protected Animator sowItemAnim;
    [SerializeField]
    protected Animator sowItemDragAnim;

    private int resId;
    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(AnimDelay());
    }
    private IEnumerator AnimDelay()
    {
        sowItemAnim.speed = 0.0f;
        if (sowItemDragAnim != null)
            sowItemDragAnim.speed = 0.0f;
        // Waits one frame before the delay is computed.
        yield return null;
        // Delay in seconds: 0.12·index − 0.01·index². Index 0 gives 0, index 3 gives 0.27, and
        // index 5 gives 0.35.
        float t = 0.12f * index - 0.02f * index * index / 2;
        yield return new WaitForSeconds(t);
        sowItemAnim.speed = 1;
        if (sowItemDragAnim != null)
            sowItemDragAnim.speed = 1;
    }
    /// <summary>
    /// id is the resource whose icon and count are displayed. productId becomes myId, the value
    /// sent when a drag starts.
    /// </summary>
    public void Init(int id, int productId, Mimenia.SDK.Entities.EntityBase target, bool _active = true)
    {

        sowItemAnim.CrossFade("Stop", 0.0f);
        if (sowItemDragAnim != null)
            sowItemDragAnim.CrossFade("Stop", 0.0f);
        this.image.transform.localPosition = Vector3.zero;

        this.category = target.EntityData.Category;
        this.myId = productId;
        this.resId = id;
        var data = ItemDatabase.instance[id];
        image.sprite = ItemDatabase.instance[id].icon;
        if (data.Level > Player.Current.level)
        {
            Active = false;
            needLevelText.text = data.Level.ToString();
            needLevelText.gameObject.SetActive(true);
            itemCountTransform.gameObject.SetActive(false);
            Discolor(false);
        }
        else
        {
            itemCountTransform.localPosition = new Vector3(-39f, 30);

            int resCount = Player.Current.Items.ItemCount(id);
            // A Farm cell shows "1" instead of 0 when the player holds none and
            // EntityFarm.IsAllSpent is true for the item.
            if (this.category == EntityCategory.Farm && resCount == 0 && EntityFarm.IsAllSpent(data, null))
            {
                countText.text = "1";
            }
            else
            {
                countText.text = resCount.ToString();
            }
            countText.gameObject.SetActive(true);
            needLevelText.gameObject.SetActive(false);
            itemCountTransform.gameObject.SetActive(true);
            Active = _active;
            Discolor(_active);

        }
    }


    /// <summary>
    /// Basket cell: the count is hidden and myId is -1, so drag-start listeners receive -1 and the
    /// play animation is skipped.
    /// </summary>
    public void Init(Sprite basket, EntityCategory category, bool _active = true)
    {
        itemCountTransform.gameObject.SetActive(false);
        Discolor(_active);
        this.image.transform.localPosition = Vector3.zero;

        image.sprite = basket;
        this.category = category;
        this.myId = -1;
        needLevelText.gameObject.SetActive(false);
        Active = _active;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (Active)
        {
            isDragged = true;
            // The icon is reparented with its world position kept, and moved to last sibling so it
            // draws above the other cells while dragged.
            image.transform.SetParent(DragParent, true);
            image.transform.SetAsLastSibling();
            if (UIEventManager.onReciepeDragStart != null)
                UIEventManager.onReciepeDragStart(myId);
            if (myId > 0)
            {
                sowItemAnim.CrossFade("Play", 0.0f);
                if (sowItemDragAnim != null)
                    sowItemDragAnim.CrossFade("Play", 0.0f);
            }
        }
    }
    public override void OnEndDrag(PointerEventData eventData)
    {
        sowItemAnim.CrossFade("Stop", 0.0f);
        if (sowItemDragAnim != null)
            sowItemDragAnim.CrossFade("Stop", 0.0f);
        itemCountTransform.localPosition = new Vector3(-39f, 30);
        base.OnEndDrag(eventData);
    }
    public override void OnDrag(PointerEventData eventData)
    {
        if (Active)
        {
            // The count is read again on every drag event, so it follows inventory changes during
            // the drag.
            int resCount = Player.Current.Items.ItemCount(resId);
            if (category == EntityCategory.Farm && resCount == 0 && EntityFarm.IsAllSpent(resId,null))
            {
                countText.text = "1";
            }
            else
            {
                countText.text = resCount.ToString();
            }
            
            image.transform.SetAsLastSibling();
            // The canvas transform and camera used here are cached in OnPointerDown. The mouse
            // position is converted into canvas-local space and then back to world space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvasTransform, Input.mousePosition, worldCamera, out pos);
            image.transform.position = myCanvasTransform.TransformPoint(pos);
        }
    }
    public override void OnPointerDown(PointerEventData eventData)
    {
        MaximazeIcon();
        var canvas = UIMainInterface.MainInterface.myCanvas;
        myCanvasTransform = canvas.transform as RectTransform;
        worldCamera = canvas.worldCamera;
    }
    public override void OnPointerUp(PointerEventData eventData)
    {

        // The hint only appears when the press did not turn into a drag; the flag is then cleared
        // for the next press.
        if (!isDragged)
        {
            ShowHint();
        }
        isDragged = false;
    }

}
