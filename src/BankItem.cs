/*
 * Shop row for one purchasable bundle. Init fills the icons, price and amount text, and can spawn
 * a badge under badgePlace. A click passes the bundle's tag to IAPWrapper.Purchase, and destroying
 * the row also destroys its spawned badge.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using UnityEngine;
using UnityEngine.UI;

public class BankItem : GUIItem
{
    //      Fields            ///
    [SerializeField]
    private Image typeImage;

    [SerializeField]
    private Image itemImage;

    [SerializeField]
    private GameObject badgePlace;

    [SerializeField]
    private Text countText;

    [SerializeField]
    private Text priceText;

    private GameObject badge;
    private int id;
    private VirtualGood good;

    //      Methods           ///

    public void Init(int id, VirtualGood _good, Sprite typeSprite, Sprite itemSprite, GameObject badgePrefab,
        string price, int amount)
    {
        good = _good;
        typeImage.sprite = typeSprite;
        itemImage.sprite = itemSprite;
        // Each Init places the item icon 25 units above its parent's origin.
        itemImage.transform.localPosition = new Vector3(0, 25, 0);
        if (badgePrefab != null)
        {
            // The badge is parented under badgePlace so it moves with the row, and it is kept so
            // OnDestroy can remove it.
            badge = Instantiate(badgePrefab, badgePlace.transform);
            badge.transform.localPosition = Vector3.zero;
        }

        priceText.text = price;
        countText.text = amount.ToString();
    }

    public void OnClick()
    {
        // Relies on Init having run, because good is only assigned there.
        IAPWrapper.Purchase(good.tag);
    }

    void OnDestroy()
    {
        Destroy(badge);
    }
}
