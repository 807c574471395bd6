/*
 * Holds the configured list of areas and turns the static unlocked flags into map state.
 * ApplyAreasToMap enables every area, binds each AreaData to its Area, merges in default unlocks,
 * calls Area.Set with each list index, and then lets RefreshColliders decide which areas stay
 * tappable and purchasable. Taps go through Activate and Select, which highlight the area and hook
 * the camera's preClick so that a click elsewhere deselects it. Awake sets the static instance and
 * sizes the flag array; AreaSavedata and FindArea rely on both.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class AreaManager : MonoBehaviour
{
	[Serializable]
	public class AreaData
	{
		public Transform unitAppearance;
		public Area area;
		public bool unlockedByDefault = false;
		public bool BlockerArea = false;
		public List<Area> requirements = new List<Area>();
		public List<Area> neighbors = new List<Area>();
		public List<Area> customNeighbors = new List<Area>();
		public List<Item> unlockPrice = new List<Item>();
		[HideInInspector]
		public uint GroupMask = 1u;
		public object customData;
		public AreaUnlockType unlockType;
		public int minLevel = 0;
	}

	public enum AreaUnlockType
	{
		none,
		coin,
		tool
	}

	public delegate void EventHandler();

	/// <summary>
	/// Each ApplyAreasToMap rebuilds this with the AreaData entries whose flag is set, in list
	/// order.
	/// </summary>
	[NonSerialized]
	public List<AreaData> AreasUnlocked;

	[SerializeField]
	private List<AreaData> areas = new List<AreaData>();

	public List<AreaData> Areas { get { return areas; } }

	public string[] Groups = new string[] { "Default" };

	public static AreaManager instance;

	private Area selectedArea;

	/// <summary>
	/// Static flags indexed like Areas; Awake sizes them, and AreaSavedata fills them before it
	/// calls ApplyAreasToMap.
	/// </summary>
	public static bool[] unlockedAreas { get { return _unlockedAreas; } set { _unlockedAreas = value; } }

	private static bool[] _unlockedAreas;

	public AreaData this[int _index]
	{
		get
		{
			// An out-of-range index yields null instead of throwing.
			if (areas.IsInRange(_index))
			{
				return areas[_index];
			}
			return null;
		}
	}

	private void Awake()
	{
		instance = this;
		_unlockedAreas = new bool[areas.Count];
		AreasUnlocked = new List<AreaData>(areas.Count);
	}

	public void ApplyAreasToMap(bool refresh = true)
	{
		for (int i = 0; i < areas.Count; i++)
		{
			// Each area is first enabled as not purchasable, which fires its unlock events with
			// the previous Unlocked value; Set then records the real state.
			areas[i].area.ToggleArea(true, false);
			areas[i].area.Data = areas[i];
		}

		AreasUnlocked.Clear();

		for (int i = 0; i < areas.Count; i++)
		{
			// The OR keeps flags restored from a save and adds the defaults, so a default-unlocked
			// area is always unlocked after this call.
			unlockedAreas[i] |= areas[i].unlockedByDefault;
			areas[i].area.Set(i, unlockedAreas[i]);

			if (unlockedAreas[i])
			{
				AreasUnlocked.Add(areas[i]);
			}
		}
		if (refresh)
		{
			RefreshColliders();
		}
	}

	public void RefreshColliders()
	{
		foreach (AreaData area in areas)
		{
			// An area is purchasable while it is locked, at least one listed neighbour is unlocked
			// and no listed requirement is locked. Find returns an Area, which Unity's implicit
			// bool turns into found or not found. For example, neighbours A (unlocked) and B
			// (locked) with requirement C (unlocked) make it purchasable.
			bool canbuynext = !area.area.Unlocked && area.neighbors.Find((Area a) => { return a.Unlocked; }) && !area.requirements.Find((Area a) => { return !a.Unlocked; });
			// Only locked, non-blocker areas stay active; the others are hidden and their tap
			// listeners removed.
			area.area.ToggleArea(!area.area.Unlocked && !area.BlockerArea, canbuynext);
		}
	}

	public void Activate(int areaIndex)
	{
		if (selectedArea == areas[areaIndex].area)
		{
			if(onActivate != null)
				onActivate();
		}
		else
		{
			Select(areaIndex);
		}
	}

	private void Select(int areaIndex)
	{
		if (selectedArea != null)
		{
			Deselect();
		}
		selectedArea = areas[areaIndex].area;
		selectedArea.ToggleHighlight(true);

		// Removing before adding keeps a single OnClick subscription even when Select runs
		// repeatedly.
		GameCamera.instance.preClick -= OnClick;
		GameCamera.instance.preClick += OnClick;
	}

	public EventHandler onActivate;

	private void Deselect()
	{
		if (selectedArea != null)
		{
			selectedArea.ToggleHighlight(false);
			selectedArea = null;
		}

		GameCamera.instance.preClick -= OnClick;
	}

	private void OnClick()
	{
		GameObject screenPointObject = GameCamera.instance.GetScreenPointObject();
		if (selectedArea)
		{
			// The selection is cleared unless the clicked object's immediate parent is the
			// selected area's GameObject; clicking on nothing also clears it.
			if (screenPointObject == null || screenPointObject.transform.parent == null || screenPointObject.transform.parent.gameObject != selectedArea.gameObject)
			{
				Deselect();
			}
		}
	}

	private void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Returns first Area which containts position inside.
	/// </summary>
	public static Area FindArea(Vector3 _position)
	{
		Area result = null;

		foreach (AreaData data in instance.Areas)
		{
			if (!data.area.IsInside(_position))
			{
				continue;
			}

			result = data.area;

			break;
		}

		return result;
	}
}
