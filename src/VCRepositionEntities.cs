/*
 * ApplyPack only records the player and pack and waits for EntitiesController.OnLoaded. When
 * loading finishes, the handler builds view objects and colliders for all of the player's
 * entities. It then moves each listed entity that is still at its defaults and overlaps something
 * to nearby free map space.
 */
using UnityEngine;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class VCRepositionEntities : VCReactor<VCRepositionEntities.VersionUpdateInfo> {
	/// <summary>
	/// These static fields carry the data from ApplyPack to the handler. A second ApplyPack before
	/// the load replaces the first pair, and both are cleared after use.
	/// </summary>
	private static Player player;
	private static VersionUpdateInfo pack;

	protected override void ApplyPack ( Player _player, VersionUpdateInfo _pack ) {
		player = _player;
		pack = _pack;

		EntitiesController.OnLoaded -= RepositionOnLoad;
		EntitiesController.OnLoaded += RepositionOnLoad;

	}

	private static void RepositionOnLoad ( EntitiesController _entitiesController ) {
		EntitiesController.OnLoaded -= RepositionOnLoad;

		// Every entity gets its view object and colliders first, so the free-space checks below
		// see all placed objects.
		foreach ( var ent in player.Entities.GetEntities() ) {
			ent.ViewObjectCreate();
			var    component = ent.GetData<ComponentMapObjectData>();
			var mapObject    = component.mapObject;

			if ( mapObject == null ) {
				// Не отображаемый объект?
				continue;
			}
			
			mapObject.RequestColliders();
		}
		
		foreach ( var cat in pack.Categories ) {
			foreach ( var ent in player.Entities.GetEntities( cat ) ) {
				ResetEnt( ent );
			}
		}
		foreach ( var entity in pack.Entities ) {
			foreach ( var ent in player.Entities.GetEntities( entity ) ) {
				ResetEnt( ent );
			}
		}

		player = null;
		pack = null;
	}

	private static void ResetEnt ( EntityBase _ent ) {
		// Only entities still at their defaults and clickable are considered for moving.
		if ( !_ent.IsDefault ) {
			return;
		}

		const int maxTries = 50;

		var component = _ent.GetData<ComponentMapObjectData>();
		if ( !component.IsClickable ) {
			return;
		}
		_ent.ViewObjectCreate();
		Vector3 newPos;
		if ( !Map.CheckFreeSpace( component.mapObject, _ent.ViewObjectWorldPosition ) ) {
			// FindFreeSpace gets up to 50 tries. If no spot is found, the entity stays where it
			// is; after a move, ApplyToMap(false) is called.
			if ( Map.FindFreeSpace( component.mapObject, _ent.ViewObjectWorldPosition, out newPos, maxTries ) ) {
				_ent.ViewObjectWorldPosition = newPos;
				component.mapObject.ApplyToMap(false);
			}

		}
	}

	[Serializable]
	public class VersionUpdateInfo : VCPackBase {

		public EntityCategory[] Categories = new EntityCategory[1];
		public EntityData[]     Entities   = new EntityData[0];
	}
}
