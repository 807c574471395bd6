/*
 * Window that shows the daily entity's current job countdown, refreshed once a second, with the
 * rewards text set to 10. It closes itself when there is no job or when the timer runs out.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIMoneyTree : WindowBase
{
    public Button closeButton;
    public Text textTime;
    public Text textRewards;
    public Animator mob;

    public override void OnShow()
    {
        if (EntityDaily.Current.CurrentJob != null)
        {
            StartCoroutine(ResetTime());
        }
        else
        {
            Close();
        }

        // The listener added on every show is removed in OnHide, so repeated openings do not stack
        // Close calls.
        closeButton.onClick.AddListener(Close);
        textRewards.text = 10.ToString();
        base.OnShow();
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        base.OnHide();
    }

    IEnumerator ResetTime()
    {
        var job = EntityDaily.Current.CurrentJob;
        while (job != null && job.Timer > 0)
        {
            textTime.text = Clocks.SecToTime(job.Timer);
            yield return new WaitForSeconds(1f);
        }
        Close();
    }
}
