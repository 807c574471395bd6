/*
 * Completes the step when QuestManagerBasic reports a quest completion whose OwnerID equals
 * TaskID. A negative TaskID, including the default -1, accepts every completion.
 */
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;

public class TutorialConditionTaskComplete : TutorialCondition
{
	public const string Name = "Conditions/TaskComplete";

	[Id(typeof(TaskDatabase))]
	public int TaskID = -1;

	protected override void Begin()
	{
		QuestManagerBasic.OnGlobalQuestComplete += OnQuestComplete;
	}

	protected override void End()
	{
		QuestManagerBasic.OnGlobalQuestComplete -= OnQuestComplete;
	}

	private void OnQuestComplete(QuestManagerBasic _taskManagerBasic, QuestInfo _questInfo)
	{
		if (TaskID < 0 || _questInfo.OwnerID == TaskID)
			Complete();
	}
}
