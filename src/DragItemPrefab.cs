using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mimenia.SDK.Entities;

/// <summary>
/// Item icon that can be dragged out of its window, e.g. a recipe onto a building. The icon image
/// follows the pointer under DragParent and goes back when the drag ends; the start and the end
/// of a drag are reported through UIEventManager with the item id.
/// </summary>
public class DragItemPrefab : ClickableItemPrefab, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField]
	protected Text needLevelText;

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private Transform dragParent;

	/// <summary>
	/// True while the icon is being dragged.
	/// </summary>
	[System.NonSerialized]
	public bool isDragged;

	/// <summary>
	/// Only an active item can be dragged.
	/// </summary>
	[System.NonSerialized]
	public bool Active = true;

	protected EntityCategory category;

	protected RectTransform myCanvasTransform;
	protected Camera worldCamera;
	protected Vector2 pos;

	/// <summary>
	/// Where the icon image lives when it is not dragged.
	/// </summary>
	private Transform imageHome;

	/// <summary>
	/// The dragged icon is drawn under this: the set drag parent, or else the window holding the
	/// item.
	/// </summary>
	protected Transform DragParent
	{
		get
		{
			if (dragParent == null)
			{
				var window = GetComponentInParent<Mimenia.SDK.GUI.WindowBase>();
				dragParent = window != null ? window.transform : transform.root;
			}
			return dragParent;
		}
	}

	protected virtual void OnEnable()
	{
		if (imageHome == null)
			imageHome = image.transform.parent;
		isDragged = false;
		ReturnImage();
	}

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (!Active)
			return;
		isDragged = true;
		FindCanvas();
		image.transform.SetParent(DragParent, true);
		image.transform.SetAsLastSibling();
		if (UIEventManager.onReciepeDragStart != null)
			UIEventManager.onReciepeDragStart(myId);
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
		if (!Active)
			return;
		FindCanvas();
		image.transform.SetAsLastSibling();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvasTransform, Input.mousePosition, worldCamera, out pos);
		image.transform.position = myCanvasTransform.TransformPoint(pos);
	}

	/// <summary>
	/// Also ends a drag cut short by the window closing, then with no event data.
	/// </summary>
	public virtual void OnEndDrag(PointerEventData eventData)
	{
		isDragged = false;
		ReturnImage();
		MinIcon();
		if (Active && UIEventManager.onReciepeDragEnd != null)
			UIEventManager.onReciepeDragEnd(myId);
	}

	/// <summary>
	/// Shows or hides the item's background.
	/// </summary>
	public void ActiveBG(bool _show)
	{
		if (background != null)
			background.SetActive(_show);
	}

	/// <summary>
	/// Shows the icon in its colours, or greyed out when false.
	/// </summary>
	public void Discolor(bool _colored)
	{
		image.material = _colored ? null : Materials.Get(MaterialType.Grayscale);
	}

	private void FindCanvas()
	{
		if (myCanvasTransform != null)
			return;
		var canvas = UIMainInterface.MainInterface.myCanvas;
		myCanvasTransform = canvas.transform as RectTransform;
		worldCamera = canvas.worldCamera;
	}

	private void ReturnImage()
	{
		if (imageHome == null || image.transform.parent == imageHome)
			return;
		image.transform.SetParent(imageHome, false);
		image.transform.localPosition = Vector3.zero;
	}
}
