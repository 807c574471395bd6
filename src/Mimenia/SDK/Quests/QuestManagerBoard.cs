/*
 * Runs the airplane board quests. It keeps the active quest list filled up to a limit that depends
 * on the player's level, and it replaces rejected quests after a cooldown. It also holds the
 * reward of a completed quest until the airplane returns. Completing a quest moves its rewards
 * into pendingReward and sets pending, which blocks collection. OnTransportArrive clears pending
 * when the airplane returns, when the appear cutscene stops, or two frames after a saved reward is
 * loaded, and DropPendingReward then gives the items to the player.
 */
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using Prime31;
using UnityEngine;
using Clocks = Mimenia.SDK.Tools.Clocks;

namespace Mimenia.SDK.Quests
{
    public class QuestManagerBoard : QuestManagerBasic
    {
        public Tutorial.Tutorial AppearCutscene;

        public const string NameShort = "pq";
        public const string NameFull = "BoardQuests";

        public override string GetNameShort() { return NameShort; }
        public override string GetNameFull() { return NameFull; }

        public override QuestType GetQuestType()
        {
            return QuestType.Board;
        }

        [SerializeField] private int initialTasks = 0;
        [SerializeField] private List<int> taskUpgrades;

        [SerializeField, Id(typeof(TaskDatabase))]
        private List<int> generators = new List<int>();
        [SerializeField] private int taskRegenTime = 600;
        [SerializeField] private QuestInfo tutorialQuest = new QuestInfo();

        [SerializeField] private Animator safe;

        /// <summary>
        /// Set by complete and cleared by OnTransportArrive. While it is true, the items in
        /// pendingReward can't be collected.
        /// </summary>
        private bool pending = false;
        public List<Items.Item> pendingReward = new List<Items.Item>();

        public bool IsRewardReady
        {
            get { return !pending && pendingReward != null && pendingReward.Count > 0; }
        }

        public int GetTastRegenTime
        {
            get { return taskRegenTime; }
        }

        public override bool isReady
        {
            // The airplane must be available as well as the base readiness.
            get { return Airplane.instance.available && base.isReady; }
        }

        public void OnTransportArrive()
        {
            pending = false;

            // pending is cleared even when there is no reward. The safe animation and onGotReward
            // fire only when items are waiting.
            if (pendingReward.Count > 0 && safe != null)
            {
                safe.Play("wait");

                onGotReward.Execute();
            }
        }

        public int MaxTasks
        {
            get
            {
                // Below appearLevel the board offers no tasks at all.
                if (SDK.Player.Current.level < appearLevel)
                    return 0;

                int count = initialTasks;
                // Adds one task for each upgrade level the player has reached. The loop stops at
                // the first level above the player's, which works only because Awake sorts
                // taskUpgrades. Example: initialTasks 2, taskUpgrades [5, 10, 15] and level 12
                // give 2 + 2 = 4.
                for (int i = 0; i < taskUpgrades.Count && taskUpgrades[i] <= SDK.Player.Current.level; i++)
                    count++;
                return count;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            taskUpgrades.Sort();
            // Both subscriptions are removed again in OnDestroy.
            Airplane.instance.onReturn += AirplaneReturned;
            SDK.Player.OnLevelUpAnimation += OnLevel;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Airplane.instance.onReturn -= AirplaneReturned;
            SDK.Player.OnLevelUpAnimation -= OnLevel;
        }

        private void AirplaneReturned()
        {
            OnTransportArrive();
            onReady.Execute();
        }

        private void OnLevel(Player _player)
        {
            // Runs only for the current player and only on reaching exactly appearLevel, so later
            // level-ups don't repeat the intro.
            if (_player.IsCurrent() && _player.level == appearLevel)
            {
                if (AppearCutscene != null)
                {
                    // If no window is open, the cutscene starts after one second. Otherwise
                    // OnWindow waits until every window has closed.
                    if (!GUIManager.Instanse.AnyWindowsOpened(false, true))
                        this.CallTimeout(PlayCutscene, 1.0f);
                    else
                        GUIManager.OnWindowClosed += OnWindow;
                }
                else
                    Airplane.instance.TryCall();

                // Raised whether or not a cutscene is assigned.
                onUpdate.Execute();
            }
        }

        private void OnWindow(WindowBase _windowBase)
        {
            // Called for each closed window, and keeps waiting while any other window is still
            // open.
            if (GUIManager.Instanse.AnyWindowsOpened(false, true))
                return;

            PlayCutscene();

            // Unsubscribes after the cutscene starts, so it plays only once.
            GUIManager.OnWindowClosed -= OnWindow;
        }

        private void PlayCutscene()
        {
            Airplane.instance.MoveToStartPosition();

            // OnCutsceneStopped removes this subscription itself.
            AppearCutscene.OnStopEvent += OnCutsceneStopped;
            AppearCutscene.Begin();
        }

        private void OnCutsceneStopped(ITutorialStageController _tutorialStageController)
        {
            _tutorialStageController.OnStopEvent -= OnCutsceneStopped;

            // When the cutscene ends, the first active quest is completed. The airplane is then
            // moved to its end position and the reward is unlocked through OnTransportArrive.
            QuestInfo quest = ActiveQuests.First(null);

            complete(quest);

            Airplane.instance.MoveToEndPosition();

            OnTransportArrive();
        }

        private void Update()
        {
            // Nothing is generated until the player data is loaded and belongs to the current
            // player.
            if (!Player.Loaded || !Player.IsCurrent())
                return;
            
            int maxTasks = MaxTasks;
            // Fills the empty slots up to MaxTasks, each from a random entry of generators,
            // passing -1 instead of a slot index.
            while (ActiveQuests.Count < maxTasks)
                GenerateQuest(TaskDatabase.instance[generators.GetRandom(0)], -1);

            for (int i = 0; i < ActiveQuests.Count; i++)
            {
                // Only forceReject sets time. A positive time in the past means the rejection
                // cooldown has run out, and the quest is replaced in the same slot. Example: a
                // quest rejected at clock 1000 with taskRegenTime 600 is replaced on the first
                // Update after 1600.
                if (ActiveQuests[i].time > 0 && ActiveQuests[i].time < Clocks.time)
                {
                    ActiveQuests.RemoveAt(i);
                    GenerateQuest(TaskDatabase.instance[generators.GetRandom(0)], i);
                }
            }
        }

        public bool DropPendingReward()
        {
            // Acts only when no reward is locked and there is something to give. It returns false
            // otherwise, so callers can tell whether anything was collected.
            if (!pending && pendingReward != null && pendingReward.Count > 0)
            {
                foreach (Item item in pendingReward)
                {
                    // Tools are shown with the drop display and other items normally. The safe is
                    // the source object if one is assigned.
                    Player.Current.Items.AddItem(item, safe != null ? safe.gameObject : null, StatisticTag.TASK, ProcessMethod.NoCollect, item.Data.category == ItemCategory.Tool?DisplayType.Drop: DisplayType.Normal);
                }
                pendingReward.Clear();
                if (safe != null)
                    safe.Play("collect");

                AudioController.Play("coin");

                onCollect.Execute();
                return true;
            }

            return false;
        }

        public override bool complete(QuestInfo quest)
        {
            // Clears pending for a moment so that a reward still waiting from an earlier quest is
            // given to the player rather than overwritten. It then locks the new reward.
            pending = false;
            DropPendingReward();
            pending = true;

            pendingReward.Clear();
            foreach (QuestReward reward in quest.rewards)
                pendingReward.Add(new Items.Item(reward.itemID, reward.itemCount));

            // Premade quests are recorded in completePremades by their ComplexID.
            if (quest is PremadeQuest)
                completePremades.Add((quest as PremadeQuest).ComplexID);

            // A completed quest is replaced in its own slot. A quest that isn't in the list is
            // completed without any replacement.
            int index = ActiveQuests.IndexOf(quest);
            if (index >= 0)
            {
                ActiveQuests.RemoveAt(index);
                GenerateQuest(TaskDatabase.instance[generators.GetRandom(0)], index);
            }
            onQuestComplete.Execute(quest);
            return true;
        }

        public void SpeedUpQuest(QuestInfo quest, int index)
        {
            // Uses the quest's actual position while it is still active and falls back to the
            // given index otherwise. An index outside the list becomes -1, so a new quest is still
            // generated.
            index = ActiveQuests.IndexOf(quest) < 0 ? index : ActiveQuests.IndexOf(quest);

            if (ActiveQuests.IsInRange(index))
                ActiveQuests.RemoveAt(index);
            else
                index = -1;

            GenerateQuest(TaskDatabase.instance[generators.GetRandom(0)], index);
        }

        public override bool tryReject(QuestInfo quest)
        {
            if (!ActiveQuests.Contains(quest))
                return false;

            // Unlike complete, this records premades by id rather than by ComplexID.
            if (quest is PremadeQuest)
                completePremades.Add((int)(quest as PremadeQuest).id);

            forceReject(quest);
            return true;
        }

        public override void forceReject(QuestInfo quest)
        {
            // The quest stays in the list with a future time, and Update replaces it once that
            // time has passed.
            quest.time = Clocks.time + taskRegenTime;
            onQuestReject.Execute(quest);
        }

        public override SDK.Entities.EntityBase GetTarget(QuestInfo _quest = null)
        {
            return Player.Entities.GetEntity("Desk_plane");
        }

        public override JsonObject Serialize()
        {
            JsonObject data = base.Serialize();

            JsonArray acts = new JsonArray();
            foreach (QuestInfo quest in ActiveQuests)
                acts.Add(quest.Serialize());

            data.Add("act", acts);

            // The "rew" key is written only when a reward is waiting.
            if (pendingReward != null && pendingReward.Count > 0)
            {
                JsonArray rew = new JsonArray();
                foreach (Item item in pendingReward)
                    rew.Add(item.Serialize());

                data.Add("rew", rew);
            }

            return data;
        }

        public override void BeforeDeserialize()
        {
            base.BeforeDeserialize();
            pendingReward.Clear();
        }

        public override void Deserialize(JsonObject _data)
        {
            JsonArray acts = JSONHelper.Get<JsonArray>(_data, "act");
            if (acts != null)
            {
                // Loading stops once the list reaches the current task limit. Quests that fail to
                // load are skipped and don't count toward it.
                int maxTask = MaxTasks;
                foreach (JsonObject quest in acts)
                {
                    QuestInfo loaded = LoadQuest(quest);
                    if (loaded == null)
                        continue;

                    if (ActiveQuests.Count >= maxTask)
                        break;
                }
            }

            acts = JSONHelper.Get<JsonArray>(_data, "rew");
            if (acts != null)
            {
                foreach (JsonObject item in acts)
                {
                    pendingReward.Add(new Items.Item(item));
                }
                // The restored reward stays locked until DelayedCall runs.
                StartCoroutine(DelayedCall());
            }

            // Base data is read last, after the quests and rewards.
            base.Deserialize(_data);
        }

        System.Collections.IEnumerator DelayedCall()
        {
            // Two frames pass before OnTransportArrive clears pending and plays the safe animation
            // for a reward restored from a save.
            yield return null;
            yield return null;
            OnTransportArrive();
        }
    }
}
