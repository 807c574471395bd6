/*
 * Filter that stores named values. GetValue finds the entry's first values local data and returns
 * the stored value, or _default when either the data or the key is missing.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK {
	public class FilterValues : Filter<FilterValuesGlobalData, FilterValuesLocalData>
	{
		public override string GetFilterName() { return "Values"; }
		public override string GetFilterDescription() { return "Allows to store values by names"; }
		

		public static T GetValue<T>(DatabaseEntry _entity, string _key, T _default = default(T)) {
			FilterValuesLocalData _locals = GetLocals(_entity);
			if (_locals == null) { return _default; }
			
			return _locals.GetValue(_key, _default);
		}
	}
}
