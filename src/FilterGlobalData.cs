/*
 * Base type for a filter's global data; it adds nothing to FilterData.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterGlobalData : FilterData
{
}
