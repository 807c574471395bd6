/*
 * Plays the money tree animator state named after a MoneyTreeState value and raises
 * OnAnimationFinish when AnimationFinish is called. The last enabled instance becomes Instance.
 */
using System;
using UnityEngine;

public class MoneyTreeController : MonoBehaviour
{
    public Animator myAnimator;

    public static MoneyTreeController Instance;

    public static Action OnAnimationFinish;
    
    void OnEnable()
    {
        Instance = this;
    }

    public void PlayGrow(MoneyTreeState state)
    {
        myAnimator.enabled = true;
        myAnimator.CrossFade(state.ToString(), 0);
        myAnimator.Play(state.ToString());
    }
    
    public void AnimationFinish()
    {
        Instance = this;
        OnAnimationFinish.Execute();
    }
}
