/*
 * Gives a UI button feedback on press, release and hover by tweening its scale, always relative to
 * the scale captured in Awake. When the object has an Image, it also tweens the colour. A press
 * turns a white image into additive sprite mode painted black. A release queues a callback on the
 * colour tweener that restores normal mode and white once the tween finishes. Pump plays similar
 * feedback without pointer input.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnhancedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    [SerializeField] Vector3 pressed = new Vector3(0.9f, 0.9f, 0.9f);
    [SerializeField] Color hoverColor;
    [SerializeField] Color pressedColor;
    [SerializeField] float duration = 0.1f;
    [SerializeField] string audioClip;
    Vector3 mScale;
    TweenScale scaleTweener;
    TweenColor colorTweener;
    Image image;
    Image[] images;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnPress(true, eventData);
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        OnPress(false, eventData);
    }

    /// <summary>
    /// The resting scale is cached before any tween changes it. Every target scale is this value
    /// multiplied component-wise by hover or pressed.
    /// </summary>
    void Awake()
    {
        scaleTweener = GetComponent<TweenScale>();
        image = GetComponent<Image>();
        mScale = transform.localScale;

        if (!scaleTweener)
        {
            scaleTweener = gameObject.AddComponent<TweenScale>();
        }
        scaleTweener.duration = duration;

        if (!image) return;

        if (!colorTweener)
        {
            colorTweener = gameObject.AddComponent<TweenColor>();
        }
        colorTweener.duration = duration;
        images = new [] {GetComponent<Image>()};
    }

    void OnDisable()
    {
        if (scaleTweener)
        {
            scaleTweener.value = mScale;
            scaleTweener.enabled = false;
        }
    }

    void OnPress(bool isPressed, PointerEventData eventData)
    {
        // Whether the pointer is still over this object decides the release target. With the
        // defaults and a resting scale of 1, a press goes to 0.9, a release over the button to
        // 1.1, and a release elsewhere back to 1.
        var over = 
            eventData.hovered.Find(g => g.Equals(gameObject)) != null;

        TweenScale.Begin(gameObject, duration, isPressed
            ? Vector3.Scale(mScale, pressed) 
            : (over ? Vector3.Scale(mScale, hover) : mScale)).method = UITweener.Method.EaseInOut;
        
        if(image && image.color == Color.white){
            GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Additive );
            image.color = Color.black;
        }

        if (isPressed && !string.IsNullOrEmpty(audioClip))
        {
            AudioController.Play(audioClip);
        }

        if (image)
        {
            TweenColor.Begin(gameObject, duration, isPressed 
                ? pressedColor 
                : (over 
                    ? hoverColor
                    : Color.black));
        }

        if (!colorTweener) return;

        // Old callbacks are dropped so only the latest release restores the sprite mode. A press
        // leaves none, so the image stays additive while held.
        colorTweener.onFinished.Clear();

        if(!isPressed) {
            colorTweener.onFinished.Add(new EventDelegate( () => {
                GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Normal );
                image.color = Color.white;
            } ));
        }
        
    }

    public void OnHover(bool isOver, PointerEventData eventData)
    {
        if(eventData.pointerPress != null)
            return;

        TweenScale.Begin(gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale).method = UITweener.Method.EaseInOut;
    }

    public void Pump()
    {
        if (image)
        {
            image.color = pressedColor;
            transform.localScale = Vector3.Scale(mScale, pressed);
            TweenColor.Begin(gameObject, 0.5f, Color.white);
            TweenScale.Begin(gameObject, 0.5f, Vector3.Scale(mScale, hover));
        }
    }
}
