/*
 * Base type for a filter's local data, holding the global data it is read against.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterLocalData : FilterData {
	public FilterGlobalData Globals;
}
