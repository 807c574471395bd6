/*
 * Static location settings, a server URL and a folder name, for banner content.
 */
namespace Mimenia.SDK.BannerRouter
{
	public static class BannerRouterConfig
	{
		public static readonly string serverURL = "http://banners.example/content/";
		public static readonly string folderName = "twist";
	}
}
