using UnityEngine;
using Mimenia.SDK;


public abstract class VCReactor<TPack> : MonoBehaviour where TPack : VCPackBase {
	//-- Serialize this field to add your data packs
	public TPack[] Packs = new TPack[0];

	#region Engine methods

	private void OnEnable () {
		Player.OnBeforeVersionChanged += CallBeforeVersionChanged;
		Player.OnVersionChanged += CallVersionChanged;
	}

	private void OnDisable () {
		Player.OnBeforeVersionChanged -= CallBeforeVersionChanged;
		Player.OnVersionChanged -= CallVersionChanged;
	}
	#endregion

	#region Invokers

	/// <summary>
	/// Runs every pack between the loaded and the current version, in array order, so a player who
	/// skipped several updates gets all of them.
	/// </summary>
	private void CallVersionChanged ( Player _player, GameVersion _gameVersion ) {
		OnVersionChanged();
		foreach ( var pack in Packs ) {
			// Uses the same test as the before-phase, so a pack's before and apply steps always
			// run together.
			if ( Player.VersionCurrent >= pack.UpdateTo && _player.VersionLoaded < pack.UpdateTo ) {
				//-- loaded version is one before current update.
				//-- We need to pack this
				ApplyPack( _player, pack );
			}
		}
	}

	private void CallBeforeVersionChanged ( Player _player, GameVersion _gameVersion ) {
		foreach ( var pack in Packs ) {
			if ( Player.VersionCurrent >= pack.UpdateTo && _player.VersionLoaded < pack.UpdateTo ) {
				//-- loaded version is one before current update.
				//-- We need to pack this
				BeforeApplyPack( _player, pack );
			}
		}
	}
	#endregion
	#region Virtual Methods

	protected virtual void OnVersionChanged () { }

	protected virtual void BeforeApplyPack ( Player _player, TPack _pack ) { }

	protected virtual void ApplyPack ( Player _player, TPack _pack ) { }
	#endregion
}
