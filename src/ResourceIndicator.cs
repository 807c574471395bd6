using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class ResourceIndicator : MonoBehaviour
{
    [SerializeField] private TweenScale  iconScaleTweener;
    [SerializeField] private TweenColor  iconColorTweener;
    [SerializeField] private Text        label;
    [SerializeField] private UICountSlider expSlider;
    [SerializeField] private Image       icon;

    /// <summary>
    /// The icon's transform, exposed to callers.
    /// </summary>
    public Transform target { get { return icon.transform; } }

    int value, targetValue;
    int stepsCount;
    
    public void IconEnable(bool enable) {
        icon.enabled = enable;
    }

    void Awake() {
        iconScaleTweener.method = UITweener.Method.EaseInOut;
        iconColorTweener.method = UITweener.Method.EaseInOut;
    }

    /// <summary>
    /// Restarts the scale tween from its beginning and clears any pending count steps, so a
    /// re-enabled indicator starts fresh.
    /// </summary>
    private void OnEnable() {
        iconScaleTweener.PlayForward();
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
        stepsCount = 0;
    }

    public virtual void SetValue(int value) {
        this.value = value;
        
        if (label != null)
            label.text = value.ToString();
    }

    /// <summary>
    /// Steps add up, so several incoming batches share one countdown toward the newest target.
    /// </summary>
    public virtual void SetTargetValue(int targetValue, int stepsCount) {
        this.targetValue = targetValue;
        this.stepsCount += stepsCount;
    }

    /// <summary>
    /// Moves the shown value an equal share of the remaining distance, truncated to int, and snaps
    /// on the last step. For example, 10 to 20 over 4 steps shows 12, 14, 17 and then 20.
    /// </summary>
    public virtual void ValueTweenProgress() {
        float targetStep = Mathf.Abs(targetValue - value);
        float step = targetStep / stepsCount;

        int resultValue = (int)(targetValue > value ? value + step : value - step);
        stepsCount--;
        if (stepsCount <= 0) {
            resultValue = targetValue;
            stepsCount = 0;
        }
        SetValue(resultValue);
    }

    /// <summary>
    /// Short flash: switches the icon to additive mode and tweens its color from black to white in
    /// 0.1 seconds. It registers no finish callback, so the additive mode stays until a final pulse
    /// finishes.
    /// </summary>
    public virtual void Pulse() {
        if (expSlider != null)
            expSlider.Value = value;
        
        iconScaleTweener.duration = 0.1f;
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
        GUIManager.ToggleSpriteMode(icon, GUIManager.SpriteMode.Additive);
        iconColorTweener.from     = Color.black;
        iconColorTweener.to       = Color.white;
        iconColorTweener.duration = 0.1f;
        iconColorTweener.ResetToBeginning();
        iconColorTweener.PlayForward();
    }

    /// <summary>
    /// Finish callback registered only by FinalPulseAnimation. It returns the icon to normal mode
    /// and removes itself so later tweens do not call it again.
    /// </summary>
    public virtual void ColorTweenerOnFinished() {
        GUIManager.ToggleSpriteMode(icon, GUIManager.SpriteMode.Normal);
        iconColorTweener.onFinished = null;
        icon.color = Color.white;
    }

    public void FinalPulse(float duration) {
        if (expSlider != null)
            expSlider.Value = value;

        FinalPulseAnimation(duration);
    }

    public void FinalPulseAnimation(float duration) {
        iconScaleTweener.duration = duration;
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
        iconColorTweener.duration = duration;
        iconColorTweener.onFinished = new List<EventDelegate> {new EventDelegate(ColorTweenerOnFinished)};
        // Starts from the current color, so a flash still in progress blends back to white instead
        // of jumping.
        iconColorTweener.from = icon.color;
        iconColorTweener.to = Color.white;
        iconColorTweener.ResetToBeginning();
        iconColorTweener.PlayForward();
    }

    public virtual void FinalPulse() {
        FinalPulse(0.2f);
    }
}
