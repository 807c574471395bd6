namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// Fields of a server request. The request signature joins their values in this order.
	/// </summary>
	public enum StoreParamName : byte
	{
		Id = 0,
		userId,
		PLAYER,
		LEVEL
	}
}
