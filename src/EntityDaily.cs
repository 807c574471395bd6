/*
 * Runs the daily bonus money tree: a job-queue entity whose drops, worth the bonus for the current
 * streak day, are rebuilt by Refresh whenever the collected flag is set. On a date change the
 * collected flag resets and the streak advances when Player.IsDaily holds, otherwise it resets to
 * 0; it also wraps to 0 past the bonus table. A separate growth state goes from small to middle
 * when the timer job finishes, from middle to big on a tap, and from big to big_def when the
 * controller's animation ends and 10 gems are granted. Serialize stores the flag, the streak and
 * the growth state.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Plugins;
using Prime31;
using UnityEngine;
using System.Collections.Generic;
using System;
using Mimenia.SDK.Plugins;

public class EntityDaily : EntityBase
{
	/// <summary>
	/// StartTimer uses this as the job length; a value of zero or less makes it use
	/// Clocks.TillDaily instead.
	/// </summary>
	public static int Length = 86400;
	private bool isCollected;

	private ComponentAnimatorData anim;
	private ComponentJobQueueData jobs;

	/// <summary>
	/// Init allows clicks only from this player level.
	/// </summary>
	public const int NeedLevel = 5;
	public const int moneyTreeFirstReward = 10;

	private MoneyTreeState currentTreeState;

	public static EntityDaily Current
	{
		get { return Player.Current.Entities.GetEntities<EntityDaily>().Get(0); }
	}

	public int InARow { get; private set; }
	/// <summary>
	/// The setter rebuilds drops through Refresh; Deserialize writes the field directly, so no
	/// Refresh happens there.
	/// </summary>
	public bool IsCollected
	{
		get
		{
			return isCollected;
		}
		private set
		{
			isCollected = value;
			Refresh();
		}
	}

	protected override void Init()
	{
		base.Init();

		var data = GetData<ComponentMapObjectData>();
		if (data != null)
		{
			data.IsDraggable = false;

			data.IsClickableSet(this, Player.Current.level >= NeedLevel, 5);

			// A first tap opens the money tree window while a job runs, grows a middle tree to big
			// and resets the streak, returns false for an uncollected bonus, and otherwise shows
			// the come-tomorrow text.
			data.OnSelectFirst += (_b) =>
			{
				if (CurrentJob != null)
				{
					GUIManager.Instanse.OpenWindow<UIMoneyTree>();
					return true;
				}

				if (currentTreeState == MoneyTreeState.middle)
				{
					PlayGrowAnim(MoneyTreeState.big);
					InARow = 0;
					// OnAnimationFinish unsubscribes itself after granting the reward.
					MoneyTreeController.OnAnimationFinish += OnAnimationFinish;
					return true;
				}

				if (!IsCollected)
				{
					return false;
				}
				else
				{
					SoaringText.instance.Init(Language.Get("dailyComeTomorrow"));
				}

				return true;
			};
			data.OnSelectSecond += (_b) => GUIManager.Instanse.OpenWindow<UIDailyBonus>();
		}

		anim = GetData<ComponentAnimatorData>();
		jobs = GetData<ComponentJobQueueData>();

		jobs.OnDropClaimed += (_data, _drop) =>
		{
			anim.SwitchToState("harvest");
		};

		jobs.OnDropsClaimed += (_data) =>
		{
			IsCollected = true;
			anim.SetBool("IsReady", false);
		};
	}

	public bool CollectAll()
	{
		if (IsCollected) return false;

		// The claim must succeed before the bonus counts as collected.
		if (!jobs.ClaimDropAll()) return false;

		IsCollected = true;
		Refresh();
		return true;
	}

	public void Refresh()
	{
		if (!isCollected)
		{
			// coinItem is the item handed out for this streak day; bonus holds the gem and coin
			// amounts.
			var coinItem = ClickerManager.Instance.DailyBonus[InARow];
			var bonus = ClickerManager.Instance.DailyBonusFind(InARow);
			var gems = bonus.Gems;
			var coins = bonus.Coins;

			var drops = new List<EntityDrop>(moneyTreeFirstReward);

			int totalLootAmount;
			float eachLootBonus;

			// With gems, the coins go into two drops and the gems are spread over the rest;
			// without gems the coin total is spread.
			if (gems == 0)
			{
				totalLootAmount = coins;
				eachLootBonus = moneyTreeFirstReward;
			}
			else
			{
				totalLootAmount = gems;
				if (coins > 0)
				{
					eachLootBonus = 8f;
					// Example: 15 coins give drops of (byte)7.5 = 7 and 15 - 7 = 8.
					var c = (byte) (coins/2f);
					drops.Add(new EntityDrop(Player.Current.Items.Coins.Data, c));
					drops.Add(new EntityDrop(Player.Current.Items.Coins.Data, coins - c));
				}
				else eachLootBonus = moneyTreeFirstReward;
			}

			// Example: total 25 with 10 per share gives base 2, remainder 5 and randomPart 0.5;
			// drops alternate 2 and 3, ten drops summing to 25.
			var baseAmount = Mathf.FloorToInt(totalLootAmount/eachLootBonus);
			// A total below one share floors to 0; the ceiling gives 1, so the loop still ends.
			// Example: total 3 gives three drops of 1.
			if (baseAmount == 0) baseAmount = Mathf.CeilToInt(totalLootAmount/eachLootBonus);
			var addRealAmount = Math.Max(0, (totalLootAmount - baseAmount*eachLootBonus));
			var randomPart = addRealAmount/eachLootBonus;
			float randomRealSum = 0;
			while (totalLootAmount > 0)
			{
				var myDrop = baseAmount;

				randomRealSum += randomPart;

				if (randomRealSum >= 1)
				{
					var wholePart = Mathf.FloorToInt(randomRealSum);
					myDrop += wholePart;
					randomRealSum -= wholePart;
				}
				drops.Add(new EntityDrop(coinItem.Data, (byte) Math.Min(255, myDrop)));
				totalLootAmount -= myDrop;
			}
			jobs.SetDrop(drops);
		}
		else
		{
			jobs.ClearDrop();
		}
		anim.SetBool("IsReady", !isCollected);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		// Only growth states below 4 replay their grow animation when the view appears.
		if((int)currentTreeState < 4)
			PlayGrowAnim(currentTreeState);
		Refresh();
	}

	public override JsonObject Serialize()
	{
		var obj = base.Serialize();
		// A date change seen during saving resets collection and updates the streak before
		// writing.
		if (Player.IsDateChangedNow)
		{
			IsCollected = false;
			InARow = Player.IsDaily ? InARow + 1 : 0;
			if (InARow >= ClickerManager.Instance.DailyBonus.Length)
				InARow = 0;
		}
		obj["cl"] = IsCollected;
		obj["row"] = InARow;
		obj["state"] = (int)currentTreeState;
		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		jobs.ClearDrop();
		InARow = _data.Get("row", 0);
		currentTreeState = (MoneyTreeState) _data.Get("state", 0);
		// Reattaches the handler that fits the saved growth stage, since event subscriptions are
		// not serialized.
		if (currentTreeState == MoneyTreeState.small)
			jobs.OnProduceFinish += JobsOnOnProduceFinish;
		else if(currentTreeState == MoneyTreeState.big)
		{
			MoneyTreeController.OnAnimationFinish += OnAnimationFinish;
		}

		if (Player.IsDateChanged)
		{
			InARow = Player.IsDaily ? InARow + 1 : 0;
			if (InARow >= ClickerManager.Instance.DailyBonus.Length)
				InARow = 0;
		}
		// Collected survives loading only on the same date.
		isCollected = !Player.IsDateChanged && _data.Get("cl", false);
	}

	public EntityJob CurrentJob
	{
		get { return jobs.GetCurrentJob(); }
	}

	public void StartTimer()
	{
		if (CurrentJob == null)
		{
			if (Length <= 0)
			{
				jobs.AddJob(Clocks.TillDaily);
			}
			else
			{
				jobs.AddJob(Length);
			}
			jobs.OnProduceFinish += JobsOnOnProduceFinish;
		}
	}

	private void JobsOnOnProduceFinish(ComponentJobQueueData componentJobQueueData = null, EntityJob entityJob = null)
	{
		if(currentTreeState == MoneyTreeState.small)
			PlayGrowAnim(MoneyTreeState.middle);
		// One-shot: detaches after the first finished job.
		jobs.OnProduceFinish -= JobsOnOnProduceFinish;
	}

	public void PlayGrowAnim(MoneyTreeState state)
	{
		currentTreeState = state;
		if(currentTreeState == MoneyTreeState.small)
			StartTimer();

		if(currentTreeState > MoneyTreeState.small)
		{
			var data = GetData<ComponentMapObjectData>();
			data.IsClickableSet(this, true, 5);
		}

		// Looks up the controller under this entity's map object when no static instance is set.
		if(MoneyTreeController.Instance == null)
		{
			var data = GetData<ComponentMapObjectData>();
			if(data != null && data.mapObject != null)
				MoneyTreeController.Instance = data.mapObject.GetComponentInChildren<MoneyTreeController>();
		}

		if(MoneyTreeController.Instance != null)
			MoneyTreeController.Instance.PlayGrow(state);

		if(UIMainInterface.MainInterface != null)
		{
			// The money tree button is shown only while the tree is small.
			UIMainInterface.MainInterface.MoneyTreeButton.Active = currentTreeState == MoneyTreeState.small;
		}
	}

	private void OnAnimationFinish()
	{
		Player.Current.Items.AddItem(Player.Current.Items.Gems.id, 10, MoneyTreeController.Instance.gameObject, StatisticTag.FirstDailyBonus, ProcessMethod.Collect);
		Refresh();
		currentTreeState = MoneyTreeState.big_def;
		MoneyTreeController.OnAnimationFinish -= OnAnimationFinish;
	}
}
