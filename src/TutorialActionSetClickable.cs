/*
 * Sets entity targets clickable or not clickable on behalf of the running tutorial stage, and
 * undoes this when the stage stops. Every data object changed by a stage is recorded in a static
 * map keyed by that stage's root controller. ClearOnEnd, which runs on the root's stop event,
 * resets each recorded object and drops the entry. An explicit Reset action both undoes the
 * override and removes the object from that record.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSetClickable : TutorialAction
{
    public const string Name = "Entities/SetClickable";

    /// <summary>
    /// Passed to each override together with the root as the owner.
    /// </summary>
    public byte Priority = 5;
    public ClickType IsClickable;


    /// <summary>
    /// Maps each root controller to the map-object data it has overridden, so those overrides can
    /// be reset when that controller stops.
    /// </summary>
    private static Dictionary<ITutorialStageController, List<ComponentMapObjectData>> users =
                                                            new Dictionary<ITutorialStageController, List<ComponentMapObjectData>>();
    protected override void Begin()
    {
        // Removing the handler before adding it keeps exactly one subscription, however many of
        // these actions run under the same root.
        Root.OnStopEvent -= ClearOnEnd;
        Root.OnStopEvent += ClearOnEnd;

        List<ComponentMapObjectData> mapObjectData = users.GetOrNew(Root);

        foreach (EntityBase entity in Targets)
        {
            ComponentMapObjectData objectData = entity.GetData<ComponentMapObjectData>();
            // Targets without map-object data are skipped.
            if (objectData == null)
            {
                continue;
            }

            switch (IsClickable)
            {
                case ClickType.No:
                case ClickType.Yes:
                    // The root controller is the owner of the override, so a later reset by the
                    // same root removes only this override.
                    objectData.IsClickableSet((UnityEngine.Object)Root, IsClickable == ClickType.Yes, Priority);
                    // AddOnce keeps each data object in the list a single time when several
                    // actions touch it.
                    mapObjectData.AddOnce(objectData);
                    break;
                case ClickType.Reset:
                    objectData.IsClickableReset((UnityEngine.Object)Root);
                    mapObjectData.Remove(objectData);
                    break;
            }
        }

        Complete();
    }

    public enum ClickType : byte
    {
        No,
        Yes,
        Reset
    }

    private static void ClearOnEnd(ITutorialStageController _tutorialStageController)
    {
        // The handler unsubscribes itself, so the cleanup runs once per stop.
        _tutorialStageController.OnStopEvent -= ClearOnEnd;

        List<ComponentMapObjectData> mapObjectData;
        if (!users.TryGetValue(_tutorialStageController, out mapObjectData))
        {
            return;
        }

        foreach (ComponentMapObjectData objectData in mapObjectData)
        {
            objectData.IsClickableReset((UnityEngine.Object)_tutorialStageController);
        }

        users.Remove(_tutorialStageController);
    }
}
