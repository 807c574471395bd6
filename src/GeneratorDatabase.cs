/*
 * Holds generator entries with per-category generation settings, and filters them by category or
 * by an item offered among their special rewards. Every lookup casts entries to GeneratorData, so
 * an entry of another type in the list throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Quests;
using UnityEngine;

[ExecuteInEditMode]
public class GeneratorDatabase : Database {
	#region Categories
	[Serializable]
	public class CategorySettings {
		public QuestType category;
		public QuestTaskType taskType;
		public byte minElements;
		public byte maxElements;
		public bool allowSameItems;
		public bool multyTasking;
		public byte bonusProb;
		public QuestRewardVisibility showSpecReward;
	}
	public List<CategorySettings> categorySettings = new List<CategorySettings>();
	#endregion

	public GeneratorData this[int id] { get { return (GeneratorData)base[id]; } }

	public List<DatabaseEntry> GetByCategory( QuestType cat ){
		return entries.FindAll( e => ((GeneratorData)e).Category == cat );
	}
	public List<DatabaseEntry> GetByCategory( params QuestType[] cat ){
		// An entry matches when its category is found anywhere in cat.
		return entries.FindAll( e => cat.IndexOf(((GeneratorData)e).Category) >= 0 );
	}

	/// <summary>
	/// Produce list of generators wich can contain the item
	/// </summary>
	/// <returns>List of generators.</returns>
	/// <param name="_item">Needed entity</param>
	public List<GeneratorData> GetProducers( ItemData _item ){
		var result = new List<GeneratorData>();
		foreach ( GeneratorData question in entries ) {
			// A generator is added once when any of its reward weights names the item's id,
			// however many of them match.
			if( question.specialRewards.Contains( t => t.itemID == _item.id ) )
				result.Add( question );
		}
		return result;
	}

	/// <summary>
	/// Category-unsafe method
	/// </summary>
	public override string GetCategory( byte _index ){
		// No range check is made: a byte outside QuestType yields its number as text, so 200 gives
		// "200".
		return ((QuestType)_index).ToString();
	}

	public static new GeneratorDatabase instance { get { return DataManager.generators; } }
}
