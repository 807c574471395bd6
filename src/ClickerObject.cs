/*
 * Clickable world objects that a spawner sets up through Init, which stores the group, info, area
 * and spawn box, plays the pop-in from OnInit and then raises OnSpawn. A tap reaches Collect only
 * while the object is clickable. Collect checks the player and the manager before running the
 * collect animation and the instance and static events. Every enabled instance sits in the shared
 * Existing list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ClickerObject : ClickerObjectBase
{
	/// <summary>
	/// Registry of live instances: entries are added in OnEnable and removed in OnDisable, so
	/// pooled objects leave it while despawned.
	/// </summary>
	public static readonly List<ClickerObject> Existing = new List<ClickerObject>(20);
	public static event Action<ClickerObject> OnSpawn;
	public static event Action<ClickerObject> OnCollect;
	public event Action OnCollectThis;

	public ClickerManager.PrefabGroup Group { get; private set; }

	public ClickerManager.ClickerObjectInfo Info { get; private set; }

	public ClickerArea Area { get; private set; }

	public BoxCollider SpawnArea { get; private set; }

	public bool ClickableForOtherPlayer;

	public void Init(ClickerManager.PrefabGroup _group, ClickerManager.ClickerObjectInfo _info, ClickerArea _area, BoxCollider _spawnBox)
	{
		Group = _group;
		Info = _info;
		Area = _area;
		SpawnArea = _spawnBox;

		OnInit();

		OnSpawn.Execute(this);
	}

	public bool Collect()
	{
		// Unless ClickableForOtherPlayer is set, only the current player can collect. The manager
		// must also accept the click when a group is set, or the object stays in place.
		if (!ClickableForOtherPlayer && !Mimenia.SDK.Player.Active.IsCurrent()) return false;

		if (Group != null && !ClickerManager.Instance.DoClick(this)) return false;

		// The animation runs before the events fire, so listeners see an object that is already
		// non-clickable and on its way out.
		OnCollected();

		OnCollectThis.Execute();

		OnCollect.Execute(this);

		return true;
	}

	void OnTap()
	{
		if (IsClickable)
		{
			Collect();
		}
	}


	protected virtual void OnEnable()
	{
		Existing.Add(this);
	}

	protected virtual void OnDisable()
	{
		Existing.Remove(this);
	}
}
