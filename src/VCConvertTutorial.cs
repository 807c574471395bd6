/*
 * Runs during the before-version-change step for each due pack. For the current player only, it
 * marks each listed quest complete when Tutorials.PlayCount reports that its tutorial has been
 * played.
 */
using UnityEngine;
using System;
using Mimenia.SDK;

public class VCConvertTutorial : VCReactor<VCConvertTutorial.VersionUpdateInfo> {
	protected override void BeforeApplyPack ( Player _player, VersionUpdateInfo _pack ) {
		if ( !_player.IsCurrent() ) {
			return;
		}
		foreach ( var info in _pack.Quests ) {
			if ( Tutorials.PlayCount( info.TutorialKey ) > 0 ) {
				_player.Quests.MakeComplete( info.Quest );
			}
		}
		
	}

	#region Data Classes

	[Serializable]
	public class VersionUpdateInfo : VCPackBase {
		public TutorialTarget[] Quests = new TutorialTarget[1];
	}

	[Serializable]
	public class TutorialTarget {
		public string    TutorialKey;
		public QuestData Quest;
	}

	#endregion
}
