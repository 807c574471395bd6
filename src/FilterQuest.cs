/*
 * Filter over task database entries, with FilterQuestLocalData as its local data. The two helpers
 * mirror the task database entries by index: one casts each entry to TaskData, and the other
 * builds GUI labels from each entry's name and icon texture.
 */
using UnityEngine;

public class FilterQuest : FilterSerialized<TaskData, FilterQuestLocalData>
{
	public override string GetFilterName() { return "By Generator Field"; }
	public override string GetFilterDescription() { return "Allows to filter by any field of Generator database entry"; }

    protected TaskData[] GetInstances()
    {
        var _instances = TaskDatabase.instance;
        TaskData[] _array = new TaskData[_instances.entries.Count];
        for (int i = _instances.entries.Count - 1; i >= 0; i--)
	    {
	        // This explicit cast throws if an entry is not a TaskData.
	        _array[i] = (TaskData) _instances.entries[i];
	    }
        return _array;
    }

	protected GUIContent[] GetContent() {
        var _instances = TaskDatabase.instance;
		GUIContent[] _array = new GUIContent[_instances.entries.Count];
		for (int i = _instances.entries.Count - 1; i >= 0; i--)
		{
			var _entry = _instances.entries[i];
			_array[i] = new GUIContent(_entry.name, _entry.icon.texture);
		}
		return _array;
	}
}
