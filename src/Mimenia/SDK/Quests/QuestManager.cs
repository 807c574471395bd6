/*
 * Models quests as data and manages a player's active and completed quests. QuestReward and
 * QuestInfo hold items, tasks and rewards, and convert to and from JSON with short keys.
 * PremadeQuest is a quest defined ahead of time; its save keeps only id, owner and task progress,
 * and the rest comes from the stored definition. QuestManagerBasic keeps ActiveQuests and a list
 * of completed premade complex IDs. It picks an available premade quest, or asks a TaskData to
 * generate one, and raises instance and static events when a quest is added, completed or
 * rejected. Awake must run before use: it wires each quest event to onUpdate, which rebuilds the
 * per-item request totals.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Prime31;
using JetBrains.Annotations;

using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Quests
{
    [System.Serializable]
    public class QuestReward
    {
        public QuestRewardType type;
        public QuestRewardVisibility visibility;
        [TypeSwitch(typeof(ItemDatabase))] public int itemID;
        public int itemCount = 1;

        public QuestReward() {}
        /// <summary>
        /// Builds an item reward; type is forced to Items and visibility stays at its default.
        /// </summary>
        public QuestReward(int _itemId, int _count)
        {
            itemID = _itemId;
            itemCount = _count;
            type = QuestRewardType.Items;
        }

        public QuestReward(Mimenia.SDK.Items.Item _item) : this(_item.id, (int)_item.Count) { }

        public QuestReward(ItemData _item, int _count) : this(_item.id, _count) { }

        /// <summary>
        /// Looks the item up in the shared ItemDatabase on every read; nothing is cached here.
        /// </summary>
        public ItemData          Data { get { return ItemDatabase.instance[itemID]; } }
        /// <summary>
        /// Builds a new Item on each read, so changes made to it do not flow back into this reward.
        /// </summary>
        public Mimenia.SDK.Items.Item Item { get { return new Mimenia.SDK.Items.Item(itemID, itemCount); } }

        public override string ToString() { return type + ", recieve " + ItemDatabase.instance[itemID].name + " x " + itemCount; }

        /// <summary>
        /// A null object leaves every field untouched; a missing key falls back to 0, so type and
        /// visibility become the enum value 0.
        /// </summary>
        public virtual void Deserialize(JsonObject data)
        {
            if (data == null) return;
            type = (QuestRewardType)JSONHelper.Get(data, "t", (byte)0);
            itemID = JSONHelper.Get(data, "i", 0);
            itemCount = JSONHelper.Get(data, "c", 0);
            visibility = (QuestRewardVisibility)JSONHelper.Get(data, "v", (byte)0);
        }
        /// <summary>
        /// Writes the same four short keys that Deserialize reads, with both enums stored as bytes.
        /// </summary>
        public virtual JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            data.Add("t", (byte)type);
            data.Add("i", itemID);
            data.Add("c", itemCount);
            data.Add("v", (byte)visibility);
            return data;
        }
    }

    /// <summary>
    /// A quest instance made of tasks to fulfil and rewards to grant, with an id that is combined
    /// with OwnerID into a single ComplexID.
    /// </summary>
    [System.Serializable]
    public class QuestInfo
    {
        public QuestType type;
        public byte      questGiver;
        public QuestState state;
        public List<QuestTask> tasks = new List<QuestTask>();
        public List<QuestReward> rewards = new List<QuestReward>();
        public bool IsSkipable = true;
        /// <summary>
        /// -1 means the quest has no owner; Serialize then leaves out the ow key.
        /// </summary>
        [HideInInspector]public int      OwnerID = -1;
        public short id = -1;

        /// <summary>
        /// -1 means no timer; Serialize stores it only while it is later than Clocks.time.
        /// </summary>
        public long time = -1;

        public QuestInfo() {}

        /// <summary>
        /// Stores the entry's id, or -1 when given null.
        /// </summary>
        public DatabaseEntry Owner { set { OwnerID = value != null ? value.id : -1 ; } }

        public int ComplexID { get { return MakeComplexID(id, OwnerID); } }

        /// <summary>
        /// Packs owner+1 into the high bits and the quest id into the low 16 bits; + binds tighter
        /// than &lt;&lt;, so id 5 with owner 2 gives (3&lt;&lt;16)|5 = 196613, while owner -1 gives
        /// the bare id 5. Ids must fit in 16 bits for GetQuestID to recover them.
        /// </summary>
        public static int MakeComplexID(int _id, int _owner) { return (_owner+1<<16) | _id; }
        /// <summary>
        /// Reverses MakeComplexID: 196613&gt;&gt;16 = 3, minus 1 gives owner 2; a bare id below
        /// 65536 yields -1, meaning no owner.
        /// </summary>
        public static int GetOwnerID (int _id){ return (_id>>16)-1; }
        public static TEntry GetOwner<TEntry>(Database _db ,int _id) where TEntry : DatabaseEntry { return _db[GetOwnerID(_id)] as TEntry; }
        /// <summary>
        /// Keeps the low 16 bits: 196613 &amp; 0xFFFF = 5.
        /// </summary>
        public static int GetQuestID (int _id) { return _id & 0xFFFF; }

        /// <summary>
        /// True only for an Active quest where each task's progress has reached its itemCount; an
        /// Active quest with no tasks counts as ready.
        /// </summary>
        public bool ready
        {
            get
            {
                if (state != QuestState.Active) return false;
                foreach (QuestTask task in tasks) if (task.progress < task.itemCount) return false;
                return true;
            }
        }

        public void OnSetActive() { QuestConnections.SetActive(this); }
        public void OnSetDone() { QuestConnections.SetDone(this);}

        public override string ToString()
        {
            StringBuilder q = new StringBuilder();
            q.AppendLine("Quest of type " + type + " from " + questGiver);
            q.AppendLine("Tasks: ");
            foreach (QuestTask task in tasks) q.AppendLine(task.ToString());
            q.AppendLine("Reward: ");
            foreach (QuestReward reward in rewards) q.AppendLine(reward.ToString());
            return q.ToString();
        }

        /// <summary>
        /// Rebuilds a quest from the keys Serialize writes. A missing task or reward array keeps
        /// the current list, and missing fields fall back to -1, 0 or None. IsSkipable is not part
        /// of the data.
        /// </summary>
        public virtual void Deserialize(JsonObject data)
        {
            id = JSONHelper.Get(data, "id", (short)-1);
            OwnerID = JSONHelper.Get(data, "ow", -1);
            questGiver = JSONHelper.Get(data, "g", (byte)0);
            type = JSONHelper.Get(data, "t", QuestType.None);
            time = JSONHelper.Get(data, "tm", (long)-1);
            JsonArray taskData = JSONHelper.Get<JsonArray>(data, "task", null);
            if (taskData != null)
            {
                tasks = new List<QuestTask>(taskData.Count);
                for (int i = 0; i < taskData.Count; ++i)
                {
                    JsonObject dataTask = taskData[i] as JsonObject;
                    tasks.Add(new QuestTask()
                    {
                        type = JSONHelper.Get(dataTask, "t", QuestTaskType.None),
                        itemID = JSONHelper.Get(dataTask, "i", 0),
                        itemCount = JSONHelper.Get(dataTask, "c", 0),
                        progress =  JSONHelper.Get(dataTask, "p", 0)
                    });
                }
            }
            JsonArray rewardData = JSONHelper.Get<JsonArray>(data, "rew", null);
            if (rewardData != null)
            {
                rewards = new List<QuestReward>(rewardData.Count);
                for (int i = 0; i < rewardData.Count; ++i)
                {
                    JsonObject dataTask = rewardData[i] as JsonObject;
                    rewards.Add(new QuestReward()
                    {
                        type = JSONHelper.Get(dataTask, "t", QuestRewardType.None),
                        itemID = JSONHelper.Get(dataTask, "i", 0),
                        itemCount = JSONHelper.Get(dataTask, "c", 0),
                        visibility = JSONHelper.Get(dataTask, "v", QuestRewardVisibility.None)
                    });
                }
            }
            // State is carried only by whether the done key is present: present gives Complete,
            // absent gives Active, whatever the state was before.
            state = data.ContainsKey("done") ? QuestState.Complete : QuestState.Active;
        }

        public virtual JsonObject Serialize()
        {
            JsonObject result = new JsonObject();
            JsonArray taskData = new JsonArray();
            // Optional fields are written only when they hold a meaningful value, and Deserialize
            // supplies the same defaults when they are absent.
            if (id >= 0) result["id"] = id;
            if (OwnerID >= 0) result["ow"] = OwnerID;
            if (questGiver > 0) result["g"] = questGiver;
            result["t"] = type;
            // An expired or unset timer is dropped, so a reload yields -1.
            if (time > Clocks.time) result["tm"] = time;
            foreach(QuestTask task in tasks)
            {
                JsonObject oTask = new JsonObject();
                oTask.Add("t", (byte)task.type);
                oTask.Add("i", task.itemID);
                oTask.Add("c", task.itemCount);
                // Progress is saved only for task types that QuestConnections marks as needing it;
                // other tasks reload with progress 0.
                if (QuestConnections.NeedSaveProgress(task.type))
                    oTask.Add("p", task.progress);
                taskData.Add(oTask);
            }
            result.Add("task", taskData);
            // The value is an empty string; only the presence of the key matters to Deserialize.
            if (state == QuestState.Complete) result.Add("done", string.Empty);

            JsonArray rwrdData = new JsonArray();
            foreach (QuestReward reward in rewards)
            {
                JsonObject oRwrd = new JsonObject();
                oRwrd.Add("t", (byte)reward.type);
                oRwrd.Add("i", reward.itemID);
                oRwrd.Add("c", reward.itemCount);
                oRwrd.Add("v", (byte)reward.visibility);
                rwrdData.Add(oRwrd);
            }
            result.Add("rew", rwrdData);
            return result;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the tasks and rewards lists, and the objects
        /// in them, with the original.
        /// </summary>
        public QuestInfo Clone()
        {
            QuestInfo q = MemberwiseClone() as QuestInfo;
            return q;
        }
    }

    /// <summary>
    /// A quest defined ahead of time; its save holds only id, owner and task progress, and loading
    /// writes that progress into this instance's existing tasks.
    /// </summary>
    [System.Serializable]
    public class PremadeQuest : QuestInfo
    {
        public byte levelNeeded = 1;
        /// <summary>
        /// Quest ids under the same owner that must be completed first; checkAvaliable combines
        /// each one with OwnerID into a complex ID.
        /// </summary>
        public List<int> previousQuests = new List<int>();
        /// <summary>
        /// Quests that must be playing or complete, checked through Player.Current.Quests.
        /// </summary>
        public List<QuestData> RequiredQuests = new List<QuestData>();

        public PremadeQuest() {}

        /// <summary>
        /// Reads progress by position: saved task i goes to tasks[i]. A saved entry beyond the task
        /// list is logged and skipped, and tasks with no saved entry keep their current progress.
        /// State is always set to Active.
        /// </summary>
        public override void Deserialize(JsonObject data)
        {
            id = JSONHelper.Get(data, "id", (short)-1);
            OwnerID = JSONHelper.Get(data, "ow", (short)-1);
            JsonArray taskData = JSONHelper.Get<JsonArray>(data, "task", null);
            if (taskData != null)
            {
                for (int i = 0; i < taskData.Count; ++i)
                {
                    if (!tasks.IsInRange(i)) { Debug.LogError("Error loading progress of quest with ID " + id + ": Task #" + i + " does not exists."); continue; }
                    var dataTask = taskData[i] as JsonObject;
                    tasks[i].progress = JSONHelper.Get(dataTask, "p", 0);
                }
            }
            state = QuestState.Active;
        }

        /// <summary>
        /// Always writes id, even -1, then one progress entry per task in task order, matching the
        /// index-based read above.
        /// </summary>
        public override JsonObject Serialize()
        {
            JsonObject result = new JsonObject();
            var taskData = new JsonArray();
            result.Add("id", id);
            if (OwnerID >= 0) result.Add("ow", OwnerID);
            foreach (QuestTask t in tasks)
            {
                var oTask = new JsonObject();
                oTask.Add("p", t.progress);
                taskData.Add(oTask);
            }
            result.Add("task", taskData);
            return result;
        }
    }

    /// <summary>
    /// Item id, count and weight are bytes, so each is limited to 0–255.
    /// </summary>
    [System.Serializable]
    public class QuestRewardWeight
    {
        public QuestRewardType type;
        public byte itemID;
        public byte Count = 1;
        public byte weight;
    }

    /// <summary>
    /// Holds a player's active quests and the complex IDs of finished premade quests; subclasses
    /// supply the quest type and the target entity.
    /// </summary>
    public abstract class QuestManagerBasic : PlayerStoredOptional, PlayerItems.IItemRequester
    {
        #region Events
        /// <summary>
        /// Each event wraps a protected delegate so subclasses can invoke it directly; remove skips
        /// the unsubscribe when nothing is attached.
        /// </summary>
        protected System.Action<QuestInfo> onQuestNew;
        public event System.Action<QuestInfo> OnQuestNew 
        {
            add { onQuestNew += value; }
            remove { if(onQuestNew != null) onQuestNew -= value; }
        }
        protected System.Action<QuestInfo> onQuestComplete;
        public event System.Action<QuestInfo> OnQuestComplete
        {
            add { onQuestComplete += value; }
            remove { if(onQuestComplete != null) onQuestComplete -= value; }
        }
        protected System.Action<QuestInfo> onQuestReject;
        public event System.Action<QuestInfo> OnQuestReject
        {
            add { onQuestReject += value; }
            remove { if(onQuestReject != null) onQuestReject -= value; }
        }
        protected System.Action onReady;
        public event System.Action OnReady
        {
            add { onReady += value; }
            remove { if(onReady != null) onReady -= value; }
        }
        protected System.Action onUpdate;
        public event System.Action OnUpdate
        {
            add { onUpdate += value; }
            remove { if (onUpdate != null) onUpdate -= value; }
        }
        protected System.Action onGotReward;
        public event System.Action OnGotReward
        {
            add { onGotReward += value; }
            remove { if (onGotReward != null) onGotReward -= value; }
        }
        protected System.Action onCollect;
        public event System.Action OnCollect
        {
            add { onCollect += value; }
            remove { if (onCollect != null) onCollect -= value; }
        }

        /// <summary>
        /// Static hooks shared by all manager instances, receiving the manager that raised them;
        /// Awake forwards the instance events to them.
        /// </summary>
        public static System.Action<QuestManagerBasic, QuestInfo> OnGlobalQuestNew;
        public static System.Action<QuestManagerBasic, QuestInfo> OnGlobalQuestComplete;
        public static System.Action<QuestManagerBasic, QuestInfo> OnGlobalQuestReject;
        public static System.Action<QuestManagerBasic> OnGlobalUpdate;
        #endregion

        /// <summary>
        /// Player level from which quests appear; isReady and hideQuests compare Player.level
        /// against it.
        /// </summary>
        public int appearLevel = 0;
        public const string NameShort = "qu";
        public const string NameFull = "Quests";
        public override string GetNameShort() { return NameShort; }
        public override string GetNameFull() { return NameFull; }

        public abstract QuestType GetQuestType();

        public abstract EntityBase GetTarget(QuestInfo _quest = null);

        /// <summary>
        /// The manager's own premade quests, used when a generator skips its premades and as the
        /// fallback for IDs without an owner.
        /// </summary>
        public PremadeQuest[] PremadeQuests = new PremadeQuest[0];

        public List<QuestInfo> ActiveQuests = new List<QuestInfo>();

        /// <summary>
        /// Complex IDs of finished premade quests; this is a List, so the same ID can appear more
        /// than once.
        /// </summary>
        protected List<int> completePremades = new List<int>();

        protected QuestManagerBasic() {}

        public virtual bool isReady { get { return Player.level >= appearLevel; } }
        public virtual bool hideQuests { get { return Player.level < appearLevel; } }

        /// <summary>
        /// Expects a complex ID, as stored by complete and tryReject; List.Remove takes out one
        /// matching entry.
        /// </summary>
        public void ResetCompletionFlag(int _id)
        {
            completePremades.Remove(_id);
        }

        /// <summary>
        /// Restores only the completed-premade list and appends to it, so BeforeDeserialize must
        /// clear it first.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
            JsonArray cmp = JSONHelper.Get(_data, "cmp", (JsonArray)null);
            if(cmp != null)
                foreach (var val in cmp) completePremades.Add(val.Cast(0));
        }

        [NotNull]
        public override JsonObject Serialize()
        {
            var result = new JsonObject();
            var arr = new JsonArray();
            foreach (int questID in completePremades) arr.Add(questID);
            result.Add("cmp", arr);
            return result;
        }

        /// <summary>
        /// Empties both lists so that the Deserialize and LoadQuest calls that follow start from
        /// nothing.
        /// </summary>
        public override void BeforeDeserialize()
        {
            ActiveQuests.Clear();
            completePremades.Clear();
        }

        /// <summary>
        /// Every new, complete and reject event gets a handler here that ends by raising onUpdate.
        /// onUpdate first rebuilds the request totals and then notifies OnGlobalUpdate. requestList
        /// is sized to maxID+1 so any item ID indexes it directly, and both RefreshRequestList and
        /// GetItemRequested depend on Awake having run.
        /// </summary>
        protected virtual void Awake()
        {
            OnQuestNew += (_info) =>
            {
                OnGlobalQuestNew.Execute(this, _info);
                onUpdate.Execute();
            };
            OnQuestComplete += (_info) =>
            {
                OnGlobalQuestComplete.Execute(this, _info);
                OnCompleteQuestType.Execute(_info.type);
                onUpdate.Execute();
            };
            OnQuestReject += (_info) => 
            {
                OnGlobalQuestReject.Execute(this, _info); 
                onUpdate.Execute();
            };
            onUpdate += RefreshRequestList;
            onUpdate += () => { OnGlobalUpdate.Execute(this); };
            requestList = new int[ItemDatabase.instance.maxID + 1];
        }

        #region IItemRequester impelmentation
        int[] requestList;
        /// <summary>
        /// Sums itemCount, not the remaining amount, for each task of each active quest; two quests
        /// each asking for 3 of item 7 give requestList[7] = 6. Task item IDs must not exceed the
        /// ItemDatabase maxID.
        /// </summary>
        void RefreshRequestList()
        {
            for (int i = requestList.Length - 1; i >= 0; --i) requestList[i] = 0;
            foreach (var quest in ActiveQuests)
                foreach (var task in quest.tasks)
                    requestList[task.itemID] += task.itemCount;
        }

        /// <summary>
        /// 0 is passed as the fallback for an ID outside the array.
        /// </summary>
        public int GetItemRequested(int _itemId) { return requestList.Get(_itemId, 0); }
        #endregion

        protected virtual void OnDestroy()
        {
        }
        
        public bool IsComplete(PremadeQuest _premadeQuest)
        {
            return completePremades.Contains(_premadeQuest.ComplexID);
        }

        /// <summary>
        /// With sendEvent false the quest is recorded and removed silently: no
        /// QuestConnections.SetDone, no events and no refresh of the request list.
        /// </summary>
        public bool complete(QuestInfo quest, bool sendEvent)
        {
            if (sendEvent) return complete(quest);
            if (quest is PremadeQuest) completePremades.Add((quest as PremadeQuest).ComplexID);
            ActiveQuests.Remove(quest);
            return true;
        }

        public static System.Action<QuestType> OnCompleteQuestType;
        /// <summary>
        /// Removes the quest before firing onQuestComplete, so handlers, and the onUpdate they
        /// trigger, already see it gone.
        /// </summary>
        public virtual bool complete(QuestInfo quest)
        {
            if (quest is PremadeQuest) completePremades.Add((quest as PremadeQuest).ComplexID);
            ActiveQuests.Remove(quest);
            QuestConnections.SetDone(quest);
            onQuestComplete.Execute(quest);
            return true;
        }

        /// <summary>
        /// Only a ready quest can be rejected here, and a rejected premade is recorded as complete
        /// so that checkAvaliable does not offer it again.
        /// </summary>
        public virtual bool tryReject(QuestInfo quest)
        {
            if (!quest.ready) return false;
            if (quest is PremadeQuest) completePremades.Add((quest as PremadeQuest).ComplexID);
            forceReject(quest);
            return true;
        }

        /// <summary>
        /// onQuestReject fires while the quest is still in ActiveQuests, and its Awake handler runs
        /// onUpdate at that point; the onUpdate after removal rebuilds the totals without it.
        /// Unlike tryReject, this does not record a premade as complete.
        /// </summary>
        public virtual void forceReject(QuestInfo quest)
        {
            onQuestReject.Execute(quest);
            QuestConnections.SetDone(quest);
            ActiveQuests.Remove(quest);
            onUpdate.Execute();
        }

        /// <summary>
        /// With an owner, searches that TaskData's premades by the low 16-bit id; if the database
        /// has no entry for the owner, it falls through to the manager's own list.
        /// </summary>
        public PremadeQuest getPremadeById(int _complexID)
        {
            int owner = QuestInfo.GetOwnerID(_complexID);
            if (owner >= 0)
            {
                var data = TaskDatabase.instance[owner];
                if (data != null)
                {
                    int id = QuestInfo.GetQuestID(_complexID);
                    return data.PremadeQuests.Find(t => t.id == id);
                }
            }
            // Reached for owner -1, where the complex ID equals the quest id, and when the owner
            // entry is missing; the list is scanned front to back.
            foreach (var p in PremadeQuests) if (p.id == _complexID) return p;
            return null;
        }

        /// <summary>
        /// Fails on level, on completion, or if this exact object is already active; QuestInfo does
        /// not override Equals, so Contains compares references. After that, each previous quest
        /// under the same owner must be complete and each required quest must be playing or
        /// complete.
        /// </summary>
        public bool checkAvaliable(PremadeQuest quest)
        {
            if (Player.Current.level < quest.levelNeeded ||
                completePremades.Contains(quest.ComplexID) ||
                ActiveQuests.Contains(quest)) return false;
            foreach (int preqID in quest.previousQuests)
                if (!completePremades.Contains(QuestInfo.MakeComplexID(preqID, quest.OwnerID))) return false;
            foreach (QuestData questData in quest.RequiredQuests)
            {
                if (!Player.Current.Quests.IsPlayingOrComplete(questData)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first available quest in list order and marks it Active; it hands back the
        /// stored instance itself, not a Clone.
        /// </summary>
        protected QuestInfo GetPremade(IList<PremadeQuest> _quests)
        {
            foreach (PremadeQuest premadeQuest in _quests)
            {
                if (checkAvaliable(premadeQuest))
                {
                    premadeQuest.state = QuestState.Active;
                    return premadeQuest;
                }
            }
            return null;
        }

        /// <summary>
        /// With skipPremades false only the generator's premades are tried; with true only the
        /// manager's own are tried.
        /// </summary>
        protected virtual QuestInfo GetPremade(TaskData genData)
        {
            return !genData.skipPremades ?
                GetPremade(genData.PremadeQuests) :
                GetPremade(PremadeQuests);
        }

        bool GotPremade(IList<PremadeQuest> _quests) 
        {
            foreach (var premadeQuest in _quests)
                if (checkAvaliable(premadeQuest)) return true;
            return false;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true if the generator's list (unless
        /// skipped) has an available quest, or the manager's own list does (unless
        /// _generatorsOnly). Unlike GetPremade(TaskData), a generator that does not skip still lets
        /// the own list count.
        /// </summary>
        public bool GotPremade(TaskData _genData, bool _generatorsOnly = false)
        {
            return !_genData.skipPremades && GotPremade(_genData.PremadeQuests) ||
                !_generatorsOnly && GotPremade(PremadeQuests);
        }

        /// <summary>
        /// Prefers an available premade, and only when none is found does the generator build a new
        /// quest; _position is passed on to AddQuest.
        /// </summary>
        public virtual QuestInfo GenerateQuest(TaskData _genData, int _position = -1)
        {
            // A null _genData skips GetPremade and is reported by the null check below.
            var questInfo = _genData != null ? GetPremade(_genData) : null;
            if (questInfo == null)
            {
                if (_genData == null)
                {
                    Debug.LogError("TaskData is null! Can't genereate a quest.");
                    return null;
                }
                questInfo = _genData.Generate();
            }
            AddQuest(questInfo, _position);
            return questInfo;
        }

        /// <summary>
        /// A quest already in ActiveQuests only triggers onUpdate. A new one goes from None or
        /// Pending to Active, loses its timer, is appended or inserted at _position (List.Insert
        /// throws past Count), and raises onQuestNew. That event's Awake handler also runs
        /// onUpdate, so the totals refresh twice.
        /// </summary>
        public virtual void AddQuest(QuestInfo _info, int _position = -1)
        {
            if (!ActiveQuests.Contains(_info))
            {
                if (_info.state.Equals(QuestState.None) || _info.state.Equals(QuestState.Pending)) 
                    _info.state = QuestState.Active;
                _info.time = -1;
                if (_position < 0) ActiveQuests.Add(_info);
                else ActiveQuests.Insert(_position, _info);
                onQuestNew.Execute(_info);
            }
            onUpdate.Execute();
        }

        /// <summary>
        /// Returns the first active quest, in list order, that has a task for the item, or null if
        /// none does.
        /// </summary>
        public QuestInfo FindQuest(ItemData _item)
        {
            foreach (var quest in ActiveQuests)
                foreach (var task in quest.tasks)
                    if (task.itemID == _item.id) return quest;
            return null;
        }

        /// <summary>
        /// Same lookup as getPremadeById, except that a missing owner entry returns null instead of
        /// searching the own list, and the own list is scanned from the end, so the last match
        /// wins.
        /// </summary>
        public PremadeQuest GetPremadeById(int _complexID)
        {
            int owner = QuestInfo.GetOwnerID(_complexID);
            if (owner >= 0)
            {
                var data = TaskDatabase.instance[owner];
                if (data != null)
                {
                    int id = QuestInfo.GetQuestID(_complexID);
                    return data.PremadeQuests.Find(t => t.id == id);
                }
                else
                    return null;
            }
            for (int i = PremadeQuests.Length - 1; i >= 0; --i)
                if (PremadeQuests[i].id == _complexID)
                    return PremadeQuests[i];
            return null;
        }


        /// <summary>
        /// A non-negative id marks a premade: its definition is found by id and ow and then
        /// receives the saved progress; otherwise a fresh QuestInfo is built from the data. A saved
        /// quest with the done key stays Complete, because AddQuest only promotes None or Pending,
        /// yet it still joins ActiveQuests.
        /// </summary>
        public virtual QuestInfo LoadQuest(JsonObject _questData)
        {
            QuestInfo quest;
            var id = JSONHelper.Get(_questData, "id", -1);
            if (id >= 0)
            {
                // A missing ow key gives owner -1, so the bare id is looked up in the manager's
                // own list.
                quest = GetPremadeById(QuestInfo.MakeComplexID(id, JSONHelper.Get(_questData, "ow", -1)));
                if (quest == null) { Debug.LogError("Premade quest not found"); return null; }
            }
            else
                quest = new QuestInfo();

            quest.Deserialize(_questData);
            // AddQuest clears the timer; a saved cooldown is put back.
            long time = quest.time;
            AddQuest(quest);
            quest.time = time;
            return quest;
        }
    }
}
