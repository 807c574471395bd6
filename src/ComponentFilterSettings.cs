/*
 * Filter settings for one entity, holding a global list that pairs each filter with its global
 * data and a separate list of local data objects. The typed lookups return the first object of the
 * requested type, so at most one data object per type can be reached this way. On destruction
 * every local data object is destroyed through its owning filter. Global data is destroyed only
 * when this instance is the one the owner returns as defaults for its category.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

public class ComponentFilterSettings : ComponentSettingsBase {
	[SerializeField]
	[SettingCategoryGlobal]
	protected List<FilterWithData> CurrentFilters = new List<FilterWithData>();

	[System.Serializable]
	protected class FilterWithData {
		public FilterBase Filter;
		public FilterGlobalData Global;

		public FilterWithData(FilterBase _filter, FilterGlobalData _data) {
			Filter = _filter;
			Global = _data;
		}
	}

	[SerializeField]
	protected List<FilterLocalData> FilterDataLocal = new List<FilterLocalData>();

	protected List<FilterBase> Filters => OwnerCast.Filters;

	protected ComponentFilter OwnerCast => (ComponentFilter)Owner;

	private void OnDestroy() {
		foreach (FilterLocalData l in FilterDataLocal) {
			l.Destroy();
		}
		// The reference comparison keeps non-default copies of the settings from destroying global
		// data that they share.
		if (object.ReferenceEquals(this, Owner.GetDefaults(GetCategory()))) {
			foreach (FilterWithData c in CurrentFilters) {
				c.Global.Destroy();
			}
		}
	}

	/// <summary>
	/// Returns the first global data castable to the type, or null if none is castable.
	/// </summary>
	[CanBeNull]
	public TFilterSettings GetGlobal<TFilterSettings>() where TFilterSettings : FilterGlobalData {
		foreach (FilterWithData c in CurrentFilters) {
			TFilterSettings _filter = c.Global as TFilterSettings;
			if (_filter != null) {
				return _filter;
			}
		}
		return null;
	}

	[CanBeNull]
	public TFilterData GetValue<TFilterData>() where TFilterData : FilterLocalData {
		foreach (FilterLocalData l in FilterDataLocal) {
			TFilterData _filter = l as TFilterData;
			if (_filter != null) {
				return _filter;
			}
		}
		return null;
	}

	public FilterLocalData[] GetValues() {
		return FilterDataLocal.ToArray();
	}

	/// <summary>
	/// Copies each pair's global data into an array, keeping the list order.
	/// </summary>
	public FilterGlobalData[] GetGlobals() {
		FilterGlobalData[] _arr = new FilterGlobalData[CurrentFilters.Count];
		for (int i = CurrentFilters.Count - 1; i >= 0; i--) {
			_arr[i] = CurrentFilters[i].Global;
		}
		return _arr;
	}

	/// <summary>
	/// Walks backward so null entries can be removed in place without skipping unvisited ones.
	/// Returns the index of the last local data owned by the filter, or -1.
	/// </summary>
	private int FindLocalIndex(FilterBase _filter) {
		for (int i = FilterDataLocal.Count - 1; i >= 0; i--) {
			FilterLocalData _localsFilter = FilterDataLocal[i];
			if (_localsFilter == null) {
				FilterDataLocal.RemoveAt(i);
				continue;
			}

			if (FilterDataLocal[i].Owner == _filter) {
				return i;
			}
		}
		return -1;
	}
}
