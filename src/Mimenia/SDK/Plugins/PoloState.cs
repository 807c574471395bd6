namespace Mimenia.SDK.Plugins
{
	/// <summary>
	/// What the roulette offers now; the names are also localisation keys ("roulete_" + state).
	/// </summary>
	public enum PoloState
	{
		none,
		roll,
		getprize,
	}
}
