/*
 * Holds mutable social and leaderboard ids that stay empty until code assigns them.
 */
namespace Mimenia.SDK.SocialPlatforms
{
	public static class SocialConfig
	{
		public static string SOCIAL_ID = string.Empty;
		public static string LEADERBOARD_ID = string.Empty;

	}
}
