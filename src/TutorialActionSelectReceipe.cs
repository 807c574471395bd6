/*
 * Points the tutorial's UI target at the interface object for one item recipe. The step clears the
 * stage's UI targets, then asks the factory interface for the item and falls back to the feed UI.
 * It adds whatever it finds, refreshes the camera restrictions and completes at once.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSelectReceipe : TutorialAction
{
    public const string Name = "Targets/UISelectReceipe";

    public const string Description =
        @"Указывает рецепт интерфейса в качетсве цели. Окно производства уже должно быть открыто на этот момент";

    public ItemData Data;


    protected override void Begin()
    {
        Owner.UITargets.Clear();

        // The factory interface is tried first; the feed UI is consulted only when it returns
        // null.
        GameObject objectView = FactoryInterface.GetItemObject(Data) ?? UIFeedBase.GetItemObject(Data);
        // When neither source has the item, the step still completes with an empty UI target list.
        if (objectView == null)
        {
            Debug.LogWarning("No recepie for item found! Abort!");
        }
        else
        {
            Owner.UITargets.Add(objectView);
        }

        GameCamera.UpdateRestrictions();
        Complete();
    }
}
