/*
 * Tutorial stage that saves and restores the owner's target lists in numbered slots. Each slot
 * holds a copy of the entity targets and the UI targets; slots live either in a per-root array of
 * five kept in a static dictionary or in one static global array. Replace and Add copy from the
 * owner into the slot, Load copies from the slot back into the owner, and Clear empties a slot.
 * Per-root slots are dropped when that root raises its stop event, while global slots persist.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Extras;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionTargetsStore : TutorialAction
{
    private class StoredData
    {
        public List<EntityBase>    Entities    = new List<EntityBase>();
        public List<GameObject>    UI          = new List<GameObject>();
    }

    public enum StoreAction
    {
        Replace,
        Add,
        Clear,
        Load
    }

    public const string	                            Name    = "Targets/StoreTargets";

    /// <summary>
    /// Slot must lie in 0..StoreSize-1; the Range attribute below only limits the inspector.
    /// </summary>
    private const int                               StoreSize   = 5;

    /// <summary>
    /// Keyed by the root controller, so the slots of one tutorial run are not seen by another.
    /// </summary>
    private static readonly Dictionary<ITutorialStageController, StoredData[]>   Store               = new Dictionary<ITutorialStageController, StoredData[]>();
    private static readonly StoredData[]                                        GlobalStore         = new StoredData[StoreSize];

    [Range(0, StoreSize - 1)]
    public int                                      Slot;
    public StoreAction                              Action;
    public bool                                     UseGlobalStorage;


    #region Tutorial action

    protected override string Autoname()
    {
        return base.Autoname() + ": " + Action + ", Slot " + Slot;
    }
	
    protected override void Begin()
    {
        // Removing before adding keeps this stage's handler attached only once when it begins
        // again.
        Root.OnStopEvent -= OnOwnerStopped;
        Root.OnStopEvent += OnOwnerStopped;

        if (Action == StoreAction.Clear)
        {
            if (!UseGlobalStorage)
            {
                StoredData[] slots;
                // Clearing a per-root slot whose array was never created does nothing.
                if (Store.TryGetValue(Root, out slots))
                {
                    slots[Slot]  = null;
                }
            }
            else
            {
                GlobalStore[Slot] = null;
            }

            Complete();
            return;
        }

        StoredData[]    storage;
        if (!UseGlobalStorage)
        {
            // The per-root array is created on the first non-Clear use.
            if (!Store.TryGetValue(Root, out storage))
            {
                storage = new StoredData[StoreSize];
                Store.Add(Root, storage);
            }
        }
        else
        {
            storage = GlobalStore;
        }
        
        StoredData  data    = storage[Slot];
        // An empty slot gets a fresh StoredData, so Load from an unused slot leaves the owner with
        // no targets.
        if (data == null)
        {
            data = new StoredData();
            storage[Slot] = data;
        }
        
        switch (Action)
        {
            case StoreAction.Replace:
                data.Entities.Clear();
                data.UI.Clear();
                // Replace first empties the slot while Add appends, so adding the same targets
                // twice stores them twice.
                data.Entities.AddRange(Owner.Targets);
                data.UI.AddRange(Owner.UITargets);
                break;

            case StoreAction.Add:
                data.Entities.AddRange(Owner.Targets);
                data.UI.AddRange(Owner.UITargets);
                break;

            case StoreAction.Load:
                Owner.Targets.Clear();
                Owner.UITargets.Clear();
                Owner.Targets.AddRange(data.Entities);
                Owner.UITargets.AddRange(data.UI);
                // Camera restrictions are recomputed after the owner's targets change.
                GameCamera.UpdateRestrictions();
                break;
        }

        Complete();
    }

    private void OnOwnerStopped(ITutorialStageController _tutorialStageController)
    {
        // Only per-root data is removed; global slots survive the stop.
        if (!ReferenceEquals(_tutorialStageController, null))
        {
            Store.Remove(_tutorialStageController);
        }
    }
	
    #endregion
}
