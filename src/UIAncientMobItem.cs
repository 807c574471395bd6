/*
 * Draggable mob card in the ancient window's list. Init either locks the card with grayscale and a
 * level label, or starts a once-a-second countdown of the mob's timer; the card becomes draggable
 * only after that countdown ends. Dragging lifts the icon to the list's parent and follows the
 * pointer. A release more than 50 units from the card raises the static OnDragEndAction with the
 * mob, and the icon snaps back either way. Clicking opens the quest hint and enlarges the icon
 * until a window closes.
 */
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class UIAncientMobItem : GUIItem, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerClickHandler
{
    public Image image;
    public Text timeText;

    private EntityData _mobData;
    protected RectTransform myCanvasTransform;
    protected Camera worldCamera;
    protected Vector2 pos;
    
    private bool _active = false;

    public void Init(Sprite mobIcon, EntityData mobData, int level = -1)
    {
        SetStartPosition();
        image.sprite = mobIcon;
        _mobData = mobData;
        // A positive level locks the card and keeps _active false, so no drag can start; callers
        // pass -1 for an available mob.
        if (level > 0)
        {
            image.material = Materials.Get(MaterialType.Grayscale);
            _active = false;
            timeText.transform.parent.gameObject.SetActive(true);
            timeText.text = "lvl" + level;
        }
        else
        {
            StartCoroutine(ResetTime(mobData));
        }
    }

    void SetTime(float time)
    {
        timeText.text = time > 0 ? time.SecToTime() : string.Empty;
        timeText.transform.parent.gameObject.SetActive(time > 0);
        image.material = time > 0 ? Materials.Get(MaterialType.Grayscale) : Materials.Get(MaterialType.SpriteDefault);
        // Only the final SetTime(-1) makes the card active; a positive time keeps it grey and
        // inactive.
        _active = time < 0;
    }


    IEnumerator ResetTime(EntityData mob)
    {
        var job = AncientManager.Instance.MobTimer(mob);
        while (job != null && job.Timer > 0)
        {
            SetTime(job.Timer);
            yield return new WaitForSeconds(1);
        }

        SetTime(-1);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        IconScale = true;
        GUIManager.Instanse.GetWindow<UIQuestHint>().Init(_mobData.id, true);
    }

    private bool IconScale
    {
        get { return image.transform.localScale != Vector3.one; }
        set
        {
            var ts = image.GetComponent<TweenScale>();
            // True scales from 1 to 1.2 and subscribes to OnClosed; false scales from 1.3 to 1 and
            // unsubscribes.
            ts.from = value ? Vector3.one : Vector3.one * 1.3f;
            ts.to = value ? Vector3.one * 1.2f : Vector3.one;
            ts.duration = 0.15f;
            ts.ResetToBeginning();
            ts.PlayForward();
            if (value)
                GUIElement<WindowBase>.OnClosed += UiQuestHintOnOnClosed;
            else
                GUIElement<WindowBase>.OnClosed -= UiQuestHintOnOnClosed;
        }
    }

    void UiQuestHintOnOnClosed(WindowBase obj)
    {
        IconScale = false;
    }

    public static event Action<EntityData> OnDragEndAction;

    public void OnDrag(PointerEventData eventData)
    {
        if (_active)
        {
            image.transform.SetAsLastSibling();
            // Maps the pointer into the canvas rectangle's local space and back to world space, so
            // the icon tracks the pointer.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvasTransform, Input.mousePosition, worldCamera,
                out pos);
            image.transform.position = myCanvasTransform.TransformPoint(pos);
        }
    }

    private void SetStartPosition()
    {
        image.transform.SetParent(transform);
        // Returns the icon under this card at sibling index 1 and centres it, undoing the move to
        // the parent made in OnBeginDrag.
        image.transform.SetSiblingIndex(1);
        image.transform.localPosition = Vector3.zero;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_active)
        {
            var pos = transform.transform.InverseTransformPoint(image.transform.position);
            // The distance is taken in the card's local space. A drop 60 units away counts as a
            // selection, while one 40 units away only snaps back.
            var magnitude = pos.magnitude > 50;
            SetStartPosition();
            if (magnitude)
                OnDragEndAction.Execute(_mobData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_active)
        {
            // The canvas transform and camera are cached here for the coordinate conversion in
            // OnDrag.
            var myCanvas = UIMainInterface.MainInterface.myCanvas;
            myCanvasTransform = myCanvas.transform as RectTransform;
            worldCamera = myCanvas.worldCamera;
            image.transform.SetParent(transform.parent);
            image.transform.SetAsLastSibling();
        }
    }
}
