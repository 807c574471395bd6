namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// Kind of a downloaded file: a picture is kept as .png, anything else as .txt.
	/// </summary>
	public enum FileType : byte
	{
		NONE = 0,
		PICTURE
	}
}
