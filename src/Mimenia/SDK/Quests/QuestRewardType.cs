namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// What a generated reward gives.
	/// </summary>
	public enum QuestRewardType : byte
	{
		None = 0,
		Items
	}
}
