/*
 * Map-object component type with its short and full names, plus static helpers that read an
 * entity's footprint size from its map-object settings and turn it into bounds centred on a
 * position. The EntityData size helper returns null when no such settings exist, the EntityBase
 * size helper also returns null for a null entity, and the bounds helpers pass that null on.
 */
using UnityEngine;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Entities
{
// Data component for map objects.
[RequireComponent( typeof( MapObject ), typeof( BoxCollider ) )]
public class ComponentMapObject : ComponentBase<ComponentMapObjectSettings,ComponentMapObjectData>
{
    public override string NameShort() { return "MAP"; }
    public override string NameFull() { return "Map Object"; }

    #region Utility methods

    public static Vector3? GetSize( EntityData _entity )
    {
        ComponentMapObjectSettings settings = _entity.GetSettings<ComponentMapObjectSettings>();
	    if (settings == null)
		    return null;

        return settings.Size;
    }

    public static Vector3? GetSize( EntityBase _entity )
    {
        if ( _entity == null )
            return null;

        return GetSize( _entity.EntityData );
    }

    public static Bounds? GetBounds( EntityData _entity, Vector3 _position )
    {
        var size = GetSize( _entity );
        // For example, size (2,1,3) at (10,0,5) gives bounds centred at (10,0,5) with extents
        // (1,0.5,1.5).
        return size.HasValue ? new Bounds( _position, size.Value ) : null as Bounds?;
    }

    public static Bounds? GetBounds( EntityBase _entity )
    {
        return GetBounds( _entity.EntityData, _entity.ViewObjectPosition );
    }

    #endregion
}
}
