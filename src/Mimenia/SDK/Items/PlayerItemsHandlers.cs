using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// Raised when a player's item count changes by count (negative when spent).
	/// </summary>
	public delegate void PlayerItemsHandler( int _id, int _count, StatisticTag _statisticTag );

	/// <summary>
	/// Raised when the change is to be shown: where it comes from, how it is shown, and whether the
	/// item is gained for the first time.
	/// </summary>
	public delegate void PlayerItemsHandlerVisual( int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem );

	/// <summary>
	/// PlayerItemsHandlerVisual raised for any player.
	/// </summary>
	public delegate void PlayerItemsHandlerVisualGlobal( Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem );
}
