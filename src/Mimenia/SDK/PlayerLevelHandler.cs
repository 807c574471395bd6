namespace Mimenia.SDK
{
	/// <summary>
	/// Raised when the player's level rises.
	/// </summary>
	public delegate void PlayerLevelHandler();
}
