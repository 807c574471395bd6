/*
 * Shows an ancient's mob icon and counts down the current job in its job queue. The countdown text
 * updates once a second while a job exists and its timer is above zero.
 */
using System.Collections;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class AncientBubble : Bubble
{
    public Image MobImage;
    public Text timeText;
    private ComponentJobQueueData _currentJob;

    private IEnumerator ResetTime()
    {
        var job = _currentJob.GetCurrentJob();
        while (job != null && job.Timer > 0)
        {
            timeText.text = Clocks.SecToTime(job.Timer);
            yield return new WaitForSeconds(1f);
        }
    }

    public void Init(EntityAncient ancient)
    {
        _currentJob = ancient.GetData<ComponentJobQueueData>();
        var mob = AncientManager.Instance.GetMob(ancient);
        MobImage.sprite = mob.icon;

        StartCoroutine(ResetTime());
    }
}
