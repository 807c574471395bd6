using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Per-entity storage of a TaskData for FilterQuest.
/// </summary>
public class FilterQuestLocalData : FilterSerializedLocalData<TaskData> {}
