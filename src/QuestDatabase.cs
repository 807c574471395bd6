/*
 * Typed access to the quest entries, kept as a singleton: the first constructed instance is kept,
 * and otherwise Instance falls back to DataManager.quests.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class QuestDatabase : Database
{
	private static QuestDatabase instance;

	public QuestDatabase()
	{
		if (instance == null)
			instance = this;
	}

	public QuestData this[ int id ]
	{
		get { return (QuestData) base[id]; }
	}
	
	public static QuestDatabase Instance
	{
		get
		{
			if ( instance == null )
			{
				instance = DataManager.quests;
			}

			return instance;
		}
	}

	/// <summary>
	/// Linear scan over all entries; returns an empty list when no quest has the category.
	/// </summary>
	public List<QuestData> GetByCategory( QuestCategory _cat )
	{
		var lst = new List<QuestData>( 10 );
		foreach ( QuestData v in entries )
		{
			if (v.Category == _cat)
				lst.Add( v );
		}

		return lst;
	}

	public override string GetCategory( byte _index )
	{ 
		return ((QuestCategory)_index).ToString();
	}

}
