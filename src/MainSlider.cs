/*
 * Shows a fill level by resizing a RectTransform's sizeDelta instead of using an image fill. The
 * rect's size and per-axis anchor stretch flags are captured once, serialized, and reused on every
 * value set. If the rect has no size yet, a coroutine retries the capture one frame later, and
 * keeps retrying each frame until it succeeds or the component is disabled. SetAnimated eases the
 * value toward a target over time and sets it at once if the coroutine cannot start.
 */
using System.Collections;
using Mimenia.SDK;
using UnityEngine;

public class MainSlider : MonoBehaviour
{
    public RectTransform Image;

    [SerializeField, HideInInspector] private bool isInitialized;
    [SerializeField, HideInInspector] private float width;
    [SerializeField, HideInInspector] private float height;
    [SerializeField, HideInInspector] private bool isStretchedX;
    [SerializeField, HideInInspector] private bool isStretchedY;

    private float fillAmount;
    private Coroutine initTimeoutRoutine;

    private void Init()
    {
        width = Image.rect.width;
        height = Image.rect.height;
        isStretchedX = Image.anchorMin.x != Image.anchorMax.x;
        isStretchedY = Image.anchorMin.y != Image.anchorMax.y;

        if (width > 0 && height > 0)
        {
            isInitialized = true;
            // Reapplies the value that was stored while the size was still unknown.
            value = fillAmount;
        }
        else if (initTimeoutRoutine == null)
            initTimeoutRoutine = StartCoroutine(InitTimeout());
    }

    private Coroutine routine;

    void OnDisable()
    {
        // Stops a pending capture retry so it does not run while disabled.
        this.StopCoroutine(ref initTimeoutRoutine);
    }

    IEnumerator InitTimeout()
    {
        yield return null;
        initTimeoutRoutine = null;
        Init();
    }

    public float value
    {
        set
        {
            fillAmount = Mathf.Clamp01(value);
            if (!isInitialized)
                Init();

            // On a stretched axis sizeDelta is an offset from the anchored size: with width 200
            // and fill 0.25 it becomes 200*(0.25-1) = -150, leaving 50 visible. On an unstretched
            // axis the size is set to 50 directly.
            Image.sizeDelta = new Vector2(isStretchedX ? width * (fillAmount - 1) : width * fillAmount,
                isStretchedY ? 0 : height);
        }
    }

    public void SetAnimated(float _value, float _time, Easing.EaseFunction _easeFunction = null)
    {
        if (routine != null) StopCoroutine(routine);
        routine = this.StartCoroutineSafe(AnimEnum(_value, _time, _easeFunction ?? Easing.linear));
        if (routine == null) value = _value;
    }

    IEnumerator AnimEnum(float _value, float _time, Easing.EaseFunction _easeFunction)
    {
        float t = 0f;
        float step = 1f / _time;
        float startValue = fillAmount;
        while (t < 1f)
        {
            value = _easeFunction(startValue, _value, t);
            t += Time.deltaTime * step;
            yield return null;
        }
        value = _value;

        routine = null;
    }
}
