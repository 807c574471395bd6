/*
 * For each listed entity type, runs every queued job on the player's matching entities. It then
 * grants their pending drops and replaces each entity with a static one, rebuilt at the same
 * position with its build timer completed.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class VCPackEntity : VCReactor<VCPackEntity.UpdatePack> {
	protected override void ApplyPack ( Player _player, UpdatePack _pack ) {
		foreach ( var entity in _pack.EntitiesUpdated ) {
			var entList = _player.Entities.GetEntities( entity );
			foreach ( var ent in entList ) {
				PackEntity( _player, ent );
			}
		}
	}

	private void PackEntity ( Player _player, EntityBase _entity ) {
		var    queueData = _entity.GetData<ComponentJobQueueData>();
		if ( queueData != null ) {
			// All queued jobs are finished first, so their output is part of the drop granted
			// below.
			while ( queueData.GotJob() ) {
				queueData.DoCurrentJob();
			}
			foreach ( var drop in queueData.GetDrop() ) {
				_player.Items.AddItem( drop.ID, drop.Count, _object: null, _statisticTag: StatisticTag.Entity );
			}
			// The drop is emptied after granting.
			queueData.SetDrop( null );
		}
		// The position is read before Destroy, and the replacement is placed there.
		var    pos    = _entity.ViewObjectWorldPosition;
		_entity.Destroy();
		var brick = EntityBuilder.CreateStatic( _entity.EntityData, pos );
		brick.BuildTimerComplete();
	}

	#region Data Classes
	[Serializable]
	public class UpdatePack : VCPackBase {
		public EntityData[] EntitiesUpdated = new EntityData[1];
	}
	#endregion
}
