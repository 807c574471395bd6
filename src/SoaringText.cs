/*
 * Shows one floating message, either a localized level-needed text or a given string, then fades
 * and scales it away. Init acts only while the text is hidden: it resets the text's scale and
 * color, subscribes AnimStart to the camera's preClick and starts the timer. Update advances the
 * timer, and once it passes delay, or on the next preClick, AnimStart plays the color and scale
 * tweens once and unsubscribes. The scale tween's finish hides the text and raises hideMessage.
 * Awake stores the most recently awakened component in the static instance.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SoaringText : MonoBehaviour
{
    public event HideMessage hideMessage;
    public delegate void HideMessage();

    [SerializeField] private Text text;
    [SerializeField] private TweenColor colorTweener;
    [SerializeField] private TweenScale scaleTweener;

    private float duration = 1f;
    public float delay = 0f;
    private float timer = -1f;
    private int prevLvl;

    public static SoaringText instance;
    private const string needLevelKey = "Level_needed";

    public void Init(int level, float duration = 1f)
    {
        if (!text.gameObject.activeSelf)
        {
            // Removing before adding keeps AnimStart subscribed only once, even after repeated
            // Init calls.
            GameCamera.instance.preClick -= AnimStart;
            GameCamera.instance.preClick += AnimStart;

            text.gameObject.SetActive(true);
            text.gameObject.transform.localScale = Vector3.one;
            text.color = Color.white;

            text.text = Language.Format(Language.Get(needLevelKey), level);

            this.duration = duration;
            timer = 0f;
        }
    }

    public void Init(string pText)
    {
        if (!text.gameObject.activeSelf)
        {
            GameCamera.instance.preClick -= AnimStart;
            GameCamera.instance.preClick += AnimStart;

            text.gameObject.SetActive(true);
            text.gameObject.transform.localScale = Vector3.one;
            text.color = Color.white;
            text.text = pText;
            // This overload keeps the duration from the previous call.
            timer = 0;
        }
    }

    public void Hide()
    {
        if (hideMessage != null)
            hideMessage();
        text.gameObject.SetActive(false);
    }

    void Awake()
    {
        instance = this;
    }

    void AnimStart()
    {
        // The timer is exactly 0 right after Init, so a preClick in that same frame does nothing.
        // Setting it to -1 stops Update from counting and blocks a second start.
        if (timer > 0)
        {
            timer = -1f;
            scaleTweener.onFinished = new List<EventDelegate>() { new EventDelegate(() =>
            {
                Hide();
            })};
            colorTweener.duration = duration;
            scaleTweener.duration = duration;
            scaleTweener.ResetToBeginning();
            colorTweener.ResetToBeginning();
            colorTweener.PlayForward();
            scaleTweener.PlayForward();
            GameCamera.instance.preClick -= AnimStart;
        }
    }

    void Update()
    {
        if (timer >= 0)
        {
            timer += Time.deltaTime;
            if (timer > delay)
            {
                AnimStart();
            }
        }
    }
}
