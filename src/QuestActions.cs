/*
 * Runs one quest stage built from a list of QuestLogic tasks and exposes their objectives,
 * visibility, rewards and save data. Stages are grouped and run in sequence by a
 * QuestActionsOrder, which sets Orders before starting each stage. The owning QuestData supplies
 * the quest name and base reward. Global begin and end events report the quest name with this
 * stage's index in Orders.Acts, or -1 when there is no order. Save data is only restored when a
 * count-based hash of stages and tasks still matches.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

[ExecuteInEditMode]
public class QuestActions : TutorialBase, Mimenia.SDK.ISerializable<JsonObject>{
	[NonSerialized]
	public int LevelFixed;

	/// <summary>
	/// Subscribers receive the owning quest's name and this stage's index in its order.
	/// </summary>
	public static event Action<string, int> OnGlobalQuestActionBegin;
	public static event Action<string, int> OnGlobalQuestActionEnd;
	public QuestData OwnerQuest;
	
	[SerializeField]
	private bool easyModeAllowed = false;

	/// <summary>
	/// Turning the permission off also clears EasyMode, so easy mode is never left on while
	/// disallowed.
	/// </summary>
	public bool EasyModeAllowed
	{
		get { return this.easyModeAllowed; }
		set
		{
			this.easyModeAllowed = value;
			if (!this.easyModeAllowed)
			{
				this.EasyMode = false;
			}
		}
	}

	[SerializeField]
	private QuestLogic[] logic;

	public QuestLogic[] AllObjectives
	{
		get{ return logic; }
	}

	public enum QuestWindowStatus : byte
	{
		Normal,
		ForcedVisible,
		ForcedHidden
	}

	public QuestWindowStatus WindowStatus;

	[CanBeNull]
	[HideInInspector]
	public QuestActionsOrder Orders;

	/// <summary>
	/// Only the first active tutorial stage is examined: a QuestActions counts as a cutscene when
	/// it has no tasks, any other stage when it is not weak. Nothing is a cutscene while the camera
	/// accepts clicks.
	/// </summary>
	public static bool IsCutsceneActive()
	{
		if (Active.Count == 0)
			return false;
		if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == GameCamera.Restrictions.None)
			return false;
		foreach (TutorialBase @base in Active)
		{
			var quest = @base as QuestActions;
			if (quest == null)
				return !@base.IsWeak;
			return !quest.IsConditionalStage;
		}
		return false;
	}

	public bool IsConditionalStage
	{
		get
		{
			return logic != null && logic.Length > 0;
		}
	}

	/// <summary>
	/// Forced statuses override everything; otherwise the window shows only for stages with tasks
	/// whose order is missing or not yet complete.
	/// </summary>
	public bool IsVisible()
	{
		switch (WindowStatus)
		{
			case QuestWindowStatus.ForcedHidden:
				return false;
			case QuestWindowStatus.ForcedVisible:
				return true;
			default:
				return IsConditionalStage && (Orders == null || !Orders.IsComplete);
		}
	}

	/// <summary>
	/// Merges the quest's base reward with each task's bonus reward, skipping duplicates.
	/// Experience entries with a count of zero or less from the base reward are set to the
	/// experience the current player still needs to level; bonus items are added after that step
	/// and are not adjusted.
	/// </summary>
	public List<Item> GetReward()
	{
		var fullItemList = new List<Item>(OwnerQuest.Reward.Length + 4);
		
		PlayerItems.AddItemsToListWithoutDuplicates(this.OwnerQuest.Reward, fullItemList);
		foreach (var item in fullItemList)
		{
			if (item.id == ItemDatabase.instance.expId && item.Count <= 0)
			{
				item.Count = (ProtectedValue)Mimenia.SDK._PlayerExperience.ExpNeedToLevel(Mimenia.SDK.Player.Current);
			}
		}

		foreach (var questLogic in logic)
		{
			var logicItems = questLogic.GetBonusReward();
			if (logicItems != null)
			{
				PlayerItems.AddItemsToListWithoutDuplicates(logicItems, fullItemList);
			}
		}

		return fullItemList;
	}

	[SerializeField]
	private bool easyMode = false;

	public bool EasyMode{
		get { return easyMode; }
		set { easyMode = value; }
	}

	public enum AutoCollectMode
	{
		Manual,
		AutoOpen,
		AutoComplete
	}

	[SerializeField]
	private AutoCollectMode autoCollect = AutoCollectMode.Manual;

	public AutoCollectMode AutoCollect
	{
		get { return autoCollect; }
		set
		{
			if (autoCollect != value)
			{
				autoCollect = value;
				this.AutoCollectRefresh();
			}
		}
	}

	private void AutoCollectRefresh()
	{
		// Only the first QuestActionPutReward stage is handled; if none exists, nothing is
		// created.
		var autoReward = (QuestActionPutReward)Stages.Find( t => t is QuestActionPutReward );
		if (logic.Length == 0)
		{
			// Удаляем стадию автоматического получения награды, если она нам
			// больше не нужна.
			if (autoReward != null)
			{
				Stages.Remove(autoReward);
				// The second argument lets Unity destroy the stage even when it is an asset.
				DestroyImmediate(autoReward, true);
			}
		}
		else if (autoReward != null)
		{
			// Если стадия существует, её нужно расположить в 
			// самом конце.
			if (Stages.IndexOf(autoReward) != Stages.Count-1)
			{
				Stages.Remove(autoReward);
				Stages.Add(autoReward);
			}
			autoReward.CollectMode = this.autoCollect;
		}
	}
	
	/// <summary>
	/// True when every task objective is complete or skipped; a stage with no objectives counts as
	/// complete.
	/// </summary>
	public bool IsComplete()
	{
		var lst = GetObjectives();

		foreach (var objectiveProgress in lst)
		{
			if (!objectiveProgress.IsComplete)
			{
				return false;
			}
		}

		return true;
	}
	
	#region overrides

	protected override void OnBegin()
	{
		// Fired before the base call so listeners hear of the stage before it starts running.
		OnGlobalQuestActionBegin.Execute(OwnerQuest.name, Orders != null ? Orders.Acts.IndexOf(this) : -1);
		base.OnBegin();
	}

	protected override void OnStop()
	{

		// Clears any floating arrow this stage showed before announcing its end.
		FloatingGUI.ClearVisible(this);
		OnGlobalQuestActionEnd.Execute(OwnerQuest.name, Orders != null ? Orders.Acts.IndexOf(this) : -1);
		base.OnStop();
	}

	public override string ToString()
	{
		return OwnerQuest.name + " STG[" + (Orders != null ? Orders.Acts.IndexOf(this).ToString() : "?") +  "]";
	}
	
	#endregion

	#region Serialization

	/// <summary>
	/// Serves as a layout fingerprint: 3 stages and 2 tasks give 3 + 2 * 100 = 203. A saved value
	/// that differs makes Deserialize discard the data.
	/// </summary>
	private int GetSaveHash()
	{
		return Stages.Count + logic.Length * 100;
	}

	#endregion

	#region Objectives

	/// <summary>
	/// Snapshot of one task's progress for display, built by each QuestLogic's GetObjectivesInfo.
	/// </summary>
	public class Objective
	{
		public QuestLogic Owner;
		public void Show()
		{
			// Objectives are not pointed at while a cutscene blocks clicks.
			if (!QuestActions.IsCutsceneActive())
			{
				this.Owner.Show();
			}
		}

		[NotNull]
		public string Text;

		public int Progress;
		public int MaxProgress;

		private Sprite icon;
		
		[CanBeNull]
		public Sprite Icon
		{
			// When no icon was set, falls back to the owning quest's icon and caches it.
			get
			{
				if (this.icon != null)
					return this.icon;
				
				var root = Owner.Root as QuestActions;
				if (root != null && root.OwnerQuest != null)
					this.icon = root.OwnerQuest.icon;

				return this.icon;
			}
			set { icon = value; }
		}

		public Objective(QuestLogic _owner, string _text, int _progress, int _maxProgress)
		{
			Owner = _owner;
			Text = _text;
			Progress = _progress;
			MaxProgress = _maxProgress;
		}

		public Objective(QuestLogic _owner, string _text, Sprite _icon, int _progress, int _maxProgress)
		{
			Owner = _owner;
			Text = _text;
			Icon = _icon;
			Progress = _progress;
			MaxProgress = _maxProgress;
		}

		/// <summary>
		/// A yes/no objective is modelled as progress 0 or 1 out of 1.
		/// </summary>
		public Objective(QuestLogic _owner, string _text, bool _isDone)
		{
			Owner = _owner;
			Text = _text;
			Progress = _isDone ? 1 : 0;
			MaxProgress = 1;
		}

		[CanBeNull] public string Hint;
		
		public Objective(QuestLogic _owner, string _text, string _hint, int _progress, int _maxProgress) : this(_owner, _text, _progress, _maxProgress)
		{
			Hint = _hint;
		}

		public Objective(QuestLogic _owner, string _text, string _hint, Sprite _icon, int _progress, int _maxProgress) : this(_owner, _text, _icon, _progress, _maxProgress)
		{
			Hint = _hint;
		}

		public Objective(QuestLogic _owner, string _text, string _hint, bool _isDone) : this(_owner, _text, _isDone)
		{
			Hint = _hint;
		}

		public Objective(QuestLogic _owner, string _text, string _hint, Sprite _icon, bool _isDone) : this(_owner, _text, _hint, _isDone)
		{
			this.Icon = _icon;
		}

		public bool IsComplete
		{
			// A skipped task counts as complete whatever its progress.
			get { return Progress >= MaxProgress || Owner.IsSkipped; }
		}

		public bool IsSkipped
		{
			get { return Owner.IsSkipped; }
		}

		public void Skip()
		{
			Owner.Skip();
		}

		/// <summary>
		/// Scales a price by the remaining share of progress, rounded up and never below 1. Price
		/// 100 with progress 3 of 10 gives ceil(100 * 0.7) = 70; at 10 of 10 it gives 1.
		/// </summary>
		public int ScalePrice(int _price)
		{
			return Math.Max( 1, Mathf.CeilToInt(_price * Mathf.Clamp01((MaxProgress - Progress) / (float) MaxProgress)) );
		}
	}

	#endregion

	/// <summary>
	/// Tasks whose GetObjectivesInfo returns null are left out, so the list can be shorter than the
	/// task array.
	/// </summary>
	public List<Objective> GetObjectives()
	{
		var lst = new List<Objective>(logic.Length);
		foreach (var questLogic in logic)
		{
			var info = questLogic.GetObjectivesInfo();
			if (info != null)
			{
				lst.Add(info);
			}
		}
		return lst;
	}

	public QuestLogic[] GetTasks()
	{
		return logic;
	}

	/// <summary>
	/// Prefers the task that is the current stage; otherwise shows the first task that is still
	/// playing.
	/// </summary>
	public void Show()
	{
		var stageAsTask = this.Stage as QuestLogic;

		if (stageAsTask != null)
		{
			stageAsTask.Show();
		}
		else
		{
			foreach (var questLogic in logic)
			{
				if (questLogic.IsPlaying)
				{
					questLogic.Show();
					return;
				}
			}
			Debug.LogWarning("No targets or logic. Can't say what to show");
		}
	}

	public void ShowObject( Transform _trans )
	{
		GameCamera.instance.ShowObject( _trans, this );
	}

	/// <summary>
	/// Returns null when there are no tasks, so such stages save nothing. Each task's data is
	/// stored in task order, with the layout hash and the fixed level.
	/// </summary>
	public JsonObject Serialize()
	{
		if (logic.Length == 0)
			return null;

		var arr = new JsonArray(logic.Length);
		foreach (var questLogic in logic)
		{
			arr.Add(questLogic.Serialize());
		}

		if (arr.Count == 0)
			return null;

		var data = new JsonObject();
		data["d"] = arr;
		data["h"] = GetSaveHash();
		data["l"] = LevelFixed;

		return data;
	}

	public void Deserialize(JsonObject _data)
	{

		// When no level was saved, the current player's level is used.
		LevelFixed = _data.Get("l", Mimenia.SDK.Player.Current.level);

		var arr = _data.Get<JsonArray>("d", null);
		if (arr == null)
			return;
		// A mismatched hash means the stage layout changed since saving, so all task data is
		// ignored.
		if (_data.Get("h", 0) != GetSaveHash())
		{
			Debug.LogWarning("Quest was modified. Old savedata does not work");
			return;
		}
		int i = 0;
		// Saved entries are matched to tasks by position.
		foreach (var questLogic in logic)
		{
			var questData = arr[i] as JsonObject;
			questLogic.Deserialize(questData);
			i++;
		}
	}
}
