/*
 * Maps achievement keys to platform achievement ids through a fixed lookup table.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.SocialPlatforms
{
	public static class SocialPlatformsParameters
	{
		public const string ACHIEVEMENT_TEST_KEY = "";
		public const string LEADERBOARD_ID = "";

		private static readonly Dictionary<string, string> achievementsDictionary = new Dictionary<string, string>
		{
			{"", ""}
		};
		private const string ACH_TEST_ID = "";

		/// <summary>
		/// Returns an empty string for unknown keys instead of throwing. A null key would still
		/// throw, because Dictionary.TryGetValue rejects null.
		/// </summary>
		public static string GetAchievementIdByKey(string achevementKey)
		{
			var achevementId = string.Empty;
			if (!achievementsDictionary.TryGetValue(achevementKey, out achevementId))
				achevementId = string.Empty;
			return achevementId;
		}
	}
}
