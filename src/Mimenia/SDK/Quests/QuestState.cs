namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Life of a quest: offered (Pending), being done (Active), done (Complete).
	/// </summary>
	public enum QuestState : byte
	{
		None = 0,
		Pending,
		Active,
		Complete
	}
}
