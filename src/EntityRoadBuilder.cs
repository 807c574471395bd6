/*
 * A temporary draggable placeholder used to place roads. CreateDraggable finds the database entry
 * with EntityRoadBuilder behaviour whose name matches, creates it at the snapped cursor, applies
 * the real road entity, and starts a drag. Confirming the drag calls BuildRoad, and cancelling
 * destroys the builder. BuildRoad hands the position to the highway or path singleton with this
 * builder attached, then destroys itself. TakeMoney charges the pack price per tile.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Road;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using PathfinderNS;
using UnityEngine;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

[RequireComponent( typeof(ComponentJobQueue), typeof(ComponentMapObject) )]
public class EntityRoadBuilder : EntityBase {
	 
	/// <summary>
	/// Index into EntityDatabase. BuildRoad treats a negative value as unassigned.
	/// </summary>
	public int EntityID;

	public EntityData Entity {
		get {
			return EntityDatabase.instance[EntityID];
		}
		set {
			EntityID = value.id;
		}
	}

	public event Action OnPlaced;

	public EntityBuildData Pack { get; private set; }


	public static EntityRoadBuilder CreateDraggable( EntityData _entity ) {
		
		var pathEntities = EntityDatabase.instance.GetByBehaviour<EntityRoadBuilder>();
		if( pathEntities == null || pathEntities.Count == 0 ) {
			Debug.LogError("Can't find object with EntityRoadBuilder behaviour in the database!");
			return null;
		}
		DatabaseEntry dbEntry = null;
		// When several entries match, the last one wins.
		foreach (var entry in pathEntities) {
			if( entry.name == _entity.name ) {
				dbEntry = entry;
			}
		}
		var entity = (EntityData)dbEntry;
		var pos = GameCamera.instance.ScreenPointToNavCoord();
		// The cursor's nav coordinate is snapped using the settings size rounded up.
		pos = pos.SnapToNavGrid( Extensions.Ceil( entity.GetSettings< ComponentMapObjectSettings >().Size ) );
		
		var roadBuilder = (EntityRoadBuilder)Create(
			entity,
			pos
		);
		roadBuilder.ApplyEntity( _entity );
		
		// The view is built from the passed road entity, not from the placeholder's database
		// entry.
		var view = roadBuilder.ViewObjectCreate( _entity );
		var o = view.GetComponent<MapObject>();

		o.StartDrag(
			() => {
				roadBuilder.BuildRoad();
			},
			() => {
				roadBuilder.Destroy(false, true);
			}
		);
		roadBuilder.OnPlaced.Execute();
		return roadBuilder;
	}

	public void ApplyEntity( EntityData _entity ) {
		Entity = _entity;
		Pack = _entity.GetPack(Player );
		
		var map = GetData<ComponentMapObjectData>();

		var s = _entity.GetSettings<ComponentMapObjectSettings>();
		// The footprint uses the settings width and depth, with TentHeight as the height.
		map.CustomMapSize = new Vector3(s.Size.x, s.TentHeight, s.Size.z);

		ApplyLogic();
	}

	private void ApplyLogic() {
		var s = Entity.GetSettings<ComponentMapObjectSettings>();
		if( s != null ) {
			var logic = s.GetDragLogic();
			if( logic != null ) {
				// The node check forwards this builder's current Entity instead of the data
				// argument it receives.
				GetData<ComponentMapObjectData>().IsNodeAvailable = (_o, _data , nodeArg3 ) => logic.Invoke( _o, Entity, nodeArg3 );
			}
		}
	}
	
	public bool TakeMoney( int tileCount , Payment.EventHandler payAccepted, Payment.EventHandler payDenied ) {
		// The cost is price times tileCount in the pack's item type; for example, price 10 over 4
		// tiles removes 40. On failure the view is removed, Payment.Pay is asked for the full
		// amount with the callbacks, and false is returned.
		if( !Player.Items.RemoveItem(Pack.itemType.id, Pack.price * tileCount, ViewGameObject, StatisticTag.EntityBuild) ) {
			ViewObjectDestroy();
			Payment.Pay(new Item(this.Pack.itemType, Pack.price * tileCount) , StatisticTag.EntityBuild, 
				payAccepted ,
				payDenied,
				ViewGameObject
			);
			return false;
		}
		return true;
	}
	
	public void BuildRoad() {
		if( EntityID < 0 ) {
			Debug.LogError("Can't start constuction. Entity is not assigned!");
			Destroy(false, true );
			return;
		}
		ViewObjectDestroy();
		// Only "Highway" and "Path" register a point; any other name just ends in Destroy.
		switch( Entity.name ) {
			
			case "Highway":
				TheRoad.Instance.RoadBuilder = this;
				TheRoad.Instance.AddPoint( ViewObjectPosition );
				break;
			
			case "Path":
				Mimenia.SDK.Road.Path.Instance.RoadBuilder = this;
				Mimenia.SDK.Road.Path.Instance.AddPoint( ViewObjectPosition );
				break;
		}
		Destroy(false, true );
	}
}
