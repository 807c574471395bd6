/*
 * Provides the base asset for one database record and keeps a per-entry list of component settings
 * in step with the components the subclass reports. SettingsList rebuilds that list only while
 * isChanged is set, and SetChanged sets the flag and rebuilds at once. Duplicate clones the entry
 * and asks each setting's owner component to copy that setting for the clone. OnDestroy destroys
 * every setting in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Sanatorium.Model;
using Candlelight;
using System;
#region Class Declaration
public abstract class DatabaseEntry : ScriptableObject, IPropertyBackingFieldCompatible, ICloneable {

	#region Serializable Fields
	public int id;
	public Sprite icon;
	[SerializeField]
	private Database owner;
    #endregion Serializable Fields
    /// <summary>
    /// When unset, the owner is looked up once through EditorTools and cached in the serialized
    /// field.
    /// </summary>
    public Database Owner { get { 
			if (owner == null) {
				owner = EditorTools.FindOfType<Database> (this);
			}
			return owner;
		} 
		set { 
			owner = value;
		} 
	}

	public abstract List<ScriptableObject> ComponentList();
	public abstract string GetCategoryKey();
	public abstract byte GetCategoryID();
    public abstract void SetCategory(byte _categoryID);

    #region Serializable Fields
    [SerializeField]
	protected bool isChanged = true;
	public bool IsChanged {
		get { return isChanged;}
	}
	[SerializeField]
	protected List<ComponentSettingsBase> settingsList = new List<ComponentSettingsBase> ();

    #endregion Serializable Fields
    public void SetChanged() {
        isChanged = true;
		SettingsList ();
	}
	public virtual void Init() {
		
	}
	#region Methods

	protected void SettingsFree()
	{
		foreach (ComponentSettingsBase _setting in settingsList) {
			_setting.Destroy ();
		}
		settingsList.Clear ();
	}
	public virtual DatabaseEntry Duplicate (int _newID) {
		var _clone = (DatabaseEntry)Instantiate (this);
		_clone.id = _newID;
		_clone.name = GetType().ToString () + _newID;
		// A new list is created so the clone holds its own duplicated settings instead of the
		// original's objects.
		_clone.settingsList = new List<ComponentSettingsBase>();
		foreach (var _setting in settingsList) {
			var _component =_setting.Owner.DuplicateSettings (_setting, _clone);
			_clone.settingsList.Add ((ComponentSettingsBase)_component);
		}
		return _clone;
	}

	/// <summary>
	/// Raises GUI.changed, then tells the defaults of each component for this entry's category that
	/// the GUI changed.
	/// </summary>
	public void ApplyGlobals() {
		GUI.changed = true;
		foreach (iComponent _comp in ComponentList()) {
			var _def = _comp.GetDefaults (GetCategoryKey ());
			_def.OnGUIChanged();
		}
	}
	public List<ComponentSettingsBase> SettingsList()
	{
		// If ComponentList returns null, isChanged stays set, so the next call tries the rebuild
		// again.
		if (!isChanged) return settingsList;
		var allComponents = ComponentList ();
		if (allComponents == null)
			return settingsList;	
		// The loop runs backwards so that RemoveAt does not shift items that have not been checked
		// yet. A setting is removed when it is null or when no component shares its owner's
		// NameShort.
		for (int i = settingsList.Count-1; i >= 0; i--) {	

			var setting = settingsList [i];
			if (setting == null || allComponents.Find (t => ((iComponent)t).NameShort () == setting.Owner.NameShort ()) == null) {
				if (setting != null)
					setting.Destroy ();
				settingsList.RemoveAt (i);
			}
		}
			
		// Each component without a matching setting gets a new one, made with this entry, its
		// database and its category.
		foreach (iComponent comp in allComponents) {
			var foundSetting = settingsList.Find (t => t.Owner.NameShort () == comp.NameShort ());
			if (foundSetting != null) continue;
			foundSetting = (ComponentSettingsBase)comp.MakeSettings(this, Owner, GetCategoryKey());
			settingsList.Add(foundSetting);
		}
		isChanged = false;
		EditorTools.SetDirtySafe (this);
		return settingsList;
	}
	protected virtual void OnDestroy() {
		SettingsFree ();
	}
	public ComponentSettingsBase GetSettings (iComponent _component)
	{
		
		return settingsList.Find (t => t.Owner.NameShort () == _component.NameShort ());
	}
	public TSettingsType GetSettings<TSettingsType>() where TSettingsType : ComponentSettingsBase {
		
		// Matching is by exact runtime type, so a subclass of TSettingsType is not returned; the
		// result is null when nothing matches.
		return (TSettingsType)settingsList.Find (t => t.GetType () == typeof(TSettingsType));
	}

	public object Clone()
	{
		// Returns this same instance, not a new object.
		return this;
		
	}
	#endregion // Methods

	public override int GetHashCode ()
	{
		// The hash depends only on id, so two entries with equal ids hash the same.
		return id.GetHashCode ();
	}
	public int GetSerializedPropertiesHash()
	{
		return GetHashCode ();
	}
	public override string ToString ()
	{
		return name + " ( " + id + " )";
	}
}
#endregion // Class Declaration
