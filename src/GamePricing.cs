using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Hard currency (gem) prices for skipping waiting time: one gem per started SecondsPerHard
/// seconds left. TimePriceCalculate handlers may change every such price (a tutorial makes them
/// free); adding or removing one raises PriceCalculationModified so shown prices refresh.
/// </summary>
public static class GamePricing
{
	public delegate void PriceHandler(ref int _price);

	public const float SecondsPerHard = 300f;

	private static PriceHandler timePriceCalculate;

	public static event PriceHandler TimePriceCalculate
	{
		add
		{
			timePriceCalculate += value;
			if (PriceCalculationModified != null) PriceCalculationModified();
		}
		remove
		{
			timePriceCalculate -= value;
			if (PriceCalculationModified != null) PriceCalculationModified();
		}
	}

	public static event Action PriceCalculationModified;

	/// <summary>
	/// Price of skipping _seconds; nothing left costs nothing.
	/// </summary>
	public static int SpeedUpPrice(float _seconds)
	{
		int price = _seconds > 0 ? Mathf.CeilToInt(_seconds / SecondsPerHard) : 0;
		if (timePriceCalculate != null)
		{
			timePriceCalculate(ref price);
		}
		return price;
	}

	/// <summary>
	/// Price of finishing the job now.
	/// </summary>
	public static int SpeedUpPrice(EntityJob _job)
	{
		return _job == null ? 0 : SpeedUpPrice((float)(_job.endingTime - Clocks.time));
	}

	/// <summary>
	/// Price of finishing the queue's current job now.
	/// </summary>
	public static int SpeedUpPrice(ComponentJobQueueData _jobs)
	{
		return _jobs == null ? 0 : SpeedUpPrice(_jobs.GetCurrentJob());
	}

	/// <summary>
	/// Sum of the current job prices of every queue.
	/// </summary>
	public static int SpeedUpPrice(ComponentJobQueueData[] _jobs)
	{
		int price = 0;
		if (_jobs != null)
		{
			foreach (var jobs in _jobs)
			{
				price += SpeedUpPrice(jobs);
			}
		}
		return price;
	}

	/// <summary>
	/// Price of a quest timer that ends at _endTime (a Clocks.time value).
	/// </summary>
	public static int SpeedUpPrice(Mimenia.SDK.Quests.QuestType _type, long _endTime)
	{
		return SpeedUpPrice((float)(_endTime - Clocks.time));
	}
}
