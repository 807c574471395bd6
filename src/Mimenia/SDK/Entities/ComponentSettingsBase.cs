/*
 * Base ScriptableObject for a component's settings asset. It keeps the owning component, the
 * database entry, a category key, a priority, and whether the subclass draws its own database GUI.
 * The owner calls Init right after creating the asset; GetCategory recovers a missing key from the
 * asset name. Destroy unregisters the asset from its owner and then destroys it.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using UnityEngine.Assertions;
using Prime31;
using Mimenia.SDK;

namespace Mimenia.SDK.Entities
{
// Settings for entity's attribute.
public class ComponentSettingsBase : ScriptableObject, iComponentSettings
{
    #region Properties
    [SerializeField]
    private ScriptableObject owner;
    [CanBeNull]
    public iComponent Owner
    {
        // The owner is held as a ScriptableObject so Unity can serialize it, and it is cast back
        // to the interface on read.
        get { return ( iComponent )owner; }
        private set { owner = ( ScriptableObject )value; }
    }

    #region Database configuration

    [SerializeField]
    [CanBeNull]
    private DatabaseEntry data;
    public DatabaseEntry Data
    {
        get { return data; }
    }

    private bool? gotDrawer = null;
    public bool GotDrawer
    {
        get
        {
            if ( gotDrawer != null )
                return gotDrawer.Value;
            
            // Reflection finds the public OnDatabaseGUI, which counts as a custom drawer when a
            // subclass declares it. The cache field is not serialized, so the check runs again
            // after a reload.
            gotDrawer = GetType().GetMethod( "OnDatabaseGUI" ).DeclaringType != typeof( ComponentSettingsBase );
            return gotDrawer.Value;
        }
    }
    #endregion
    [SettingCategoryGlobal]
    public int Priority;

    #endregion

    #region Category

    public void Init( iComponent _owner, DatabaseEntry _data, [NotNull] string _categoryKey )
    {

        Owner = _owner;
        data = _data;

        // OnInit runs after owner and entry are set but before categoryKey is assigned.
        OnInit();
        categoryKey = _categoryKey;

        EditorTools.SetDirtySafe( this );
    }

    [SerializeField]
    private string categoryKey;
    /// <summary>
    /// When the key is empty, it is derived from the name. "def_&lt;key&gt;_&lt;short&gt;" gives
    /// the key, "def_&lt;short&gt;" gives "_global", and "&lt;id&gt;_&lt;short&gt;" gives the
    /// category of that entity; a non-numeric first part makes int.Parse throw.
    /// </summary>
    public string GetCategory()
    {
        if ( string.IsNullOrEmpty( categoryKey ) )
        {
            var parts = name.Split('_');
            if ( parts[0] == "def" ) // DEFAULT SETTING FOUND
            { 
                categoryKey = ( ( parts.Length == 3 ) ? parts[ 1 ] : "_global" );
            }
            else
            {
                int id = int.Parse( parts[ 0 ] );
                var _entity = EntityDatabase.instance[ id ];
               categoryKey = _entity.Category.ToString();
            }
        }
        return categoryKey;
    }

    #endregion

    #region Публичные функции
    public void OnGUIChanged()
    {
    }

    protected virtual void OnInit()
    {
    }

    public virtual void OnDatabaseGUI()
    {
    }

    public virtual void OnCategoryGUI()
    {
    }

    public void Destroy()
    {
        UnityEngine.Debug.Log( "Settings with name " + name + " destroyed." );
        // Unregistering first keeps the owner's list from holding a destroyed asset.
        // DestroyImmediate with true also removes the asset object itself.
        Owner.RemoveSettings( this );
        DestroyImmediate( this, true );
    }
    #endregion

    #region Fields

    private static readonly Dictionary< Type, FieldInfo[] > GlobalFields = new Dictionary< Type, FieldInfo[] >();
    #endregion
}
}
