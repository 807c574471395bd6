/*
 * Moves the player's entities of the listed categories and types back to their stored default
 * positions. Entities that are not at defaults, or that have no defaults, are left alone.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class VCResetEntities : VCReactor<VCResetEntities.VersionUpdateInfo> {
	protected override void ApplyPack ( Player _player, VersionUpdateInfo _pack ) {
		foreach ( var cat in _pack.Categories ) {
			foreach ( var ent in _player.Entities.GetEntities( cat ) ) {
				ResetEnt( ent );
			}
		}
		foreach ( var entity in _pack.Entities ) {
			foreach ( var ent in _player.Entities.GetEntities( entity ) ) {
				ResetEnt( ent );
			}
		}
	}
	private void ResetEnt ( EntityBase _ent ) {
		if ( !_ent.IsDefault || _ent.Defaults == null ) {
			return;
		}
		// This sets ViewObjectPosition from Defaults.Position, not the world position.
		_ent.ViewObjectPosition = _ent.Defaults.Position;
	}

	#region Data Classes
	[Serializable]
	public class VersionUpdateInfo : VCPackBase {
		public EntityCategory[] Categories = new EntityCategory[1];
		public EntityData[]     Entities   = new EntityData[0];
	}
	#endregion
}
