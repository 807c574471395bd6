using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Простое действие, завершающее все выполняемые работы, и собирающее полученные предметы
/// </summary>
public class TutorialActionJobComplete : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/JobComplete";
    /// <summary>
    /// Собрать ли полученные предметы сразу после завершения
    /// </summary>
    [Tooltip("Собрать ли полученные предметы сразу после завершения")]
    public bool CollectDrop;

    /// <summary>
    /// Each job queue is run until empty; collecting the drop afterwards is optional.
    /// </summary>
    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            var data = target.GetData<ComponentJobQueueData>();
            if (data == null) continue;
            while (data.GotJob())
            {
                data.DoCurrentJob();
            }
            if (CollectDrop)
            {
                data.ClaimDropAll(false);
            }
        }
        Complete();
    }
}
