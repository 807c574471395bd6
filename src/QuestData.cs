/*
 * Describes one quest in the quest database: category, localized title and text, the level
 * required to start it, prerequisite quests, base reward, and the holder and order objects that
 * run it. Stages exposes the order's acts, and the category is exchanged with the database as a
 * byte through the QuestCategory enum.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

[Serializable, ExecuteInEditMode]
public class QuestData : DatabaseEntry
{
	public QuestCategory Category;

	public StringLocale Title;
	public StringLocale Description;

	[Tooltip("Уровень игрока с которого данный квест может быть запущен")]
	public int Level = 1;

	[Tooltip("Иконка моба, дающего квест")]
	public Sprite GiverImage;

	[Tooltip("Список квестов, необходимых для завершения прежде чем данный квест может быть запущен")]
	public QuestData[] RequiredQuests = new QuestData[0];

	[Tooltip("Награда за выполнение квеста")]
	public Item[] Reward = new Item[0];

	[SerializeField]
	private GameObject holder;

	[SerializeField]
	private QuestActionsOrder order;

	[Tooltip("Использовать ли отложенный запуск для квеста.")]
	public bool UsePending = true;

	[Tooltip("Скрывать маркер нового квеста при первом показе.")]
	public bool CanBeNew = true;

	public GameObject Holder { get { return holder; } }
	public QuestActionsOrder Order { get { return order; } }

	/// <summary>
	/// Requires an order to be assigned; the list is the order's own, not a copy.
	/// </summary>
	public List<QuestActions> Stages { get { return this.Order.Acts; } }

	/// <summary>
	/// Returns null when the position has no stage.
	/// </summary>
	public QuestActions GetStage(int _position)
	{
		return Stages.Get(_position, (QuestActions) null);
	}

	#region DatabaseEntry

	/// <summary>
	/// Quests have no component list.
	/// </summary>
	public override List<ScriptableObject> ComponentList()
	{
		return null;
	}

	public override string GetCategoryKey()
	{
		return Category.ToString();
	}

	public override byte GetCategoryID()
	{
		return (byte) Category;
	}

	public override void SetCategory( byte _categoryID )
	{
		Category = (QuestCategory)_categoryID;
	}

	#endregion
}
