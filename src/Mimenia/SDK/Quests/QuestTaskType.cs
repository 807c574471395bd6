namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// What a generated task asks for.
	/// </summary>
	public enum QuestTaskType : byte
	{
		None = 0,
		Items_Get,
		Items_Sell,
		Items_Use,
		Entity_Get
	}
}
