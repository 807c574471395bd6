/*
 * Claims all pending drop from the job queue of each entity target, skipping targets without a job
 * queue, then completes at once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Items;

/// <summary>
/// Collects drop of targeted entities.
/// </summary>
public class TutorialActionCollectDrop : TutorialAction
{
    #region — Constants —

    public const string Name = "Entities/Collect";

    #endregion

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            var jobs = target.GetData<ComponentJobQueueData>();
            if (jobs == null) continue;
            jobs.ClaimDropAll(true, null);
        }
        Complete();
    }
}
