/*
 * Runs the boat quests in batches of up to three. Once every quest in a batch is complete, the
 * boat is sent away, a new batch is generated, and Update summons the boat back after ReturnTime
 * passes. Basic and currency rewards are given at once, while other reward items gather in
 * BonusList until GiveBonus hands them out. _countOrders counts sends and picks the generator and
 * cooldown from FirstGenerationsList, or from DefaultGenerator once the list is used up.
 * ReturnTime is 0 when no return is scheduled, -1 while a summon is under way, and otherwise the
 * clock time when the boat is due.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Prime31;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Mimenia.SDK.Quests
{
    public class QuestManagerBoat : QuestManagerBasic
    {
        public const string NameShort = "bq";
        public const string NameFull = "BoatQuests";

        [Serializable]
        public class QuestRepeatData
        {
            [Id(typeof(TaskDatabase))]
            public int GeneratorID;
            [Tools.Time]
            public int Cooldown;
        }

        public Action onFullLoad;

        [Header("Rewards")]
        [SerializeField, Id(typeof(TaskDatabase))] private int RewardProvider;
        [SerializeField, Tooltip("Выдается каждый раз при сборе бонуса")] private List<Item> BasicReward;

        [Header("Generators and cooldowns")]
        [SerializeField] private QuestRepeatData DefaultGenerator;
        [SerializeField] private QuestRepeatData[] FirstGenerationsList;

        /// <summary>
        /// Return delay used when the boat leaves with unfinished quests, indexed by their count
        /// minus one. It needs an entry for each possible count up to QuestCount.
        /// </summary>
        [SerializeField, Tools.Time]
        private int[] declinePenalty;

        private const int QuestCount = 3;

        [HideInInspector]
        public List<Item> BonusList = new List<Item>();
        [NonSerialized]
        public long ReturnTime = 0;

        public Action OnBoatReturned, OnBoatSend;

        public override string GetNameShort()
        {
            return NameShort;
        }

        public override string GetNameFull()
        {
            return NameFull;
        }

        public override QuestType GetQuestType()
        {
            return QuestType.Boat;
        }

        public override bool isReady
        {
            get
            {
                return Boat.instance.available;
            }
        }

        #region handling boat and quest

        public void SendCurrent()
        {
            // onFullLoad fires only when the whole batch was finished, not when the boat is sent
            // early.
            if (AllComplete)
                onFullLoad.Execute();
            // Must run before GenerateQuests. The return time depends on how many of the current
            // quests are incomplete, and SendBoat advances _countOrders so that the new batch
            // comes from the next generator.
            SendBoat();
            GenerateQuests();
        }

        public bool CanSkip
        {
            get
            {
                // True only if every active quest can be skipped. An empty list counts as
                // skippable.
                foreach (var quest in ActiveQuests)
                {
                    if (!quest.IsSkipable)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Number of boat sends so far, used to pick entries of FirstGenerationsList.
        /// </summary>
        private int _countOrders;

        public long GetReturnTime()
        {
            int uncompleted = IncompleteQuestCount;
            if (uncompleted > 0)
            {
                // Unfinished quests override the schedule. Example: 2 incomplete quests give
                // declinePenalty[1].
                return declinePenalty[uncompleted - 1];
            }

            // When all quests are done, send number n uses FirstGenerationsList[n].Cooldown until
            // the list runs out, and DefaultGenerator.Cooldown after that.
            if (_countOrders >= FirstGenerationsList.Length)
                return DefaultGenerator.Cooldown;

            return FirstGenerationsList[_countOrders].Cooldown;
        }

        private TaskData GetGenerator()
        {
            if (_countOrders >= FirstGenerationsList.Length)
                return TaskDatabase.instance[DefaultGenerator.GeneratorID];

            return TaskDatabase.instance[FirstGenerationsList[_countOrders].GeneratorID];
        }

        public void BoatReturned()
        {
            OnBoatReturned.Execute();
            ReturnTime = 0;
        }

        public void SummonBoat(bool speedUp = false)
        {
            // The value -1 stops Update from summoning again while the boat travels. The callback
            // sets it back to 0 through BoatReturned.
            ReturnTime = -1;
            bool wasMoving = Boat.instance.IsMoving;
            Boat.instance.Summon(delegate
            {
                BoatReturned();
                onUpdate.Execute();
            }, speedUp? 2: 0);
            // SetTraningPath is called only when the boat was already moving before the summon.
            if(wasMoving) 
                Boat.instance.SetTraningPath();
        }

        public void SendBoat()
        {
            // The return time is read before _countOrders advances, so the cooldown belongs to the
            // batch being sent.
            ReturnTime = Clocks.time + GetReturnTime();
            _countOrders++;
            Boat.instance.Send(null);

            OnBoatSend.Execute();
        }

        public void GenerateQuests()
        {
            // Below appearLevel the list is left unchanged.
            if (Player.level < appearLevel)
                return;

            ActiveQuests.Clear();

            // Available premade quests from the current generator take priority, and up to
            // QuestCount of them are activated. A random batch is generated only when none are
            // available.
            List<PremadeQuest> premades = GetGenerator().PremadeQuests.FindAll(q => checkAvaliable(q));

            if (premades.Count == 0)
                ActiveQuests.AddRange(GetGenerator().GenerateMulti());
            else
                for (int i = 0; i < QuestCount && i < premades.Count; i++)
                {
                    premades[i].state = QuestState.Active;

                    Debug.Log(premades[i].type);
                    ActiveQuests.Add(premades[i]);
                }
        }

        public override bool complete(QuestInfo quest)
        {
            if (quest is PremadeQuest)
                completePremades.Add((quest as PremadeQuest).ComplexID);

            List<Item> any = new List<Item>();
            foreach (var reward in quest.rewards)
            {
                // Basic and currency items go straight to the player. All other reward items wait
                // in BonusList.
                if (reward.Data.category == ItemCategory.Basic || reward.Data.category == ItemCategory.Currency)
                    any.Add(reward.Item);
                else
                    BonusList.Add(reward.Item);
            }

            Player.Current.Items.AddItems(any, Boat.instance.gameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck);
            quest.state = QuestState.Complete;
            onQuestComplete.Execute(quest);
            // Finishing the last quest of the batch sends the boat immediately.
            CheckAllComplete();
            return true;
        }

        public bool CheckAllComplete()
        {
            // Returns true only when the batch was complete and was sent.
            if (ActiveQuests == null || !AllComplete)
                return false;

            SendCurrent();
            return true;
        }

        public bool HaveAvaliableBonus()
        {
            return !(HaveCompleteQuest || BonusList.Count == 0);
        }
        public bool GiveBonus()
        {
            // Blocked while any quest in the current batch is complete or while nothing is stored.
            // BasicReward is added on top each time the bonus is paid out.
            if (HaveCompleteQuest || BonusList.Count == 0)
                return false;

            BonusList.AddRange(BasicReward);

            Player.Current.Items.AddItems(BonusList, Boat.instance.gameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop);
            AudioController.Play("box");
            BonusList.Clear();
            onGotReward.Execute();

            return true;
        }

        public bool HaveCompleteQuest
        {
            get
            {
                if (ActiveQuests.Count == 0)
                    return false;
                foreach (var active in ActiveQuests)
                {
                    if (active != null && active.state == QuestState.Complete)
                        return true;
                }
                return false;
            }
        }

        public bool AllComplete
        {
            get
            {
                // An empty batch never counts as complete, and null entries are ignored.
                if (ActiveQuests.Count == 0)
                    return false;
                foreach (var active in ActiveQuests)
                {
                    if (active != null && active.state != QuestState.Complete)
                        return false;
                }
                return true;
            }
        }

        public int IncompleteQuestCount
        {
            get
            {
                // Null entries are not counted.
                int count = 0;
                foreach (var quest in ActiveQuests)
                {
                    if (quest != null && quest.state != QuestState.Complete)
                        count++;
                }
                return count;
            }
        }

        bool HaveActiveQuest
        {
            get
            {
                if (ActiveQuests.Count == 0)
                    return false;
                foreach (var active in ActiveQuests)
                {
                    if (active != null)
                        return true;
                }
                return false;
            }
        }

        #endregion

        protected override void Awake()
        {
            // Subscribed before base.Awake. The handler removes itself later.
            Player.OnLevelUp += PlayerOnOnLevelUp;
            base.Awake();
        }

        private void PlayerOnOnLevelUp(Player player)
        {
            // Checks the current player, not the argument. Reaching exactly appearLevel schedules
            // the first boat return for the present moment, and the handler unsubscribes once the
            // level is at or above appearLevel.
            if (Player.Current.level >= appearLevel)
            {
                if (Player.Current.level == appearLevel)
                    ReturnTime = Clocks.time;
                Player.OnLevelUp -= PlayerOnOnLevelUp;
            }
        }

        private void Update()
        {
            if (Player.Current.Loaded && Player.Current.level >= appearLevel)
            {
                // A ReturnTime of 0 or -1 means there is nothing to summon.
                if (ReturnTime > 0 && Clocks.time > ReturnTime)
                {
                    SummonBoat();
                }

                // An empty or all-null list gets a fresh batch on each frame until one is
                // generated.
                if (!HaveActiveQuest)
                {
                    GenerateQuests();
                }

                // The batch is sent only while the boat reports itself available.
                if (isReady)
                {
                    CheckAllComplete();
                }
            }
        }

        public override SDK.Entities.EntityBase GetTarget(QuestInfo _quest = null)
        {
            return Player.Entities.GetEntity("Desk_ship");
        }

        public override JsonObject Serialize()
        {
            JsonObject data = base.Serialize();

            // A date change resets the send count, which restarts the FirstGenerationsList
            // schedule.
            if (Player.IsDateChangedNow)
                _countOrders = 0;

            data.Add("countO", _countOrders);

            JsonArray acts = new JsonArray();
            // At most QuestCount quests are saved, and null slots are skipped.
            for (int i = 0; i < ActiveQuests.Count && i < QuestCount; i++)
            {
                if (ActiveQuests[i] != null)
                    acts.Add(ActiveQuests[i].Serialize());
            }

            data.Add("act", acts);

            if (BonusList != null && BonusList.Count > 0)
            {
                JsonArray rew = new JsonArray();
                foreach (Item item in BonusList)
                    rew.Add(item.Serialize());

                data.Add("rew", rew);
            }

            // A return time further ahead than the last decline penalty is reset to the default
            // cooldown. Example: with a last penalty of 3600 and clock 1000, a saved time of 5000
            // exceeds 4600, so it becomes 1000 plus DefaultGenerator.Cooldown.
            if (ReturnTime > declinePenalty[declinePenalty.Length - 1] + Clocks.time)
                ReturnTime = Clocks.time + DefaultGenerator.Cooldown;

            data.Add("time", ReturnTime);

            return data;
        }

        public override void BeforeDeserialize()
        {
            base.BeforeDeserialize();
            BonusList.Clear();
        }

        public override void Deserialize(JsonObject _data)
        {
            JsonArray acts = JSONHelper.Get<JsonArray>(_data, "act");
            if (acts != null)
            {
                foreach (JsonObject quest in acts)
                {
                    LoadQuest(quest);

                    // Loading stops at QuestCount quests.
                    if (ActiveQuests.Count >= QuestCount)
                        break;
                }
            }

            // The send count is kept only when the date hasn't changed.
            _countOrders = Player.IsDateChanged? 0: JSONHelper.Get<int>(_data, "countO");
            
            acts = JSONHelper.Get<JsonArray>(_data, "rew");
            if (acts != null)
            {
                foreach (JsonObject item in acts)
                {
                    BonusList.Add(new Item(item));
                }
            }
            
            ReturnTime = JSONHelper.Get<long>(_data, "time");
            // Applies the same clamp as Serialize.
            if (ReturnTime > declinePenalty[declinePenalty.Length - 1] + Clocks.time)
                ReturnTime = Clocks.time + DefaultGenerator.Cooldown;

            base.Deserialize(_data);
        }
    }
}
