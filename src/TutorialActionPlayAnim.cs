/*
 * Drives an animation on every entity view and UI target of the owning stage, then completes at
 * once. For each object, an Animator in it or its children comes first and is used as UsageMode
 * says. Otherwise a Spine SkeletonAnimation is given AnimationName. Objects with neither only log
 * a warning.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Действие, выполняющее определенную анимацию на юните 
/// </summary>
public class TutorialActionPlayAnim : TutorialAction
{
    /// <summary>
    /// Режим использования анимации
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Запускает анимацию 
        /// </summary>
        Animation,
        /// <summary>
        /// Производит тригер
        /// </summary>
        Trigger,
        /// <summary>
        /// Производит однократное присваивание Bool
        /// </summary>
        Bool,
        /// <summary>
        /// Производит однократное присваивание Float
        /// </summary>
        Float
    }

    public const string Name = "Visual/PlayAnim";

    public Mode UsageMode = Mode.Animation;
    [ConditionVisible("UsageMode", "Float")]
    public float Value;
    public string AnimationName = "idle";
    [ConditionVisible("UsageMode", "Bool")]
    public bool IsEnabled = true;

    /// <summary>
    /// The editor label shows the animation name, for example "PlayAnim: idle".
    /// </summary>
    protected override string Autoname()
    {
        return "PlayAnim: " + AnimationName;
    }

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            PlayOn(target.ViewGameObject);
        }
        foreach (var target in Owner.UITargets)
        {
            PlayOn(target);
        }
        Complete();
    }

    private void PlayOn(GameObject _target)
    {
        if (_target == null) return;
		var animator = _target.GetComponentInChildren<Animator>();
		if (animator != null)
        {
            // The same hash is a state name in Animation mode and a parameter name in the other
            // modes.
            int hash = Animator.StringToHash(AnimationName);
            switch (UsageMode)
			{
				case Mode.Animation:
					// Only layer 0 is checked, so a state that exists on another layer is reported
					// as missing and not played.
					if (animator.HasState(0, hash)) animator.Play(hash);
					else Debug.LogWarning("Object " + _target.name + " does not have animaion with name " + AnimationName);
					break;
				case Mode.Trigger:
					animator.SetTrigger(hash);
					break;
				case Mode.Bool:
					animator.SetBool(hash, IsEnabled);
					break;
				case Mode.Float:
					animator.SetFloat(hash, Value);
					break;
			}            
            // Returning here means an object with both an Animator and a Spine component uses only
            // the Animator.
            return;
        }
        var spine = _target.GetComponentInChildren<SkeletonAnimation>();
        if (spine != null)
        {
            spine.AnimationName = AnimationName;
            return;
        }
        Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
    }
}
