/*
 * Three contracts make up an entity component: the component builds per-entity data with MakeData
 * and settings from database entries, the data refers back to its entity, owning component and
 * settings, and settings are set up from their owner, entry and category key.
 */
using System.Collections.Generic;
using Prime31;

namespace Mimenia.SDK.Entities
{
// Contract of an entity component, as ComponentBase implements it.
public interface iComponent
{
    void Init();
    void Update();
    void ForceUpdate();
    void OnCreate();

    void Subscribe( iComponentData _data );
    void Unsubscribe( iComponentData _data );
    iComponentData MakeData( EntityBase _entity );

    string NameShort();
    string NameFull();

    iComponentSettings GetDefaults();
    iComponentSettings GetDefaults( string _key );
    List< iComponentSettings > GetSettings();
    List< iComponentSettings > GetSettings( string _categoryKey );
    iComponentSettings MakeSettings( DatabaseEntry _data, Database _db, string _categoryKey );
    iComponentSettings DuplicateSettings( iComponentSettings _settings, DatabaseEntry _entry );
    void RemoveSettings( iComponentSettings _settings );
}

// Contract of a component's per-entity data, as ComponentDataBase implements it.
public interface iComponentData
{
    EntityBase Entity { get; }
    iComponent GetOwner { get; }
    iComponentSettings GetSettings { get; }

    void Init( EntityBase _entity, iComponent _component );
    void Destroy();

    void UpdateFrame();
    void UpdateSecond( float _delta );
    void OnViewEnable( EntityView _viewObject );
    void OnViewDisable();
    /// <summary>
    /// _stateIndex is an EntityState value passed as its byte.
    /// </summary>
    void OnStateChanged( byte _stateIndex );

    /// <summary>
    /// Serialize and Deserialize are a pair over the same JsonObject shape.
    /// </summary>
    JsonObject Serialize();
    void Deserialize( JsonObject _data );

    string NameShort();
    int GetPriority();
}

// Contract of a component's settings asset, as ComponentSettingsBase implements it.
public interface iComponentSettings
{
    /// <summary>
    /// _categoryKey is an EntityCategory name, which serves as the category key of component
    /// settings.
    /// </summary>
    void Init( iComponent _owner, DatabaseEntry _data, string _categoryKey );
    string GetCategory();
    void OnGUIChanged();
    void Destroy();
}
}
