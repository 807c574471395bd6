/*
 * Spine variant that sets SkeletonAnimation clip names directly, go while moving and a random idle
 * name on stop, with hash-based triggering turned off.
 */
using UnityEngine;

[RequireComponent(typeof (Billboard))]
public class UnitAppearance2DSpine : UnitAppearance
{
    [HideInInspector] public SkeletonAnimation skeleton;

    /// <summary>
    /// Replaces the base Awake entirely, so no Animator is looked up and no custom hashes are
    /// registered; trans and right are set here because CheckAnimDirection needs them.
    /// </summary>
    protected override void Awake()
    {
        skeleton = GetComponent<SkeletonAnimation>();
        if (!skeleton)
        {
            skeleton = GetComponentInChildren<SkeletonAnimation>(true);
        }
        trans = transform;
        right = Camera.main.transform.right;
    }

    public override void TriggerState(int activeStateID)
    {
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {

        CheckAnimDirection(position);
        if (skeleton != null)
            skeleton.AnimationName = "go";
    }

    /// <summary>
    /// Idle names are used as Spine animation names directly, without the hash table.
    /// </summary>
    public override void OnStop()
    {
        // An empty idle list does nothing, as Random.Range(0, 0) gives index 0.
        if (skeleton != null && idleAnimationStates.Count > 0)
            skeleton.AnimationName = idleAnimationStates[Random.Range(0, idleAnimationStates.Count)];

    }

    public override void OnDeath()
    {
    }

    public override void OnAttack(Vector3 position)
    {
    }

    public override void OnPause()
    {
    }

    public override void TurnToPlayer()
    {
    }

    public override void Flash()
    {
    }
}
