using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Простое действие для удаления из целей сущностей, на которые нельзя нажать
/// </summary>
public class TutorialActionDropUnclikable : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Targets/DropUnclickable";

    protected override void Begin()
    {
        // Iterating backwards keeps the indices of the unvisited entries valid while items are
        // removed.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--)
        {
            var data = Owner.Targets[i].GetData<ComponentMapObjectData>();
            // Targets with no map object data count as unclickable and are dropped.
            if (data == null || !data.IsClickable) Owner.Targets.RemoveAt(i);
        }
        // The camera limits follow the reduced target list.
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
