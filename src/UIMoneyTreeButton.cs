/*
 * Button that shows itself when Active is set true, counts down the daily job timer once a second
 * and opens the money tree window on click. When the timer ends or there is no job, the coroutine
 * sets Active false, which hides the button and removes its listeners.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIMoneyTreeButton : Button
{
    public Text TextTime;

    public bool Active
    {
        set
        {
            gameObject.SetActive(value);
            if (value)
            {
                // Started after SetActive(true), because Unity cannot start a coroutine on an
                // inactive object.
                StartCoroutine(ResetTime());

                onClick.RemoveAllListeners();
                onClick.AddListener(() =>
                {
                    GUIManager.Instanse.OpenWindow<UIMoneyTree>();
                });
            }
            else
            {
                onClick.RemoveAllListeners();
            }
        }
    }

    IEnumerator ResetTime()
    {
        var job = EntityDaily.Current.CurrentJob;
        while (job != null && job.Timer > 0)
        {
            TextTime.text = Clocks.SecToTime(job.Timer);
            yield return new WaitForSeconds(1f);
        }
        Active = false;
    }
}
