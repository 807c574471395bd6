/*
 * Lays out the drops of an entity's job queue on child TableItem slots and animates them. Awake
 * finds the EntityView and its ComponentJobQueueData, then subscribes to the queue's events. Each
 * drop update runs UpdateIcons, which keeps slots whose drop is still present, fills empty slots
 * in order and draws them through ApplyDrop; an idle animation then cycles over the filled slots.
 * With ActiveTimeout above zero only one slot is active at a time, and a Timeout coroutine, also
 * checked by OnTryClaim, delays the next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

[ExecuteInEditMode]
public class ItemTableController : MonoBehaviour
{
	public enum AnimationType
	{
		None,
		Shaking,
		Jumping,
		Pulsing
	}

	/// <summary>
	/// Counts how many units of a production still need a slot while UpdateIcons lays out the
	/// table; the empty constructor stands for a drop missing from the new list, so its slot is
	/// reset.
	/// </summary>
	class TableElement
	{
		public EntityProduction Item;
		public int Count;

		public TableElement(EntityProduction _element)
		{
			Item = _element;
			Count = _element.GetCount();
		}

		public TableElement()
		{
			Item = null;
			Count = 0;
		}
	}

	[System.Serializable]
	public class ItemSprite
	{
		public ItemData Item;
		public Sprite Sprite;
	}
		

	[System.NonSerialized] [HideInInspector]	public EntityView View;
	[System.NonSerialized] [HideInInspector]	public ComponentJobQueueData Data;

	/// <summary>
	/// Awake calls OnEnable itself once Data exists; this flag turns Unity's own OnEnable call that
	/// follows into a no-op and keeps OnDisable from unsubscribing twice.
	/// </summary>
	bool isSubscribed = false;

	/// <summary>
	/// Icons that make up the item table. Should be child components of this one.
	/// </summary>
	[UnityEngine.SerializeField]
	TableItem[] icons;

	/// <summary>
	/// Whether this table and its items should respond to clicks.
	/// </summary>
	[UnityEngine.SerializeField]
	[PropertyBackingField("IsClickable")]
	bool isClickable;

	/// <summary>
	/// Whether this table's items should not be scaled automatically to fit on the table.
	/// </summary>
	[UnityEngine.SerializeField]
	[PropertyBackingField("DisableAutoScale")]
	bool disableAutoScale;

	public bool SplitDrop;
	public bool UseGrowthAnimation;
	public Sprite CustomProductionSprite;
	public ItemSprite[] CustomProductonSprites;
		
	public Sprite[] GrowthFrames = new Sprite[0];
		
	public AnimationType Animation;
	// Time delay between table items becoming active.
	[Tooltip("Если больше нуля, но одновременно будет активен лишь один элемент на столе, а остальные будут в последней Growth-фазе или невидимы. Следующий элемент станет активен черезе указанное количество секунд.")]
	public float ActiveTimeout = 0f;

	Coroutine TimeoutRoutine;
	/// <summary>
	/// Set when a disable interrupts a running timeout, so the next OnEnable restarts it with the
	/// full ActiveTimeout.
	/// </summary>
	bool timeoutPending = false;

	EntityProduction __activeDrop;
	TableItem __itemActive;

	public bool IsClickable
	{
		get
		{
			return isClickable;
		}
		set
		{
			isClickable = value;

			// Update all table items.
			foreach (TableItem item in icons)
			{
				item.IsClickable = value;
			}
		}
	}

	public bool DisableAutoScale
	{
		get
		{
			return disableAutoScale;
		}
		set
		{
			disableAutoScale = value;

			// Update all table items.
			foreach (TableItem item in icons)
			{
				item.AutoScale = !value;
			}
		}
	}
		
	void Awake()
	{
		if (icons.Length == 0)
		{
			Debug.LogError("No icons listed. You probably do not have any ItemTable objects inside or forgot to apply the prefab. Object: " + name);

			// Destroy the table, it's not useful.
			Object.Destroy(this);

			return;
		}

		View = GetComponent<EntityView>();

		if (View == null)
		{
			Destroy();
			return;
		}

		Data = View.Entity.GetData<ComponentJobQueueData>();

		if (Data == null)
		{
			Debug.LogError("Item Table Error! Entity does not have ComponentJobQueueData. Object:" + name);
			Destroy();
			return;
		}

		OnEnable();

		UpdateTable(Data);

		// A job already running when the table wakes is shown at its current growth frame right
		// away.
		if (UseGrowthAnimation && Data.GetCurrentJob() != null)
			BeginGrowth(Data, Data.GetCurrentJob());
	}

	void Destroy()
	{
		for (int i = icons.Length - 1; i >= 0; i--)
			icons[i].Set(null, true);

		Object.Destroy(this);
	}

	// It is important that all table items get all properties updated, since they may have
	// changed while in edit mode. Therefore, this method is necessary and *will* be called
	// whenever those properties are updated.
	public void FindIcons()
	{
		icons = GetComponentsInChildren<TableItem>();

		foreach (TableItem item in icons)
			item.Owner = this;

		IsClickable = isClickable;
		DisableAutoScale = disableAutoScale;
	}

	void OnEnable()
	{
		if (Data == null || isSubscribed)
			return;

		isSubscribed = true;

		if (timeoutPending)
		{
			timeoutPending = false;
			TimeoutRoutine = StartCoroutine(Timeout());
		}

		Data.OnDropUpdate += UpdateTable;

		// OnDisable removes handlers under the same conditions, so ActiveTimeout and
		// UseGrowthAnimation must keep their values while the table is enabled.
		if (ActiveTimeout > 0)
			Data.OnTryClaim += OnTryClaim;

		if (UseGrowthAnimation)
		{
			Data.OnProduceBegin += BeginGrowth;
			Data.OnProduceUpdate += UpdateGrowth;
			Data.OnProduceFinish += EndGrowth;
		}
			
	}

	void OnDisable()
	{
		if (Data == null || !isSubscribed)
			return;

		isSubscribed = false;

		if (TimeoutRoutine != null)
		{
			StopCoroutine(TimeoutRoutine);
			TimeoutRoutine = null;
			timeoutPending = true;
		}

		Data.OnDropUpdate -= UpdateTable;
		if(ActiveTimeout>0) Data.OnTryClaim -= OnTryClaim;

		if (UseGrowthAnimation)
		{
			Data.OnProduceBegin -= BeginGrowth;
			Data.OnProduceUpdate -= UpdateGrowth;
			Data.OnProduceFinish -= EndGrowth;
		}
	}

	private void OnTryClaim(ComponentJobQueueData _data, ref bool _isAllowed)
	{
		// Denies a claim while a timeout runs and otherwise keeps whatever earlier handlers
		// decided.
		_isAllowed = _isAllowed && TimeoutRoutine == null;
	}

	void UpdateTable(ComponentJobQueueData _data)
	{
		UpdateIcons(new List<EntityDrop>(_data.GetDrop()), ApplyDrop);
		AnimStart();
	}

	IEnumerator Timeout()
	{
		yield return new WaitForSeconds(ActiveTimeout);
		// Cleared before the redraw, so ApplyDrop sees no timeout and gives the active drop's
		// slots their real sprite and clickability back.
		TimeoutRoutine = null;
		UpdateActives<EntityDrop>(ApplyDrop);
	}

	TableItem itemActive
	{
		get
		{
			return __itemActive;
		}

		set
		{
			if (ActiveTimeout > 0)
			{
				// Only the change from an active item to none starts the timeout, and only if none
				// is running, as when ApplyDrop finds the active slot's drop used up.
				if (__itemActive != null && value == null && TimeoutRoutine == null)
				{
					TimeoutRoutine = StartCoroutine(Timeout());
				}
			}

			__itemActive = value;
			activeDrop = __itemActive != null ? __itemActive.Drop : null;
		}
	}

	EntityProduction activeDrop
	{
		get
		{
			// Re-derived lazily from the active slot, and forgotten once its count reaches zero.
			if (__activeDrop == null)
				__activeDrop = __itemActive != null ? __itemActive.Drop : null;
			else if (__activeDrop.GetCount() == 0)
				__activeDrop = null;

			return __activeDrop;
		}

		set
		{
			__activeDrop = value;
		}
	}
		
	void ApplyDrop(TableItem _tableItem, EntityDrop _entityDrop)
	{
		Sprite custom = null;

		if (itemActive != null)
		{
			if (itemActive.Drop == null || itemActive.Drop.GetCount() == 0)
				itemActive = null;
		}

		// The slot being applied becomes active when none is; if the previous one was just
		// cleared, its timeout has started, so this slot waits behind it.
		if (ActiveTimeout > 0 && itemActive == null)
			itemActive = _tableItem;

		// Only slots holding the active drop accept taps, and none while a timeout runs.
		if (itemActive != null)
			_tableItem.IsClickable = _tableItem.Drop == itemActive.Drop && TimeoutRoutine == null;

		if ((itemActive == null || itemActive == _tableItem) && TimeoutRoutine == null)
		{
			if (_entityDrop != null && _entityDrop.Count > 0)
			{
				custom = _tableItem.CustomDrop ? _tableItem.CustomDropSprite : CustomProductionSprite;

				// A matching per-item sprite wins over the slot's custom drop sprite, which wins
				// over CustomProductionSprite; if all are null, Set falls back to the drop's own
				// icon.
				if (CustomProductonSprites != null && CustomProductonSprites.Length > 0)
				{
					foreach (ItemSprite itemSprite in CustomProductonSprites)
					{
						if (itemSprite.Item == _entityDrop.AsItem)
						{
							custom = itemSprite.Sprite;
							break;
						}
					}
				}
			}
		}
		else
			custom = GrowthFrames.Last();

		if (custom == null)
			_tableItem.Set(_entityDrop);
		else
			_tableItem.Set(_entityDrop, custom);
	}

	void ApplyJob(TableItem _tableItem, EntityJob _entityDrop)
	{
		// Leaves Drop untouched; UpdateIcons assigns the job to the slot right after this call.
		_tableItem.Set(_entityDrop.AsItem.icon, false);
	}

	void BeginGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		itemActive = null;
		UpdateIcons(new List<EntityJob>() { _entityJob }, ApplyJob);
		UpdateGrowth(_data, _entityJob);
	}

	void EndGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		itemActive = null;

		for (int i = icons.Length - 1; i >= 0; i--)
		{
			if (icons[i].Drop == _entityJob)
				icons[i].Reset();
		}
	}

	void UpdateGrowth(ComponentJobQueueData _data, EntityJob _job)
	{
		if (icons.Length == 0)
			return;

		bool custom;
		int frame;

		for (int i = icons.Length - 1; i >= 0; i--)
		{
			if (icons[i].Drop != _job)
				continue;

			custom = icons[i].CustomGrowth;


			int growthLenght = (custom ? icons[i].CustomGrowthSprites : GrowthFrames).Length;

			// Maps the job timer onto the frame list: with four frames and Length 10, Timer 10
			// gives floor(4*9/10)=3 and frame 0, and Timer 1 gives 0 and frame 3, so frames
			// advance as the timer falls.
			frame = growthLenght -
				Mathf.FloorToInt(growthLenght * ((_job.Timer - 1) / (float)_job.Length)) -
				1;

			icons[i].Set((custom ? icons[i].CustomGrowthSprites : GrowthFrames).
				GetClamped(frame), false);
		}
	}

	void UpdateIcons<T>(List<T> drops, System.Action<TableItem, T> _applyIcon) where T : EntityProduction
	{
		Dictionary<EntityProduction, TableElement> elements = new Dictionary<EntityProduction, TableElement>();

		foreach (T drop in drops)
			elements.Add(drop, new TableElement(drop));

		// Check and fix if an active box shifted
		if (itemActive != null)
		{
			int indexActive = icons.IndexOf(itemActive);
			// Swapping the active slot to the end of the array makes it the last empty slot to be
			// filled below; the new order persists.
			if (indexActive >= 0)
			{
				// store the last table item
				TableItem last = icons.Last();

				// Переместить active item в конец массива
				icons[icons.Length - 1] = itemActive;

				// Переместить последний item на позицию active item
				icons[indexActive] = last;
			}
		}

		// Обновить иконку на active item
		if (itemActive != null)
		{
			// The active drop is captured before Reset clears the slot's Drop.
			if (activeDrop == null)
				activeDrop = itemActive.Drop;

			itemActive.Reset();
		}

		foreach (TableItem ti in icons)
		{
			EntityProduction drop = ti.Drop;

			if (drop != null)
			{
				TableElement element = elements.ContainsKey(drop) ? elements[drop] : new TableElement();

				// A kept slot uses up units of its drop: one per slot with SplitDrop, otherwise
				// the whole count, so a drop of 3 keeps three slots when split but only the first
				// slot when not.
				if (element.Count <= 0)
					ti.Reset();
				else
					element.Count -= SplitDrop ? 1 : drop.GetCount();

				continue;
			}

			ti.Reset();
		}

		if (drops.Count == 0)
			return;

		// need to setup item icons and count drop icons on each item already have
		UpdateActives(_applyIcon);


		int index = 0;
		TableElement e = null;

		// redirtibute other drops to empty table slots
		foreach (TableItem ti in icons)
		{
			// slot has drop
			if (ti.Drop != null)
				continue;

			// created empty table element, reset to the next drop or icon
			if (e == null)
			{
				// Advances to the next drop that still has units without a slot.
				while (index < drops.Count)
				{
					e = elements[drops[index++]];

					// all items placed
					if (e.Count <= 0)
					{
						e = null;
						continue;
					}

					break;
				}
			}

			// stop distribution due to lack of items
			if (e == null)
				break;

			// Apply drop icon on table item
			_applyIcon(ti, (T)e.Item);
			ti.Drop = e.Item;

			if (ti == itemActive)
				activeDrop = ti.Drop;


			// items placed from drop
			e.Count -= SplitDrop ? 1 : e.Item.GetCount();

			// when items placed - can take another drop icon
			if (e.Count <= 0)
				e = null;
		}
	}

	void UpdateActives<T>(System.Action<TableItem, T> _applyIcon) where T : EntityProduction
	{
		if (activeDrop != null)
		{
			foreach (TableItem itemTable in icons)
			{
				if (itemTable.Drop == activeDrop)
					_applyIcon(itemTable, (T)activeDrop);
			}
		}
	}

	Coroutine AnimRoutine;
	/// <summary>
	/// Animation state: trans is the slot being animated, and scale and position are its rest
	/// values, restored when a cycle ends or the animation stops.
	/// </summary>
	int DropIndex = 0;

	Transform trans = null;
	Vector3 scale;
	Vector3 position;

	void AnimStop()
	{
		if (AnimRoutine != null)
		{
			StopCoroutine(AnimRoutine);
			AnimRoutine = null;

			if (trans != null)
			{
				trans.localPosition = position;
				trans.localScale = scale;
			}
		}
	}

	void AnimStart()
	{
		// Only one animation coroutine runs at a time, and none starts without drops.
		if (Animation == AnimationType.None || AnimRoutine != null)
			return;

		if (Data == null || !Data.GotDrop())
			return;

		// With trans null the first cycle skips its motion and waits the random delay before
		// GetDrop picks a slot.
		trans = null;
		DropIndex = 0;

		IEnumerator anim = null;

		switch (Animation)
		{
			case AnimationType.Pulsing:
				anim = AnimPulse();
				break;
			case AnimationType.Shaking:
				anim = AnimShake();
				break;
			case AnimationType.Jumping:
				anim = AnimJump();
				break;
		}

		if (anim != null)
			AnimRoutine = StartCoroutine(anim);
	}

	bool GetDrop()
	{
		if (Data == null || !Data.GotDrop())
		{
			trans = null;
			return false;
		}

		// Round-robin from the slot after the last one animated: with four slots and DropIndex 0
		// the order checked is 1, 2, 3, 0; the first slot holding a drop is chosen and its rest
		// transform saved.
		for (int i = 0; i < icons.Length; i++)
		{
			DropIndex = (DropIndex + 1) % icons.Length;

			if (icons[DropIndex].Drop != null)
			{
				trans = icons[DropIndex].transform;
				scale = trans.localScale;
				position = trans.localPosition;
				return true;
			}
		}

		trans = null;
		return false;
	}

	void ResetDrop()
	{
		if (trans != null)
		{
			trans.localPosition = position;
			trans.localScale = scale;
		}
	}

	IEnumerator AnimJump()
	{
		Vector3[] pos = new Vector3[7];
		pos[0] = Vector3.zero;
		pos[1] = Vector3.zero;
		pos[2] = Vector3.up * 0.1f;
		pos[3] = Vector3.up * 0.12f;
		pos[4] = Vector3.up * 0.09f;
		pos[5] = Vector3.zero;
		pos[6] = Vector3.zero;


		Vector3[] scl = new Vector3[10];
		scl[0] = Vector3.one;
		scl[1] = new Vector3(1.05f, 0.95f, 1f);
		scl[2] = new Vector3(0.95f, 1.05f, 1f);
		scl[3] = new Vector3(0.99f, 1.01f, 1f);
		scl[4] = Vector3.one;
		scl[5] = new Vector3(0.99f, 1.01f, 1f);
		scl[6] = new Vector3(0.95f, 1.05f, 1f);
		scl[7] = new Vector3(0.93f, 1.1f, 1f);
		scl[8] = new Vector3(1.08f, 0.92f, 1f);
		scl[9] = Vector3.one;

		while (Data.GotDrop())
		{
			float progress = 0;

			while (progress < 1)
			{
				if (trans == null)
					break;

				trans.localPosition = position + pos.Lerp(progress);
				trans.localScale = Vector3.Scale(scl.Lerp(progress), scale);

				// The 1.1 factor makes one jump take about 0.91 seconds; scale keyframes multiply
				// the rest scale per axis.
				progress += Time.deltaTime * 1.1f;
				yield return null;
			}

			ResetDrop();

			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3f));

			if (!GetDrop())
				break;
		}

		AnimStop();
	}

	IEnumerator AnimShake()
	{
		Vector3[] randomPositions = new Vector3[5];

		for (int i = randomPositions.Length - 1; i >= 0; i--)
			randomPositions[i] = Vector2.one.RandomXY(-0.01f, 0.01f);


		while (Data.GotDrop())
		{

			float progress = 0;

			while (progress < 1)
			{
				if (trans == null)
					break;

				// Sin(PI*progress) is zero at both ends, so each one-second shake starts and ends
				// at the rest position.
				trans.localPosition = position + randomPositions
					.Lerp(progress) * Mathf.Sin(Mathf.PI * progress);

				progress += Time.deltaTime;
				yield return null;
			}

			ResetDrop();

			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3f));

			if (!GetDrop())
				break;
		}

		AnimStop();
	}

	IEnumerator AnimPulse()
	{
		while (Data.GotDrop())
		{

			float progress = 0;

			while (progress < 1)
			{
				if (trans == null)
					break;

				// Scale peaks at 1.1 times the rest scale halfway through the one-second pulse.
				trans.localScale = scale * (1 + 0.1f * Mathf.Sin(Mathf.PI * progress));
				progress += Time.deltaTime;
				yield return null;
			}

			ResetDrop();

			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3f));

			if (!GetDrop())
				break;
		}

		AnimStop();
	}
}
