/*
 * Spawns a named effect from the "particles" pool at the first target's position, plays all its
 * particle systems, and schedules its return to the pool. The action completes immediately.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Действие, вызывающее спецэффект в указанной цели
/// </summary>
public class TutorialActionPlayEffect : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Visual/PlayEffect";
    /// <summary>
    /// Название эффекта для вызова
    /// </summary>
    public string EffectName = "Puff";

    protected override string Autoname()
    {
        return "PlayEffect: " + EffectName;
    }

    protected override void Begin()
    {
        if (Owner.Targets.Count > 0 || Owner.UITargets.Count > 0)
        {
            // An entity target takes priority over UI targets, and only the first one is used.
            var position = Owner.Targets.Count > 0 ? Owner.Targets[0].ViewObjectWorldPosition : Owner.UITargets[0].transform.position;
            PlayEffect(position);
        }
        Complete();
    }

    private void PlayEffect(Vector3 _position)
    {
        SpawnPool pool = PoolManager.Pools["particles"];
        var instance = pool.Spawn(EffectName);
        instance.transform.position = _position;
        var particles = instance.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var particleSystem in particles)
        {
            particleSystem.Play();
        }
        // Hands the instance back to the pool after a 4-second delay rather than at once.
        pool.Despawn(instance, 4);
    }
}
