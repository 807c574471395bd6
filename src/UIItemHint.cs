/*
 * Pops up a description of an item or entity near the pointer. Each Init overload opens the window
 * and fills the title, text and image. If the window really opened, OnInit attaches the hint to an
 * owner window, brings it to the front and positions it. Through the owner property, the hint
 * closes when that owner closes, and OnHide detaches it. For items, ShowButton closes all windows
 * and jumps to the item's producer or user view.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIItemHint : WindowBase, IPointerClickHandler
{
    [SerializeField]
    protected Text descriptionText;
    [SerializeField]
    protected Button ShowButton;
    [SerializeField]
    protected Image bg;
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    protected RectTransform hintTransform;
    [SerializeField]
    private Transform hintBG;
    [SerializeField]
    protected Image image;

    private WindowBase _owner;

    WindowBase owner
    {
        get { return _owner; }
        set
        {
            // The old owner is unsubscribed before the new one is set, so only one owner can close
            // the hint and handlers never stack up.
            if (_owner != null)
                _owner.OnThisClosed -= Close;

            _owner = value;

            if (_owner != null)
                _owner.OnThisClosed += Close;
        }
    }

    internal void Init(Item myItem, ItemDescription.Type myType = ItemDescription.Type.info)
    {
        if (myItem == null)
            return;
        // A null Item is ignored; otherwise only its data is described.
        Init(myItem.Data, myType);
    }

    internal void Init(ItemData myItem, ItemDescription.Type myType = ItemDescription.Type.info)
    {
        if (myItem == null)
            return;
        Open();
        // Open can leave the window closed, and then nothing is filled.
        if (!IsOpened)
            return;
        titleText.enabled = true;
        titleText.text = myItem.name.CapitalLocalize();
        string t;
        Sprite i;
        myItem.GetDecription(myType, out t, out i);
        descriptionText.text = t;
        descriptionText.enabled = true;
        image.enabled = true;
        image.sprite = i;
        bg.enabled = true;
        // The button is shown only when the camera's restrictions leave the UI bit clear.
        ShowButton.gameObject.SetActive((GameCamera.GetRestrictions() & GameCamera.Restrictions.UI) == 0);
        // The window is reused, so old listeners are removed first; otherwise one click would run
        // the handlers of every earlier item.
        ShowButton.onClick.RemoveAllListeners();
        ShowButton.onClick.AddListener((() =>
        {
            ShowItem(myItem, myType);
        }));
        OnInit();
    }

    internal void Init(EntityData entity)
    {
        if (entity == null)
            return;
        Open();
        if (!IsOpened)
            return;
        titleText.enabled = true;
        titleText.text = entity.name.CapitalLocalize();
        descriptionText.text = (entity.name + "_info").Localize();
        descriptionText.enabled = true;
        bg.enabled = true;
        image.enabled = false;
        ShowButton.gameObject.SetActive(false);
        OnInit();
    }

    private void OnInit()
    {
        // The owner is the first opened window whose Settings lack the Secondary flag.
        owner = GUIElement<WindowBase>.Opened.Find(_base => (_base.Settings & WindowSettings.Secondary) == 0);

        transform.SetAsLastSibling();
        SetPosition();
    }

    private void ShowItem(ItemData item, ItemDescription.Type myType)
    {
        // All windows are closed before navigating. The info_use type goes to the user view, and
        // every other type goes to the producer view with Everything.
        GUIManager.Instance.CloseAllWindows(false);
        Close();
        if (myType != ItemDescription.Type.info_use)
        {
            item.ShowProducerDefault(Extensions.ProducerType.Everything);
        }
        else
        {
            item.ShowUserDefault();
        }
    }

    /// <summary>
    /// This closes the hint on an eligible click whose pressed object is missing or lies outside
    /// the hint.
    /// </summary>
    private void Close(List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
    {
        if (_pointerEventData.eligibleForClick)
        {
            if (_pointerEventData.pointerPress == null || !_pointerEventData.pointerPress.transform.IsChildOf(transform))
                Close();
        }
    }
    
    public override void OnShow()
    {
        base.OnShow();
        // The description, background, image and button stay hidden until an Init call fills them.
        descriptionText.enabled = false;
        bg.enabled = false;
        image.enabled = false;
        ShowButton.gameObject.SetActive(false);
    }

    
    public override void OnHide()
    {
        // Setting owner to null unhooks Close from the previous owner.
        owner = null;
        base.OnHide();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Close();
    }
	
    public void SetPosition()
    {
        
        var canvasScaler = new Vector2(Screen.width, Screen.height);
        var finger = new Vector2(Input.mousePosition.x / canvasScaler.x, Input.mousePosition.y / canvasScaler.y);
        // This uses the same placement as UIHintInterface.SetPosition. A pointer at (0.8, 0.5)
        // gives pivot (1, 0.5) and offset (8, 0), so the hint sits 8 units left of the pointer.
        var pivot = new Vector2(finger.x < 0.5f ? 0f : 1f,  finger.y);
        Vector2 viewportPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(hintTransform.parent as RectTransform, Input.mousePosition, HUD.camera, out viewportPosition);

        hintTransform.pivot = pivot;
        hintTransform.localPosition = viewportPosition - new Vector2((pivot.x - 0.5f) * 2, (finger.y - 0.5f) * 2) * 8f;
    }
}
