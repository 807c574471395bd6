using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// Helpers of the GUI.
	/// </summary>
	public static partial class Extensions
	{
		/// <summary>
		/// The standard bubble sprite of the icon.
		/// </summary>
		public static Sprite GetSprite( this Icons _icon )
		{
			return Bubbles.GetSprite( _icon );
		}
	}
}
