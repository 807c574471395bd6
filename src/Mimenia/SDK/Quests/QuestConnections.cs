/*
 * Hooks that tie the generic quest system to items. They map reward and task types to ItemCategory
 * and ItemDatabase, and return null for every other type. CountBasicRewards rolls item counts for
 * a quest's tasks and prepends currency and experience rewards. Task progress for item tasks is
 * read from the current inventory. The giver, icon and state hooks have fixed results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
	public static class QuestConnections
	{
		public static Type GetQuestObjectCategory(QuestRewardType type)
		{
			if (type == QuestRewardType.Items) return typeof(ItemCategory);
			
            return null;
		}

		public static Type GetQuestObjectCategory(QuestTaskType type)
		{
			if (type == QuestTaskType.Items_Get || type == QuestTaskType.Items_Sell || type == QuestTaskType.Items_Use) return typeof(ItemCategory);
			
            return null;
		}

		public static Database GetQuestObjectDB(QuestRewardType type)
		{
			if (type == QuestRewardType.Items) return ItemDatabase.instance;
			
            return null;
		}
		public static Database GetQuestObjectDB(QuestTaskType type)
		{
			if (type == QuestTaskType.Items_Get || type == QuestTaskType.Items_Sell || type == QuestTaskType.Items_Use) return ItemDatabase.instance;
			
            return null;
		}

		public static List<int> GetAvaliableTasks(QuestTaskType task, List<int> categoryList)
		{
			List<int> __list = new List<int>();
			if (task == QuestTaskType.Items_Sell)
			{
				List<ItemCategory> __canBuy = new List<ItemCategory>();
				foreach (int __it in categoryList) __canBuy.Add((ItemCategory)__it);
			}
			return __list;
		}

		public static void CountBasicRewards(QuestInfo quest)
		{
			int __totalBasicPrice = 0;
			int __totalExp = 0;
			foreach (QuestTask __task in quest.tasks)
			{
				ItemData __data = (ItemDatabase.instance[__task.itemID]);
				if (quest.type == QuestType.Citizen)
				{
					// Random.Range on ints excludes the maximum. At player level 10 with item
					// level 2, the maximum is 2 + 8 / 8 = 3, so a citizen task asks for 1 or 2.
					int __addMax = 2 + ((Player.Current.level - __data.Level) / 8);
					int __addMin = 1;

					__task.itemCount = UnityEngine.Random.Range(__addMin, __addMax);
				}
				else
				{
					// Level 10 with item level 4 gives a maximum of 4 + 6 / 3 = 6 and a minimum of
					// 1 + 6 / 5 = 2, so the count is 2 to 5.
					int __addMax = 4 + ((Player.Current.level - __data.Level) / 3);
					int __addMin = 1 + ((Player.Current.level - __data.Level) / 5);

					__task.itemCount = UnityEngine.Random.Range(__addMin, __addMax);
				}

				// Below level 6 the count is capped by what the player holds, at least 1, and for
				// resources by 2 fewer than held.
				if (Player.Current.level < 6)
				{
					int __maxVaule = Mathf.Max(1, Player.Current.Items.ItemCount(__task.itemID));
					if (__data.category == ItemCategory.Resource) __maxVaule = Mathf.Max(1, (__maxVaule - 2));
					
					__task.itemCount = Mathf.Clamp(__task.itemCount, 1, __maxVaule);
				}

				__totalBasicPrice += (__data.basicPrice * __task.itemCount);
				__totalExp += Mathf.FloorToInt(__data.expOnUse * __task.itemCount);
			}

			List<QuestReward> __rewardList = new List<QuestReward>();
			QuestReward __reward = new QuestReward()
			{
				type = QuestRewardType.Items,
				itemID = ItemDatabase.instance.basicCurrencyId,
				itemCount = __totalBasicPrice
			};
			__rewardList.Add(__reward);
			__reward = new QuestReward()
			{
				type = QuestRewardType.Items,
				itemID = ItemDatabase.instance.expId,
				itemCount = (quest.type == QuestType.Citizen ? 5 : Mathf.Max(__totalExp, 1)),
				visibility = (quest.type == QuestType.Citizen ? QuestRewardVisibility.Hidden : QuestRewardVisibility.Normal)
			};
			__rewardList.Add(__reward);

			// Rewards already set on the quest are kept after the two computed ones, and the whole
			// list replaces quest.rewards.
			if (quest.rewards != null && quest.rewards.Count > 0) __rewardList.AddRange(quest.rewards);

			quest.rewards = __rewardList;
		}

		public static bool CheckRewardUnlock(QuestRewardWeight reward)
		{
			return true;
		}

		public static bool CheckQuestGiverUnlock(QuestType type, byte id)
		{
			return true;
		}

		public static bool NeedSaveProgress(QuestTaskType type)
		{
			// Item sell and get tasks take their progress from the live inventory count in
			// GetTaskProgress, so their progress is not stored.
			return type != QuestTaskType.Items_Sell && type != QuestTaskType.Items_Get && type != QuestTaskType.Entity_Get;
		}
		public static int GetTaskProgress(QuestTask task)
		{
			if (task.type == QuestTaskType.Items_Sell || task.type == QuestTaskType.Items_Get)
			{
				return (Player.Current.Items.ItemCount(task.itemID));
			}

			return 0;
		}

		public static Sprite GetQuestIcon(QuestType type, byte giver)
		{
			return null;
		}

		public static string GetQuestName(this QuestManagerBasic _manager, QuestInfo quest)
		{
			return "order_details";
		}

		public static void SetPending(QuestInfo quest)
		{
		}
		public static void SetActive(QuestInfo quest)
		{
		}
		public static void SetActiveOnLoad(QuestInfo quest)
		{
		}
		public static bool SetDone(QuestInfo quest)
		{
			return true;
		}
	}
}
