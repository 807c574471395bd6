namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// What an achievement counts: items gained, quests of a type fulfilled, or collectables
	/// destroyed.
	/// </summary>
	public enum AchievementType
	{
		Collect,
		Fulfill,
		Destroy,
	}
}
