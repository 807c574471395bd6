/*
 * Generic filter asset that owns its global and local data objects as sub-assets and tracks them
 * in two serialized lists. Each create method makes a data instance, attaches it to this asset
 * through EditorTools, records it and calls Init so the data points back here. Data objects send
 * their own Destroy back to this filter, and the object's type picks the list it leaves.
 * Destroying the filter destroys all tracked data. The static helpers fetch typed data from an
 * entry's filter settings.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class Filter<TGlobal, TLocal> : FilterBase where TLocal : FilterLocalData where TGlobal : FilterGlobalData
{
	[SerializeField]
	private List<TGlobal> globals = new List<TGlobal>();
	[SerializeField]
	private List<TLocal> locals = new List<TLocal>();
	
	
	/// <summary>
	/// Returns null when the entry has no filter settings. Otherwise it returns the first local
	/// data of type TLocal found there.
	/// </summary>
	public static TLocal GetLocals(DatabaseEntry _data) {
		var _values = _data.GetSettings<ComponentFilterSettings>();
        if (_values == null) { return null; }
		return _values.GetValue<TLocal>();
	}
    public static TGlobal GetGlobals(DatabaseEntry _data)
    {
        var _values = _data.GetSettings<ComponentFilterSettings>();
        if (_values == null) { return null; }
        return _values.GetGlobal<TGlobal>();
    }

	private TGlobal CreateGlobal()
	{
		// Filters typed with the bare global base class get no global data.
		if (typeof(TGlobal) == typeof(FilterGlobalData)) { return null; }
		var _data = CreateInstance<TGlobal>();
		if (_data == null)
		{
			Debug.LogError("Unable to create global filter data");
			return null;
		}
		Debug.Log("New global filter data");

		_data.name = "FGData_" + typeof (TGlobal).Name;
		_data.hideFlags = HideFlags.HideInHierarchy;
		EditorTools.AddObjectToAsset(_data, this);
		globals.Add(_data);
		_data.Init(this);

		return _data;
	}
	private TLocal CreateLocal()
	{
		var _data = CreateInstance<TLocal>();
		if (_data == null)
		{
			Debug.LogError("Unable to create local filter data");
			return null;
		}
		Debug.Log("New local filter data");

		_data.name = "FLData_" + typeof (TLocal).Name;
		_data.hideFlags = HideFlags.HideInHierarchy;
		EditorTools.AddObjectToAsset(_data, this);
		locals.Add(_data);
		_data.Init(this);
		return _data;
	}

	private void DestroyGlobal(TGlobal _data)
	{
		globals.Remove(_data);
		// The second argument lets Unity destroy objects that are part of an asset.
		DestroyImmediate(_data, true);
		Debug.Log("Destroying global filter data");
	}
	private void DestroyLocal(TLocal _data)
	{
		locals.Remove(_data);
		DestroyImmediate(_data, true);
		Debug.Log("Destroying local filter data");
	}

	public void Destroy()
	{
		DestroyImmediate(this, true);
		Debug.Log("Destroying filter");
	}

	private void OnDestroy()
	{
		// The loops go backward because each Destroy call removes its element from the list being
		// walked.
		for (int i = globals.Count - 1; i >= 0; i--)
		{
			DestroyGlobal(globals[i]);
		}

		for (int i = locals.Count - 1; i >= 0; i--)
		{
			DestroyLocal(locals[i]);
		}
	}

	public override void Destroy(ScriptableObject _object) {
		if (_object == null) {
			return;
		}

		if (_object is TGlobal) {
			DestroyGlobal((TGlobal)_object);
		} else if (_object is TLocal) {
			DestroyLocal((TLocal)_object);
		} else {
			// Objects of an unknown type are still destroyed, and an error is logged.
			DestroyImmediate(_object, true);
			Debug.LogError("Trying to delete unknown filter data.");
		}
	}
}
