/*
 * A unit database entry holding an appearance transform and a list of per-level stats. It reports
 * no components and one fixed category.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

using UnityEngine;

[Serializable]
public class UnitData : DatabaseEntry
{
	public Transform appearance;
	public List<UnitLevelData> levels = new List<UnitLevelData>();

    public UnitData() : base() { }

    public override List<ScriptableObject> ComponentList()
    {
        return null;
    }

    public override string GetCategoryKey()
    {
        return "none";
    }

    public override byte GetCategoryID()
    {
        return 0;
    }

    /// <summary>
    /// The category is fixed, so any value passed here is ignored.
    /// </summary>
    public override void SetCategory(byte _categoryID)	{}
}

[Serializable]
public class UnitLevelData
{
    public List<Stat> stats = new List<Stat>();

    public UnitLevelData() { }
}
