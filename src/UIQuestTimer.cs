/*
 * Counts down the boat quests' return time on a label once a second and, when a gem label exists,
 * shows the speed-up price.
 */
using System.Collections;
using UnityEngine;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Tools;

public class UIQuestTimer : MonoBehaviour
{
	[SerializeField] UnityEngine.UI.Text timeText;
	[SerializeField] UnityEngine.UI.Text gemCount;

	private long delta;

	/// <summary>
	/// Setting true starts the countdown through Init; setting false stops its coroutine.
	/// </summary>
	public bool Active { set { if (value) Init(); else StopAllCoroutines(); } }

	#region MonoBehaviour

	public void Init()
	{
		SetProgress(Player.Current.BoatQuests.ReturnTime);
		StartCoroutine(UpdateProgress());

        if (gemCount != null)
            gemCount.text = GamePricing.SpeedUpPrice((float)(Player.Current.BoatQuests.ReturnTime - Clocks.time)).ToString();
	}

	void SetProgress(long _seconds)
	{
		delta = _seconds - Clocks.time;

		// Math.Abs keeps the label positive; a delta of -30 shows 30 seconds.
		timeText.text = Clocks.SecToTime(Math.Abs(delta));

        if (gemCount != null)
            gemCount.text = GamePricing.SpeedUpPrice((float)(Player.Current.BoatQuests.ReturnTime - Clocks.time)).ToString();
	}

	/// <summary>
	/// Ends once delta is zero or below.
	/// </summary>
	IEnumerator UpdateProgress()
	{
		while (delta > 0)
		{
			yield return new WaitForSeconds(1);

			SetProgress(Math.Abs(Player.Current.BoatQuests.ReturnTime));
		}
	}

	#endregion
}
