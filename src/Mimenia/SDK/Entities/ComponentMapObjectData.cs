/*
 * Runtime state of an entity placed on the map, mirrored onto its MapObject scene component. Group
 * mask, drag predicate, clickability and draggability are stored here and pushed to mapObject
 * whenever one exists, and OnViewEnable pushes all of them when a view appears, so values set
 * without a view survive. Clickability is resolved from prioritized votes by blocker objects.
 * Selection moves the camera and highlights the object, then runs first-stage handlers and falls
 * back to the second stage only if none accepted. Only a custom map size is serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Mimenia.SDK.Entities;
using Prime31;

namespace Mimenia.SDK.Entities
{
// Data component for map objects.
[RequireComponent( typeof( MapObject ) )]
public class ComponentMapObjectData : ComponentDataBase<ComponentMapObject,ComponentMapObjectSettings>
{
    #region Properties

    /// <summary>
    /// One blocker's vote on clickability and how strongly it counts.
    /// </summary>
    private class ClickableInfo
    {
        public readonly bool IsClickable;
        public readonly byte Priority;

        public ClickableInfo(bool _isClickable, byte _priorty)
        {
            IsClickable = _isClickable;
            Priority = _priorty;
        }
    }

    private Dictionary<UnityEngine.Object, ClickableInfo> clickableMap;

    public MapObject mapObject { get; private set; }

    public MapObject.Type ObjectType;
    public Vector3? CustomMapSize;
    public Vector3 MapSize
    {
        get { return CustomMapSize ?? Settings.Size; }
        // Assigning exactly the settings size clears the override, so the size keeps following the
        // settings and Serialize writes nothing.
        set
        {
            CustomMapSize = ( Settings.Size == value ) ? null : ( Vector3? )value;
        }
    }

    public bool FocusOnTap = true;

    private uint groupMask = 1;
    public uint GroupMask
    {
        get
        {
            return groupMask;
        }
        // Stores the mask and forwards it only when a map object is bound; OnViewEnable forwards
        // the stored value later.
        set
        {
            groupMask = value;
            if ( mapObject != null )
            {
                mapObject.GroupMask = value;
            }
        }
    }

    private Func< MapObject, EntityData, GraphNode, bool > isNodeAvailable;
    public Func< MapObject, EntityData, GraphNode, bool > IsNodeAvailable
    {
        get
        {
            return isNodeAvailable;
        }
        // The setter also refetches mapObject, which becomes null when no view is enabled; in that
        // case the predicate is only stored for OnViewEnable.
        set
        {
            isNodeAvailable = value;
            mapObject = GetComponent< MapObject >();
            if ( mapObject != null )
            {
                mapObject.NodeIsAvailable = value;
            }
        }
    }

    /// <summary>
    /// With SpecifyEntrance on, this is the view position plus the offset, for example (5,0,5) +
    /// (0,0,-1) = (5,0,4). With it off, it is the view position itself.
    /// </summary>
    public Vector3 EntrancePosition
    {
        get
        {
            return Entity.ViewObjectPosition
                + ( Settings.SpecifyEntrance ? Settings.EntrancePosition : Vector3.zero );
        }
    }

    public Vector3 PreEntrancePosition
    {
        get
        {
            return Entity.ViewObjectPosition
                + ( Settings.SpecifyEntrance ? Settings.PreEntrancePosition : Vector3.zero );
        }
    }

    /// <summary>
    /// Each first-stage handler receives whether the entity belongs to the current player and
    /// returns true if it took the selection.
    /// </summary>
    public event Func< bool, bool > OnSelectFirst;
    public event Action< bool > OnSelectSecond;

    public bool IsDynamic; // Respond to pulling or just stand in same place?
    public bool AllowOtherPlayerClicks;

    public bool IsClickable { get; private set; }

    /// <summary>
    /// With no blockers, the object is clickable. Otherwise the highest priority wins, and because
    /// of &gt;= a later entry of equal priority overrides an earlier one. For example, A (false, 5)
    /// and B (true, 7) give true.
    /// </summary>
    private void IsClickableUpdate()
    {
        if ( clickableMap == null )
        {
            IsClickable = true;
        }
        else
        {
            IsClickable = true;
            byte curPriority = 0;

            foreach ( ClickableInfo ci in clickableMap.Values )
            {
                if ( ci.Priority >= curPriority )
                {
                    curPriority = ci.Priority;
                    IsClickable = ci.IsClickable;
                }
            }
        }
        if ( mapObject != null )
        {
            mapObject.IsClickable = IsClickable;
        }
    }

    public void IsClickableSet( UnityEngine.Object _blocker, bool _isClickable, byte _priorty = 5 )
    {
        if ( clickableMap == null )
        {
            clickableMap = new Dictionary<UnityEngine.Object, ClickableInfo>();
        }
        // Votes are keyed by blocker object, so each blocker holds one vote and setting again
        // replaces it.
        clickableMap.Replace( _blocker, new ClickableInfo( _isClickable, _priorty ) );
        IsClickableUpdate();
    }

    public void IsClickableReset( UnityEngine.Object _blocker )
    {
        if ( clickableMap == null )
            return;

        clickableMap.Remove( _blocker );
        // Dropping the map after the last blocker leaves makes IsClickableUpdate take the
        // no-blocker branch, which is clickable.
        if ( clickableMap.Count == 0 )
        {
            clickableMap = null;
        }
        IsClickableUpdate();
    }

    private bool isDraggable = true;
    public bool IsDraggable
    {
        get
        {
            return isDraggable;
        }
        set
        {
            isDraggable = value;
            IsDraggableUpdate();
        }
    }
    private void IsDraggableUpdate()
    {
        if ( mapObject != null )
        {
            mapObject.Draggable = IsDraggable;
        }
    }
    #endregion

    #region Initialization

    /// <summary>
    /// Runs from Init after subscription and copies the starting values from settings. The
    /// GroupMask setter also pushes the mask if a map object is already bound.
    /// </summary>
    protected override void OnInit()
    {
        base.OnInit();
        IsClickable = true;
        ObjectType = Settings.ObjectType;
        GroupMask = Settings.AreaGroupMask;
    }

    public override void OnViewEnable( EntityView _viewObject )
    {
        // The base call must come first: it sets View and adds the required MapObject, without
        // which GetComponent could return null and the next line would throw.
        base.OnViewEnable( _viewObject );
        mapObject = GetComponent< MapObject >();
        mapObject.data = this;
        // A predicate set earlier through IsNodeAvailable wins; otherwise the settings choose one
        // by object type, which may be null.
        mapObject.NodeIsAvailable = ( IsNodeAvailable == null ) ? Settings.GetDragLogic() : IsNodeAvailable;
        mapObject.GroupMask = GroupMask;
        mapObject.Init(); // Initialize map object.

        if ( IsDynamic ) // If entity's objects is pullable -> will add rigidbody.
        {
            Rigidbody rigidBody = ( _viewObject as Component ).gameObject.GetComponent< Rigidbody >();
            if ( rigidBody == null )
            {
                rigidBody = ( _viewObject as Component ).gameObject.AddComponent< Rigidbody >();
            }
            // Kinematic and without gravity, so physics never moves the body by itself.
            rigidBody.isKinematic = true;
            rigidBody.useGravity = false;
        }

        IsDraggableUpdate();
        IsClickableUpdate();
    }

    #endregion

    #region Interaction

    public void OnObjectSelect()
    {
        // Static objects are centred once, and dynamic ones are followed as they move.
        if ( FocusOnTap )
        {
            if( !IsDynamic )
            {
                GameCamera.instance.Show( mapObject.transform.position );
            }
            else
            {
                GameCamera.instance.Follow( mapObject.transform ); // Focus on target object.
            }
        }

        Pump(); // If we clicked on object -> it's clearly active now. Let it be updated!

        Map.instance.SelectMapObject( mapObject );
        SelectionHighlight.instance.ShowHighlight( mapObject, IsDynamic ); // Shows highlight under map object.

        bool isCurrent = Entity.Player.IsCurrent();
        // Objects of other players still get the camera, highlight and selection, but handlers run
        // only when AllowOtherPlayerClicks is set.
        if( !isCurrent && !AllowOtherPlayerClicks )
            return;

        bool result = false;

        if( OnSelectFirst != null )
        {
            // Each handler is invoked separately, because calling the multicast event would return
            // only the last handler's result. The results are ORed, so any true skips the second
            // stage.
            foreach( Delegate del in OnSelectFirst.GetInvocationList() )
            {
                result |= ( bool )del.DynamicInvoke( isCurrent );
            }
        }

        if( !result && OnSelectSecond != null ) // If task accepted - no need to show level.
        {
            OnSelectSecond( isCurrent );
        }
    }

    #endregion

    #region Life steps

    public void Pump()
    {
        // Unity's bool conversion is false for a null or destroyed object.
        if ( mapObject ) // Update active state of object (if it is not dummy).
        {
            mapObject.Pump();
        }
    }

    #endregion

    public override JsonObject Serialize()
    {
        // Objects without a custom size store nothing.
        if ( !CustomMapSize.HasValue )
            return null;

        JsonObject data = new JsonObject();

        data[ "x" ] = CustomMapSize.Value.x;
        data[ "y" ] = CustomMapSize.Value.y;
        data[ "z" ] = CustomMapSize.Value.z;

        return data;
    }

    public override void Deserialize( JsonObject _data )
    {
        if ( _data == null )
            return;

        // Missing axes fall back to 0. Any non-null data sets an override, even one equal to the
        // settings size.
        var x = JSONHelper.Get<float>(_data, "x", 0);
        var y = JSONHelper.Get<float>(_data, "y", 0);
        var z = JSONHelper.Get<float>(_data, "z", 0);

        CustomMapSize = new Vector3( x, y, z );
    }
}
}
