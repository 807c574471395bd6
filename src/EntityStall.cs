/*
 * Runs a map stall that offers one selling item at a time and turns it into quests for tourists
 * through a TaskData generator read from the entity's database filter settings. The item is chosen
 * lazily, changed by a paid or forced reset, and renewed for free once NextResetTime passes, which
 * is checked on save and on load. Each change redraws the stall's icon through a SpriteSetter on
 * the view and raises OnTaskChanged so a waiting tourist can refetch its quest. Init must run
 * before GetTask, since it assigns the generator and Map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Prime31;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityStall : EntityBase, ITouristTarget
{
    TaskData generator;

    ItemData sellingItem;

    public event Action OnTaskChanged;

    public ItemData SellingItem
    {
        get
        {
            // A missing item triggers a forced, free reset here, so reading this property can
            // change the stall's item and fire OnTaskChanged.
            if (sellingItem == null) ResetCurrentItem(null, true);
            return sellingItem;
        }
    }

    public DateTime NextResetTime;

    public const int DaysToReset = 3;

    protected ComponentMapObjectData Map;

    protected override void Init()
    {
        base.Init();

        try
        {
            // A failed lookup or cast is caught and logged, leaving generator null; GetTask then
            // logs and returns null instead of throwing.
            generator = (TaskData) GetSettings<ComponentFilterSettings>().GetValue<FilterDatabaseLocalData>().Entry;
        } catch
        {
            Debug.LogError("Entity " + EntityData + " does not contain TaskData as Database Filter");
        }

        Map = GetData<ComponentMapObjectData>();
        Map.OnSelectSecond += _b => Mimenia.SDK.GUI.GUIManager.Instanse.GetWindow<UIKiosk>().Open(this);

        // The first reset deadline is three days after Init, the same span ResetCurrentItem sets.
        NextResetTime = DateTime.Now + new TimeSpan(3, 0, 0, 0);
    }

    public QuestInfo GetTask()
    {
        // A stored item that the generator can no longer turn into a quest is dropped, and the
        // call repeats with a null item. The repeat has sellingItem null, so it recurses at most
        // once.
        QuestInfo r = GetTask(sellingItem);
        if (r == null)
        {
            if (sellingItem != null)
            {
                sellingItem = null;
                return GetTask();
            }

            return null;
        }

        if (sellingItem == null)
        {
            // When the quest was built without a fixed item, its first task's item becomes the
            // stall's item, so later calls ask for that same item.
            QuestTask task = r.tasks.First();
            sellingItem = task == null ? null : task.Data;

            RefreshPrefab();
        }

        return r;
    }

    [CanBeNull]
    public QuestInfo GetTask(ItemData _item)
    {
        if (generator == null)
        {
            Debug.LogError("Generator is not assigned. Cannot create a task");
            return null;
        }

        QuestInfo r = generator.Generate(_item);
        return r;
    }

    public List<ItemData> GetPossibleItems()
    {
        return generator.RequestList.GetItems();
    }

    public bool CanGetTask()
    {
        return true;
    }

    public Vector3 GetTargetPosition()
    {
        // Starts at PreEntrancePosition and adds the pre-entrance-to-entrance vector after
        // RandomXZ, so tourists do not all stand on one spot.
        return Map.PreEntrancePosition + (Map.EntrancePosition - Map.PreEntrancePosition).RandomXZ();
    }

    public Vector3 GetTargetNearPosition()
    {
        Vector3 v;
        Vector3 s = Map.MapSize.CeilXZ();

        if (Random.value >= 0.5f)
        {
            // Picks one of two sides of the footprint with equal chance, half a cell outside it.
            // Example: MapSize 2x3 gives s = (2, _, 3), so this branch gives x between -1.5 and
            // 1.5 and z = 2.0, and the other gives x = 1.5 and z between -2.0 and 2.0.
            v = new Vector3(Random.Range(-0.5f, 0.5f) * (s.x + 1), 0, 0.5f * (s.z + 1));
        } else
        {
            v = new Vector3(0.5f * (s.x + 1), 0, Random.Range(-0.5f, 0.5f) * (s.z + 1));
        }

        return ViewObjectPosition + v;
    }

    public Item GetResetPrice()
    {
        // Costs two bank currency per remaining day, rounded up. Example: 1.2 days left gives 2.4,
        // which rounds to 3.
        int time = Mathf.CeilToInt((float) (NextResetTime - DateTime.Now).TotalDays * 2f);
        return new Item(ItemDatabase.instance.bankCurrency, time);
    }

    public bool ResetCurrentItem(ItemData _item = null, bool _forced = false)
    {
        // An unforced reset charges the player first, and nothing changes if the payment cannot be
        // taken.
        if (!_forced && !Player.Items.RemoveItem(GetResetPrice(), ViewGameObject, StatisticTag.EntityStallReset, DisplayType.Normal)) return false;

        if (_item == null)
        {
            int i = 0;
            // Tries up to five generated quests to find an item different from the current one. If
            // all five fail, the current item is kept, but the deadline still moves and listeners
            // are still notified.
            while (i < 5)
            {
                QuestInfo newTask = generator.Generate();
                QuestTask task = newTask.tasks.First();

                if (task != null && task.Data != sellingItem)
                {
                    sellingItem = task.Data;
                    break;
                }

                i++;
            }
        } else
        {
            sellingItem = _item;
        }

        RefreshPrefab();

        NextResetTime = DateTime.Now + new TimeSpan(3, 0, 0, 0);

        OnTaskChanged.Execute();

        return true;
    }

    public IEnumerator TaskComplete(EntityTourist _target)
    {
        ComponentAnimatorData targetAnimData = _target.GetData<ComponentAnimatorData>();

        targetAnimData.SwitchToState("Happy");

        // AnimationLength is read one frame after the switch to "Happy", then the coroutine waits
        // for that long.
        yield return null;

        yield return new WaitForSeconds(targetAnimData.AnimationLength);
    }

    SpriteSetter setter;

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        // setter exists only while the view is enabled, so RefreshPrefab does nothing without a
        // view.
        setter = ViewObject.GetComponent<SpriteSetter>();

        RefreshPrefab();
    }

    private void RefreshPrefab()
    {
        if (setter != null) setter.Set(SellingItem == null ? null : SellingItem.icon);
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        setter = null;
    }

    public override JsonObject Serialize()
    {
        JsonObject r = base.Serialize();

        // An expired deadline is renewed with a forced reset before writing, so saving can change
        // the stall's item.
        if (DateTime.Now >= NextResetTime)
        {
            ResetCurrentItem(null, true);
        }

        if (sellingItem != null) r["i"] = sellingItem.id;
        r["t"] = NextResetTime.ToBinary();

        return r;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        sellingItem = ItemDatabase.instance[_data.Get("i", -1)];
        // If "t" is missing, it defaults to the current time, so the check below sees it as
        // expired and picks a new item for free.
        NextResetTime = DateTime.FromBinary(_data.Get("t", DateTime.Now.ToBinary()));

        if (DateTime.Now >= NextResetTime) ResetCurrentItem(null, true);
    }
}
