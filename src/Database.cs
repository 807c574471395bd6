/*
 * Provides the base for ScriptableObject databases that hold DatabaseEntry records. Each
 * constructed database registers itself in a static map keyed by its concrete type, through
 * Replace, and GetFirstInstance reads that map back. An id lookup first uses the id as an index
 * into sortedEntries when IsInRange accepts it, and falls back to a linear search of entries
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
#region Class Declaration

[ExecuteInEditMode]
public abstract class Database : ScriptableObject {

	private static Dictionary<System.Type,Database> instances = new Dictionary<System.Type,Database>();

	public static T GetFirstInstance<T>() where T: Database {
		// The key is the exact requested type, because registration uses GetType(), so asking for
		// a base type does not find a subclass instance.
		return (T)instances.GetOrDefault(typeof(T), null);
	}

    #region Serializable Fields
    [SerializeField]
	private DBComponentManager _components;
	#endregion // Serializable Fields
	#region Properties
    public DBComponentManager Components { get {
            return _components;
        }
    }
public DatabaseEntry this[int id]
{
    get
    {
        // The index path assumes sortedEntries[i] holds the entry whose id is i; the fallback
        // returns null when no entry matches.
        if (sortedEntries.IsInRange(id)) return sortedEntries[id];
        else return entries.Find(t => t.id == id);
    }
}

public DatabaseEntry First() {
    return entries.Count > 0 ? entries[0] : null;
}
	[SerializeField]
	protected DatabaseEntry[] sortedEntries = new DatabaseEntry[0];

	public List<DatabaseEntry> entries = new List<DatabaseEntry>();
	#endregion // Properties
	public Database() {
		instances.Replace (GetType(), this);
	}
	#region Methods
	public abstract string GetCategory(byte _index);
	#endregion // Methods

#region Extra
public int count { get { 
    return entries.Count; 
    } 
}
#endregion

#region MaxID
[SerializeField]
protected int _maxID = -1;
/// <summary>
/// A value of -1 means not yet computed. Once set, the value is kept and is not refreshed when
/// entries change.
/// </summary>
public int maxID { get { 
    if (_maxID >= 0) return _maxID; 
    _maxID = FindMaxID (); 
    return _maxID; 
    } 
}	
/// <summary>
/// Worked example: ids 3, 7 and 5 give 7. An empty list, or one with only negative ids, gives 0.
/// </summary>
protected int FindMaxID () {
    var res = 0;
    foreach (var e in entries) {
        if (e.id > res) {
            res = e.id;
        }
    }
    return res;
}
#endregion
public override int GetHashCode()
{
    var res = base.GetHashCode();
    res += maxID * count;
    return res;
}
/// <summary>
/// Matching compares each entry's category key string with the name that the subclass returns for
/// the index.
/// </summary>
public List<DatabaseEntry> GetByCategory(byte _categoryIndex)
{
    string cat = GetCategory(_categoryIndex);
    return entries.FindAll(e => e.GetCategoryKey() == cat);
}
}
#endregion // Class Declaration
