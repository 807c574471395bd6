/*
 * Per-player counters of recent clicks for each clicker group, where each count drops by one every
 * RestoreSpeed minutes. AddClick raises a group's count, and Update frees clicks as their
 * deadlines pass, telling ClickerManager to reactivate that group. Counts are saved with a
 * timestamp, and on load the offline time is subtracted. Counts are cleared on level-up or a date
 * change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Mimenia.SDK;
using Extensions = Mimenia.SDK.Extensions;
using JSONHelper = Mimenia.SDK.JSONHelper;

public class ClickerSavedata : PlayerStored
{
	public const string NameShort = "cms";
	public const string NameFull = "Clickers";

	/// <summary>
	/// The dictionary and the list always hold the same ClickInfo objects. The dictionary gives
	/// lookup by group, and the list is used for ordered iteration and removal in Update.
	/// </summary>
	private readonly Dictionary<ClickerManager.ClickerGroup, ClickInfo> clicksDict = new Dictionary<ClickerManager.ClickerGroup, ClickInfo>();
	private readonly List<ClickInfo> clicksList = new List<ClickInfo>();
	private float lastCheck = 0;

	static ClickerSavedata()
	{
		// Registered once per type: loading any player re-activates the manager, and a level-up of
		// the current player also clears all counts first.
		Player.OnLoaded += (_player, _o) => ClickerManager.Instance.Activate();
		Player.OnLevelUp += _player =>
		{
			if (!_player.IsCurrent()) return;

			_player.Clickers.BeforeDeserialize();
			ClickerManager.Instance.Activate();
		};
	}

	public override void BeforeDeserialize()
	{
		clicksDict.Clear();
		clicksList.Clear();
	}

	public void AddClick(ClickerManager.ClickerGroup _group)
	{
		if (_group == null) return;

		if (clicksDict.ContainsKey(_group))
		{
			clicksDict[_group].AddClick();
		}
		else
		{
			// A first click starts the countdown. With a restore speed of 5 the first decrease is
			// due 300 seconds from now.
			var _info = new ClickInfo(_group, Time.time + ((int)_group.RestoreSpeed) * 60f);
			clicksDict.Add(_group, _info);
			clicksList.Add(_info);
		}
	}

	public int GetClicks(ClickerManager.ClickerGroup _group)
	{
		var _info = clicksDict.GetOrDefault(_group);
		return _info != null ? _info.Clicks : 0;
	}

	public void SetClicks(ClickerManager.ClickerGroup _group, int _cnt)
	{
		if (clicksDict.ContainsKey(_group))
		{
			// Negative values are stored as 0, and only groups already tracked are changed.
			clicksDict[_group].Clicks = Math.Max(0, _cnt);
			ClickerManager.Instance.ActivateAuto(_group);
		}
	}

	void Update()
	{
		if (!Player.IsCurrent()) return;

		var _time = Time.time;
		// Checks at most once every 60 seconds of game time.
		if (_time - lastCheck < 60) return;
		lastCheck = _time;

		// Walks backward so RemoveAt does not shift entries still to be visited.
		for (int _index = clicksList.Count - 1; _index >= 0; _index--)
		{
			var _info = clicksList[_index];
			bool _changed = false;
			// Catches up on several missed decreases in one pass. Each FreeClick pushes the
			// deadline by one period.
			while (_time >= _info.NextDecrease)
			{
				_changed = true;
				_info.FreeClick();
				// A restore speed of 0 never moves the deadline; the loop stops once nothing is left to free.
				if (_info.Clicks == 0) break;
			}

			if (!_changed) continue;

			ClickerManager.Instance.ActivateAuto(_info.Group);

			if (_info.Clicks > 0) continue;

			// Groups that reach zero are dropped, so a new click starts a fresh countdown.
			clicksList.RemoveAt(_index);
			clicksDict.Remove(_info.Group);
		}
	}

	public override JsonObject Serialize()
	{
		var _data = new JsonObject
		{
			{ "t", DateTime.Now.ToBinary() }
		};

		// After a date change the counts are cleared and only the timestamp is written, so the
		// next load starts from zero.
		if (Player.IsDateChangedNow)
		{
			Player.Clickers.BeforeDeserialize();
			ClickerManager.Instance.Activate();

			return _data;
		}

		if (clicksList.Count > 0)
		{
			var _list = new JsonArray(clicksList.Count);
			foreach (var _i in clicksList)
			{
				_list.Add(new JsonObject
				{
					{ "i", _i.Group.Index },
					{ "c", _i.Clicks }
				});
			}
			_data.Add("c", _list);
		}

		return _data;
	}

	public override void Deserialize(JsonObject _data)
	{
		clicksDict.Clear();
		clicksList.Clear();

		// A date change since the last save discards all saved counts.
		if (Player.IsDateChanged) return;

		var _list = JSONHelper.Get<JsonArray>(_data, "c");
		if (_list == null) return;

		var _current = DateTime.Now - Player.LastSave;

		foreach (JsonObject _obj in _list)
		{
			var _group = ClickerManager.Instance.FindGroup<ClickerManager.ClickerGroup>(JSONHelper.Get(_obj, "i", -1));
			if (_group == null) continue;

			var _restore = _group.RestoreSpeed.Value;
			// At least one click is freed on every load. For example, 4 saved clicks with restore
			// 5 after 12 minutes away leave 4 - 2 = 2. A restore of 0 or less drops the group.
			var _clicks = _restore > 0 ? (JSONHelper.Get<int>(_obj, "c", 0) - Math.Max(1, (int)_current.TotalMinutes / _restore)) : 0;
			if (_clicks > 0)
			{
				// The remaining clicks get a full new period before the next decrease.
				var _info = new ClickInfo(_group, _clicks, Time.time + ((int)_group.RestoreSpeed) * 60f);
				clicksDict.Add(_group, _info);
				clicksList.Add(_info);
			}
		}
	}

	/// <summary>
	/// Click count of one group together with the game time of its next automatic decrease.
	/// </summary>
	private class ClickInfo
	{
		public ClickerManager.ClickerGroup Group;
		public int Clicks;
		public float NextDecrease;

		public ClickInfo(ClickerManager.ClickerGroup _group, int _clicks, float _nextDecrease)
		{
			Group = _group;
			Clicks = _clicks;
			NextDecrease = _nextDecrease;
		}

		public ClickInfo(ClickerManager.ClickerGroup _group, float _nextDecrease)
		{
			Group = _group;
			Clicks = 1;
			NextDecrease = _nextDecrease;
		}

		public void AddClick()
		{
			++Clicks;
		}

		public void FreeClick()
		{
			Clicks = Mathf.Max(0, Clicks - 1);
			// The next deadline is one period later than the previous one, not measured from now,
			// so a burst of catch-up steps stays aligned.
			NextDecrease += (int)Group.RestoreSpeed * 60f;
		}
	}
}
