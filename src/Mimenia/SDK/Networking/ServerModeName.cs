namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// Request modes of the game server; the name is sent as the "mode" field.
	/// </summary>
	public enum ServerModeName : byte
	{
		SAVE = 0,
		LOAD,
		KILL,
		GETLINK,
		GetPlayerId
	}
}
