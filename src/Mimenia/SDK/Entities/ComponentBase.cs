/*
 * Generic base for a component type that owns ScriptableObject settings assets and tracks live
 * data objects. MakeSettings and DuplicateSettings create settings through InitSettings, which
 * binds, names, registers and stores each one as a sub-asset of the database. Defaults are kept
 * either as one global asset or per category key in two parallel lists. At runtime Init has to run
 * before Subscribe: it builds the delegate chains that put data into Objects and, depending on the
 * ComponentUpdate attribute of the concrete class, into the per-frame or per-second lists that
 * Update walks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using JetBrains.Annotations;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Entities
{
/// <summary>
/// Field marker with no data of its own. In the settings classes here it tags ObjectType,
/// AreaGroupMask, SpecifyEntrance and Priority.
/// </summary>
[AttributeUsage( AttributeTargets.Field )]
class SettingCategoryGlobal : Attribute
{
    public SettingCategoryGlobal()
    {
    }
}

/// <summary>
/// Because Inherited is false, Init finds this attribute only when it sits on the concrete
/// component class itself, even though Init asks for inherited attributes.
/// </summary>
[AttributeUsage( AttributeTargets.Class, Inherited = false )]
class ComponentUpdate : Attribute
{
    public UpdateEvent events;

    public ComponentUpdate( UpdateEvent _events )
    {
        events = _events;
    }
}


public abstract class ComponentBase< TSettings, TData > :
    ScriptableObject,
    iComponent
        where TSettings : ScriptableObject, iComponentSettings
		where TData : iComponentData, new()
{
    #region Фильтры во время игры

    /// <summary>
    /// Both stay null until Init runs, so Subscribe and Unsubscribe do nothing before that.
    /// </summary>
    private Action< TData > subscriptor;
    private Action< TData > unsubscriptor;

    #endregion

    #region Хранение параметров и компонентов

    [SerializeField]
    private Database owner;

    /// <summary>
    /// When the serialized reference is missing, the getter looks up the Database through
    /// EditorTools and caches it in the field.
    /// </summary>
    public Database Owner
    {
        get
        {
            if ( owner == null )
            { owner = EditorTools.FindOfType<Database>( this ); }

            return owner;
        }
        set { owner = value; }
    }

    protected readonly List< TData > Objects = new List< TData >();

    [SerializeField]
    private List< iComponentSettings > _existingSettings;

    /// <summary>
    /// The first access collects every TSettings asset that EditorTools can find and caches the
    /// list. After that, only InitSettings and RemoveSettings change it.
    /// </summary>
    public List< iComponentSettings > ExistingSettings
    {
        get
        {
            if ( _existingSettings == null )
            {
                _existingSettings = new List< iComponentSettings >();

                var settings = EditorTools.FindOfTypeAll<TSettings>( this );
                foreach ( Object setting in settings )
                { _existingSettings.Add( ( TSettings )setting ); }
            }

            return _existingSettings;
        }
    }

    [SerializeField]
    private ScriptableObject DefaultSettings;

    /// <summary>
    /// The keys and values lists are parallel: the key at index i names the default at index i, so
    /// every add and remove must touch both lists at the same index.
    /// </summary>
    [SerializeField]
    private List< UnityEngine.ScriptableObject > DefaultSettings_values = new List<UnityEngine.ScriptableObject>();
    [SerializeField]
    private List< string > DefaultSettings_keys = new List<string>();

    #endregion

    #region Общее управление компонентом
    private readonly List< TData > listUpdateSecond = new List<TData>();
    private readonly List< TData > listUpdateFrame = new List<TData>();

    protected virtual void OnInit()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    #endregion

    #region Работа с параметрами

    public iComponentSettings GetDefaults( string _key )
    {
        ScriptableObject setting;

        // On a miss, the method creates the category default with null data, so MakeSettings skips
        // its own GetDefaults call and does not recurse. The asset is named
        // "def_<key>_<NameShort>", for example "def_Nest_MAP", which is the form GetCategory
        // parses back to the key.
        int index = DefaultSettings_keys.IndexOf( _key );
        if ( index < 0 )
        {
            setting = ( TSettings )MakeSettings( null, Owner, "def_" + _key, _key );
            DefaultSettings_values.Add( setting );
            DefaultSettings_keys.Add( _key );
            EditorTools.SetDirtySafe( this );
        }
        else
        {
            setting = DefaultSettings_values[ index ];
        }

        return ( iComponentSettings )setting;
    }

    public iComponentSettings GetDefaults()
    {
        if ( DefaultSettings == null )
        {
            // The global default is named "def_<NameShort>", for example "def_MAP". Its two name
            // parts are what GetCategory reads as "_global".
            DefaultSettings = ( TSettings )MakeSettings( null, Owner, "def" , "_global" ) ;
            EditorTools.SetDirtySafe( this );
        }

        return ( iComponentSettings )DefaultSettings;
    }

    public void ClearDefaults( string _key )
    {
        // GetDefaults returns the stored asset at this index. Its Destroy removes it from
        // ExistingSettings through the owner, and then both parallel lists are cut at the same
        // index.
        int index = DefaultSettings_keys.IndexOf( _key );
        if ( index >= 0 )
        {
            GetDefaults( _key ).Destroy();
            DefaultSettings_values.RemoveAt( index );
            DefaultSettings_keys.RemoveAt( index );
        }
    }

    public List< iComponentSettings > GetSettings()
    {
        return ExistingSettings;
    }

    /// <summary>
    /// Linear filter on each setting's category; it returns an empty list when nothing matches.
    /// </summary>
    public List<iComponentSettings> GetSettings( string _categoryKey )
    {
        List<iComponentSettings> settings = new List<iComponentSettings>();

        foreach ( iComponentSettings setting in ExistingSettings )
        {
            if ( setting.GetCategory() == _categoryKey )
                settings.Add( setting );
        }

        return settings;
    }
    #endregion

    #region Работа с объектами

    public virtual void OnCreate()
    {
        UnityEngine.Debug.Log( "Component is beeing created." );
    }

    protected virtual void OnDestroy()
    {
        UnityEngine.Debug.Log( "Component is beeings destroyed." );
        // The counter only fixes how many passes run. Each pass destroys the first entry and
        // relies on its Destroy removing that entry through Owner.RemoveSettings, so the list
        // shrinks from the front.
        for ( int i = ExistingSettings.Count - 1; i >= 0; --i )
        {
            ExistingSettings[ 0 ].Destroy();
        }
    }

    /// <summary>
    /// Run this once per component: handlers are appended, not replaced, so every extra call makes
    /// Subscribe add the same data to the lists again.
    /// </summary>
    public void Init()
    {
        subscriptor += i => Objects.Add( i );
        unsubscriptor += i => Objects.Remove( i );

        object[] attributes = GetType().GetCustomAttributes( typeof( ComponentUpdate ), true );

        // Without the attribute, the method returns here and OnInit is never reached.
        if ( attributes.Length == 0 )
            return;

        var fts = ( ComponentUpdate )attributes[ 0 ];
        // The events are a bit mask, so a value with both flags enrolls data in both update lists.
        if ( ( fts.events & UpdateEvent.UpdateFrame ) > 0 )
        {
            subscriptor += i => listUpdateFrame.Add( i );
            unsubscriptor += i => listUpdateFrame.Remove( i );
        }

        if ( ( fts.events & UpdateEvent.UpdateSecond ) > 0 )
        {
            subscriptor += i => listUpdateSecond.Add( i );
            unsubscriptor += i => listUpdateSecond.Remove( i );
        }

        OnInit();
    }

    #region Update functions

    private float timer = 0;
    /// <summary>
    /// Both lists are walked backwards, so a data object that unsubscribes itself during its
    /// callback does not shift entries not yet visited.
    /// </summary>
    public void Update()
    {
        for ( int i = listUpdateFrame.Count - 1; i >= 0; --i )
        {
            listUpdateFrame[ i ].UpdateFrame();
        }

        timer += UnityEngine.Time.deltaTime;
        // The accumulated time is passed on and then reset to 0, dropping any overshoot. For
        // example, 0.98 + 0.05 passes 1.03, and the next second counts again from 0.
        if ( timer >= 1 )
        {
            for ( int i = listUpdateSecond.Count - 1; i >= 0; --i )
            {
                listUpdateSecond[ i ].UpdateSecond( timer );
            }
            timer = 0;
        }

        OnUpdate();
    }

    public void ForceUpdate()
    {
        // Setting the timer to 1 makes the per-second pass fire right away, with a delta of at
        // least 1, whatever time has actually passed.
        timer = 1;
        Update();
    }

    #endregion

    #region Подписки

    public void Subscribe( iComponentData _data )
    {
        // The cast to TData throws when data of another component type is passed in.
        if ( subscriptor != null )
            subscriptor( ( TData )_data );
    }

    public void Unsubscribe( iComponentData _data )
    {
        if ( unsubscriptor != null )
            unsubscriptor( ( TData )_data );
    }

    #endregion
    #endregion

    #region Работа с настройками

    /// <summary>
    /// Binds owner, entry and category, names the asset "&lt;name&gt;_&lt;NameShort&gt;", hides it,
    /// registers it in ExistingSettings, and adds it to the database asset. Callers pass the
    /// settings object already created.
    /// </summary>
    private iComponentSettings InitSettings( TSettings _settings, [ CanBeNull ] DatabaseEntry _data, [ NotNull ] Database _db, string _name, [ NotNull ] string _categoryKey )
    {
        _settings.Init( this, _data, _categoryKey );

        _settings.name = _name + "_" + NameShort();
        _settings.hideFlags = HideFlags.HideInHierarchy;

        UnityEngine.Debug.Log( "Settings with name " + _settings.name + " created." );
        ExistingSettings.Add( _settings );

        EditorTools.SetDirtySafe( this );
        EditorTools.AddObjectToAsset( _settings, _db );
        return _settings;
    }

    private iComponentSettings MakeSettings( [ CanBeNull ] DatabaseEntry _data, [ NotNull ] Database _db, string _name, [ NotNull ] string _categoryKey )
    {
        var result = ( TSettings )CreateInstance( typeof( TSettings ) );
        InitSettings( result, _data, _db, _name, _categoryKey );

        // For entry settings, fetching the category default also creates that default if it is
        // missing. The default's OnGUIChanged is then called with GUI.changed forced to true.
        if ( _data != null )
        {
            iComponentSettings defaults = GetDefaults( _categoryKey );
            UnityEngine.GUI.changed = true;
            defaults.OnGUIChanged();
        }

        return result;
    }

    [ NotNull ]
    public iComponentSettings MakeSettings( [ NotNull ] DatabaseEntry _data, [ NotNull ] Database _db, [ NotNull ] string _categoryKey )
    {
        return MakeSettings( _data, _db, _data.id.ToString(), _categoryKey );
    }

    public iComponentSettings DuplicateSettings( [ NotNull ] iComponentSettings _settings, [ NotNull ] DatabaseEntry _entry )
    {
        // Instantiate copies the source's serialized fields. InitSettings then rebinds the copy to
        // the new entry, its database, its id-based name and its category.
        var result = ( TSettings )Instantiate( ( TSettings )_settings );
        return InitSettings( result, _entry, _entry.Owner, _entry.id.ToString(), _entry.GetCategoryKey() );
    }
    
    /// <summary>
    /// Only forgets the asset and marks the component dirty; the asset itself is left in place.
    /// </summary>
    public void RemoveSettings( iComponentSettings _settings )
    {
        ExistingSettings.Remove( _settings );
        EditorTools.SetDirtySafe( this );
    }
    #endregion

    #region Работа с данными

    /// <summary>
    /// The data's Init subscribes itself, so data made before this component's Init is never added
    /// to Objects or the update lists.
    /// </summary>
    public iComponentData MakeData( EntityBase _entity )
    {
        TData result = new TData();
        result.Init( _entity, this );
        return result;
    }
    #endregion

    #region Управление глобальными именами компонента

    #region Имя и описание
    public abstract string NameShort();
    public abstract string NameFull();
    #endregion
    #endregion
}
}
