/*
 * Row widget for one port order, with three looks. Pending shows the amount, list and icon, with
 * the top and check mark hidden. Complete grows the check mark in. Done fades the top in and hides
 * the label, list and icon. Set picks the look, and the button passes the row's index and the row
 * itself to the callback that Set stored.
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIPortOrderItem : GUIItem
{
    [SerializeField] Button button;
    [SerializeField] Text label;
	[SerializeField] Image icon;
    [SerializeField] Image box;
    [SerializeField] Image top;

    [SerializeField] Image list;

    [SerializeField] TweenAlpha topAlphaTweener;
    [SerializeField] TweenScale checkMarkScaleTweener;

    Action<int, UIPortOrderItem> onClick;

    public bool _done;

    private void Awake()
    {
        // The callback is read at click time, so later Set calls can replace it without re-adding
        // listeners.
        button.onClick.AddListener(()=>{
			if (onClick != null)
				onClick (index, this);
        });

        checkMarkScaleTweener.duration = 0.2f;
        checkMarkScaleTweener.method = UITweener.Method.BounceIn;

        topAlphaTweener.duration = 0.2f;
    }

    /// <summary>
    /// An inactive row is hidden and its done flag cleared. ready wins over done. The done branch
    /// returns early, so the icon sprite and click callback keep their previous values.
    /// </summary>
    public void Set(bool active, bool ready = false, bool done = false, bool highlighted = false, Sprite icon = null, int amount = 1, Action<int, UIPortOrderItem> onClick = null)
    {
        if (!active)
        {
            gameObject.SetActive(false);

            _done = false;
        }
        else
        {
            _done = done;

            gameObject.SetActive(true);

            label.text = amount.ToString();

            if (ready)
            {
                Complete();
            }
            else // not ready
            {
                if (done)
                {
                    Done();
                    return;
                }
                else
                {
                    done = false;

                    label.enabled = true;
                    list.enabled = true;
                    this.icon.enabled = true;

                    topAlphaTweener.PlayReverse();
                    checkMarkScaleTweener.PlayReverse();
                }
            }

            this.icon.sprite = icon;

            this.onClick = onClick;
        }
    }

    /// <summary>
    /// Shows the content and plays the check mark forward; _done is not changed.
    /// </summary>
    public void Complete()
    {
        label.enabled = true;
        list.enabled = true;
        icon.enabled = true;

        topAlphaTweener.PlayReverse();
        checkMarkScaleTweener.PlayForward();
    }

    /// <summary>
    /// Reverses Complete's tweens and hides the content, leaving only the faded-in top.
    /// </summary>
    public void Done()
    {
        _done = true;

        topAlphaTweener.PlayForward();
        checkMarkScaleTweener.PlayReverse();

        label.enabled = false;
        list.enabled = false;
        icon.enabled = false;
    }

    public void Highlight()
    {
    }
}
