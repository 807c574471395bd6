using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Простое действие, добавляющее работу у цели, и завершающее ее 
/// </summary>
public class TutorialActionJobAdd : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/JobAdd";
    /// <summary>
    /// Работа, добавляемая на выполнение. Для прикола можно поставить выращивать морковь на лимонном дереве. Можно не указывать. 
    /// </summary>
    [Tooltip("Работа, добавляемая на выполнение. Для прикола можно поставить выращивать морковь на лимонном дереве. Можно не указывать.")]
    public ItemData Job;
    /// <summary>
    /// Если true, то работа будет добавлена только производствам без работы и дропа.
    /// </summary>
    [Tooltip("Если true, то работа будет добавлена только производствам без работы и дропа.")]
    public bool FreeOnly = true;
    /// <summary>
    /// Если true, то завершит все выполнеямые работы у сущностей. Совсем все.
    /// </summary>
    [Tooltip("Если true, то завершит все выполнеямые работы у сущностей. Совсем все.")]
    public bool InstantFinished = true;

    protected override void Begin()
    {
        // Sound is muted while jobs are added and finished in a burst, so their sounds are not
        // played all at once.
        SoundManager.ForceMute(true);
        if(Job != null || InstantFinished)
        {
            foreach (var target in Owner.Targets)
            {
                var data = target.GetData<ComponentJobQueueData>();
                if (data == null) continue;
                // Builders never get the job, but their queues are still finished instantly below.
                if (!(target is EntityBuilder) && Job != null)
                {
                    if (!FreeOnly || (!data.GotJob() && !data.GotDrop()))
                    {
                        var j = data.AddJob(Job);
                        if (j == null)
                        {
                            // The message lists every target name to help locate which object
                            // refused the job.
                            string s = "Error adding job for object " + target.name + " at " + Owner + ", " + Root + ". Full list: ";
                            for (int i = 0; i < Owner.Targets.Count; i++)
                            {
                                if (i > 0) s += ", ";
                                s += Owner.Targets[i].name;
                            }
                            Debug.LogError(s);
                        }
                    }
                }
                // Every queued job is run to the end, not just the one added here.
                if (InstantFinished) {
                    while(data.GetCurrentJob() != null) data.DoCurrentJob();
                }
            }
        }
        SoundManager.ForceMute(false);
        Complete();
    }
}
