/*
 * Completes a tutorial condition on the first global item update that reports a positive count for
 * an item other than ItemDatabase.instance.expId.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionAnyCollected : TutorialCondition
{
    public const string Name = "Conditions/AnyItemCollected";

    protected override void Begin()
    {
        PlayerItems.ItemUpdatedEventEndGlobal += PlayerItems_ItemUpdatedEventEndGlobal;
    }

    private void PlayerItems_ItemUpdatedEventEndGlobal(Player _player, int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
    {
        // Updates with zero or negative counts are ignored, and so are updates to the expId item,
        // whatever their count.
        if (pCount > 0 && pId != ItemDatabase.instance.expId)
        {
            Complete();
        }
    }

    protected override void End()
    {
        PlayerItems.ItemUpdatedEventEndGlobal -= PlayerItems_ItemUpdatedEventEndGlobal;
    }
}
