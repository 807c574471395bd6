/*
 * Tracks player levels from a per-level table and runs the level-up loop. PlayerExperience holds
 * an array of per-level records, reached through DataManager.levelData. maxExp picks the
 * experience threshold for the current player's level. check() spends that threshold from the
 * experience item, grants the next record's reward with its effects held back, and raises the
 * level, repeating while enough experience remains. The _PlayerExperience extensions read the same
 * table to report the experience still needed and progress in quarters.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK {
	[Serializable]
	public class SingleLevedData {
		public int tutorialQuests;
		public int easyQuests;
		public int experience = 100;
		public float challengeChance = 0.05f;
		public List<Item> reward = new List<Item>();

		public SingleLevedData () { }
	}

	public class PlayerExperience : MonoBehaviour {
		#region Data methods

		public static PlayerExperience instance {
			get { return DataManager.levelData; }
		}

		#endregion
		#region Player methods

		public static int maxExp {

			get {
				// Once the level reaches levels.Length there is no threshold, and -1 is returned.
				// Otherwise the threshold is levels[level-1].experience, with level 0 mapped to
				// index 0. Example with 5 records: level 3 reads levels[2], and level 5 gives -1.
				return Player.Current.level >= instance.levels.Length
					       ? -1
					       : instance.levels[ Player.Current.level == 0 ? 0 : Player.Current.level - 1 ].experience;
			}
		}

		public SingleLevedData[] levels;

		public static void check () {
			var max = maxExp;

			// A single large gain can span several levels, because max is recomputed after each
			// level-up. A -1 threshold ends the loop.
			while ( max > 0 && Player.Current.Items.Experience.Count >= max ) {
				// This plays the effects held from the previous iteration's reward before the next
				// one is taken. The last iteration's stack stays in lastEffect until a later
				// ShowItemEffects call.
				ShowItemEffects();
				Player.Current.Items.RemoveItem(
					Player.Current.Items.Experience.id,
					max, null, StatisticTag.LEVELUP
					);

				// The reward is read at the index equal to the level before the increment, one
				// past the index that maxExp used for the threshold. IsInRange skips the reward
				// when that index falls off the table.
				if ( instance.levels.IsInRange( Player.Current.level ) ) {
					// The Begin/End bracket collects the reward's item effects into a stack
					// instead of playing them at once.
					Player.Current.Items.EffectDelayBegin();
					Player.Current.Items.AddItems( instance.levels[ Player.Current.level ].reward,
					                               _object: null, _statisticTag: StatisticTag.LEVELUP,
					                               _method: ProcessMethod.NoCheck );
					lastEffect = Player.Current.Items.EffectDelayEnd();
				}

				Player.Current.level++;
				max = maxExp;
			}
			// At the top level (max -1), or with a zero threshold, leftover experience is
			// discarded.
			if ( max <= 0 ) {
				Player.Current.Items.Experience.Count = 0;
			}
		}

		static PlayerItems.EffectStack lastEffect = null;

		public static void ShowItemEffects () {
			if ( lastEffect != null ) {
				Player.Current.Items.EffectDelayExecute( lastEffect );
			}
			lastEffect = null;
		}

		public static PlayerLevelHandler LevelUpEvent;

		/// <summary>
		/// Returns the basic and bank currency items. For levels 1..levels.Length, their counts are
		/// copied from the matching entries in levels[level-1].reward (level 1 reads levels[0]).
		/// For levels outside that range, the items are returned as constructed.
		/// </summary>
		public static List<Item> BasicReward ( int level ) {
			var rew = new List<Item> {
				                         new Item( ItemDatabase.instance.basicCurrencyId ),
				                         new Item( ItemDatabase.instance.bankCurrencyId )
			                         };
			if ( level < 1 || level > instance.levels.Length ) {
				return rew;
			}
			foreach ( var it in rew ) {
				var rew1 = instance.levels[ level - 1 ].reward.Find( r => r.id == it.id );
				if ( rew1 != null ) {
					it.Count = rew1.Count;
				}
			}
			return rew;
		}

		#endregion
	}

	public static class _PlayerExperience {
		public static int ExpNeedToLevel ( this Player _player ) {
			// Level 0 also returns 0, because IsInRange(-1) fails.
			if ( _player.level >= PlayerExperience.instance.levels.Length || !PlayerExperience.instance.levels.IsInRange( _player.level - 1 ) ) {
				// Игрок уже на макс. уровне
				return 0;
			}
			// The result is not clamped, so it goes negative when the stored experience is above
			// the threshold.
			return PlayerExperience.instance.levels[ _player.level - 1 ].experience - (int)_player.Items.Experience.Count;
		}

		public static int ExpNeedToLevel ( this Player _player, int _level ) {
			if ( _player.level >= _level ) {
				// Игрок уже на нужном уровне
				return 0;
			}
			var exp = 0;
			// известно, что игроку нужно вначале закрыть _player.level - 1, затем level - 2, и т.д. до _level - 2
			for ( var i = _player.level - 1; i < _level - 1; i++ ) {
				if ( PlayerExperience.instance.levels.IsInRange( i ) ) {
					exp += PlayerExperience.instance.levels[ i ].experience;
				}
			}
			return Mathf.Max( exp - (int)_player.Items.Experience.Count, 0 );
		}

		public static int LevelQuater ( this Player _player) {
			//-- Значение уровня, достаточное для перехода на следующий уровень (max Exp)
			int phase = PlayerExperience.instance.levels[_player.level == 0 ? 0 : _player.level - 1].experience >> 2;
			//-- Количество целых четвертей уровня
			phase = (int)_player.Items.Experience.Count / phase;
			//-- Нормализация
			if ( phase <= 0 ) {
				return 0;
			} else if ( phase >= 3 ) {
				return 3;
			} else {
				return phase;
			}
		}
	}
}
