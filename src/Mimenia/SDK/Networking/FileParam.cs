namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// Parameters of a downloaded file. The byte value names the saved key: "p" + value.
	/// </summary>
	public enum FileParam : byte
	{
		FILETYPE = 0,
		CHECK,
		LINK,
		URL,
		WIDTH,
		HEIGHT,
		DESCR
	}
}
