/*
 * Serializable storage tab with a name, an icon and bitmask filters. UIStorageInterface trims
 * these masks in Awake and tests them against item categories and tags.
 */
using UnityEngine;

[System.Serializable]
public class StorageCategories
{
	public string Name;
	public Sprite Icon;

	public Filter[] Filters = new Filter[1];

	[System.Serializable]
	public class Filter
	{
		public int EntityFilter = 0;
		public int ItemFilter = 0;
		/// <summary>
		/// All bits are set, so any tagged item passes the include test until Awake narrows the
		/// mask.
		/// </summary>
		public int ItemTagInclude = int.MaxValue;
		public int ItemTagExclude = 0;
		public bool IncludeUntagged = false;
	}
}
