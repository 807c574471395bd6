namespace Mimenia.SDK.Config
{
	/// <summary>
	/// Store the build is made for. The value is a bit index in plugin platform masks.
	/// </summary>
	public enum PlatformType : byte
	{
		None = 0,
		ANDROID,
		AMAZON,
		BAZAAR,
		IOS,
		WEB,
		XIAOMI
	}
}
