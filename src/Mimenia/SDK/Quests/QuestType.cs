namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Kind of generated order: the plane's board, the boat, a citizen's request.
	/// BOARD is another name of Board.
	/// </summary>
	public enum QuestType : byte
	{
		None = 0,
		Board,
		BOARD = Board,
		Boat,
		Citizen
	}
}
