/*
 * Quest objective that completes when the chosen EntityAncient is researched. This happens at
 * start if it is already researched, or later through the research event.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class QuestLogicAncientResearch : QuestLogic
{
    public const string Name = "Quests/AncientResearch";
    public const string Description = "Исследовать руину";
    
    [DatabaseEntryFilter("Ancient")]
    public EntityData Ancient;

    private bool _done;

    protected override void OnStart()
    {
        EntityAncient a = (EntityAncient)Player.Current.Entities.GetEntity(Ancient);
        // A level above 0 counts as already researched.
        if (a.CurrentLevel > 0)
        {
            _done = true;
            Complete();
            return;
        }

        _done = false;
        // Removing the handler first keeps a restarted objective from subscribing twice.
        EntityAncient.OnEntityResearched -= EntityAncientOnOnEntityResearched;
        EntityAncient.OnEntityResearched += EntityAncientOnOnEntityResearched;
    }

    private void EntityAncientOnOnEntityResearched(EntityBase obj)
    {
        // Research events for other entities are ignored.
        if (obj.EntityData.Equals(Ancient))
        {
            _done = true;
            Complete();
        }
    }

    protected override void OnEnd()
    {
        EntityAncient.OnEntityResearched -= EntityAncientOnOnEntityResearched;
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        // _done sets the objective's completed flag.
        return new QuestActions.Objective(this, Language.Get("QuestAncient"), Language.Get("QuestAncient_hint"), _done);
    }

    public override void Show()
    {
        ShowObject(Player.Current.Entities.GetEntity(Ancient), false);
    }
}
