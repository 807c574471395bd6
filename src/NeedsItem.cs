/*
 * Shows one required-item row with an icon and a have/need count. When the player holds too few,
 * it also shows a hard-currency price and an add button that buys the shortage. The item-based
 * Init must run before rubyClick can do anything, because it alone stores the item and the
 * purchase callback.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class NeedsItem : MonoBehaviour {
	[SerializeField]
	private Image okIcon;
	[SerializeField]
	private Text count;
	[SerializeField]
	private Text price;
	[SerializeField]
	private Image itemImage;
	[SerializeField]
	public Button add;

	private Item item;
	public delegate void EventHandler ();
	public EventHandler OnPurchase;

    private GameObject myObject;
    private StatisticTag myTag;
    void OnHide ()
	{
		item = null;
		OnPurchase = null;
	}

	/// <summary>
	/// Icon-and-count variant: it clears item and OnPurchase, so a later rubyClick does nothing.
	/// The return value is false on every call.
	/// </summary>
	public bool Init (Sprite sprite, int pCount, GameObject pObject, StatisticTag pTag)
	{
		item = null;
		OnPurchase = null;
		count.text = pCount.ToString ();
		itemImage.sprite = sprite;

	    myObject = pObject;
	    myTag = pTag;

        return false;
	}
	public void Init (Item _item, EventHandler _onPurchase, GameObject pObject, StatisticTag pTag)
	{
		item = _item;
		OnPurchase = null;

        myObject = pObject;
        myTag = pTag;

        var inventoryCount = Player.Current.Items.ItemCount(item.id);
        var priceHard = Payment.GetShortageHardPrice(item);
        // good is true when the inventory covers the requirement. For example, 3 held of 5 needed
        // gives false, a red "3/5", the price text and a visible add button.
        var good = inventoryCount >= item.Count;

		if (good) {
			count.color = new Color(129F/255F, 189F/255, 0/255, 255/255);
		} else {
		    price.text = priceHard.ToString();
			count.color = new Color(217F/255F, 0F/255, 0F/255, 255/255);
			// Only a shortage keeps the purchase callback; a satisfied row leaves OnPurchase null.
			OnPurchase = _onPurchase;
		}

		count.text = inventoryCount + "/" + item.Count;
		itemImage.sprite = item.Data.icon;

		okIcon.enabled = good;
		// The button's parent container is toggled, so the whole buy group hides when enough is
		// held.
		add.transform.parent.gameObject.SetActive (!good);
	}
    public void rubyClick()
    {
        // The lambda handed to FastPurchaseShortage forwards to OnPurchase only when one was
        // stored.
        if (item != null)
            Payment.FastPurchaseShortage(item,myTag,()=>
            {
                if (OnPurchase != null)
                    OnPurchase();
            },myObject);
    }
}
