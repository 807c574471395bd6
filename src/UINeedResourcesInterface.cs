/*
 * Popup listing missing resources with a gem price; the player can pay or close. Set stores accept
 * and decline callbacks and fills a pooled grid. The buy button marks acceptance and calls the
 * accept handler. On hide, the decline handler runs only if buy was not pressed, and then both
 * handlers are dropped.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UINeedResourcesInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button buyResourcesButton;

	[SerializeField]
	private Text priceText;

	[SerializeField]
	private GroupLayoutPool items;

	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private UILocale descriptionLabel;

	private bool isAccepted;

	private Payment.EventHandler onPayAccepted;

	private Payment.EventHandler onPayDeclined;

	protected override void Awake()
	{
		closeButton.onClick.AddListener(() =>
		{
			Close();
		});
		buyResourcesButton.onClick.AddListener(() =>
		{
			isAccepted = true;
			if (onPayAccepted != null)
			{
				onPayAccepted();
			}
		});
	}

	public static void Show(EntityType type, EntityBase entity)
	{
		GUIManager.Instanse.GetWindow<UINeedResourcesInterface>().Open();
	}

	public override void OnHide()
	{
		base.OnHide();
		// The buy handler does not close the window, so acceptance is kept until hiding, where it
		// decides whether a decline is reported.
		if (!isAccepted && onPayDeclined != null)
		{
			onPayDeclined();
		}
		onPayAccepted = null;
		onPayDeclined = null;
	}

	public void Set(System.Collections.Generic.List<Item> _items, int _gems, Payment.EventHandler _onPayAccepted, Payment.EventHandler _onPayDeclined)
	{
		// Flag and callbacks are reset before the null check, so a close on a null list happens
		// with the new decline handler already set.
		isAccepted = false;
		onPayDeclined = _onPayDeclined;
		onPayAccepted = _onPayAccepted;
		if (_items == null)
		{
			Close();
			return;
		}
		items.Clear();
		var id = 0;
		foreach (var item in _items)
		{
			var element = items.getElement(id++, true, true);
			element.GetComponent<ClickableItemPrefab>().Init(item.id, item.Count.ToString());
		}
		SetCellSize(_items.Count);
	    priceText.text = _gems.ToString();
	}

	/// <summary>
	/// Up to 4 items keep the grid's own cell size. Above that, the width becomes 440 / count and
	/// the height 20 more, so 8 items give 55 by 75.
	/// </summary>
	private void SetCellSize(int count) {
		if (count > 4) {
			float size = 440f / count;
			float spacing = size + 20;
			grid.cellSize = new Vector2(size, spacing); 
		}
	}
}
