/*
 * Describes one quest objective as a task type, an item id and a required count; the item
 * constructors make it an item-get task. Progress is kept on the instance only when
 * QuestConnections.NeedSaveProgress holds for the type. Otherwise progress is read live from
 * QuestConnections, and assignments are ignored.
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	[Serializable]
	public class QuestTask
	{
		public QuestTaskType type;
		[TypeSwitch(typeof(ItemDatabase))] public int itemID;
		public int itemCount = 1;

		[NonSerialized]
		protected int _progress;
		public QuestTask()
		{
		}

		public QuestTask(int _itemId, int _count)
		{
			this.itemID = _itemId;
			this.itemCount = _count;
			this.type = QuestTaskType.Items_Get;
		}

		/// <summary>
		/// The item's Count is truncated to int.
		/// </summary>
		public QuestTask(Item _item) : this(_item.id, (int) _item.Count)
		{

		}
		public QuestTask(ItemData _item, int _count) : this(_item.id, _count)
		{ }

		public ItemData Data
		{
			get { return ItemDatabase.instance[this.itemID]; }
		}

		public Item Item
		{
			get { return new Item(Data, this.itemCount); }
		}

		public int progress
		{
			get
			{
				return QuestConnections.NeedSaveProgress(type) ? _progress : QuestConnections.GetTaskProgress(this);
			}
			set
			{
				if (QuestConnections.NeedSaveProgress(type))
					_progress = value;
			}
		}

		public override string ToString()
		{
			return type + ", need " + ItemDatabase.instance[itemID].name + " x " + itemCount + ". Progress: "+progress;
		}

		public static explicit operator Item(QuestTask _info)
		{
			return new Item(_info.itemID, _info.itemCount);
		}
	}
}
