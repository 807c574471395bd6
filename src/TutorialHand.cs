/*
 * Animates the hand in a loop: it fades in with the open-hand sprite at target 0, switches to the
 * pointing sprite and sweeps CurrentTarget across all targets, then fades out and starts over.
 * Animate is started and stopped by name, so OnShow restarts it and OnHide or disabling ends it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialHand : FloatingElement
{
    UnityEngine.UI.Image img;
    TweenAlpha tweener;

    protected override void OnEnable()
    {
        base.OnEnable();
        img = GetComponent<UnityEngine.UI.Image>();

        // The alpha tween is made once and kept across enables: it goes from 0 to 1 over half a
        // second, played forward to fade in and reversed to fade out.
        if (tweener == null)
        {
            tweener = gameObject.AddComponent<TweenAlpha>();
            tweener.from = 0;
            tweener.to = 1;
            tweener.duration = 0.5f;
        }

        OnShow();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        OnHide();
    }

    protected override void OnShow()
    {
        StopCoroutine("Animate");
        if (this.gameObject.activeSelf)
        {
            StartCoroutine("Animate");
        }
    }

    protected override void OnHide()
    {
        StopCoroutine("Animate");
    }

    IEnumerator Animate()
    {
        while (true)
        {
            img.sprite = Icons.hand.GetSprite();
            CurrentTarget = 0;
            tweener.PlayForward();

            yield return new WaitForEndOfFrame();
            // Waits for as long as the tweener component stays enabled.
            while (tweener.enabled)
                yield return null;

            img.sprite = Icons.handPoint.GetSprite();
            float timeController = -0.1f; // start a bit earlier to prevent stucking
            while (timeController <= Targets.Count - 0.9f) // end a bit earlier to give enough of a delay
            {
                // Advances at 1.5 units a second: with two targets, CurrentTarget moves from -0.1
                // up to at most 1.1, which takes about 0.8 seconds.
                CurrentTarget = timeController;
                timeController += Time.deltaTime * 1.5f;
                yield return null;
            }
            img.sprite = Icons.hand.GetSprite();

            tweener.PlayReverse();
            while (tweener.enabled)
                yield return null;
        }
    }
}
