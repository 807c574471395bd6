using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Заменяет сущность на указанный тип с сохранением уникального идентификатора (для поиска)
/// </summary>
public class TutorialActionReplace : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Entities/Replace";
    /// <summary>
    /// Тип сущности, на который нужно заменить
    /// </summary>
    public EntityData ReplaceType;

    protected override void Begin()
    {
        // Each target is replaced in place, so its position in the list stays the same for later
        // steps.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--)
        {
            var target = Owner.Targets[i];
            // The ID, position and controller are read before Destroy and passed on to the new
            // entity.
            var uid = target.ID;
            var pos = target.ViewObjectPosition;
            var ctrl = target.Controller;
            target.Destroy();
            Owner.Targets[i] = EntityBase.Create(ReplaceType, pos, uid, ctrl);
        }
        Complete();
    }
}
