/*
 * Local values for the values filter, kept at runtime in a name-to-object dictionary and ordered
 * by the global data's value slots. Unity cannot serialize the dictionary. Before serialization,
 * each value is appended to a list for its type, and a Reference records its slot type, key and
 * index in that list. After deserialization, the references rebuild the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class FilterValuesLocalData : FilterLocalData, ISerializationCallbackReceiver
{
	/// <summary>
	/// Returns _default only when the key is absent; a stored value is converted through Cast.
	/// </summary>
	public T GetValue<T>(string _key, T _default = default(T)) {
		if (ValuesDict.ContainsKey(_key)) {
			return ValuesDict[_key].Cast(default(T));
		}
		return _default;
	}

	public void SetValue<T>(string _key, T _value) {
		ValuesDict.Replace(_key, _value);
	}

	/// <summary>
	/// Yields one entry per global slot, in slot order, using each slot's default when no value is
	/// stored.
	/// </summary>
	public List<object> GetValues()
	{
		var _values = new List<object>();
		var _globals = (FilterValuesGlobalData) Globals;

		foreach (FilterValuesGlobalData.ValueSetting _val in _globals.ValueNames)
		{
			_values.Add(GetValue(_val.Name, _val.Default));
		}

		return _values;
	}

	/// <summary>
	/// Values are matched to slot names by position. The list needs at least as many items as there
	/// are slots, or indexing throws, and a duplicate slot name makes Add throw.
	/// </summary>
	public void SetValues(List<object> _list)
	{
		ValuesDict.Clear();
		
		var _globals = (FilterValuesGlobalData) Globals;

		int i = 0;
		foreach (FilterValuesGlobalData.ValueSetting _val in _globals.ValueNames)
		{
			ValuesDict.Add(_val.Name, _list[i++]);
		}
	}


	#region Serialization

	[SerializeField]
	private List<int> ints;
	[SerializeField]
	private List<string> strings;
	[SerializeField]
	private List<bool> bools;
	[SerializeField]
	private List<float> floats;
	[SerializeField]
	private List<Object> objects;

	[SerializeField]
	private Reference[] refs;

	private Dictionary<string, object> ValuesDict = new Dictionary<string, object>();

	[Serializable]
	private class Reference
	{
		public FilterValuesGlobalData.ValueType Type;
		public string Key;
		/// <summary>
		/// Index into the typed list, stored as a byte.
		/// </summary>
		public byte Pos;

		public Reference(FilterValuesGlobalData.ValueType _type, string _key, int _pos)
		{
			Type = _type;
			Key = _key;
			Pos = (byte) _pos;
		}
	}


	/// <summary>
	/// Item and Entity values share the objects list; an unknown type gets no list.
	/// </summary>
	private IList GetList(FilterValuesGlobalData.ValueType _type)
	{
		switch (_type)
		{
			case FilterValuesGlobalData.ValueType.Bool:
				return bools;
			case FilterValuesGlobalData.ValueType.Int:
				return ints;
			case FilterValuesGlobalData.ValueType.Float:
				return floats;
			case FilterValuesGlobalData.ValueType.String:
				return strings;
			case FilterValuesGlobalData.ValueType.Item:
			case FilterValuesGlobalData.ValueType.Entity:
				return objects;
		}
		return null;
	}

	/// <summary>
	/// Example: slots a:Int=3, b:String (absent), c:Float=1.5 give ints [3], floats [1.5] and refs
	/// [{Int,a,0}, null, {Float,c,0}].
	/// </summary>
	private void Serialize()
	{
		(ints ?? (ints = new List<int>())).Clear();
		(strings ?? (strings = new List<string>())).Clear();
		(objects ?? (objects = new List<Object>())).Clear();
		(bools ?? (bools = new List<bool>())).Clear();
		(floats ?? (floats = new List<float>())).Clear();

		var _filterGlobals = (FilterValuesGlobalData) Globals;
		// refs has one element per slot, and slots that are skipped below stay null.
		refs = new Reference[_filterGlobals.ValueNames.Count];

		int j = -1;
		foreach (FilterValuesGlobalData.ValueSetting _valueSetting in _filterGlobals.ValueNames)
		{
			j++;
			object _default = _valueSetting.Default;
			
			object _value = GetValue(_valueSetting.Name, _default);
			
			// This compares references: an absent key returns the very _default object, which is
			// skipped, and so is a null String value.
			if (_value == _default) { continue; }
			
			var _list = GetList(_valueSetting.Type);
			if (_list == null) { continue; }
			
			refs[j] = new Reference(_valueSetting.Type, _valueSetting.Name, _list.Count);
			
			_list.Add(_value);
		}
	}

	private void Deserialize()
	{
		// With no references, the existing dictionary is kept.
		if (refs == null || refs.Length == 0) { return; }

		ValuesDict = new Dictionary<string, object>(refs.Length);
		for (int i = refs.Length - 1; i >= 0; i--)
		{
			Reference _reference = refs[i];
			// References without a key, such as those for skipped slots, are ignored.
			if (string.IsNullOrEmpty(_reference.Key)) { continue; }

			var _list = GetList(_reference.Type);
			// References pointing past the end of their list are dropped.
			if (_list != null && _list.Count > _reference.Pos)
			{
				ValuesDict.Add(_reference.Key, _list[_reference.Pos]);
			}
		}
		// Serialize rebuilds refs from the dictionary each time.
		refs = null;
	}

	public void OnBeforeSerialize() { Serialize(); }
	public void OnAfterDeserialize() { Deserialize(); }

	#endregion
}
