/*
 * Tutorial stage that waits until the configured Ancient entity is researched. Begin completes at
 * once when that entity has no rewards; otherwise it subscribes to the static research event, and
 * the handler or End unsubscribes.
 */
using Mimenia.SDK.Entities;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Tutorial;

public class TutorialActionAncientResearch : TutorialAction
{
    public const string Name = "Ancient/AncientResearch";
    [DatabaseEntryFilter("Ancient")]
    public EntityData Ancient;
    #region Tutorial action

    protected override void Begin()
    {
        var target = (EntityAncient) Current.Entities.GetEntity(Ancient);
        if (!target.HaveRewards)
        {
            Complete();
            return;
        }

        // The handler ignores which entity was researched, so any raise of this event completes
        // the stage.
        EntityAncient.OnEntityResearched += EntityAncientOnOnEntityResearched;
    }

    private void EntityAncientOnOnEntityResearched(EntityBase entityBase)
    {
        Complete();
        EntityAncient.OnEntityResearched -= EntityAncientOnOnEntityResearched;
    }

    protected override void End()
    {
        EntityAncient.OnEntityResearched -= EntityAncientOnOnEntityResearched;
    }

    #endregion
}
