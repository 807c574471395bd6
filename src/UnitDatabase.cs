/*
 * A unit database whose indexer searches entries by id and returns null when no entry matches or
 * the entry is not UnitData. Every category index reads as Main.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

using UnityEngine;

public class UnitDatabase : Database
{
    public UnitDatabase() : base() { }

    public new UnitData this[int id]
    {
        get { return entries.Find(delegate (DatabaseEntry e) { return e.id == id; }) as UnitData; }
    }

    public static UnitDatabase instance
    {
        get { return DataManager.units; }
    }

    public override string GetCategory(byte _index)
    {
        return "Main";
    }
}
