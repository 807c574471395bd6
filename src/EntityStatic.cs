/*
 * A fixed, non-draggable map object that saves data only when it is off its default position.
 */
using Mimenia.SDK.Entities;
using PathfinderNS;
using Mimenia.SDK;
using Mimenia.SDK.Locations;
using Prime31;
using UnityEngine;

public class EntityStatic : EntityBase {
	protected ComponentMapObjectData Map;

	protected override void Init() {
		base.Init();

		Map = GetData<ComponentMapObjectData>();
		if( Map != null ) {
			Map.IsDraggable = false;
		}

	}

	#region SERIALIZATION
	public override JsonObject Serialize() {
		var defaultPos = EntitiesController.GetDefaultPosition(ID);
		// Positions must be exactly equal, with no tolerance. Null means nothing is saved.
		if( defaultPos.HasValue && defaultPos.Value == ViewObjectPosition ) {
			return null;
		}
		return base.Serialize();
	}
	#endregion
}
