/*
 * Completes the step when the static EntityBase.OnEntityDestroy event reports one of the owner's
 * targets; the event's bool argument is ignored, and End detaches the handler.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialConditionEntityDestroyed : TutorialCondition
{
    public const string Name = "Conditions/EntityDestroyed";

    protected override void Begin()
    {
        EntityBase.OnEntityDestroy += Destroyed;
    }

    private void Destroyed(EntityBase _entityBase, bool _b)
    {
        if (Owner.Targets.Contains(_entityBase))
            Complete();
    }

    protected override void End()
    {
        EntityBase.OnEntityDestroy -= Destroyed;
    }
}
