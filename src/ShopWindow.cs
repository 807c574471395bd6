/*
 * Drives the shop window. Awake sorts the category list by CategoryNumber and, for each category
 * that has entities in the database and fewer than two configured subcategories, builds a single
 * subcategory of them. Every Show or Init call opens the window, resets the pooled tabs and items
 * in ShopSettings, and hands over to changeCategory, which picks the current category and
 * subcategory and restarts the FillSubCat coroutine. FillSubCat moves the game camera for the
 * subcategory's group, lays out the subcategory switcher, fills the tabs and calls LoadItems.
 * LoadItems sorts the ids with FillItems, fills the pooled scroll panel, scrolls to a requested
 * entity and raises the load and category events. The GetItemPath and Get...Object methods find
 * tabs, switcher buttons and item views for shop hints, and all static entry points go through the
 * instance set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Leveling;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Web;
using JetBrains.Annotations;
using TinyJSON_SRL;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : WindowBase
{
    [SerializeField] Button          closeButton;
    [SerializeField] GroupLayoutPool tabs;
    public PooledScrollPanel items;

    [SerializeField] Sprite[]     tabImages;
    [SerializeField] Sprite[]     priceImages;
    [SerializeField] Text         newInShopCountText;
    [SerializeField] Text         titleText;
    [SerializeField] ScrollRect   scroller;
    /// <summary>
    /// Awake sorts this array by ascending CategoryNumber, so tab numbers, currentCatNo and
    /// ShopItemPath.CategoryIndex all refer to the sorted order.
    /// </summary>
    [SerializeField] ShopCategory[] Categories;

    [SerializeField] ShopSubCategoryItem subCategoryItem;

    /// <summary>
    /// номер (индекс) активной группы на сцене
    /// </summary>
    private int                            currentGroupIndex;
    [SerializeField] RectTransform         itemPanelRect;
    
    /// <summary>
    /// changeCategory sets the current category and subcategory, and the Next/Prev switcher moves
    /// between subcategories.
    /// </summary>
    ShopCategory                    currentCat;
    ShopSubCategory                 currentSubCat;
    private int                     currentCatNo;
    /// <summary>
    /// Index of currentSubCat in currentCat.SubCategories; NextSubCat and PrevSubCat step it and
    /// wrap it around.
    /// </summary>
    private int                     subCatCnt;
    /// <summary>
    /// Entity asked for through Show(EntityData); LoadItems scrolls to it once and then clears it.
    /// </summary>
    private EntityData              currentEntityData;
    /// <summary>
    /// Saved camera pivot for each subcategory group index; FillSubCat stores it and restores it.
    /// </summary>
    [VectorPositioner] public Vector3[] GroupPositions = new Vector3[1];
    public  static     ShopWindow        instance;
    /// <summary>
    /// Stays false until FillTabs has created the tab elements once; later runs only reset the
    /// existing tabs. ShopSettings clears it together with the tab pool.
    /// </summary>
    private bool                         allTabsLoad;
    /// <summary>
    /// changeCategory resets it, FillTabs adds up each category's new-item count, and
    /// SetNewCountText displays it.
    /// </summary>
    int countOfNew;
    /// <summary>
    /// View objects the pooled panel currently shows, kept current by OnItemShow and OnItemHide.
    /// </summary>
    private List<ShopItem> allItems = new List<ShopItem>();
    
    public static event Action OnCategoryChanged;
    public static event Action OnSubcategoryChanged;
    public static event Action OnAllItemsLoad;

    /// <summary>
    /// Timer maps to priceImages[1], MaxPeople to [2] and any other value to [0]; it reads the
    /// instance set in Awake.
    /// </summary>
    public static Sprite GetPriceSprite(SpritesEnum name)
    {
        switch (name)
        {
            case SpritesEnum.Timer:
                return instance.priceImages[1];
            case SpritesEnum.MaxPeople:
                return instance.priceImages[2];
            default:
                return instance.priceImages[0];
        }
    }

    /// <summary>
    /// Для хинта магазина, получить объект путь к предмету в магазине по шаблону данных предмета
    /// </summary>
    /// <param name="_entity">Шаблон данных</param>
    [CanBeNull]
    public ShopItemPath GetItemPath(EntityData _entity)
    {

        // Scans from the last index down, so an id listed in several subcategories resolves to the
        // highest category index, then the highest subcategory index. The indices are stored as
        // byte, which holds only 0 to 255.
        for (var catIt = Categories.Length - 1; catIt >= 0; catIt--)
        {
            var cat = Categories[catIt];
            for (var subIt = cat.SubCategories.Length - 1; subIt >= 0; subIt--)
            {
                var sub = cat.SubCategories[subIt];
                for (var i = sub.entetys.Length - 1; i >= 0; i--)
                {
                    if (_entity.id != sub.entetys[i]) continue;
                    var path = new ShopItemPath
                    {
                        Category = cat, CategoryIndex = (byte)catIt,
                        Subcategory = sub, SubcategoryIndex = (byte)subIt,
                        Item = _entity
                    };
                    return path;
                }
            }
        }       
        return null;
    }

    /// <summary>
    /// Для хинта магазина, получить объект путь к подкатегории в магазине по категории сущности
    /// </summary>
    /// <param name="_entity">Категория</param>
    public ShopItemPath GetItemPath(EntityCategory _entity)
    {

        // Decides by the category of the first id in each subcategory only; the returned path
        // leaves Item null.
        for (var catIt = Categories.Length - 1; catIt >= 0; catIt--)
        {
            var cat = Categories[catIt];
            for (var subIt = cat.SubCategories.Length - 1; subIt >= 0; subIt--)
            {
                var sub = cat.SubCategories[subIt];
                if (EntityDatabase.instance[sub.entetys[0]].Category == _entity)
                {
                    var path = new ShopItemPath
                    {
                        Category = cat, CategoryIndex = (byte)catIt,
                        Subcategory = sub, SubcategoryIndex = (byte)subIt
                    };
                    return path;
                }

            }
        }       
        return null;
    }

    public bool IsCategorySelected(ShopItemPath _path)
    {
        return currentCat == _path.Category;
    }

    public bool IsSubcatSelected(ShopItemPath _path)
    {
        return _path.Subcategory == currentSubCat;
    }

    [NotNull]
    public Button GetCategoryObject(ShopItemPath _path)
    {
        // CategoryIndex lines up with the tab index because FillTabs creates tab N for
        // Categories[N].
        var res = tabs.getElement(_path.CategoryIndex, false);
        if (res == null)
        {
            Debug.LogError("GetCategoryObject returned null value!");
            return null;
        }
        return res.GetComponent<Button>();
    }

    [CanBeNull]
    public Button GetSubcategoryObject(ShopItemPath _path)
    {
        // Returns the switcher's Next button only while the path's category is open and its
        // subcategory is not yet, so the hint points at cycling subcategories.
        if (!IsCategorySelected(_path) || IsSubcatSelected(_path)) return null;
        var s = GetComponentInChildren<ShopSubCategoryItem>();
        return s.Next;
    }

    public GUIItem GetItemObject(ShopItemPath _path)
    {
        if (!IsSubcatSelected(_path)) return null;
        // Item views exist only for the current subcategory. The search finds the entry whose
        // ShopItem.InfoBase data is the path's entity and casts it to GUIItem.
        var o = (GUIItem)items.Find(_o => _o != null && ((ShopItem.InfoBase) _o).Data == _path.Item);
        return o ;
    }

    /// <summary>
    /// Counts the subcategories of currentCat whose GroupLevel is at or below the player level. For
    /// example, GroupLevels 1, 5 and 10 at level 6 give 2. currentCat must already be set.
    /// </summary>
    public int SubCatCount
    {
        get
        {
            var res = 0;
            foreach (var i in currentCat.SubCategories)
                if (i.GroupLevel <= Mimenia.SDK.Player.Current.level)
                    res++;
            return res;
        }
    }

    /// <summary>
    /// An entity found in no subcategory falls back to the default first category and subcategory.
    /// </summary>
    public void changeCategory(EntityData _entity)
    {
        var p = GetItemPath(_entity);
        if (p == null)
        {
            changeCategory(null, null);
            return;
        }
        changeCategory(p.Category, p.Subcategory);
    }

    public void changeCategory(EntityCategory category)
    {
        var p = GetItemPath(category);
        if (p == null)
        {
            changeCategory(null, null);
            return;
        }
        changeCategory(p.Category, p.Subcategory);
    }

    /// <summary>
    /// Null arguments fall back to Categories[0] and its first subcategory. isLoading stays true
    /// until LoadAllItems clears it. StopAllCoroutines cancels any fill still running from an
    /// earlier switch. countOfNew is reset because the next FillTabs pass adds every category's
    /// count again.
    /// </summary>
    void changeCategory(ShopCategory cat = null,ShopSubCategory subCat = null)
    {
        isLoading = true;
        currentCat = cat ?? Categories[0];
        currentSubCat = subCat ?? currentCat.SubCategories[0];
        subCatCnt = currentCat.SubCategories.IndexOf(currentSubCat);
        currentCatNo = Categories.IndexOf(currentCat);
        titleText.text = currentCat.name.Localize();
        countOfNew = 0;
        StopAllCoroutines();
        StartCoroutine(FillSubCat(true));
    }

    private void LoadItems()
    {
        StartCoroutine(FillTabs(currentCatNo));
        var list = FillItems(currentSubCat.entetys);
        allItems.Clear();
        int scrollPos = -1;
        var infoBaseList = new object[list.Count];
        // Builds one InfoBase per sorted id, setting its flag only for currentEntityData, and
        // records that entity's position so the panel can scroll to it after Set.
        for (var j = list.Count - 1; j >= 0; j--)
        {
            var id = list[j];
            var v = EntityDatabase.instance[id];
            if (v == currentEntityData)
            {
                scrollPos = j;
            }
            infoBaseList[j] = new ShopItem.InfoBase(
                v,
                v == currentEntityData);
        }

        items.Set(infoBaseList);
        if (scrollPos >= 0)
        {
            items.ScrollTo(scrollPos);
            // Clearing the request means later subcategory switches no longer jump back to that
            // entity.
            currentEntityData = null;
        }

        LoadAllItems();
    }

    // заполняет вкладки в магазине
    private IEnumerator FillTabs(int pTabNo = 0)
    {
        var catCnt = Categories.Length;
        var catNo = 0;
        if (allTabsLoad)
        {
            foreach (var sc in Categories)
            {
                // Number of the player's news among all ids of the category, added into countOfNew
                // for the badge.
                var newItemCnt = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(sc));
                countOfNew += newItemCnt;
                var ti = tabs.getElement(catNo).GetComponent<TabItem>();
                ti.Reset(catNo == pTabNo, newItemCnt);
                catNo++;
                yield return null;
            }
        }
        else
        {
            foreach (var sc in Categories)
            {
                int sNo;
                if (catNo < 2)
                {
                    sNo = catNo;
                }
                else if (catCnt <= 2)
                {
                    sNo = 5 - catCnt;
                }
                else sNo = 2;

                var ti = tabs.getElement(catNo, true).GetComponent<TabItem>();
                var newItemCnt = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(sc));
                countOfNew += newItemCnt;
                ti.Init(sc.icon, sc.name.Localize(), newItemCnt, tabImages[sNo], catNo == pTabNo, catNo, OnTabClick);
                catNo++;
                catCnt--;
                yield return null;
            }

            allTabsLoad = true;
        }
    }

    /// <summary>
    /// When the subcategory belongs to a different group than before, the camera jumps to that
    /// group's saved position. The exception is when the area under the camera's ground point has
    /// the group's bit set in its GroupMask (group 3 tests bit value 8); then the current pivot is
    /// saved for the group and the camera stays. Within the same group the current pivot is only
    /// saved.
    /// </summary>
    IEnumerator FillSubCat(bool feelTabs)
    {
        if (currentGroupIndex != currentSubCat.GroupIndex)
        {
            var setToZero = true;
            currentGroupIndex = currentSubCat.GroupIndex;
            var playerArea = AreaManager.FindArea(GameCamera.GetGroundPoint());
            if (playerArea != null)
            {
                var mask = (long)playerArea.Data.GroupMask;
                if ((mask & (1 << currentGroupIndex)) != 0)
                {
                    if (GroupPositions.IsInRange(currentGroupIndex))
                        GroupPositions[currentGroupIndex] = GameCamera.instance.GetPivot();
                    setToZero = false;
                }
            }
            if (setToZero && GroupPositions.IsInRange(currentGroupIndex))
                GameCamera.instance.Show(GroupPositions[currentGroupIndex]);

        }
        else
        {
            if (GroupPositions.IsInRange(currentGroupIndex))
                GroupPositions[currentGroupIndex] = GameCamera.instance.GetPivot();
        }

        
        
        var subcc = SubCatCount;
        // The switcher shows only when more than one subcategory is unlocked. The item panel moves
        // down by the switcher's height to make room, or back to 0 when it is hidden.
        subCategoryItem.ElementsActive(subcc > 1);
        if (subcc > 1)
        {
            subCategoryItem.Init(currentSubCat.icon, NextSubCat, PrevSubCat);
            itemPanelRect.anchoredPosition = new Vector2(itemPanelRect.anchoredPosition.x,  -subCategoryItem.GetComponent<RectTransform>().rect.height);
        }
        else
            itemPanelRect.anchoredPosition = new Vector2(itemPanelRect.anchoredPosition.x,  0);

        // Yields, so tabs and items are filled in a later frame than the category switch.
        yield return new WaitForSeconds(0.01f);
        if (feelTabs)
            StartCoroutine(FillTabs(currentCatNo));
        else
            FillTabs();
        LoadItems();
    }

    /// <summary>
    /// Cycles through every entry of SubCategories, without filtering by GroupLevel, and wraps past
    /// the end to 0. For example, with 3 entries index 2 goes to 0. Of the two switcher handlers,
    /// only this one raises OnSubcategoryChanged.
    /// </summary>
    void NextSubCat()
    {
        subCatCnt++;
        if (subCatCnt > currentCat.SubCategories.Length - 1)
            subCatCnt = 0;
        currentSubCat = currentCat.SubCategories[subCatCnt];
        StopAllCoroutines();
        StartCoroutine(FillSubCat(false));
        OnSubcategoryChanged.Execute();
    }

    /// <summary>
    /// Wraps from 0 to the last subcategory.
    /// </summary>
    void PrevSubCat()
    {
        subCatCnt--;
        if (subCatCnt < 0)
            subCatCnt = currentCat.SubCategories.Length - 1;
        currentSubCat = currentCat.SubCategories[subCatCnt];
        StopAllCoroutines();
        StartCoroutine(FillSubCat(false));
    }

    /// <summary>
    /// Returns the ids ordered by an order key and drops entities that have no shop packs. If
    /// Buyable reports that the limit is reached or the level is too low, the packs are walked in
    /// turn. A pack the player can take (level reached and owned count below maxSelfCount, or
    /// maxSelfCount -1) gives its level. The first pack above the player level gives 200 + level
    /// and ends the walk. A reached pack whose limit is full gives 300 + level. For example, at
    /// level 5 with packs at 3 (full) and 8, the key is 303 and then 208. Otherwise the key is the
    /// level of the last leading pack at or below the player level, and -1 sorts first.
    /// </summary>
    public static List<int> FillItems(int[] entities)
    {
        SortedList<float, int> sortedList = new SortedList<float, int>();
        foreach (var tmpId in entities)
        {
            var ent = EntityDatabase.instance[tmpId];
            if (ent.shopPacks.Length == 0) continue;
            var buyStatus = (EntityData.CanBuyResult)EntityHelper.Buyable(ent);
            float order = -1;
            if (buyStatus.CheckFlag(EntityData.CanBuyResult.FailLimitReached) ||
                buyStatus.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
            {
                foreach (var shopPack in ent.shopPacks)
                {
                    if (Mimenia.SDK.Player.Current.level >= shopPack.level &&
                        (Mimenia.SDK.Player.Current.Entities.GetEntities(ent).Count < shopPack.maxSelfCount
                        || shopPack.maxSelfCount == -1))
                    {
                        order = shopPack.level;
                    }
                    else if (Mimenia.SDK.Player.Current.level < shopPack.level)
                    {
                        order = 200 + shopPack.level;
                        break; /*хак*/
                    }
                    else
                    {
                        order = 300 + shopPack.level;
                    }
                }
            }
            else
            {
                for (var j = 0; j < ent.shopPacks.Length && ent.shopPacks[j].level <= Mimenia.SDK.Player.Current.level; j++)
                {
                    order = ent.shopPacks[j].level;
                }
            }

            // Separates equal keys by the id. For example, a second item at key 5 with id 42
            // becomes 5.042.
            if (sortedList.ContainsKey(order))
            {
                order += ent.id / 1000f;
            }

            sortedList.Add(order, ent.id);
        }
        return new List<int>(sortedList.Values);
    }

    /// <summary>
    /// Last step of every load: updates the badge, clears isLoading, then raises OnAllItemsLoad
    /// before OnCategoryChanged.
    /// </summary>
    private void LoadAllItems()
    {
        SetNewCountText();
        isLoading = false;
        OnAllItemsLoad.Execute();
        OnCategoryChanged.Execute();
    }

    void OnTabClick(int pCatNo)
    {
        // Marks the category being left as seen, by removing its ids from the player's news,
        // before switching.
        Mimenia.SDK.Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
        changeCategory(Categories[pCatNo]);
    }

    private void OpenStorage()
    {
        StopAllCoroutines();
        OnHide();
        UIStorageInterface.Show();
    }

    /// <summary>
    /// Flattens every subcategory's ids; an id listed twice appears twice.
    /// </summary>
    private List<int> ItemsInShopCategoryList(ShopCategory shopCategory)
    {
        var entities = new List<int>();
        foreach(var subCat in shopCategory.SubCategories)
            foreach (var item in subCat.entetys)
            {
                entities.Add(item);
            }
        return entities;
    }
    
    /// <summary>
    /// Recounts from scratch over all categories; the local variable hides the field.
    /// </summary>
    public int GetCountOfNew()
    {
        int countOfNew = 0;
        foreach (var cat in Categories)
        {
            var newCount = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(cat));
            countOfNew += newCount;
        }

        return countOfNew;
    }

    private void SetNewCountText()
    {

        // Hides the badge container when there is nothing new.
        newInShopCountText.transform.parent.gameObject.SetActive(countOfNew > 0);
        if (countOfNew > 0)
            newInShopCountText.text = countOfNew.ToString();
        
    }

    public static void ShowStorage()
    {
        instance.Open();
        instance.OpenStorage();
    }

    /// <summary>
    /// Opens the window by hand: activates it, plays the show animation instantly, shows the dark
    /// background unless settings hide it, and calls OnShow, then switches to storage. It does
    /// nothing if the window is already open.
    /// </summary>
    public void ForceShowStorage()
    {
        if (IsOpened) return;

        isClosing = false;
        gameObject.SetActive(true);     
        
        if (animator != null){
			animator.CrossFade(SHOW_TRIGGER,0f);
		}
        if (!Settings.IsHideDarkBack())
            WindowBackground.Show(true, this);

        OnShow();
        instance.OpenStorage();
    }

    public static void Show()
    {
        instance.Init();
    }

    public static void Show(EntityData entity)
    {
        instance.Init(entity);
    }

    /// <summary>
    /// Clears the news of every category first. Init then starts a default load, and the following
    /// changeCategory stops that load and loads the requested category.
    /// </summary>
    public static void Show(EntityCategory category)
    {
        foreach (var cat in instance.Categories)
        {
            Mimenia.SDK.Player.Current.RemoveFromNews(instance.ItemsInShopCategoryList(cat));
        }
        instance.Init();
        instance.changeCategory(category);
    }

    /// <summary>
    /// Marks the open category as seen, unhooks the close button and drops any pending entity
    /// request.
    /// </summary>
    public override void OnHide()
    {
        if (currentCat != null)
           Mimenia.SDK.Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
        closeButton.onClick.RemoveAllListeners();
        currentEntityData = null;
        HideAllHint();
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }

    /// <summary>
    /// Resets the pools and allTabsLoad so that FillTabs creates every tab again, recomputes the
    /// badge and rewires the close button. It then reopens either the last category and subcategory
    /// (both null on first open, which gives the defaults) or the category that holds the requested
    /// entity.
    /// </summary>
    public void ShopSettings()
    {
        isLoading = false;
        allTabsLoad = false;
        allItems.Clear();
        items.Clear();
        tabs.Clear();
        countOfNew = GetCountOfNew();
        SetNewCountText();
        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => 
        {
            Close();
        });
        if (currentEntityData == null)
            changeCategory(instance.currentCat, instance.currentSubCat);
        else changeCategory(currentEntityData);
    }

    void Init(EntityData entity = null)
    {
        Open();
        // Must be set before ShopSettings, which picks the category from it; LoadItems later
        // scrolls to it.
        currentEntityData = entity;
        ShopSettings();
    }

    protected override void Awake()
    {
        base.Awake();
        scroller.onValueChanged.AddListener(CheckShopItemsPos);
        instance = this;
        items.OnItemShow += OnItemShow;
        items.OnItemHide += OnItemHide;
        EntityDatabase edb = EntityDatabase.instance;
        // Bubble sort by ascending CategoryNumber, done before any tab or path index is used.
        for (int j = 0; j < Categories.Length; j++)
        {
            for (int i = 0; i < Categories.Length - j - 1; i++)
            {
                if (Categories[i].CategoryNumber > Categories[i + 1].CategoryNumber)
                {
                    ShopCategory a = Categories[i];
                    Categories[i] = Categories[i + 1];
                    Categories[i + 1] = a;
                }
            }
        }
        // A category with fewer than two configured subcategories is replaced by one subcategory.
        // It holds every database entity of that category in database order and uses the first
        // entity's icon. Categories with no entities keep their configuration.
        foreach (var cat in Categories)
        {
            var ents = edb.GetByCategory(cat.Category);
            if (ents.Count == 0) continue;
            var first = (EntityData)ents[0];
            cat.name = cat.Category[0].ToString();
            if (cat.SubCategories.Length < 2)
            {
                var sub = new ShopSubCategory {icon = first.icon};
                cat.SubCategories = new[] {sub};
                sub.entetys = new int[ents.Count];
                for (int i = ents.Count - 1; i >= 0; i--)
                {
                    sub.entetys[i] = ents[i].id;
                }
            }
        }
    }

    private void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Remove((ShopItem)_pooledScrollPanelItem);
    }

    private void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Add((ShopItem) _pooledScrollPanelItem);
    }

    void CheckShopItemsPos(Vector2 v)
    {
        // Any scroll movement switches inertia on.
        scroller.inertia = true;
    }

    public void HideAllHint()
    {
        
    }

    private void HideCloseShop()
    {
        closeButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Result of GetItemPath. Item is set only by the entity lookup. The byte indices are positions
    /// in the sorted Categories and in the category's SubCategories.
    /// </summary>
    public class ShopItemPath
    {
        public byte         CategoryIndex;
        public ShopCategory Category;
        public byte         SubcategoryIndex;
        public ShopSubCategory Subcategory;
        public EntityData   Item;
    }
}
