/*
 * Editable per-entity settings for map objects: type, footprint size, an optional separate tent
 * height, an area group mask and entrance offsets. GetDragLogic picks the predicate that MapObject
 * uses to decide whether a dragged object may sit on a graph node. Yard units may only drop onto a
 * yard of their own unit type that has room, other types in the Nest category use the Yard rule,
 * and anything else gets no predicate.
 */
using System;
using UnityEngine;
using Pathfinding;
using Mimenia.SDK.Entities;
using Prime31;

namespace Mimenia.SDK.Entities
{
// Settings component for map objects.
public class ComponentMapObjectSettings : ComponentSettingsBase
{
    #region Properties

    [SettingCategoryGlobal]
    public MapObject.Type ObjectType;
    public Vector3 Size;

    [UnityEngine.SerializeField]
    private float tentHeight;

    [UnityEngine.SerializeField]
    private bool IsUsedTentHeight;

    /// <summary>
    /// The footprint keeps its x and z but takes TentHeight for y. For example, Size (4,2,4) with a
    /// used tent height of 1 gives (4,1,4); without it, (4,2,4).
    /// </summary>
    public Vector3 WorldSize
    {
        get
        {
            return new Vector3( Size.x, TentHeight, Size.z );
        }
    }

    public float TentHeight
    {
        get
        {
            return ( IsUsedTentHeight ) ? tentHeight : Size.y;
        }
    }

    [SettingCategoryGlobal]
    public uint AreaGroupMask = ~( uint )0;
    
    [SettingCategoryGlobal]
    public bool SpecifyEntrance = false;
    public Vector3 EntrancePosition = Vector3.zero;
    public Vector3 PreEntrancePosition = Vector3.zero;

    #endregion

    #region Drag logic

    /// <summary>
    /// Returns null both when the settings lost their database entry, which is logged, and for
    /// categories other than Nest.
    /// </summary>
    public Func< MapObject, EntityData, GraphNode, bool > GetDragLogic()
    {
        switch ( ObjectType )
        {
            case MapObject.Type.YardUnit:
                return ByYard;

            default:
                EntityData _entity = Data as EntityData;
                if ( _entity == null )
                {
                    UnityEngine.Debug.LogError( name + "lost connection to database!" );
                    return null;
                }

                switch ( _entity.Category )
                {
                    case EntityCategory.Nest:
                        return Yard;
                }
                break;
        }

        return null;
    }

    #region Default names

    /// <summary>
    /// Accepts a node that is empty or covered by the dragged object itself.
    /// </summary>
    private static bool IgnoreSafety( MapObject _objectDragging, EntityData _entityDragging, GraphNode _nodeUnder )
    {
        return
            _nodeUnder.mapObject == _objectDragging ||
            _nodeUnder.mapObject == null;
    }

    /// <summary>
    /// Accepts an empty node, a node held by an animal, or the dragged object's own node.
    /// </summary>
    private static bool Yard( MapObject _objectDragging, EntityData _entityDragging, GraphNode _nodeUnder )
    {
        if ( !_nodeUnder.mapObject ) // If there are no obstacles.
            return true; // If this is avaliable to stay.

        return
            _nodeUnder.mapObject.data.Entity is EntityAnimal || // Can change places with animals.
            _nodeUnder.mapObject == _objectDragging; // Can interact with itself
    }

    /// <summary>
    /// Refuses empty nodes, non-yard entities and yards whose unit type differs. The "max" filter
    /// value defaults to -1, and 0 or less means unlimited; for example, max 3 with 2 units allows
    /// the drop, while 3 units refuse it.
    /// </summary>
    private static bool ByYard( MapObject _objectDragging, EntityData _entityDragging, GraphNode _nodeUnder )
    {
        if ( _nodeUnder.mapObject == null ) // Something is empty?
            return false; // Don't allow.

        EntityYard ey = _nodeUnder.mapObject.data.Entity as EntityYard;
        if ( ey == null ) // It isn't yard?
            return false; // I don't know what to do here.

        if ( ey.UnitType != _entityDragging ) // Yard has another types of animals?
            return false; // No way.

        int max = FilterValues.GetValue<int>(ey.EntityData, "max", -1);
        return max <= 0 || ey.Units.Count < max;
    }

    #endregion
    #endregion
}
}
