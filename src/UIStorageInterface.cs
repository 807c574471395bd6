/*
 * The storage browsing window. It shows one of the player's storages with a fill bar, category
 * tabs and a filtered item grid, and lets the player step between storages or move to the extend
 * window. Show or GetItem sets the static TargetStorage before opening. OnShow then reads it,
 * picks the first category that matches the storage's category mask, builds the tabs and loads
 * items through a coroutine. OnHide records each storage's fill in lastFill and clears
 * TargetStorage, so the next visit animates the bar from the last amount seen to the current one.
 * In Selecting mode the embedded UILoadGoods receives the item the player picks.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Extensions = Mimenia.SDK.Extensions;

public class UIStorageInterface : WindowBase
{
    #region Fields

    [SerializeField]
    private Button extendButton;

    [Header("Tabs")]
    [SerializeField]
    private Sprite[] tabImagesStart = new Sprite[0];
    [SerializeField]
    private Sprite[] tabImagesEnd = new Sprite[0];

    [Header("Lists")]
    [SerializeField]
    private GUIList items;
    [SerializeField]
    private GroupLayoutPool tabs;
    [SerializeField]
    private StorageProgressBar progressBar;

    [Header("Store switch")]
    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Button rightButton;
    [SerializeField]
    private Text storeName;
    [SerializeField]
    private Image storeIcon;
    [SerializeField]
    private Sprite tabImageMid;

    [Header("Mode")]
	[SerializeField]
	private EntityModeSwitcher storeModeSwitch;
    [SerializeField]
    private UILoadGoods loadGoodsWindow;

    private StorageMode mode;
    /// <summary>
    /// The setter also passes the mode to the switcher as a byte, which is why StorageMode is
    /// byte-based.
    /// </summary>
    public StorageMode Mode
    {
        get { return mode; }
        private set
        {
            mode = value;
            storeModeSwitch.Mode = (byte)value;
        }
    }

    [SerializeField]
    private StorageCategories[] Categories;
    /// <summary>
    /// The fill recorded for each storage at its last hide, used as the starting point of the next
    /// fill animation.
    /// </summary>
    private Dictionary<Mimenia.SDK.Items.PlayerItems.Storage, int> lastFill = new Dictionary<Mimenia.SDK.Items.PlayerItems.Storage, int>();

    [CanBeNull]
    public static Mimenia.SDK.Items.PlayerItems.Storage TargetStorage;
    private StorageCategories currentCategory;

    /// <summary>
    /// These handles are passed by ref to the StartCoroutine extension, so a new run is stored in
    /// place of the previous one.
    /// </summary>
    Coroutine loadItemRoutine;
    Coroutine animRoutine;

    #endregion

    #region Treatment

    protected override void Awake()
    {
        extendButton.onClick.AddListener(ExtendStorage);

        //clear enums
        int storageItemFilter = ~(1 << Enum.GetValues(typeof(ItemCategory)).Length);
        int storageEntityFilter = ~(1 << Enum.GetValues(typeof(EntityCategory)).Length);
        // ~(~0 << n) keeps only the lowest n bits. With 4 tags this is 15, so the default all-ones
        // include mask becomes 15.
        int storageTagFilter = ~(~0 << ItemDatabase.instance.Tags.Length);
        foreach (var cat in Categories)
        {
            foreach (var filter in cat.Filters)
            {
                filter.ItemFilter &= storageItemFilter;
                filter.EntityFilter &= storageEntityFilter;
                filter.ItemTagInclude &= storageTagFilter;
                filter.ItemTagExclude &= storageTagFilter;
            }
        }

        base.Awake();
    }

    private void ExtendStorage()
    {
        Mimenia.SDK.Items.PlayerItems.Storage store = TargetStorage;
        // The storage is captured before Close, because OnHide sets TargetStorage to null.
        Close();
        UIExtendStorageInterface.Show(store);
    }
	/// <summary>
	/// Switchs the storage.
	/// </summary>
	/// <param name="pStorNo">Storage number</param>
	private void SwitchStorage(int pStorNo)
	{
		// An index out of range, such as -1 from the left arrow on the first storage, is ignored.
		if (pStorNo < 0 || pStorNo >= Player.Current.Items.Storages.Length)
			return;

		TargetStorage = Player.Current.Items.Storages[pStorNo];

        int last;
        // A storage seen for the first time uses its current amount as the start, so no fill
        // animation plays.
        if (!lastFill.TryGetValue(TargetStorage, out last))
        {
            last = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = last;
        }
        int oldSize = TargetStorage.Size;

		storeName.text = TargetStorage.StorageName.Text;
		storeIcon.sprite = TargetStorage.StorageIcon;
		// Passing no category picks the first category that matches the new storage and rebuilds
		// the tabs and items.
		ChangeCategory();

        last = last * TargetStorage.Size / oldSize;
        progressBar.calcProgress(last, TargetStorage.Size);
        ShowFillAnimation(last, TargetStorage.CurrentAmount);

        RefreshStorageSwitchButtons();
    }

	/// <summary>
	/// Called from TabItem.OnTabClick with tab number as a first memeber
	/// </summary>
	/// <param name="pCatNo"></param>
	private void OnTabClick(int pCatNo)
	{
		// pCatNo indexes Categories directly, since FillTabs hands each tab its category index
		// tabN rather than its widget position.
		currentCategory = Categories[pCatNo];

		FillTabs(pCatNo);
		FillItems();
	}

	public void ChangeCategory(StorageCategories _cat = null)
	{
		if (_cat == null)
		{
            foreach (var c in Categories)
            {
                foreach (var f in c.Filters) {
                    // A category matches when any of its filters shares a bit with the storage's
                    // category mask. If none matches, _cat stays null, no tab is highlighted and
                    // FillItems shows nothing.
                    if ((TargetStorage.CategoryMask & f.ItemFilter) > 0)
                    {
                        _cat = c;
                        break;
                    }
                }
                if (_cat != null)
                    break;
            }
		}
        currentCategory = _cat;

        // IndexOf returns -1 for a null category, so no tab is marked as selected.
        FillTabs(Array.IndexOf(Categories, currentCategory));
        FillItems();
	}

	private void FillTabs(int pTabNo)
	{
		int tabN = 0;
        int tabsWidgetN = 0;
        tabs.gameObject.SetActive(true);
        foreach (var c in Categories) {
            bool catMatches = false;
            foreach (var f in c.Filters)
            {
                if ((TargetStorage.CategoryMask & f.ItemFilter) > 0)
                {
                    catMatches = true;
                    break;
                }
            }
            
            if (catMatches) {
                // Widgets are numbered only over matching categories (tabsWidgetN), while tabN
                // counts every category.
                TabItem ti = tabs.getElement(tabsWidgetN, true, false).GetComponent<TabItem>();
                ti.gameObject.SetActive(true);
                ti.Init(c.Icon, c.Name.Localize(), tabImageMid, tabN == pTabNo, tabN, OnTabClick);
                tabsWidgetN = tabsWidgetN + 1;
            }
            tabN ++;
        }

        // The tab strip is hidden when only one category matches, or none does.
        tabs.gameObject.SetActive(tabsWidgetN > 1);
        // This hides widgets left active by an earlier storage with more tabs, stopping at the
        // first index the pool does not return.
        for (int i = tabsWidgetN; i < tabN; i++)
        {
            LayoutElement le = tabs.getElement(i, false);
            if (le != null)
                le.gameObject.SetActive(false);
            else
                break;
        }

        // Example: 5 tabs give fEnd 2 and sStart 3, so tabs 0–1 use the start sprites, tabs 3–4
        // use the end sprites counted from the right edge, and tab 2 uses the middle sprite. With
        // 4 tabs both values are 2, so no tab is in the middle.
        float tabsCount = tabsWidgetN / 2f;
        int fEnd = Mathf.FloorToInt(tabsCount);
        int sStart = Mathf.CeilToInt(tabsCount);

        for (int i = 0; i < tabsWidgetN; i++)
        {
            TabItem t = tabs.getElement(i, false, false).GetComponent<TabItem>();
            Sprite Im;
            if (i < fEnd)
                Im = tabImagesStart.Get(i, tabImageMid);
            else if (i >= sStart)
                Im = tabImagesEnd.Get(tabsWidgetN - i - 1, tabImageMid);
            else
                Im = tabImageMid;
            t.tabImage.sprite = Im;
        }
    }

    private void FillItems()
    {
        items.Clear();
        List<Item> filteredItems = new List<Item>();

        if (currentCategory != null)
        foreach (var item in TargetStorage.GetItems())
        {
            bool add = false;
            foreach (var f in currentCategory.Filters)
            {
                // An item passes a filter when its category bit is in ItemFilter and one of two
                // holds: it is untagged and the filter includes untagged items, or it shares a tag
                // with ItemTagInclude and none with ItemTagExclude. One passing filter is enough.
                // Example: tags 0b0110, include 0b0010 and exclude 0b1000 pass.
                if ((f.ItemFilter & 1 << (byte)item.Data.category) != 0)
                {
                    int itemTagMask = item.Data.TagMask;
                    if (itemTagMask == 0 && f.IncludeUntagged
                       || (itemTagMask & f.ItemTagInclude) > 0 && (itemTagMask & f.ItemTagExclude) == 0)
                    {
                        add = true;
                        break;
                    }
                }
            }

            if(add)
            {
                filteredItems.Add(item);
            }
        }

        // Restarting through the ref handle stops any load that is still filling cells.
        this.StartCoroutine(LoadItemCoroutine(filteredItems), ref loadItemRoutine);
    }

    private IEnumerator LoadItemCoroutine(IList<Item> itemsArray)
    {
        for (int i = 0; i < itemsArray.Count; i++)
        {
            Item item = itemsArray[i];
            int count = (int)item.Count;
            // Items with a count of zero are not initialised, but the index still advances past
            // them.
            if (count > 0)
            {
                ClickableItemPrefab c = items.getElement(i) as ClickableItemPrefab;
                ((StorageItem)c).Init(item);
            }
            // Each step waits AnimationTime / (count * 10), so the whole list takes about a tenth
            // of AnimationTime. For example, with AnimationTime 1 and 20 items, each step waits
            // 0.005.
            yield return new WaitForSeconds(AnimationTime / (itemsArray.Count * 10));
        }
    }
    #endregion

	public override void Open(EntityBase _entity)
	{
		// Opens the storage whose name matches the entity's name.
		Show(_entity.Player.Items.GetStorage(_entity.name));
	}
	
	public static UIStorageInterface Show (Storage _storage = null)
	{
		// A null argument falls back to the first storage.
		TargetStorage = _storage ?? Player.Current.Items.Storages[0];
		UIStorageInterface window = GUIManager.Instance.OpenWindow<UIStorageInterface>();
		window.Mode = StorageMode.Browsing;
		return window;
	}

	public static UIStorageInterface GetItem(Item _item, Action _onSelected, Action _onCanceled = null, Func<ItemData, int> _itemLimiter = null, Func<Item, Item> _priceCalculator = null, Func<ItemData, Item, int> _loadedCount = null)
	{
		// For selection, the window opens the storage that holds this item id, and UILoadGoods
		// gets the callbacks, limits and pricing functions.
		TargetStorage = Player.Current.Items.GetStorage(_item.id);
		UIStorageInterface window = GUIManager.Instance.OpenWindow<UIStorageInterface>();
		window.Mode = StorageMode.Selecting;
        window.loadGoodsWindow.Init(_item, _onSelected, _onCanceled, _itemLimiter, _priceCalculator, _loadedCount);
		return window;
	}

	public override void OnShow()
	{
		storeIcon.sprite = TargetStorage.StorageIcon;
		storeName.text = TargetStorage.StorageName.Text;

        extendButton.gameObject.SetActive(true);

        int last;
        if (!lastFill.TryGetValue(TargetStorage, out last))
        {
            last = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = last;
        }
        progressBar.calcProgress(last, TargetStorage.Size);
        ShowFillAnimation(last, TargetStorage.CurrentAmount);

        ChangeCategory();

        // Both handlers work out the neighbour index at click time, so they follow TargetStorage
        // after a switch. OnHide removes them so that reopening does not add duplicates.
        leftButton.onClick.AddListener(() => SwitchStorage(Array.IndexOf(Player.Current.Items.Storages, TargetStorage) - 1));
        rightButton.onClick.AddListener(() => SwitchStorage(Array.IndexOf(Player.Current.Items.Storages, TargetStorage) + 1));

        RefreshStorageSwitchButtons();
    }

    private void RefreshStorageSwitchButtons()
    {
        int index = Array.IndexOf(Player.Current.Items.Storages, TargetStorage);
        leftButton.gameObject.SetActive(index > 0);
        rightButton.gameObject.SetActive(index + 1 < Player.Current.Items.Storages.Length);
    }

    public override void OnHide()
	{
		Mode = StorageMode.Browsing;

        items.Clear();
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }
        if (TargetStorage != null)
        {
            // Recording the amount here means the next open animates only what changed while the
            // window was closed.
            lastFill[TargetStorage] = TargetStorage.CurrentAmount;
            TargetStorage = null;
        }

        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();
    }

    public void ShowFillAnimation(int _from, int _to)
    {
        // When the values are equal, any running animation is stopped and the bar is left as it
        // was drawn.
        if (_from == _to)
        {
            if (animRoutine != null)
                StopCoroutine(animRoutine);
            animRoutine = null;
            return;
        }
        // The duration is 0.2 s per unit of change, capped at 2 s. For example, a change of 4
        // takes 0.8 s and a change of 30 takes 2 s.
        this.StartCoroutine(FillAnimationRoutine(_from, _to, Mathf.Min(Mathf.Abs(_to - _from) * 0.2f, 2)), ref animRoutine);
    }

    private IEnumerator FillAnimationRoutine(int _from, int _to, float _length = 2)
    {

        float time = 0;

        // Capacity is read once, so only the fill amount is eased across the frames.
        int size = TargetStorage.Size;
        while (time < _length)
        {
            progressBar.calcProgress(Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)), size);
            
            time += Time.deltaTime;
            yield return null;
        }
        // The handle is cleared when the routine finishes, so OnHide and ShowFillAnimation find
        // nothing to stop.
        animRoutine = null;

    }

    public void ShowUpdateAnimation(int _from, int _to)
    {
        // This eases the capacity over 3 s while holding the amount, the reverse of the fill
        // animation. It shares animRoutine, so it replaces a fill animation started by OnShow.
        this.StartCoroutine(UpdateAnimationRoutine(_from, _to, 3), ref animRoutine);
    }

    private IEnumerator UpdateAnimationRoutine(int _from, int _to, float _length = 3)
    {

        float time = 0;

        // The amount is read once and kept fixed, while the capacity label and arrow move between
        // the old and new sizes.
        int currentCount = TargetStorage.CurrentAmount;
        while (time < _length)
        {
            progressBar.calcProgress(currentCount, Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)));
            
            time += Time.deltaTime;
            yield return null;
        }
        animRoutine = null;

    }


    #region Subclasses

    /// <summary>
    /// The byte values are what the Mode setter passes on to the mode switcher.
    /// </summary>
    public enum StorageMode : byte
	{
		Browsing = 0,
		Selecting = 1
	}

    #endregion
}
