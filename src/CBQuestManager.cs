/*
 * Schedules quests across four category lists for the manager's player and saves their state as
 * JSON. Each QuestList picks its next eligible quest in list order. Quests without saved state go
 * into a shared pending queue, sorted by category priority, until QuestPendingBegin starts the
 * front one; restored quests start directly. Starting is capped per list by MaxActive and overall
 * by MaxQuestsActive, with pending quests counted against both caps. When a running quest stops,
 * its list records it as complete, queues the next eligible quest and runs Begin on every list;
 * claimable rewards wait in pendingReward until GetReward takes them.
 */
using Candlelight;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Loot;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using JetBrains.Annotations;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using HutongGames.PlayMaker;
using Prime31;
using JSONHelper = Mimenia.SDK.JSONHelper;

public class CBQuestManager : PlayerStored
{
	public const string NameShort = "qm";
	public const string NameFull = "Quests";

	[SerializeField, PropertyBackingField("IsEnabled")]
	private bool isEnabled;

	[Tooltip("Максимальное число активных квестов по всем спискам")]
	public int MaxQuestsActive = 3;

	/// <summary>
	/// Every running quest order across all lists. BeginQuest adds to it and the stop handler
	/// removes from it, so its count enforces MaxQuestsActive.
	/// </summary>
	private readonly List<QuestActionsOrder> activeQuests = new List<QuestActionsOrder>(5);

	[Tooltip("Выполняются в случайном порядке. Перезапускается при завершении.")]
	public QuestList QuestsGeneric = new QuestList(QuestCategory.Generic);

	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsStory = new QuestList(QuestCategory.Story);

	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsCharacter = new QuestList(QuestCategory.Character);

	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsSpecial = new QuestList(QuestCategory.Special);

	/// <summary>
	/// Indexed by the byte value of QuestCategory; a higher number puts a pending quest nearer the
	/// front of questsQueued.
	/// </summary>
	private readonly int[] categoryPriorities = { 0, 3, 2, 1 };

	public bool IsEnabled
	{
		get { return isEnabled; }
		// True asks every list to start quests and false destroys every list's running orders.
		// OnStart reassigns the current value to apply it once the player has loaded.
		set
		{
			isEnabled = value;
			if (value)
				foreach (QuestList questList in AllQuests)
					questList.Begin();
			else
				foreach (QuestList questList in AllQuests)
					questList.Stop();
		}
	}

	static CBQuestManager()
	{
		// Forwards every objective progress update with its QuestActions root; the as-cast yields
		// null when the root is some other type.
		QuestLogic.OnGlobalProgressUpdate += _logic =>
		{
			QuestActions root = _logic.Root as QuestActions;
			OnQuestUpdateProgress.Execute(root, _logic);
		};
	}

    public static event System.Action<QuestData> OnQuestPending;
	public static event System.Action<QuestActionsOrder> OnQuestBegin;
	public static event System.Action<QuestActionsOrder, QuestActions> OnQuestStage;
	public static event System.Action<QuestActions, QuestLogic> OnQuestUpdateProgress;
	public static event System.Action<QuestActionsOrder> OnQuestComplete;


    /// <summary>
    /// Builds a new array on each call. Its order (Character, Story, Special, Generic) decides
    /// which list gets the first try in QuestPendingBegin and in the lookups below.
    /// </summary>
    public QuestList[] AllQuests
	{
		get { return new[] { QuestsCharacter, QuestsStory, QuestsSpecial, QuestsGeneric }; }
	}

	/// <summary>
	/// Quests waiting for QuestPendingBegin, kept sorted by categoryPriorities. QuestList.Begin
	/// counts them against both caps, and GetNext skips them.
	/// </summary>
	private readonly List<QuestData> questsQueued = new List<QuestData>();
	public QuestData QuestPending
	{
		get
		{
			return questsQueued.First(null);
		}
	}


	public void PendingEnqueue(QuestData _data)
	{
		questsQueued.Add(_data);
		// Sorts by descending priority. With {0,3,2,1}, a quest of category byte 1 (priority 3)
		// sorts before byte 3 (priority 1), and byte 0 (priority 0) sorts last.
		questsQueued.Sort((l, r) => categoryPriorities[(byte) r.Category] - categoryPriorities[(byte) l.Category]);
		// The event fires only when the queue was empty before this add; later entries are
		// announced by QuestPendingBegin once the front is taken.
		if (questsQueued.Count == 1)
			OnQuestPending.Execute(questsQueued.First(null));
	}

	public bool QuestPendingBegin()
	{
		if (questsQueued.Count == 0)
		{
			Debug.LogError("Trying to begin NULL quest!");
			return false;
		}

		// A list accepts the quest only if the quest is among its entries and both caps have room.
		QuestData q = questsQueued[0];
		questsQueued.RemoveAt(0);
		foreach (QuestList questList in AllQuests)
		{
			if (questList.BeginPending(q))
			{
				if (questsQueued.Count > 0)
					OnQuestPending.Execute(QuestPending);
				// Starting a quest changes the counts, so every list gets another Begin pass to
				// fill the slots that are left.
				foreach (QuestList list in AllQuests)
					list.Begin();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Completed orders waiting to be claimed; GetReward removes an entry only after the inventory
	/// accepts the items.
	/// </summary>
	private readonly List<QuestActionsOrder> pendingReward = new List<QuestActionsOrder>();

	public List<QuestActionsOrder> GetRewardsPending()
	{
		return pendingReward;
	}

	public static event System.Action<QuestData> OnQuestWaitForClaim;
	public static event System.Action<QuestData, List<Item>> OnQuestClaimed;

	public void PutReward(QuestActionsOrder _activeQuest)
	{
		if (_activeQuest == null) return;
		pendingReward.Add(_activeQuest);

        OnQuestWaitForClaim.Execute(_activeQuest.OwnerQuest);
	}

	/// <summary>
	/// Returns false for a null order, an order with no active stage, or an order whose stage isn't
	/// complete. For an order in pendingReward it copies the stage reward into _rewards and adds
	/// the items with Reject handling; if the inventory refuses them, the order stays pending. An
	/// order that isn't in pendingReward is only marked complete.
	/// </summary>
	public bool GetReward(QuestActionsOrder _quest, List<Item> _rewards = null)
	{
		if (_quest == null || _quest.Active == null)
		{
			if (_quest != null)
				Debug.LogError("Trying to get reward for quest " + _quest.name + ", but it's inacive!");
			return false;
		}

		if (_rewards != null)
			_rewards.Clear();

		if (!_quest.Active.IsComplete()) return false;

		if (pendingReward.Contains(_quest))
		{
			List<Item> rewards = _quest.Active.GetReward();
			if (_rewards != null)
				_rewards.AddRange(rewards);
			if (!Player.Current.Items.AddItems(rewards, null, StatisticTag.QUEST, ProcessMethod.Reject, DisplayType.Normal))
			{
				return false;
			}

			OnQuestClaimed.Execute(_quest.OwnerQuest, rewards);

			pendingReward.Remove(_quest);
		}
		// The stop handler checks this flag to skip its automatic reward, and Serialize uses it to
		// list the order among the completed ids.
		_quest.IsComplete = true;
		return true;
	}

	public bool IsPlaying(QuestData _quest)
	{
		foreach (QuestList questList in AllQuests)
		{
			if (questList.GetActive(_quest) != null)
				return true;
		}
		return false;
	}

	public bool IsComplete(QuestData _quest)
	{
		foreach (QuestList questList in AllQuests)
		{
			if (questList.IsComplete(_quest))
				return true;
		}
		return false;
	}

	public bool IsPlayingOrComplete(QuestData _quest)
	{
		foreach (QuestList questList in AllQuests)
		{
			if (questList.GetActive(_quest) != null || questList.IsComplete(_quest))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Every list stops its own running order for the quest, if it has one. Each of the four lists
	/// also adds the quest to its own complete list, whether or not the quest is among its entries.
	/// </summary>
	public void MakeComplete(QuestData _quest)
	{
		foreach (QuestList questList in AllQuests)
		{
			questList.MakeComplete(_quest);
		}
	}

	public QuestActionsOrder GetActive(QuestData _quest)
	{
		foreach (QuestList questList in AllQuests)
		{
			QuestActionsOrder active = questList.GetActive(_quest);
			if (active != null)
				return active;
		}
		return null;
	}

	/// <summary>
	/// Load and level-up hooks last for the object's whole lifetime. A level-up restarts the lists
	/// with timeouts ignored.
	/// </summary>
	private void Awake()
	{
		Player.OnLoaded += OnStart;
        Player.OnLevelUpAnimation += OnStartNoTimeout;
    }

	private void OnEnable()
	{
		TutorialBase.OnGlobalStopEvent += OnTutorEnd;
	}

	private void OnDisable()
	{
		TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
	}

	/// <summary>
	/// Begin returns early while a cutscene plays, so the end of a tutorial gives every list
	/// another pass.
	/// </summary>
	private void OnTutorEnd(TutorialBase _tutorialBase)
	{
		foreach (QuestList questList in AllQuests)
			questList.Begin();
	}

	private void OnDestroy()
	{
		Player.OnLoaded -= OnStart;
        Player.OnLevelUpAnimation -= OnStartNoTimeout;
    }

	private void QuestComplete(QuestActionsOrder _quest)
	{
		OnQuestComplete.Execute(_quest);
	}

	/// <summary>
	/// Clears runtime state before a load: running orders are destroyed, all queues are emptied,
	/// and the Timer coroutines, which run on this component, are stopped. The tutorial handler is
	/// removed before it is added so it isn't subscribed twice.
	/// </summary>
	public override void BeforeDeserialize()
	{
		TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
		foreach (QuestList questList in AllQuests)
			questList.Stop();

		pendingReward.Clear();
		activeQuests.Clear();
		questsQueued.Clear();

		TutorialBase.OnGlobalStopEvent += OnTutorEnd;

		StopAllCoroutines();
    }

	/// <summary>
	/// Uses the keys gen, str, chr and spc; Deserialize reads the same keys, and a missing key
	/// gives the list null.
	/// </summary>
	public override JsonObject Serialize()
	{
		JsonObject d = new JsonObject();
		d["gen"] = QuestsGeneric.Serialize();
		d["str"] = QuestsStory.Serialize();
        d["chr"] = QuestsCharacter.Serialize();
        d["spc"] = QuestsSpecial.Serialize();

        return d;
	}

    public override void Deserialize(JsonObject _data)
	{
        // Passing this sets each list's Owner. A list's Begin does nothing while Owner is null, so
        // the lists stay idle until they are loaded.
        QuestsGeneric.Deserialize(this, JSONHelper.Get(_data, "gen", default(JsonObject)));
        QuestsStory.Deserialize(this, JSONHelper.Get(_data, "str", default(JsonObject)));
        QuestsCharacter.Deserialize(this, JSONHelper.Get(_data, "chr", default(JsonObject)));
        QuestsSpecial.Deserialize(this, JSONHelper.Get(_data, "spc", default(JsonObject)));
    }

    /// <summary>
    /// Player.OnLoaded is static, so only a load of this manager's own player reapplies IsEnabled.
    /// </summary>
    private void OnStart(Player _player)
    {
        if (_player == Player)
            OnStart();
    }

    private void OnStart(Player _player, bool _b)
    {
        OnStart(_player);
    }

    /// <summary>
    /// Lists still return early while a timer runs, but quests started here never arm a new timer
    /// and don't stop the filling loop.
    /// </summary>
    private void OnStartNoTimeout(Player _player)
    {
        if (isEnabled)
            foreach (QuestList questList in AllQuests)
                questList.Begin(_ignoreTimeouts: true);
    }

    private void OnStart()
    {
        IsEnabled = isEnabled;
    }

    /// <summary>
    /// One category's quest sequence: its catalogue, its running orders, its completed quests, the
    /// quests queued to start next and the saved states loaded for them.
    /// </summary>
    [System.Serializable]
	public class QuestList : ISerializable<JsonObject>
	{
		public QuestData[] quests = new QuestData[0];

		[HideInInspector]
		public QuestCategory Category;

		/// <summary>
		/// When Shuffle or a load sets this, Quests and GetNext follow it instead of quests.
		/// </summary>
		private QuestData[] customOrder = null;

		/// <summary>
		/// Quests that Begin tries before asking GetNext. A load fills it with saved quests, and
		/// the stop handler fills it with the next eligible quest.
		/// </summary>
		private readonly Queue<QuestData> queued = new Queue<QuestData>(3); 
		private readonly List<QuestActionsOrder> active = new List<QuestActionsOrder>(3);
		private readonly List<QuestData> complete = new List<QuestData>();

		public bool UseQuestPending = true;

		/// <summary>
		/// Delay, in units of Clocks.time, after a normal quest start before Timer runs the next
		/// Begin pass; 0 turns the wait off.
		/// </summary>
		public int Timeout;
		public int MaxActive = 1;
		/// <summary>
		/// Set while OnEnd runs after an abandon, so a handler that re-enters Begin and reaches the
		/// same end condition returns instead of firing OnEnd again.
		/// </summary>
		private bool checkInfiniteLoop;

        public CBQuestManager Owner;

		public QuestList(QuestCategory _category)
		{
			Category = _category;
		}

		public event System.Action OnBegin;
		public event System.Action OnEnd;

		public QuestData[] Quests
		{
			get { return customOrder ?? quests; }
		}

		public void EraseProgress()
		{
			complete.Clear();
		}

		public bool IsQuestPending(QuestData _data)
		{
			return Owner.questsQueued.Contains(_data);
		}

		public QuestData QuestPending
		{
			get { return Owner.QuestPending; }
		}

		public bool IsComplete(QuestData _quest)
		{
			return complete.Contains(_quest);
		}

		public void MakeComplete(QuestData _quest)
		{
			QuestActionsOrder toComplete = active.Find(t => t.OwnerQuest == _quest);		

			if(toComplete != null)
				toComplete.Stop();
			
			complete.AddOnce(_quest);
		}

		/// <summary>
		/// Each pass takes a random remaining index. For example, from [A,B,C], drawing 1, then 0,
		/// then 0 gives [B,A,C].
		/// </summary>
		public void Shuffle()
		{
			List<QuestData> order = new List<QuestData>(quests);
			List<QuestData> shuffled = new List<QuestData>(quests.Length);
			while (order.Count > 0)
			{
				int i = Random.Range(0, order.Count);
				shuffled.Add(order[i]);
				order.RemoveAt(i);
			}
			customOrder = shuffled.ToArray();
		}

		public void Deshuffle()
		{
			customOrder = null;
		}

		/// <summary>
		/// Starts the quest at once, with the timeout applied. The pending queue isn't counted here
		/// because the quest has just been taken off it.
		/// </summary>
		public bool BeginPending(QuestData _quest)
		{
			if (_quest == null || !Quests.Contains(_quest) || active.Count >= MaxActive || Owner.activeQuests.Count >= Owner.MaxQuestsActive)
				return false;
			BeginQuest(_quest, false);
			return true;
		}

		/// <summary>
		/// Fills free slots unless a timeout is running, the owner is unset, a cutscene plays or
		/// the player isn't current. Each pass takes a queued quest, or else asks GetNext. For
		/// example, with MaxQuestsActive 3, two running quests and one pending quest end the loop
		/// even if this list has room.
		/// </summary>
		public void Begin(bool _ignoreTimeouts = false)
		{
			if (timer != null || Owner == null || IsCutsceneActive() || !Owner.Player.IsCurrent()) return;
			QuestData p = null;
			while(active.Count + Owner.questsQueued.Count < MaxActive && Owner.activeQuests.Count + Owner.questsQueued.Count < Owner.MaxQuestsActive)
			{
				QuestData currentQuest = (queued.Count > 0) ? queued.Dequeue() : null;
				if (currentQuest == null)
				{
					// OnBegin fires only while this list has nothing running and nothing
					// completed.
					if (active.Count == 0 && complete.Count == 0)
						OnBegin.Execute();

					currentQuest = GetNext();
					if (currentQuest == null)
						return;
				}

				// Ends the pass when the same quest comes up twice in a row, so a quest that is
				// skipped without any change in state can't spin the loop.
				if (p == currentQuest)
					return;
				p = currentQuest;

				if (IsComplete(currentQuest))
					continue;

				// If any objective of any stage reports ShouldAbandon after InitObjectives(true),
				// the whole quest is recorded as complete and isn't started.
				bool ab = false;
				foreach (QuestActions action in currentQuest.Order.Acts)
				{
					foreach (QuestLogic objective in action.AllObjectives)
					{
						objective.InitObjectives(true);
						if (objective.ShouldAbandon())
						{
							complete.Add(currentQuest);
							// When abandons bring the complete list up to quests.Length, OnEnd
							// fires and the pass stops.
							if (complete.Count >= quests.Length)
							{
								if (checkInfiniteLoop)
								{
									return;
								}
								checkInfiniteLoop = true;
								OnEnd.Execute();
								checkInfiniteLoop = false;
								return;
							}
							ab = true;
							break;
						}
					}
					if (ab)
						break;
				}

				if (ab)
					continue;

				// Quests with no saved state wait in the owner's pending queue; only quests
				// restored from a load start here directly.
				if (UseQuestPending || currentQuest.UsePending)
				{

					if (!GotSavegame(currentQuest))
					{
						if (IsQuestPending(currentQuest))
							continue;
						Owner.PendingEnqueue(currentQuest);
						continue;
					}
				}

				BeginQuest(currentQuest, _ignoreTimeouts);

				// Once a timeout is armed, or while a cutscene plays, the pass stops after one
				// start so the next start waits for Timer. With _ignoreTimeouts, an armed timer
				// doesn't stop the loop.
				if (timer != null && !_ignoreTimeouts || IsCutsceneActive())
					break;
			}
		}

		private bool IsCutsceneActive()
		{
			return QuestActions.IsCutsceneActive();
		}

		/// <summary>
		/// A saved state from a load is applied once, because GetSavegame removes it, and it
		/// suppresses the timeout.
		/// </summary>
		private void BeginQuest(QuestData _currentQuest, bool _ignoreTimeouts = false)
		{
			if(_currentQuest == null || !Owner.Player.IsCurrent()) return;
			QuestActionsOrder executing = _currentQuest.Order.Instantiate();
			executing.transform.SetParent(Owner.transform, false);
			if (GotSavegame(_currentQuest))
				_ignoreTimeouts = true;
			executing.Deserialize(GetSavegame(_currentQuest));
			executing.OnStartEvent += _actions => CBQuestManager.OnQuestStage.Execute(executing, _actions);
			// If IsComplete wasn't set when the order stops, the handler grants the current
			// stage's reward, or the quest's reward when no stage is active, using NoCheck. The
			// order is then recorded as complete, the next eligible quest is queued and every list
			// runs Begin. OnEnd fires only when nothing is left to start and nothing is running.
			executing.OnStopEvent += () =>
			{
				if (!executing.IsComplete)
					Mimenia.SDK.Player.Current.Items.AddItems((executing.Active != null ? executing.Active.GetReward() : _currentQuest.Reward), null, StatisticTag.QUEST, ProcessMethod.NoCheck, DisplayType.Normal);
				CBQuestManager.OnQuestComplete.Execute(executing);
				Owner.activeQuests.Remove(executing);
				active.Remove(executing);
				Object.Destroy(executing.gameObject);

				complete.Add(executing.OwnerQuest);
				_currentQuest = GetNext();

				if (_currentQuest == null && active.Count == 0)
					OnEnd.Execute();
				else if (_currentQuest != null && !queued.Contains(_currentQuest))
				{
					queued.Enqueue(_currentQuest);
					foreach (QuestList list in Owner.AllQuests)
						list.Begin();
				}
			};
			Owner.activeQuests.Add(executing);
			active.Add(executing);
			executing.Begin();
			CBQuestManager.OnQuestBegin.Execute(executing);

			// A restored quest or _ignoreTimeouts never arms the timer, and a timer that is
			// already running isn't restarted.
			if (!_ignoreTimeouts && Timeout > 0 && timer == null)
				timer = Owner.StartCoroutine(Timer());
		}

		private Coroutine timer;
		/// <summary>
		/// Polls once a second until Clocks.time reaches the start time plus Timeout; for example,
		/// a start at 100 with Timeout 60 runs Begin at the first poll at or after 160. Clearing
		/// timer first lets Begin get past its guard.
		/// </summary>
		private IEnumerator Timer()
		{
			WaitForSeconds yielder = new WaitForSeconds(1f);
			long nextQuestTime = Clocks.time + Timeout;
			while (Clocks.time < nextQuestTime)
			{
				yield return yielder;
			}
			timer = null;
			Begin();
		}

		/// <summary>
		/// Only running orders are dropped; the complete list, the queue and the saved states are
		/// kept.
		/// </summary>
		public void Stop()
		{
			for (int i = active.Count - 1; i >= 0; i--)
			{
				active[i].Destroy();
			}
			active.Clear();
		}

		[CanBeNull]
		public QuestActions GetCurrent()
		{
			QuestActionsOrder def = active.First(null);
			return def != null ? def.Active : null;
		}

		/// <summary>
		/// Returns the live list rather than a copy.
		/// </summary>
		[NotNull]
		public List<QuestActionsOrder> GetCurrents()
		{
			return active;
		}

		[CanBeNull]
		public QuestActionsOrder GetActive(QuestData _data)
		{
			if (_data == null)
				return null;

			return active.Find(t => t.OwnerQuest == _data);
		}

		/// <summary>
		/// Requires Player.Current's level to reach the quest's Level. A required quest of this
		/// category must be in this list's complete set; one from another category may be in any
		/// list's set. Null requirements are ignored.
		/// </summary>
		private bool CheckConditions(QuestData _data)
		{
			if (Player.Current.level < _data.Level)
				return false;
			foreach (QuestData required in _data.RequiredQuests)
			{
				if (required == null) continue;
				if (required.Category == this.Category)
				{
					if (!this.complete.Contains(required))
						return false;
				}
				else
				{
					bool j = false;
					foreach (QuestList list in Owner.AllQuests)
					{
						if (list.complete.Contains(required))
						{
							j = true;
							break;
						}
					}
					//not completed yet
					if (!j)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the first quest in Quests order that meets its conditions and isn't running,
		/// completed, queued here or pending on the owner, or null if there is none.
		/// </summary>
		public QuestData GetNext()
		{
			for (var i = 0; i < this.Quests.Length; i++)
			{
				var quest = Quests[i];
				if (CheckConditions(quest))
				{
					if (active.Find(t => t.OwnerQuest == quest) == null)
					{
						if (complete.Find(t => t == quest) == null)
						{
							if (!queued.Contains(quest))
							{
								if (!IsQuestPending(quest))
									return quest;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes c as the completed ids plus the ids of running orders already marked complete,
		/// and o as the custom order's ids when one is set. Writes s as each unfinished running
		/// order's state tagged with _i, followed by bare {_i} entries for queued quests. Entries
		/// that throw are logged and skipped.
		/// </summary>
		public JsonObject Serialize()
		{
			JsonObject data = new JsonObject();
			var jCmp = new JsonArray(complete.Count + active.Count);
			foreach (QuestData quest in complete)
				jCmp.Add(quest.id);

			foreach (QuestActionsOrder quest in active)
			{
				try
				{
					if (quest.IsComplete)
						jCmp.Add(quest.OwnerQuest.id);
				}
				catch (System.Exception)
				{
					if (object.ReferenceEquals(quest, null))
					{
						Debug.LogError("Quest from active list is null. Saves may become currupt");
						continue;
					}
					else if (object.ReferenceEquals(quest.OwnerQuest, null))
					{
						Debug.LogError("Quest's OwnerQuest is not specified for some weird reason.");
						continue;
					}
				}
			}

			data["c"] = jCmp; // complete

			if (customOrder != null)
			{
				JsonArray jOrderArr = new JsonArray(customOrder.Length);
				foreach (QuestData quest in customOrder)
				{
					if (object.ReferenceEquals(quest, null))
					{
						Debug.LogError("Null quests in custom quest order!");
						continue;
					}

					jOrderArr.Add(quest.id);
				}
				data["o"] = jOrderArr;
			}

			jCmp = new JsonArray(active.Count + queued.Count);

			foreach (QuestActionsOrder quest in active)
			{
				JsonObject box = null;
				try
				{
					if (quest.IsComplete) continue;
					box = quest.Serialize();
					box["_i"] = quest.OwnerQuest.id;
					jCmp.Add(box);
				}
				catch
				{
					if (object.ReferenceEquals(quest, null))
					{
						Debug.LogError("Quest from active list is null. Saves may become currupt");
						continue;
					}
					else if (object.ReferenceEquals(box, null))
					{
						Debug.LogError("Trying to serialize inactive quest! What is it doing in active quest's list?");
						continue;
					}
					else if (object.ReferenceEquals(quest.OwnerQuest, null))
					{
						Debug.LogError("Quest's OwnerQuest is not specified for some weird reason.");
						continue;
					}
					else
					{
						Debug.LogError("Unknown error!");
						continue;
					}
				}
			}
			foreach (QuestData quest in queued)
			{
				jCmp.Add(new JsonObject {{"_i", quest.id}});
			}
			data["s"] = jCmp; // saved

			return data;
		}

		public void Deserialize(CBQuestManager _owner, JsonObject _data)
		{
			Owner = _owner;
			Deserialize(_data);
		}

		#region Loading

		/// <summary>
		/// Saved order state keyed by quest id; Deserialize fills it from s and BeginQuest consumes
		/// it.
		/// </summary>
		readonly Dictionary<int, JsonObject> __savegames = new Dictionary<int, JsonObject>(3);

		private JsonObject GetSavegame(QuestData _quest, bool _removeData = true)
		{
			if (_quest == null) return null;

			JsonObject j;
			if (__savegames.TryGetValue(_quest.id, out j))
			{
				if (_removeData)
					__savegames.Remove(_quest.id);
				return j;
			}
			return null;
		}

		private bool GotSavegame(QuestData _quest)
		{
			if (_quest == null)
				return false;
			return __savegames.ContainsKey(_quest.id);
		}
		#endregion

		/// <summary>
		/// Stops running orders, then rebuilds from the data. Ids the database can't resolve are
		/// dropped from c and o. Each s entry is queued with its state stored, skipping unknown ids
		/// and repeats. timer is reset so that a coroutine stopped in BeforeDeserialize doesn't
		/// block Begin.
		/// </summary>
		public void Deserialize(JsonObject _data)
		{
			Stop();

			JsonArray jcs = JSONHelper.Get(_data, "c", (JsonArray) null);
			complete.Clear();
			if (jcs != null)
			{
				foreach (var o in jcs)
				{
					QuestData qd = QuestDatabase.Instance[o.Cast(-1)];
					if (qd != null)
						complete.Add(qd);
				}
			}

			JsonArray o_order = JSONHelper.Get(_data, "o", (JsonArray) null);
			if (o_order != null)
			{
				List<QuestData> new_order = new List<QuestData>(o_order.Count);
				for (int i = o_order.Count - 1; i >= 0; i--)
				{
					QuestData qd = QuestDatabase.Instance[o_order[i].Cast(0)];

					if (qd == null)
					{
						Debug.LogError("Failed to load custom quest order! Quest with id " + o_order[i].Cast(0) + " not found!");
						continue;
					}
					new_order.Add(qd);
				}

				customOrder = new_order.ToArray();
			}
			else customOrder = null;

			active.Clear();
			queued.Clear();
			__savegames.Clear();
			timer = null;

			var jIncmp = JSONHelper.Get(_data, "s", (JsonArray)null);
			if (jIncmp != null)
			{
				foreach (JsonObject saved in jIncmp)
				{
					QuestData qd = QuestDatabase.Instance[JSONHelper.Get(saved, "_i", -1)];

					if (qd == null || __savegames.ContainsKey(qd.id) || queued.Contains(qd))
						continue;

					queued.Enqueue(qd);
					__savegames.Add(qd.id, saved);
				}
			}
		}
	}
}
