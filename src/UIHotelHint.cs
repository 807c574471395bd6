/*
 * A popup for one UIHotelGift. It lists the reward's task items and the joy required. When
 * Zoo.GetCost succeeds it shows the cost, with an icon and count when a cost item exists, and a
 * button that takes the reward as paid. Otherwise it shows the taken text and hides the button. On
 * show it moves to the mouse position and closes on camera clicks. The public Gift field lets the
 * gift that opened it toggle it.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHotelHint : WindowBase
{
	[SerializeField]
	private Button okButton;
	[SerializeField]
	private Text heartCount;
	[SerializeField]
	private GameObject ItemObject;
	[SerializeField]
	private Text priceCount;
	[SerializeField]
	private Image priceIcon;
	[SerializeField]
	private Text priceText;
	[SerializeField]
	private GUIList itemList;
	/// <summary>
	/// Кнопка которая открыла данное меню. Для исключений повторного вызова.
	/// </summary>
	public UIHotelGift Gift = null;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private bool IsFree = false;

	public void Init(UIHotelGift _gift)
	{
		Gift = _gift;
		var quest = _gift.Reward;

		itemList.Clear();
		for(int i = 0; i < quest.tasks.Count; i++)
		{
			var componentGUI = (ItemPrefab)itemList.getElement(i, true);
			var task = quest.tasks[i];
			// Counts above 1 get a label such as "x 3"; single items get an empty label.
			componentGUI.Init(task.itemID, (task.itemCount > 1) ? "x " + task.itemCount : string.Empty);
		}
		heartCount.text = Gift.JoyRequired.ToString();

		okButton.onClick.RemoveAllListeners();
		Item cost;

		if(Player.Current.Zoo.GetCost(quest, out cost))
		{
			priceText.text = Language.Get("paypopup_button");
			// GetCost may succeed with a null cost; the button then shows without an item price.
			ItemObject.SetActive( cost != null );
			if (cost != null)
			{
				priceIcon.sprite = cost.Data.icon;
				priceCount.text = cost.Count.ToString();
			}
			okButton.gameObject.SetActive(true);

			okButton.onClick.AddListener(OnClick);
		}
		else
		{
			priceText.text = Language.Get("hotel_hint_taken");
			ItemObject.SetActive(false);
			okButton.gameObject.SetActive(false);
		}	
	}

	private void OnClick()
	{
		// The hint closes only when TakeReward reports success.
		if(Player.Current.Zoo.TakeReward(Gift.Reward, ProcessMethod.Payed, false, DisplayType.Normal))
		{
			Close();
		}
	}

	#region basicUI
	public override void OnShow()
	{
		base.OnShow();

		GameCamera.OnClick += Close;
		GameCamera.OnClickUI += Close;

		Vector2 pointser;
		// Converts the mouse's screen position into the parent's local space through the HUD
		// camera, so the popup opens where the player clicked.
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform.parent, (Vector2)UnityEngine.Input.mousePosition, HUD.camera, out pointser);

		transform.localPosition = (Vector3)pointser;
	}

	public override void OnHide()
	{
		base.OnHide();

		GameCamera.OnClick -= Close;
		GameCamera.OnClickUI -= Close;
	}

	private void Close(List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
	{
		// Also stays open when the press landed on this popup or one of its children.
		if (_pointerEventData.eligibleForClick == true && // Прокрутка не считается выходом
			    (_pointerEventData.pointerPress == null || !_pointerEventData.pointerPress.transform.IsChildOf(transform)))
		{ 
			Close();
		}
	}

	/// <summary>
	/// Overload for GameCamera.OnClick; the transform is ignored.
	/// </summary>
	private void Close(Transform _transform)
	{
		Close();
	}

	#endregion
}
