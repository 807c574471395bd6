/*
 * Completes once the area with index AreaIndex is unlocked. OnStart resolves the matching area for
 * the camera in Show, then completes at once if the unlocked-area list already marks it; otherwise
 * it waits for the global unlock event until OnEnd unsubscribes.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Prime31;
using UnityEngine;
using Logic = global::QuestLogic;

public class QuestLogicBuyArea : QuestLogic
{
    public const string Name = "Quests/BuyArea";
    public const string Description = "Купить определённую территорию";

    AreaManager.AreaData target;
    public Int32 AreaIndex = -1;
    public StringLocale AreaName = "ThatArea";
    
    protected override void OnStart()
    {
        target = AreaManager.instance.Areas.Find(t => t.area.GetIndex == AreaIndex);
        if (CheckComplete()) Complete();
        else
            Area.OnGlobalUnlocked += CheckUnlocked;
    }

    protected override void OnEnd()
    {
        Area.OnGlobalUnlocked -= CheckUnlocked;
    }

    void CheckUnlocked(Area _area, Boolean _b)
    {
        // Only an unlock (flag true) of this exact index counts, and progress listeners are
        // notified before completing.
        if (_area.GetIndex == AreaIndex && _b)
        {
            onProgressUpdate.Execute();
            Complete();
        }
    }

    Boolean CheckComplete()
    {
        // If the index is not in range of the unlocked-area list, the error is logged and the area
        // counts as not bought.
        if (AreaManager.unlockedAreas.IsInRange(AreaIndex))
            return AreaManager.unlockedAreas[AreaIndex];
        Debug.LogError("Area with index " + AreaIndex + " not found!");
        return false;
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("QuestBuyArea") + ": " + (string)AreaName,
            Language.Get("QuestBuyArea_hint"),
            CheckComplete());
    }

    public override void Show()
    {
        if (target != null)
            GameCamera.instance.Show(target.area.transform.position);
    }
}
