/*
 * Virtualizes a vertical list of equal-height rows. Every data object is kept in elements, and the
 * content height is count × elementHeight. Visuals exist only for rows whose indexes fall inside
 * the visible pixel bounds, widened by ViewSizeOffsets. Scroll events recompute the bounds and
 * call CheckVisibility. That method recycles rows that left the view onto a stack pool and shows
 * rows that entered, either immediately or one at a time through the Shower coroutine. top and
 * bottom remember the last shown range so unchanged ranges are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PooledScrollPanel : MonoBehaviour
{
    [TooltipAttribute("Паузы между показами элементов в секундах. Отрицательные значения - моментальный показ")]
	public float ShowTimeout = -1;
	public GameObject ElementPrefab;
	[SerializeField, HideInInspector]
	private bool IsAsset;
	public ScrollRect Scroller;
	/// <summary>
	/// These are offsets in rows: x is added to the first visible index and y to the last.
	/// </summary>
	public Vector2 ViewSizeOffsets = Vector2.zero;

	private float viewHeight { get { return viewTransform.rect.height; } }
	/// <summary>
	/// The scrollable distance: content height minus the view height.
	/// </summary>
	private float contentHeightKoef { get { return contentHeight - viewTransform.rect.height; } }

	private RectTransform contentRectTransform;
	private RectTransform viewTransform;
	private List<ItemLink> elements = new List<ItemLink>();
	private Stack<IPooledScrollPanelItem> prefabsPool = new Stack<IPooledScrollPanelItem>();
	private float elementHeight;
	private float contentHeight;
	/// <summary>
	/// A value of -1 means nothing has been shown, which forces the next CheckVisibility to
	/// rebuild.
	/// </summary>
	private int top = -1;
	private int bottom = -1;
	/// <summary>
	/// The visible range in content pixels measured from the top: x is the top edge and y the
	/// bottom edge.
	/// </summary>
	private Vector2 bounds;
	private WaitForSeconds timeoutRoutine;
	private float offset;
	/// <summary>
	/// Row indexes waiting for Shower, in show order.
	/// </summary>
	private List<int> showElements = new List<int>();
	private Coroutine showingCoroutine;

	public event System.Action<IPooledScrollPanelItem> OnItemShow, OnItemHide;

	private void Awake()
	{
		contentRectTransform = Scroller.content;
		viewTransform = (RectTransform)(Scroller.viewport != null ? Scroller.viewport.transform : Scroller.transform);
		var elementRectTransform = (RectTransform)ElementPrefab.transform;
		elementHeight = elementRectTransform.rect.height;
		offset = elementRectTransform.pivot.y;
		timeoutRoutine = ShowTimeout > 0f ? new WaitForSeconds(ShowTimeout) : null;
		bounds = new Vector3(0f, viewHeight);
		if (!IsAsset)
		{
			ElementPrefab.gameObject.SetActive(false);
			prefabsPool.Push(ElementPrefab.GetComponent<IPooledScrollPanelItem>());
		}
	}

	private void OnEnable()
	{
		Scroller.onValueChanged.AddListener(OnViewMove);
	}

	private void OnDisable()
	{
		// Clearing the handle lets a later CheckVisibility start a fresh Shower.
		showingCoroutine = null;
		Scroller.onValueChanged.RemoveListener(OnViewMove);
	}

	private void OnViewMove(Vector2 _newPos)
	{
		// Normalized y is 1 at the top. Example: content 1000 and view 200 give a range of 800,
		// and y 0.75 gives bounds (200, 400).
		float topBound = (1f - _newPos.y) * contentHeightKoef;
		bounds = (Vector2)new Vector3(topBound, topBound + viewHeight);
		CheckVisibility();
	}

	/// <summary>
	/// This skips the visibility refresh, so Set can add many rows and check once.
	/// </summary>
	private void AddNoCheck(object _data)
	{
		elements.Add(new ItemLink { Data = _data });
		contentHeight = elements.Count * elementHeight;
		contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
	}

	public void Add(object _data)
	{
		AddNoCheck(_data);
		CheckVisibility();
	}

	public void Remove(object _data)
	{
		// Searching from the end, this removes only the first reference-equal match.
		for (int i = elements.Count - 1; i >= 0; i--)
		{
			if (elements[i].Data == _data)
			{
				Push(i);
				for (int j = showElements.Count - 1; j >= 0; j--)
				{
					// Queued indexes after the removed row shift down one to stay on the same
					// data.
					if (showElements[j] > i)
					{
						showElements[j]--;
					}
				}
				elements.RemoveAt(i);
				contentHeight = elements.Count * elementHeight;
				contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
				for (int k = i; k < elements.Count; k++)
				{
					if (elements[k].Visual != null)
					{
						// Rows below the removed one move up one slot. Their y is (-k + pivot - 1)
						// × height, so with pivot 0.5 and height 40, row 2 sits at -100.
						elements[k].Visual.transform.localPosition = new Vector3(0f, (-k + offset - 1f) * elementHeight, 0f);
					}
				}

				// Resetting the range forces CheckVisibility to re-show every visible row.
				top = -1;
				bottom = -1;
				CheckVisibility();
				break;
			}
		}
	}

	public void Set(IList<object> _data, bool _resetScroll = true)
	{
		Clear();
		for (int i = 0; i < _data.Count; i++)
		{
			AddNoCheck(_data[i]);
		}
		if (_resetScroll)
		{
			ScrollTo(0);
		}
		else
		{
			CheckVisibility();
		}
	}

	public void ScrollTo(System.Func<object, bool> _match)
	{
		for (int i = 0; i < elements.Count; i++)
		{
			if (_match(elements[i].Data))
			{
				ScrollTo(i);
				break;
			}
		}
	}

	public void ScrollTo(int _index)
	{
		// Example: index 5 with 40-pixel rows moves the content to y 200.
		contentRectTransform.localPosition = contentRectTransform.localPosition.SetY(elementHeight * _index);
		OnViewMove(new Vector2(0f, 1f - (contentRectTransform.localPosition.y / contentHeight)));
		// Zeroing the velocity stops ScrollRect inertia from moving away from the target.
		Scroller.velocity = Vector2.zero;
		CheckVisibility();
	}

	/// <summary>
	/// Returns the first matching row's visual. When forced, it also scrolls to that row and shows
	/// it immediately, bypassing ShowTimeout. Unshown matches are skipped unless forced, and null
	/// comes back when nothing qualifies.
	/// </summary>
	public IPooledScrollPanelItem Find(System.Func<object, bool> _match, bool _forced = false)
	{
		for (int i = 0; i < elements.Count; i++)
		{
			ItemLink element = elements[i];
			if (_match(element.Data))
			{
				if (element.Visual != null)
				{
					if (_forced)
					{
						ScrollTo(i);
					}
					return element.Visual;
				}
				else if (_forced)
				{
					ScrollTo(i);
					Show(i);
					return element.Visual;
				}
			}
		}
		return null;
	}

	public void Clear()
	{
		// Queued shows are dropped before every visual goes back to the pool.
		showElements.Clear();
		for (int i = elements.Count - 1; i >= 0; i--)
		{
			Push(i);
		}
		elements.Clear();
		contentHeight = 0f;
		contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
		top = -1;
		bottom = -1;
	}

	private void CheckVisibility()
	{
		// Example: bounds (200, 400), 40-pixel rows and offsets (-1, 1) give rows 4 to 11, clamped
		// to valid indexes.
		int from = Mathf.Clamp(Mathf.FloorToInt((bounds.x / elementHeight) + ViewSizeOffsets.x), 0, elements.Count - 1);
		int to = Mathf.Clamp(Mathf.FloorToInt((bounds.y / elementHeight) + ViewSizeOffsets.y), 0, elements.Count - 1);
		if (from == top && to == bottom)
		{
			return;
		}

		// Rows that scrolled off the top are recycled. Push ignores -1 and indexes without
		// visuals.
		for (int i = top; i < from; i++)
		{
			Push(i);
		}

		// Rows that scrolled off the bottom are recycled.
		for (int i = bottom; i > to; i--)
		{
			Push(i);
		}

		if (elements.Count > 0)
		{
			for (int i = from; i <= to; i++)
			{
				var element = elements[i];
				if (element.Visual == null)
				{
					if (ShowTimeout >= 0f)
					{
						// An index is queued only once, and only one Shower runs at a time.
						if (showElements.Contains(i))
						{
							continue;
						}
						showElements.Add(i);
						if (showingCoroutine != null)
						{
							continue;
						}
						showingCoroutine = StartCoroutine(Shower());
					}
					else
					{
						Show(i);
					}
				}
			}
		}
		top = from;
		bottom = to;
	}

	private IEnumerator Shower()
	{
		// Shows queued rows in order, waiting timeoutRoutine between them.
		while (showElements.Count > 0)
		{
			Show(showElements[0]);
			showElements.RemoveAt(0);
			yield return timeoutRoutine;
		}
		showingCoroutine = null;
	}

	private IPooledScrollPanelItem Show(int _index)
	{
		var element = elements[_index];
		if (element.Visual != null)
		{
			return element.Visual;
		}
		var shownPrefab = Pop();
		element.Visual = shownPrefab;
		shownPrefab.Data = element.Data;
		shownPrefab.transform.localPosition = new Vector3(0f, (-_index + offset - 1f) * elementHeight, 0f);
		shownPrefab.OnShow();
		if (OnItemShow != null)
		{
			OnItemShow(shownPrefab);
		}
		element.Data = shownPrefab.Data;
		return shownPrefab;
	}

	private IPooledScrollPanelItem Pop()
	{
		IPooledScrollPanelItem result;
		if (prefabsPool.Count == 0)
		{
			// New instances are placed under the content without keeping world position.
			GameObject go = GameObject.Instantiate(ElementPrefab.gameObject);
			go.transform.SetParent(contentRectTransform, false);
			result = go.GetComponent<IPooledScrollPanelItem>();
		}
		else
		{
			result = prefabsPool.Pop();
		}
		result.gameObject.SetActive(true);
		return result;
	}

	private void Push(int _index)
	{
		// The unsigned cast rejects negative indexes in the same compare; -1 becomes 4294967295.
		if ((uint)_index >= elements.Count)
		{
			return;
		}
		// The row is unqueued even if it has no visual yet.
		showElements.Remove(_index);
		var element = elements[_index];
		var prefab = element.Visual;
		if (prefab == null)
		{
			return;
		}
		prefabsPool.Push(prefab);
		prefab.OnHide();
		if (OnItemHide != null)
		{
			OnItemHide(prefab);
		}
		// Data is cleared after the hide handlers run, so they still see it.
		prefab.Data = null;
		prefab.gameObject.SetActive(false);
		element.Visual = null;
	}

	private class ItemLink
	{
		public object Data;
		public IPooledScrollPanelItem Visual;
	}
}
