/*
 * Panel for choosing how many of an item to load into a target Item. Init takes the target, the
 * callbacks and optional limiter, price and already-loaded functions, using defaults for any left
 * null, then SelectItem computes the allowed maximum from stock. Up and Down step the count, and
 * SetProgress redraws the bar, count text and price. AcceptItem writes the choice into the target
 * and fires the selection callback, and closing the storage window resets all state through
 * OnStorageClosed.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILoadGoods : MonoBehaviour
{
    [SerializeField]
    private Button sendOrder;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Image itemImage;

    [SerializeField]
    private Text itemLoadProgressText;

    [SerializeField]
    private Text itemNameText;

    [SerializeField]
    private Text priceText;

    [SerializeField]
    private Button upButton;

    [SerializeField]
    private Button downButton;

    [SerializeField]
    private MainSlider progressBar;

    private Item itemTarget;

    private ItemData itemSelected;

    private int currentCount;

    private int currentMax;

    private Action onSelected;

    private Action onCanceled;

    /// <summary>
    /// Returns the most that may be loaded of an item; the default allows 999.
    /// </summary>
    private Func<ItemData, int> itemLimiter;

    private Func<Item, Item> priceCalculator;

    /// <summary>
    /// Returns how many of an item are already loaded outside the target; the target is passed so
    /// it can be left out of that count.
    /// </summary>
    private Func<ItemData, Item, int> loadedCount;

    public static UILoadGoods Instance;


    private void AcceptItem()
    {
        // The caller's Item object is changed in place, so the caller sees the choice through its
        // own reference.
        this.itemTarget.Data = this.itemSelected;
        // SelectItem sets the count to at least 1 but does not cap it at the maximum, so a target
        // holding 9 with a maximum of 7 keeps 9 until this clamp.
        this.itemTarget.Count = Mathf.Clamp(this.currentCount, 0, this.currentMax);
        this.onSelected.Execute();
        // The callbacks are dropped before closing, so this selection's cancel callback is no
        // longer held while the close goes on.
        this.onSelected = null;
        this.onCanceled = null;
        this.Close();
    }

    private void Up()
    {
        if (this.currentCount < this.currentMax)
        {
            this.currentCount++;
            this.SetProgress();
        }
    }

    private void Down()
    {
        if (this.currentCount > 0)
        {
            this.currentCount--;
            this.SetProgress();
        }
    }

    private int DefaultItemLimiter(ItemData _item)
    {
        return 999;
    }

    private Item DefaultPriceCalculator(Item _item)
    {
        if (_item == null || _item.Data == null)
        {
            return new Item(null, 0);
        }
        // The default price is basic currency at basicPrice times count; for example, a price of 4
        // for 5 items gives 20.
        return new Item(ItemDatabase.instance.basicCurrency, _item.Data.basicPrice * _item.Count);
    }

    private int LoadedCountDefault(ItemData _item, Item _itemIgnored)
    {
        return 0;
    }

    public void Init(Item _item, Action _onSelected, Action _onCanceled = null, Func<ItemData, int> _itemLimiter = null, Func<Item, Item> _priceCalculator = null, Func<ItemData, Item, int> _loadedCount = null)
    {
        this.itemTarget = _item;
        this.onSelected = _onSelected;
        this.onCanceled = _onCanceled;
        this.itemLimiter = (_itemLimiter ?? new Func<ItemData, int>(this.DefaultItemLimiter));
        this.priceCalculator = (_priceCalculator ?? new Func<Item, Item>(this.DefaultPriceCalculator));
        this.loadedCount = (_loadedCount ?? new Func<ItemData, Item, int>(this.LoadedCountDefault));
        // The count starts at the target's current count, so reopening a loaded slot keeps its
        // amount.
        this.currentCount = _item.Count;
        this.SelectItem(_item.Data);
    }

    private void SetProgress()
    {
        if (this.itemSelected != null)
        {
            if (this.progressBar != null)
            {
                // A zero maximum shows an empty bar instead of dividing by zero.
                this.progressBar.SetAnimated((this.currentMax <= 0) ? 0f : (float)this.currentCount / this.currentMax, 1f, new Easing.EaseFunction(Easing.easeOutBounce));
            }
            this.itemLoadProgressText.text = this.currentCount + "/" + this.currentMax;
            this.priceText.text = ((this.currentCount <= 0) ? "0" : this.priceCalculator(new Item(this.itemSelected, this.currentCount)).Count.ToString());
        }
        else
        {
            if (this.progressBar != null)
            {
                this.progressBar.value = 0f;
            }
            this.itemLoadProgressText.text = "0/0";
            this.priceText.text = "0";
        }
    }

    public void SelectItem(ItemData _item)
    {
        // After OnStorageClosed the target is null, so selections are ignored until Init runs
        // again.
        if (this.itemTarget == null)
        {
            return;
        }
        bool changed = this.itemSelected != _item;
        this.itemSelected = _item;
        if (this.itemSelected == null)
        {
            this.itemImage.enabled = false;
            this.itemNameText.text = string.Empty;
            this.currentCount = 0;
            this.currentMax = 0;
            this.SetProgress();
        }
        else
        {
            int inStock = Player.Current.Items.ItemCount(this.itemSelected.id);
            int loadedElsewhere = this.loadedCount(this.itemSelected, this.itemTarget);
            if (changed)
            {
                this.itemNameText.text = this.itemSelected.name.CapitalLocalize();
                this.itemImage.enabled = true;
                this.itemImage.sprite = this.itemSelected.icon;
                // The maximum is the smaller of the limiter's value and stock minus what is loaded
                // elsewhere: a limit of 999, stock of 10 and 3 loaded elsewhere gives 7.
                this.currentMax = Math.Min(this.itemLimiter(this.itemSelected), inStock - loadedElsewhere);
                // A newly chosen item starts at 1 or more when any can be loaded, and at 0 when
                // none can.
                this.currentCount = ((this.currentMax <= 0) ? 0 : Mathf.Max(1, this.currentCount));
            }
            this.SetProgress();
        }
    }

    private void Awake()
    {
        UILoadGoods.Instance = this;
        this.sendOrder.onClick.AddListener(new UnityAction(this.AcceptItem));
        this.upButton.onClick.AddListener(new UnityAction(this.Up));
        this.downButton.onClick.AddListener(new UnityAction(this.Down));
        UIStorageInterface window = GUIManager.Instance.GetWindow<UIStorageInterface>();
        // Listeners are added once here rather than on each show, and the storage window's close
        // event ends each session.
        window.OnThisClosed += new System.Action(this.OnStorageClosed);
    }

    private void OnStorageClosed()
    {
        this.itemSelected = null;
        this.itemTarget = null;
        this.onCanceled.Execute();
        this.onSelected = null;
        this.onCanceled = null;
        this.itemLimiter = null;
        this.priceCalculator = null;
        this.loadedCount = null;
    }

    private void Close()
    {
        // Closing works by firing the close button's click listeners, so it does whatever that
        // button is wired to do.
        this.closeButton.onClick.Invoke();
    }

    
}
