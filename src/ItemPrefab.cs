/*
 * A UI cell that shows an item's icon and, in the (id, need) form, "owned/needed" coloured white
 * when the player owns enough and badColor otherwise. For example, owning 3 of 5 shows "3/5" in
 * badColor. Clicking opens the item hint window for the stored myId.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class ItemPrefab :GUIItem,IPointerClickHandler 
{
	[SerializeField]
	protected Text  countText;
	[SerializeField]
	protected Image image;
	[SerializeField]
	protected HintType HintType;

	protected int myId = -1;
	public void    Init(Item component)
	{
		Init(component.id,(int)component.Count);
	}
	public virtual void    Init(int id,int need)
	{
		myId = id;
		image.sprite = ItemDatabase.instance[id].icon;
		int count = Player.Current.Items.ItemCount(id);
		if(count >= need)
		{
			countText.color = Color.white;
		}
		else
		{
			countText.color = badColor;
		}
		countText.text = count +"/" +need;
	}
	public virtual void    Init(int id,string count)
	{
		image.sprite = ItemDatabase.instance[id].icon;
		countText.text = count;
	}
	public void    Init(int id)
	{
		image.sprite = ItemDatabase.instance[id].icon;
		myId = id;
	}
	public virtual void OnPointerClick(PointerEventData eventData)
	{
		var data = ItemDatabase.instance[myId];
		// Clicks do nothing for an unset id, a missing item, currency, or category 0.
		if (myId < 0 || data == null || data.category == ItemCategory.Currency || data.category == 0)
			return;
		GUIManager.Instance.GetWindow<UIItemHint>().
			Init(new Item(myId,0),HintType == HintType.OnlyInfo?ItemDescription.Type.info : ItemDescription.Type.info_use);

		
	}
}
