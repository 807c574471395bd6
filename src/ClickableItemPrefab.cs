/*
 * Item icon cell that reacts to a press by opening the item hint window and briefly enlarging its
 * icon. Either Init overload sets the id and enables the hint. The int overload also draws a
 * colored have/need count.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ClickableItemPrefab : ItemPrefab, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    protected TweenScale iconScaleTweener;

    protected bool showHint = false;

    public int ItemId
    {
        get
        {
            return myId;
        }
    }

    /// <summary>
    /// Plays a single bounce: the scale goes from 1 to 1.4 in 0.15 s, then the finish handler
    /// reverses it from 1.4 to 1 and clears itself so the bounce does not repeat.
    /// </summary>
    protected void MaximazeIcon()
    {
        iconScaleTweener.method = UITweener.Method.EaseInOut;
        iconScaleTweener.from = Vector3.one;
        iconScaleTweener.to = Vector3.one * 1.4f;
        iconScaleTweener.duration = 0.15f;
        iconScaleTweener.onFinished = new List<EventDelegate>() { new EventDelegate(delegate { iconScaleTweener.from = Vector3.one * 1.4f; iconScaleTweener.to = Vector3.one * 1f; iconScaleTweener.PlayForward(); iconScaleTweener.onFinished = null; }) };
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
    }

    protected void MinIcon()
    {
        image.transform.localScale = Vector3.one;
    }

    public virtual void Init(int id, int count, int need)
    {
        myId = id;
        showHint = true;
        image.sprite = ItemDatabase.instance[id].icon;
        countText.text = Language.Format("{0}/{1}",count, need);
        // Uses the good color when count meets need (for example 5/3) and the bad color otherwise
        // (for example 2/3).
        if (count >= need)
            countText.color = GUIItem.goodColor;
        else
            countText.color = GUIItem.badColor;
    }

    public override void Init(int id, string count)
    {
        myId = id;
        showHint = true;
        base.Init(id, count);
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        ShowHint();
        MaximazeIcon();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {

    }

    protected virtual void ShowHint()
    {
        if (showHint)
        {
            // Coins get no hint.
            if (myId == Mimenia.SDK.Player.Current.Items.Coins.id) return;
            // The hint is built from a zero-count item with this id, so it describes the item type
            // rather than a stack.
            Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIItemHint>().Init(new Mimenia.SDK.Items.Item(myId, 0), ItemDescription.Type.BAG);
            return;
        }
    }

    protected virtual void HideHint()
    {
        Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIItemHint>().Close();
    }

    /// <summary>
    /// Overridden with an empty body, so a click does nothing here; the hint comes from pointer
    /// down instead.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
    }
}
