/*
 * Per-entity runtime state of a component. Init binds the entity, the owning component and the
 * entity's settings for that component, subscribes to the component, and then calls OnInit;
 * Destroy runs OnDestroy and then unsubscribes. While a view is enabled, View holds it, and
 * ApplyComponents adds any Unity components named by RequireComponent on the concrete data class
 * that the entity's view object lacks. Subclasses override the empty hooks and the JSON
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimenia.SDK.Entities;
using UnityEngine;
using Pathfinding;
using Prime31;

namespace Mimenia.SDK.Entities
{
// Database entry's component's data.
[Serializable]
public class ComponentDataBase< TComponent, TSettings > : iComponentData, ISerializable< JsonObject >
    where TComponent : iComponent
    where TSettings : ComponentSettingsBase
{
    #region Properties

    // Entity this data belongs to.
    [SerializeField]
    private EntityBase entity;
    public EntityBase Entity { get { return entity; } }

    // Component subscribed for this data.
    [SerializeField]
    private TComponent owner;
    public TComponent Owner { get { return owner; } }
    public iComponent GetOwner { get { return owner; } }

    [SerializeField]
    private TSettings settings;
    public TSettings Settings { get { return settings; } }
    public iComponentSettings GetSettings { get { return settings; } }

    // Temporary view of the entity.
    protected EntityView View;
    #endregion

    #region Public methods
    /// <summary>
    /// The subscription happens before OnInit, so a subclass's OnInit already runs while the data
    /// sits in the component's lists. The casts throw if the component or settings type does not
    /// match.
    /// </summary>
    public void Init( EntityBase _entity, iComponent _component )
    {
        entity = _entity;
        owner = ( TComponent )_component;
        settings = ( TSettings )_entity.EntityData.GetSettings( _component );

        // Subscribes to updates.
        Owner.Subscribe( this );
        OnInit();
    }

    /// <summary>
    /// OnDestroy runs while the data is still subscribed, and removal happens afterwards.
    /// </summary>
    public void Destroy()
    {
        OnDestroy();

        // Unsubing to updates.
        Owner.Unsubscribe( this );
    }

    #region Utility

    /// <summary>
    /// The requirement lists, cached per concrete data type.
    /// </summary>
    private static Dictionary<Type, List<Type>> RequirementsByType = new Dictionary<Type, List<Type>>();

    /// <summary>
    /// Each RequireComponent carries up to three types; empty slots are null and skipped. For
    /// example, [RequireComponent(typeof(MapObject))] yields a list holding only MapObject.
    /// </summary>
    private List< Type > GetRequirements()
    {
        Type t = GetType();

        RequireComponent[] requirements = t.GetCustomAttributes<RequireComponent>( true );

        List< Type > result = new List< Type >();
        foreach ( RequireComponent req in requirements )
        {
            Type[ ] types = new[] { req.m_Type0, req.m_Type1, req.m_Type2 };
            foreach ( Type type in types )
            {
                if ( type != null )
                    result.Add( type );
            }
        }

        return result;
    }

    /// <summary>
    /// The requirement list is computed once per concrete type and shared through the static cache.
    /// The presence check searches the entity's view object and its inactive children, but missing
    /// components are added to the root of View.
    /// </summary>
    private void ApplyComponents()
    {
        List<Type> required;
        if ( !RequirementsByType.TryGetValue( GetType(), out required ) )
        {
            required = GetRequirements();
            RequirementsByType[ GetType() ] = required;
        }

        foreach ( Type type in required )
        {
            if ( Entity.ViewObject.GetComponentsInChildren( type, true ) == null || Entity.ViewObject.GetComponentsInChildren( type, true ).Length == 0 )
            {
                View.gameObject.AddComponent( type );
            }
        }
    }

    #endregion

    #region Component methods

    /// <summary>
    /// Returns null while no view is enabled. Otherwise it searches the view and its active
    /// children.
    /// </summary>
    public TComp GetComponent< TComp >() where TComp : class
    {
        if ( View == null )
            return null;

        return View.gameObject.GetComponentInChildren< TComp >();
    }
    #endregion
    #endregion

    #region User events

    protected virtual void OnInit() { }
    protected virtual void OnDestroy() { }

    public virtual void UpdateFrame()
    {
    }

    public virtual void UpdateSecond( float _delta )
    {
    }

    public virtual void OnViewEnable( EntityView _viewObject )
    {
        View = _viewObject;
        ApplyComponents();
    }

    public virtual void OnViewDisable()
    {
        View = null;
    }


    public virtual void OnEditorGUI()
    {
    }

    public virtual void OnStateChanged( byte _stateIndex )
    {
    }
    #endregion

    #region Serialization

    /// <summary>
    /// Null means there is nothing to store; ComponentMapObjectData relies on this for objects
    /// without a custom size.
    /// </summary>
    public virtual JsonObject Serialize()
    {
        return null;
    }

    public virtual void Deserialize( JsonObject _data )
    {
    }

    public String NameShort()
    {
        return Owner.NameShort();
    }

    /// <summary>
    /// Reads the priority from the bound settings asset.
    /// </summary>
    public int GetPriority()
    {
        return Settings.Priority;
    }


    #endregion
}
}
