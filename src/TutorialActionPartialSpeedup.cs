/*
 * Shortens the current job of each target that has a job queue, then completes at once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Урезает время у сущности до 3х минут
/// </summary>
public class TutorialActionPartialSpeedup : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/SpeedupPartial";

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            DoSpeedup(target.GetData<ComponentJobQueueData>());
        }
        Complete();
    }

    public static void DoSpeedup(ComponentJobQueueData _job)
    {
        if (_job == null) return;
        var j = _job.GetCurrentJob();
        // Only timers above 180 change. endingTime moves earlier by Timer − 180, so a Timer of 600
        // moves it back by 420.
        if (j != null && j.Timer > 180)
        {
            j.endingTime = j.endingTime - j.Timer + 180;
        }
    }
}
