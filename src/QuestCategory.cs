/// <summary>
/// Lists of scripted quests. Exactly four values: CBQuestManager indexes its priorities by them.
/// </summary>
public enum QuestCategory : byte {
	Generic = 0,
	Character,
	Story,
	Special
}
