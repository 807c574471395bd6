/*
 * Overrides the clickability of the owner's target map objects, with the stage root as the
 * override's owner, and remembers every touched data object per root in Maps. When the root stops,
 * OnStop resets the root's override on each remembered object and drops the list.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using System.Collections.Generic;

/// <summary>
/// Blocks clicking on targeted entities.
/// </summary>
public class TutorialActionBlockEntity : TutorialAction
{
    #region — Constants —
    public const string Name = "Entities/Block";

    public enum Mode
    {
        Block,
        Unblock,
        Clear
    }

    public Mode BlockMode;

    static Dictionary<ITutorialStageController, List<ComponentMapObjectData>> Maps = new Dictionary<ITutorialStageController, List<ComponentMapObjectData>>();
    #endregion

    protected override void Begin()
    {
        // Removing before adding keeps exactly one OnStop subscription per root, even when several
        // Block actions run on it.
        Root.OnStopEvent -= OnStop;
        Root.OnStopEvent += OnStop;

        var dataList = Maps.GetOrNew(Root);

        foreach (var target in Owner.Targets)
        {
            var mapObject = target.GetData<ComponentMapObjectData>();
            if (mapObject == null) continue;

            // Entries are appended without de-duplication, so data touched by several Begin calls
            // is reset once per entry.
            dataList.Add(mapObject);

            switch (BlockMode)
            {
                case Mode.Block:
                    mapObject.IsClickableSet((UnityEngine.Object)Root, false);
                    break;
                case Mode.Unblock:
                    mapObject.IsClickableSet((UnityEngine.Object)Root, true);
                    break;
                case Mode.Clear:
                    mapObject.IsClickableReset((UnityEngine.Object)Root);
                    break;
            }
        }

        Complete();
    }

    private static void OnStop(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= OnStop;

        var dataList = Maps.GetOrDefault(_tutorialStageController);
        if (dataList != null)
        {
            foreach (var data in dataList) data.IsClickableReset((UnityEngine.Object)_tutorialStageController);
            Maps.Remove(_tutorialStageController);
        }
    }
}
