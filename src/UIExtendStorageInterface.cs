/*
 * A window that offers to enlarge a storage. It shows the current fill, the next size and the
 * items the upgrade costs. The static Show overloads choose the storage, either directly or
 * through GetStorageTight for items about to be added. They also find the storage's entity view
 * for payment effects, then open the window, whose OnShow fills in the title and price list. On
 * confirmation the upgrade is tried; if it fails, a shortage purchase is offered that retries on
 * success. A successful upgrade reopens UIStorageInterface with a capacity animation.
 */
using static Mimenia.SDK.Items.PlayerItems;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class UIExtendStorageInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button extendButton;

    [SerializeField]
    private Image extendButtonTick;

    [SerializeField]
    private StorageProgressBar progressBar;

    [SerializeField]
    private Text text;

    [SerializeField]
    private GUIList items;

    [Header("Title")]
    [SerializeField]
    private Image storeIcon;
    [SerializeField]
    private Text storeName;

    private Storage TargetStorage;
    private GameObject TargetStorageObject;

    const string locale_key = "storage_upgrade";

    protected override void Awake()
    {
        closeButton.onClick.AddListener(Close);
        extendButton.onClick.AddListener(ExtendStorageButton);
        base.Awake();
    }

    private void ExtendStorageButton()
    {
        // This must run before Close, because OnHide sets TargetStorage to null.
        ExtendStorage(TargetStorage);
        Close();
    }

    private void ExtendStorage(Storage _storage)
    {
        // The size is captured before TryUpgrade so the storage window can animate from the old
        // capacity to the new one.
        int oldSize = _storage.Size;
		if (!_storage.TryUpgrade())
		{
			// The success callback calls this method again with the captured _storage, and a
			// second failure offers the purchase again. ShowBank is the alternative route into the
			// gem bank.
			Payment.PurchaseShortage(
				TargetStorage.UpgradePrice(),
                Mimenia.SDK.Plugins.StatisticTag.BUY_SLOTS,
				() =>
				{
					ExtendStorage(_storage);
				},
				ShowBank, TargetStorageObject
			);
			return;
		}
        UIStorageInterface.Show(_storage).ShowUpdateAnimation(oldSize, _storage.Size);
    }

    void ShowBank()
    {
        UIBank.ShowGem();
    }
	
	public static void Show(Storage _storage)
	{
		UIExtendStorageInterface window = GUIManager.Instance.GetWindow<UIExtendStorageInterface>();
		window.TargetStorage = _storage;
        // This is reset so that a previous storage's view object is not kept when no entity is
        // found.
        window.TargetStorageObject = null;

        
        if (_storage != null) { 
            // The owning entity is found by the storage's name tag, and its view object is passed
            // to the payment calls.
            EntityBase entity = _storage.Owner.Player.Entities.GetEntity(_storage.StorageName.Tag);
            if (entity != null)
            {
                window.TargetStorageObject = entity.ViewGameObject;
            }
        }
		window.Open();
	}

	public static void Show(Item _itemAdding)
	{
		Show(Player.Current.Items.GetStorageTight(_itemAdding.id, (int)_itemAdding.Count));
	}

	public static void Show(IList<Item> _itemsAdding)
	{
		Show(Player.Current.Items.GetStorageTight(_itemsAdding));
	}

    private void LoadItems(bool open = false)
    {
        // The window opens when asked, or when no storage is set; in that second case it then
        // closes at once.
        if (open || TargetStorage == null)
        {
            this.Open();
        }
        if (TargetStorage == null)
        {
            Close();
            return;
        }
        items.Clear(0);
        progressBar.calcProgress(TargetStorage.CurrentAmount, TargetStorage.Size);
        text.text = Language.Get(locale_key, TargetStorage.NextSize.ToString());
        int i = 0;
        // The storage is copied into a local so each buy callback reopens this same storage after
        // OnHide has cleared TargetStorage.
        var stg = TargetStorage;
        // A null price list is treated as empty, so no price cells are filled.
        foreach (Item item in TargetStorage.UpgradePrice() ?? new List<Item>())
        {
            ((BuyItemPrefab) items.getElement(i, true)).Init(item,
                //move to storage n the same state as it was
                () => Show(stg),
                TargetStorageObject,
                Mimenia.SDK.Plugins.StatisticTag.SLOTBUY);
            i++;
        }
    }

    public override void OnShow()
    {
        if (TargetStorage != null)
        {
            storeName.text = Extensions.CapitalLocalize(TargetStorage.StorageName.Tag);
            storeIcon.sprite = TargetStorage.StorageIcon;
        }
        LoadItems();
    }

    public override void OnHide()
    {
        base.OnHide();
        TargetStorage = null;
    }
}
