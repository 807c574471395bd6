/*
 * Filter that selects database entries. Its global data names a database, and its local data keeps
 * the chosen entries, exposing the first as Entry.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK {
	public class FilterDatabase : Filter<FilterDatabaseGlobalData, FilterDatabaseLocalData>
	{
		public override string GetFilterName() { return "Database Entry"; }
		public override string GetFilterDescription() { return "Filters by certain entry of database"; }
	}
}

public class FilterDatabaseGlobalData : FilterGlobalData {
	public Database Database;
	
	public System.Type GetDatabaseType()
	{
		// Runtime type of the assigned database, or null when none is set.
		return Database != null ? Database.GetType() : null;
	}
}

public class FilterDatabaseLocalData : FilterLocalData {
	public List<DatabaseEntry> entries = new List<DatabaseEntry>();

	/// <summary>
	/// Null when no entry is chosen.
	/// </summary>
	public DatabaseEntry Entry => entries.Count > 0 ? entries[0] : null;

	public void Init(Database _db) {
		entries.Clear();
	}
}
