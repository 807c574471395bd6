/*
 * Tracks a player's zoo rewards that are unlocked by collected joy. ResetJoy grants whatever is
 * already claimable, removes the secondary currency balance, picks the requirement set for the
 * player's level and generates task-based rewards with interpolated joy thresholds for each group.
 * Rewards are claimed group by group in order, and a reward whose threshold isn't met can be
 * bought with bank currency. Serialize and Deserialize persist the level at reset and every
 * reward, and re-pick when the daily reset hour has been reached. Changes to the secondary
 * currency show a looping gift bubble on the target entity while a reward is claimable.
 */
using System;
using System.Collections.Generic;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Purchases;
using Mimenia.SDK.Quests;
using Mimenia.SDK.WFC;
using Prime31;
using UnityEngine;

public class ZooRewards : PlayerStored {
    public const string NameShort = "zoo";
    public const string NameFull = "Zoo Rewards";
    /// <summary>
    /// This is the size of RewardCount and Generators and the initial number of groups in Rewards.
    /// </summary>
    public const int RewardLevels = 3;

    /// <summary>
    /// CurrentRequirements scans from the end and takes the first entry whose Level is at or below
    /// LevelOnReset, so with ascending Levels the highest eligible entry wins.
    /// </summary>
    [Tooltip("Требования по открытию наград")]
    [HideInInspector]
    public List<RewardsAtLevel> RewardRequirements = new List<RewardsAtLevel>();

    /// <summary>
    /// Reward counts.
    /// </summary>
    [Tooltip("Количество наград на каждом уровне")]
    [HideInInspector]
    public int[] RewardCount = new int[RewardLevels];

    /// <summary>
    /// Product generator. Defines exact problem to solve to get particular reward.
    /// </summary>
    [Tooltip("Ссылки на генераторы квестов по уровням наград")]
    [HideInInspector]
    public TaskData[] Generators = new TaskData[RewardLevels];

    /// <summary>
    /// A cached lookup that is cleared when LevelOnReset changes or ResetJoy runs.
    /// </summary>
    private RewardsAtLevel currentRequirements;
    public EntityData TargetEntity;
    private Mimenia.SDK.Entities.EntityBase targetObject;
    public Sprite GiftIcon;

    [SerializeField]
    private AnimationClip notificationClip;
    private FloatLinearTweener notificationTweener;

    /// <summary>
    /// The hour passed to Player.IsTimeReachedNow and IsTimeReachedOffline to decide when rewards
    /// are re-picked.
    /// </summary>
    public const int ResetHour = 21;

    /// <summary>
    /// Player level at the moment of the last reset.
    /// </summary>
    private int levelOnReset = -1;

    /// <summary>
    /// Rewards[i][j] is slot j of group i; it is filled by ResetJoy or Deserialize and is not
    /// serialized by Unity.
    /// </summary>
    [NonSerialized]
    public Reward[][] Rewards = new Reward[RewardLevels][];

    public static event Action<ZooRewards, Reward> OnBeforeRewardTaken;
    public static event Action<ZooRewards, Reward> OnRewardTaken;
    public static event Action<ZooRewards> OnRewardAvailable;

    public int LevelOnReset {
        get {
            return levelOnReset;
        }
        set {
            // The cached requirements are invalidated only when the value actually changes.
            if (levelOnReset == value) return;
            levelOnReset = value;
            currentRequirements = null;
        }
    }

    public RewardsAtLevel CurrentRequirements {
        get {
            // Stays null if no entry qualifies; TakeReward checks for that.
            if (currentRequirements == null) {
                for (int i = RewardRequirements.Count - 1; i >= 0; --i) {
                    if (RewardRequirements[i].Level <= LevelOnReset) {
                        currentRequirements = RewardRequirements[i];
                        break;
                    }
                }
            }

            return currentRequirements;
        }
    }

    public EntityBase TargetObject {
        get {
            // The lookup by TargetEntity is retried on every access while it is null.
            if (targetObject == null) {
                targetObject = Player.Entities.GetEntity(TargetEntity);
            }

            return targetObject;
        }
    }

    /// <summary>
    /// Re-pick rewards.
    /// </summary>
    public void ResetJoy() {
        int rewId = ItemDatabase.instance.secondaryCurrency.id;
        int currCount = Player.Items.ItemCount(rewId);
        // Grants every already-claimable reward, without storage or payment checks, before the
        // re-pick. The balance captured just before is then removed with its effect anchored on
        // the target view.
        TakeReward(ProcessMethod.Overprice, true, DisplayType.Normal, true);
        currentRequirements = null;
        LevelOnReset = Player.Current.level;
        Player.Items.EffectDelayBegin();
        Player.Items.RemoveItem(rewId, currCount, (TargetObject != null ? TargetObject.ViewGameObject : null), StatisticTag.REWARDS);
        Player.Items.EffectDelayEnd();
        // Group i uses RewardCount[i] and Generators[i], so Requirements can't be longer than
        // those arrays.
        for (int i = 0; i < CurrentRequirements.Requirements.Length; ++i) {
            IntPair req = CurrentRequirements.Requirements[i];
            Reward[] pick = new Reward[RewardCount[i]];
            TaskData gen = Generators[i];
            Rewards[i] = pick;
            for (int j = pick.Length - 1; j >= 0; --j) {
                // Roll how many reward points should be
                int joyRequire = Mathf.RoundToInt(0.1f * Mathf.Lerp(req.Left, req.Right, j / (pick.Length - 1f))) * 10;

                // Roll a task
                pick[j] = new Reward(gen.Generate(), joyRequire);
            }
        }
    }

    /// <summary>
    /// Returns the next reward that is not taken yet.
    /// </summary>
    /// <returns>Returns the next reward, or null if everything is taken.</returns>
    public Reward GetNextReward() {
        // Walks groups and slots in order and returns the first reward that isn't Complete.
        foreach (Reward[] group in Rewards) {
            foreach (Reward inf in group) {
                if (inf.state == QuestState.Complete) continue;

                // Non-taken reward found
                return inf;
            }
        }

        // There are no non-taken rewards
        return null;
    }

    public bool IsRewardAvailable() {
        int joyCurrent = (int)Player.Items.Joy.Count;
        foreach (Reward[] group in Rewards) {
            foreach (Reward inf in group) {
                // A reward counts only if it isn't Complete and the current Joy count, truncated
                // to int, meets its JoyRequired.
                if (inf.state == QuestState.Complete || joyCurrent < inf.JoyRequired) continue;

                // Non-taken reward found
                return true;
            }
        }

        // There are no non-taken rewards
        return false;
    }

    public bool IsEverythingTaken() {
        foreach (Reward[] group in Rewards) {
            foreach (Reward inf in group) {
                if (inf.state == QuestState.Complete) continue;

                // A reward that isn't Complete was found, so not everything is taken; with no
                // rewards at all the method returns true.
                return false;
            }
        }

        return true;
    }

    void OnEnable() {
        PlayerItems.ItemsUpdatedEventGlobal += OnItemUpdate;
        OnRewardTaken += RemoveBubble;
        // The OnDisable method removes the same three subscriptions.
        Player.OnAfterLoaded += OnAfterLoaded;
    }

    void OnDisable() {
        PlayerItems.ItemsUpdatedEventGlobal -= OnItemUpdate;
        OnRewardTaken -= RemoveBubble;
        Player.OnAfterLoaded -= OnAfterLoaded;
    }

    void OnAfterLoaded(Player _player, bool _b) {
        // Reacts only to this component's player. If the target is already visible, the visibility
        // handler runs at once.
        if (_player != this.Player) return;
        if (TargetObject != null) {
            TargetObject.OnThisEntityVisibility += OnVisible;
            if (TargetObject.ViewObject != null) {
                OnVisible(TargetObject.ViewObject, true);
            }
        }
    }

    void OnVisible(EntityView _entityView, bool _b) {
        if (_b) {
            SetupNotificationTweener();
            // A synthetic currency update re-runs the check so the bubble appears on a target that
            // has just become visible.
            OnItemUpdate(Player, ItemDatabase.instance.secondaryCurrency.id, 1, StatisticTag.RECIPE);
        } else {
            notificationTweener = null;
        }
    }

    void OnItemUpdate(Player _player, int _pId, int _pCount, StatisticTag _pStatisticTag) {
        // Only changes to this player's secondary currency matter.
        if (_player != this.Player || _pId != ItemDatabase.instance.secondaryCurrency.id) return;

        if (IsRewardAvailable()) {
            OnRewardAvailable.Execute(this);
            if (TargetObject != null) {
                // The gift bubble opens UIHotelInterface when pressed.
                Bubbles.ShowCustom(TargetObject.BubbleNode, "rew", Bubbles.BShiningIcon(GiftIcon, () => Mimenia.SDK.GUI.GUIManager.Instanse.OpenWindow<UIHotelInterface>()));
                if (!notificationTweener)
                    SetupNotificationTweener();
                if (notificationTweener) notificationTweener.PlayForward();
            }
        }
    }

    /// <summary>
    /// Runs after any reward is taken: hides the target's bubbles and plays the notification back.
    /// </summary>
    void RemoveBubble(ZooRewards _zooRewards, QuestInfo _questInfo) {
        if (TargetObject != null && TargetObject.BubbleNode != null) {
            Bubbles.HideAll(TargetObject.BubbleNode);
            if (notificationTweener) notificationTweener.PlayReverse();
        }
    }

    private void SetupNotificationTweener() {
        if (TargetObject == null) return;

        GameObject target = TargetObject.ViewGameObject;
        if (target == null) return;

        // Adds a tweener and an Animation component to the target's view; the clip is sampled
        // manually with its speed at 0.
        notificationTweener = target.AddComponent<FloatLinearTweener>();

        Animation animationComponent = target.AddComponent<Animation>();
        animationComponent.AddClip(notificationClip, notificationClip.name);
        animationComponent.playAutomatically = false;
        AnimationState animation = animationComponent[notificationClip.name];
        animation.enabled = true;
        animation.speed = 0;

        Vector3 originalBubblePosition = TargetObject.BubbleNode.localPosition;
        Transform animatedBubble = target.transform.GetChild(0);

        // Each tween value seeks the clip, then moves the bubble node by the first child's local
        // offset and copies its scale. Restarting at the end of a forward run makes the animation
        // loop.
        notificationTweener.Set(0, 0, 1, .5f, 0.5f, delegate (float value) {
            if (TargetObject == null || TargetObject.BubbleNode == null) return;
            animation.normalizedTime = value;
            animationComponent.CrossFade(notificationClip.name);
            TargetObject.BubbleNode.localPosition = originalBubblePosition + animatedBubble.localPosition;
            TargetObject.BubbleNode.localScale = animatedBubble.localScale;
        }, delegate (bool direction) {
            if (direction) {
                notificationTweener.ResetToBeginning();
                notificationTweener.PlayForward();
            }
        });
    }

    public bool GetCost(Reward _info, out Item _item) {
        _item = null;
        // Returns false for a completed reward and true with a null item when the Joy count
        // suffices.
        if (_info.state == QuestState.Complete) return false;
        
        int joyInt = (int)Player.Items.Joy.Count;
        if (joyInt >= _info.JoyRequired) return true;

        List<Item> taskItems = new List<Item>(_info.tasks.Count);
        foreach (QuestTask task in _info.tasks) {
            taskItems.Add(task.Item);
        }

        // The buy-out price is 80% of the hard price of the task items. Example: 50 becomes 40
        // bank currency.
        int cost = Mathf.RoundToInt(Payment.GetHardPrice(taskItems) * 0.8f);
        _item = new Item(ItemDatabase.instance.bankCurrency, cost);
        return true;
    }

    /// <summary>
    /// Receive all possible rewards.
    /// </summary>
    /// <returns>Returns true of reward was taken</returns>
    public bool TakeReward(ProcessMethod _method = ProcessMethod.Reject, bool _forced = false, DisplayType _display = DisplayType.Normal,
        bool _showStorageInterface = true) {
        // Returns false when no requirement set applies.
        if (CurrentRequirements == null) return false;

        int rewId = ItemDatabase.instance.secondaryCurrency.id;
        int currCount = Player.Items.ItemCount(rewId);
        bool res = false;

        foreach (Reward[] group in Rewards) {
            foreach (Reward rew in group) {
                // Stops at the first reward whose JoyRequired exceeds the secondary currency
                // count, checked before its state, or whose claim didn't complete. Returns true if
                // at least one reward was granted.
                if (currCount < rew.JoyRequired) return res;
                if (rew.state == QuestState.Complete) continue;
                TakeReward(rew, _method, _forced, _display, _showStorageInterface);
                if (rew.state != QuestState.Complete) return res;
                res = true;
            }
        }
        return res;
    }

    /// <summary>
    /// Receive a reward.
    /// </summary>
    /// <returns>Returns true of reward was taken</returns>
    public bool TakeReward(Reward _info, ProcessMethod _method = ProcessMethod.Reject, bool _forced = false, DisplayType _display = DisplayType.Normal, bool _showStorageInterface = true) {
        if (_info.state == QuestState.Complete) {
            return false;
        }
        // Each task's Item becomes a granted item.
        Item[] items = new Item[_info.tasks.Count];
        for (int j = _info.tasks.Count - 1; j >= 0; --j) {
            items[j] = _info.tasks[j].Item;
        }

        // An unforced claim first checks storage and opens the storage UI if items don't fit, then
        // asks for a price.
        if (!_forced) {
            // Player has not enough ... place for selected items (regardless of _method-overprice)
            if (!Player.Items.CanAddItems(items, _method, false)) {
                if (_showStorageInterface) UIExtendStorageInterface.Show(items);
                return false;
            }

            Item cost;
            if (!GetCost(_info, out cost)) return false;
            if (cost != null) {
                // Returns true once payment starts; the items are granted later in the callback as
                // a forced claim.
                Payment.Pay(cost, StatisticTag.PURCHASE, delegate {
                    TakeReward(_info, _method, true, _display);
                }, viewAnchor: targetObject.ViewGameObject);
                return true;
            }
        }

        OnBeforeRewardTaken.Execute(this, _info);

        // Items are added with NoCheck, then the reward is marked Complete and OnRewardTaken
        // fires.
        Player.Items.AddItems(items, TargetObject.ViewGameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, _display);
        _info.state = QuestState.Complete;
        OnRewardTaken.Execute(this, _info);

        return true;
    }

    public override JsonObject Serialize() {
        // Rewards are re-picked before writing once the reset hour has been reached.
        if (Player.IsTimeReachedNow(ResetHour)) {
            ResetJoy();
        }
        JsonObject res = new JsonObject();
        // Stores LevelOnReset under "l" and the nested reward arrays under "r".
        res["l"] = LevelOnReset;
        JsonArray pickOuter = new JsonArray(Rewards.Length);
        for (int i = 0; i < Rewards.Length; ++i) {
            Reward[] pick = Rewards[i];
            JsonArray subPickJs = new JsonArray(pick.Length);
            for (int j = 0; j < pick.Length; ++j) {
                subPickJs.Add(pick[j].Serialize());
            }

            pickOuter.Add(subPickJs);
        }

        res["r"] = pickOuter;
        return res;
    }

    public override void Deserialize(JsonObject _data) {
        LevelOnReset = _data.Get<int>("l", -1);
        JsonArray pickOuter = _data.Get<JsonArray>("r");
        if (pickOuter != null) {
            // Load existing
            Rewards = new Reward[pickOuter.Count][];
            // The group count comes from the saved data, not from RewardLevels.
            for (int i = 0; i < pickOuter.Count; ++i) {
                JsonArray subPickJs = (JsonArray)pickOuter[i];
                Rewards[i] = new Reward[subPickJs.Count];
                for (int j = subPickJs.Count - 1; j >= 0; --j) {
                    Reward reward = new Reward();
                    reward.Deserialize((JsonObject)subPickJs[j]);
                    Rewards[i][j] = reward;
                }
            }
        } else {
            // With no saved rewards the level is -1, which forces the ResetJoy check below.
            LevelOnReset = -1;
        }

        // Проверяем, не пора ли вайпнуть мнения
        if (LevelOnReset < 1 || Player.IsTimeReachedOffline(ResetHour)) {
            ResetJoy();
        }
    }

    /// <summary>
    /// One requirement set: it applies from Level onward, and each IntPair holds the lowest and
    /// highest joy threshold for one reward group.
    /// </summary>
    [Serializable]
    public class RewardsAtLevel {
        [Tooltip("Уровень игрока, с которого стает активен данный список наград")]
        public int Level = 1;

        [Header("Требования для открытия наград")]
        public IntPair[] Requirements = new IntPair[3];
    }

    /// <summary>
    /// A generated quest with the joy threshold at which it can be claimed without paying.
    /// </summary>
    public class Reward : QuestInfo {
        public int JoyRequired;

        public Reward() {}

        /// <summary>
        /// Copies the generated quest's fields and adds the threshold.
        /// </summary>
        public Reward(QuestInfo _info, int _joyRequired) {
            OwnerID = _info.OwnerID;
            IsSkipable = _info.IsSkipable;
            id = _info.id;
            rewards = _info.rewards;
            state = _info.state;
            type = _info.type;
            tasks = _info.tasks;
            JoyRequired = _joyRequired;
        }

        public override JsonObject Serialize() {
            JsonObject res = base.Serialize();
            // The threshold is saved under "j"; when "j" is missing, Deserialize keeps the current
            // value.
            res["j"] = JoyRequired;
            return res;
        }

        public override void Deserialize(JsonObject data) {
            base.Deserialize(data);
            JoyRequired = data.Get<int>("j", JoyRequired);
        }
    }
}
