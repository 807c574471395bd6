/*
 * Counts timeText down once a second from fullTime while the enclosing WindowBase stays open;
 * StartTimer stops any earlier countdown and restarts from the full value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;

public class TimerInAnimation : MonoBehaviour
{
	[SerializeField]
	Text timeText;

	[SerializeField]
	float fullTime = 180;

	float currentTime;

    void StartTimer()
    {
        StopAllCoroutines();
        currentTime = fullTime;
        timeText.text = Clocks.SecToTime(currentTime);
        StartCoroutine(UpdateTimer());
    }

    IEnumerator UpdateTimer()
    {
        WindowBase parentWindow = GetComponentInParent<WindowBase>();
        // Without a parent WindowBase the loop never runs, and the full time stays shown.
        while (parentWindow != null && parentWindow.IsOpened)
        {
            yield return new WaitForSeconds(1);
            currentTime -= 1;
            timeText.text = Clocks.SecToTime(currentTime);
        }
    }
}
