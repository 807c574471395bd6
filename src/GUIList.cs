/*
 * Reuses a growing pool of rows cloned from prefab: entries only ever grows, and rows beyond the
 * needed count are deactivated rather than destroyed. RefreshList and Clear set how many leading
 * rows are active, while GetItem and getElement hand out single rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIList : MonoBehaviour 
{
	[SerializeField]
	Transform prefab;
	[SerializeField, HideInInspector]
	bool prefabIsAsset;
	public Transform grid;
	public List<GUIItem> entries = new List<GUIItem>();

	/// <summary>
	/// Hides the template so it never shows up as a row, and defaults grid to this transform.
	/// </summary>
	void OnEnable()
	{
		if ( prefab != null )
			prefab.gameObject.SetActive( false );

		if ( grid == null )
			grid = transform;
	}

	public GUIItem this[int index]
	{
		get
		{
			return entries[index];
		}
	}

	public int count
	{
		get
		{
			return entries.Count;
		}
	}
	
	void Awake()
	{
		if ( !prefabIsAsset )
			prefab.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// Shows the first amount rows and adds rows when there are too few: with three rows, amount 5
	/// keeps all three and adds two, while amount 1 keeps row 0 and hides rows 1 and 2.
	/// </summary>
	public void RefreshList( int amount )
	{
		ActivateAvailableObjects( amount );
		if ( entries.Count < amount )
		{
			int addCount = amount - entries.Count;
			for(int i = 0 ; i < addCount ; ++i )
				AddItemObject();
		}
	}

	public void RestoreOrder()
	{
		for ( int i = 0 ; i < entries.Count; i++ )
			entries[i].transform.SetSiblingIndex( i );
	}

	void ActivateAvailableObjects(int amount)
	{
		if ( entries.Count < amount )
			amount = entries.Count;
		
		for( int i = 0 ; i < amount ; ++i )
			entries[i].gameObject.SetActive( true );
		
		for( int i = amount ; i < entries.Count ; ++i )
			entries[i].gameObject.SetActive( false );
	}

	/// <summary>
	/// Scale and position are reset after parenting, so every row starts at the grid's origin with
	/// unit scale.
	/// </summary>
	GUIItem AddItemObject(bool gameObjActive = true)
	{
		var newObject = Instantiate(prefab);
		// Rows are parented to grid, or to this transform when grid is unset.
		newObject.SetParent(grid != null ? grid : transform);
		newObject.localScale = Vector3.one;
		newObject.localPosition = Vector3.zero;
		var item = newObject.gameObject.GetComponent<GUIItem>();
		item.index = entries.Count;
		item.gameObject.SetActive(gameObjActive);
		entries.Add(item);
		return item;
	}

    /// <summary>
    /// Without a condition, reuses the first inactive row. A reused row is moved to the last
    /// sibling slot and activated, and a new row is made when no row matches.
    /// </summary>
    public GUIItem GetItem(Predicate<GUIItem> _customCondition = null)
    {
        var item = _customCondition == null ? 
            entries.Find(e => !e.gameObject.activeSelf): 
            entries.Find(_customCondition);

        if (item == null)
        {
            item = AddItemObject();
        }
        else
        {
            item.transform.SetSiblingIndex(item.transform.parent.childCount - 1);
            item.gameObject.SetActive(true);
        }

        return item;
    }

    public T GetItem<T>(Predicate<GUIItem> _customCondition = null) where T : GUIItem
    {
        return (T)(object)GetItem(_customCondition);
    }

    public GUIItem getHiddenElement(int pNo, bool gameObjActive = true)
	{
		GUIItem item = entries[pNo];
		item.gameObject.SetActive(gameObjActive);
		return item;
	}
	
	/// <summary>
	/// Past the end, appends one row whose index is the current count, not pNo: asking for row 7
	/// when there are three rows returns row 3.
	/// </summary>
	public GUIItem getElement(int pNo, bool gameObjActive = true)
	{
		if( entries.Count > pNo )
			return getHiddenElement (pNo, gameObjActive);
		
		return AddItemObject(gameObjActive);
	}
	
	/// <summary>
	/// Keeps the first amount rows active; the default of 0 hides all of them.
	/// </summary>
	public void Clear(int amount = 0)
	{
		ActivateAvailableObjects(amount > entries.Count ? entries.Count : amount);
	}
}
