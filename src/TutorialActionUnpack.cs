/*
 * Instant tutorial stage that finishes and opens the owner's builder targets.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionUnpack : TutorialAction
{
	public const string	Name = "Entities/UnpackBuilding";
	
	#region Tutorial action

	protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
			EntityBuilder   building    = target as EntityBuilder;
			if (building == null)
				continue;
			// The current queued job is done before OpenUp; targets that are not builders are
			// skipped.
			building.GetData<ComponentJobQueueData>().DoCurrentJob();
            building.OpenUp();
        }

        Complete();
    }
	
	#endregion
}
