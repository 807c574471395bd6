namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Whether a reward is shown to the player before it is given.
	/// </summary>
	public enum QuestRewardVisibility : byte
	{
		None = 0,
		Normal,
		Hidden
	}
}
