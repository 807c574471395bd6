/*
 * Serializable quest generator entry keyed by a QuestType category, holding weighted special
 * rewards, task item IDs and premade quests. Duplicate copies the category onto the base clone,
 * and the byte members convert the category to and from an ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Quests;



[System.Serializable]
public class GeneratorData : DatabaseEntry {
	[SerializeField]
	QuestType category;
	public QuestRewardWeight[] specialRewards = new QuestRewardWeight[0];
	public List<int> taskItemIDs = new List<int>();
	public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();
	public int PremadeQuestMaxID = -1;

	#region Properties

	public QuestType Category {
		get{
			return category;
		}
		set{
			// Assigning the current value returns here, so SettingsFree and SetChanged run only on
			// a real change.
			if( category == value ) return;
			SettingsFree();
			category = value;
			SetChanged();
		}
	}
	#endregion
	public override List<ScriptableObject> ComponentList(){
		return null;
	}
	public override DatabaseEntry Duplicate( int _id ){
		var clone = (GeneratorData) base.Duplicate( _id );
		clone.Category = Category;
		return clone;
	}

	public override string GetCategoryKey(){
		return Category.ToString();
	}

	public override byte GetCategoryID(){
		return (byte)category;
	}

	public override void SetCategory( byte _categoryID ){
		Category = (QuestType)_categoryID;
	}
}
