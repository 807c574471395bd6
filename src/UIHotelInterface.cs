/*
 * Shows the hotel screen. It has a joy gauge fed by the secondary currency count and one
 * UIHotelRewards line per reward group. It also shows a countdown to the next 21:00 and a parrot
 * that plays random animations. OnShow starts the countdown and parrot coroutines, wires the close
 * button and the opened event, and calls Init. OnHide stops both coroutines and unwires those.
 * Init maps joy onto the gauge piecewise and rebuilds the reward lines only when their count
 * changes.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIHotelInterface : WindowBase
{
	#region Interface Parameters
	[Tooltip("Кнопка закрытия окна")]
	public Button CloseButton;

	[Header("Приборы измерения радости")]
	[Tooltip("Полоска индикатора заполнения радости")]
	public Image ScaleImage;
	[Tooltip("Процент заполнения индикатора для каждого уровня радости")]
	public float[] IndicatorLevels = new float[] { 0.2f, 0.5f, 0.8f };
	[Tooltip("Текст текущего значения радости")]
	public Text JoyValue;

	[Header("Префабы для генерации список")]
	public UIHotelRewards RewardLinePrefab;
	public Transform RewardLineHolder;

	[Header("Прочее")]
	[Tooltip("Время до сброса радости")]
	public Text TimeText;
	#endregion
	[SerializeField]
	private Animator myAnimator;
	public float animDelay = 8f;
	/// <summary>
	/// установка индикатора
	/// </summary>
	/// <param name="percent">Величина в попугаях. Должна быть в пределах от 0 до 1 включительно</param>
	private void SetScale(float percent)
	{
		ScaleImage.fillAmount = percent;
	}
	/// <summary>
	/// Запускается каждый раз при открытии меню. Если что-то поменялось в магазине то просто запускается это
	/// </summary>
	private void Init()
	{
		ZooRewards zoo = Player.Current.Zoo;

		int JoyCount = Player.Current.Items.ItemCount(ItemDatabase.instance.secondaryCurrency.id);
		bool lastJoyIteration = false;
		float lastJoyScale = 0;
		float lastJoyCount = 0;
		JoyValue.text = JoyCount.ToString();
		IntPair[] levels = zoo.CurrentRequirements.Requirements;
		// Each level's Left is a threshold, and joy between two thresholds fills between their
		// IndicatorLevels. For example, with Left 10 and 20, levels 0.2 and 0.5, and joy 15, the
		// fill is 0.2 + (5 / 10) * 0.3 = 0.35. IndicatorLevels needs an entry for each level
		// reached.
		for (int i = 0; i < levels.Length; i++)
		{
			int joyLevel = levels[i].Left;

			if(!lastJoyIteration)
			{
				if (JoyCount < joyLevel)
				{
					// lastJoyCount is a float, so this division is not integer division.
					SetScale((lastJoyScale) + ((JoyCount - lastJoyCount) / (joyLevel - lastJoyCount)) * (IndicatorLevels[i] - (lastJoyScale)));
					lastJoyIteration = true;
					break;
				}
				lastJoyCount = joyLevel;
				lastJoyScale = IndicatorLevels[i];
			}
		}
		// Past every threshold, the last level's Left to Right range fills from the last indicator
		// level up to 1. With Left 30, Right 50, last level 0.8 and joy 40, that is 0.8 + 0.2 * 10
		// / 20 = 0.9.
		if(!lastJoyIteration)
		{
			// The levels array must not be empty here.
			var lastRequirement = levels.Last();
			if(JoyCount >= lastRequirement.Right)
			{
				SetScale(1);
			}
			else
			{
				SetScale(IndicatorLevels.Last() + (1 - IndicatorLevels.Last()) * (JoyCount - lastRequirement.Left) / (lastRequirement.Right - lastRequirement.Left));
			}
		}

        if (lines == null || lines.Length != zoo.Rewards.Length)
        {
            lines = new UIHotelRewards[zoo.Rewards.Length];

            for (int i = RewardLineHolder.childCount - 1; i >= 0; i--)
            {
                var transform = RewardLineHolder.GetChild(i);
                // Only active children are destroyed, so an inactive template child under the
                // holder survives.
                if (transform.gameObject.activeSelf)
                {
                    Destroy(transform.gameObject);
                }
            }

            // Lines are created from the last index down, and each SetParent appends a child, so
            // the highest-index reward group ends up first in the holder.
            for (int i = zoo.Rewards.Length - 1; i >= 0; i--)
            {
                var line = Instantiate(RewardLinePrefab.gameObject).GetComponent<UIHotelRewards>();
                line.transform.SetParent(RewardLineHolder, false);
                lines[i] = line;
                line.gameObject.SetActive(true);
            }
        }
        for (int i = lines.Length - 1; i >= 0; i--)
		{
			lines[i].Init(zoo.Rewards[i]); 
		}
	}

    #region basicUI

    private UIHotelRewards[] lines;

	public override void OnShow()
	{
		StartCoroutine(updateRoutine());
		StartCoroutine(UpdateParrotAnimation());
		CloseButton.onClick.AddListener(Close);

		OnThisOpened += OnOpened;

		Init();
	}
	public override void OnHide()
	{
        // This also ends the endless parrot loop, which never stops by itself.
        base.StopAllCoroutines();
		CloseButton.onClick.RemoveAllListeners();

        OnThisOpened -= OnOpened;
    }

	private void OnOpened()
	{
		// Each opening calls TakeReward with ProcessMethod.Unknown and DisplayType.DoNotShow.
		Player.Current.Zoo.TakeReward(ProcessMethod.Unknown, false, DisplayType.DoNotShow, false);
	}

	IEnumerator updateRoutine()
	{
		var waiter = new WaitForSeconds(30);
		var now = DateTime.Now;

        // Targets today's 21:00 before 21:00 and tomorrow's at or after it; at 22:15 the target is
        // the next day's 21:00.
        var targetTime = new DateTime(now.Year, now.Month, now.Day, 21, 0, 0) + new TimeSpan(now.Hour < 21 ? 0 : 1, 0, 0, 0);
    while (now < targetTime)
		{
			now = DateTime.Now;
			TimeText.text = Clocks.SecToTime((float)(targetTime - now).TotalSeconds);

			// The countdown text refreshes every 30 seconds; once the target passes, the player is
			// saved and Init redraws the window.
			yield return waiter;
		}
		yield return null;
        Player.Current.Save(false, false);
        Init();
	}
	#endregion

	//Запускает разную анимацию для попугая
	private void StartParrotRandomAnimation()
	{
		// The integer Range excludes 5, so states "1" to "4" are picked, one every animDelay
		// seconds.
		int iterator = UnityEngine.Random.Range(1, 5);
		myAnimator.CrossFade(iterator.ToString(),0);
	}
	//запускает анимацию
	private IEnumerator UpdateParrotAnimation()
	{
		while (true)
		{
			StartParrotRandomAnimation();
			yield return new WaitForSeconds(animDelay);
		}
	}
}
