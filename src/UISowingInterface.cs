/*
 * Lists the recipes available for a sowing target, either on one screen or in pages of five with
 * page indicators and a next button. InitReciept sorts the recipes and trims them with
 * CheckLevelReciept, then either fills the cells directly or hands off to SetList, which groups
 * item ids into pages and loads the current page through a coroutine. Both paths finish in
 * LoadAllItems, which raises OnAllItemsLoad and clears isLoading. SetUIInfo uses the target jobs
 * to choose whether to offer the harvest sprite, the recipe list or both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK;

public class UISowingInterface : SowOrHarwestInterface
{
    [SerializeField]
    private Button nextPageButton;
    [SerializeField]
    private Transform nextArrowImage;
    [SerializeField]
    private GroupLayoutPool pagesIndicators;

    /// <summary>
    /// Index into recieptList; NextPage wraps it back to 0 after the last page.
    /// </summary>
    private int currentPageNumber = 0;
    private int itemOnPagesCount = 5;
    /// <summary>
    /// Pages of item ids, each holding at most itemOnPagesCount entries.
    /// </summary>
    private List<List<int>> recieptList = new List<List<int>>();

    public static event System.Action OnAllItemsLoad;

    private void NextPage()
    {
        // Example with three pages: 0 goes to 1, 1 to 2, and 2 wraps back to 0.
        currentPageNumber++;
        if (recieptList.Count > currentPageNumber)
        {
            ShowCurrentPageReciept();
        }
        else
        {
            currentPageNumber = 0;
            ShowCurrentPageReciept();
        }
        SetIndicatorsActive();
    }

    private void ShowCurrentPageReciept()
    {
        getRecieptItems.Clear();
        // SetAxis is told whether the page has more than two recipes.
        SetAxis(recieptList[currentPageNumber].Count > 2);
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine());
    }

    IEnumerator LoadItemCoroutine()
    {
        int i = 0;
        isLoading = true;
        while (i < recieptList[currentPageNumber].Count)
        {
            ItemCraftData reciepe = ItemDatabase.instance[recieptList[currentPageNumber][i]].GetRecipe(target);
            List<Item> components = reciepe.Components;
            foreach (var c in components)
            {
                SowItemPrefab itemPrefab = getRecieptItems.getElement(i, true, true).GetComponent<SowItemPrefab>();
                itemPrefab.transform.localRotation = new Quaternion(0, 0, 0, 0);
                // Every component of recipe i is written to cell i, so the cell keeps the last
                // component's id.
                itemPrefab.Init(c.id, recieptList[currentPageNumber][i], target, true);
            }
            i++;
            // Each recipe waits AnimationTime divided by the page size, so a page of five takes
            // about one AnimationTime in total.
            yield return new WaitForSeconds(AnimationTime / recieptList[currentPageNumber].Count);
        }
        StopAllCoroutines();
        LoadAllItems();
    }

    private void LoadAllItems()
    {
        StopAllCoroutines();
        OnAllItemsLoad.Execute();
        isLoading = false;
    }

    private void SetIndicatorsActive()
    {
        pagesIndicators.Clear();
        // The arrow is mirrored on every page except the first.
        nextArrowImage.localScale = currentPageNumber == 0 ? Vector3.one : new Vector3(-1, 1, 1);
        for (int i = 0; i < recieptList.Count; i++)
        {
            SpriteToggle itemPrefab = pagesIndicators.getElement(i, true, true).GetComponent<SpriteToggle>();
            itemPrefab.active = i == currentPageNumber;
        }
    }

    private void SetList(List<ItemCraftData> _reciept)
    {
        recieptList.Clear();
        _reciept.Sort();
        nextPageButton.transform.parent.gameObject.SetActive(true);
        int countItem = 0;
        List<int> recieptPage = new List<int>();
        foreach (var reciept in _reciept)
        {
            // Example: 12 recipes give pages of 5, 5 and 2, and the final partial page is added
            // after the loop.
            if (countItem < itemOnPagesCount)
            {
                countItem++;
                recieptPage.Add(reciept.Item.id);
            }
            else
            {
                // A copy is stored because recieptPage is cleared and reused for the next page.
                recieptList.Add(new List<int>(recieptPage));
                recieptPage.Clear();
                recieptPage.Add(reciept.Item.id);
                countItem = 1;
            }
        }
        if (recieptPage.Count > 0)
        {
            recieptList.Add(new List<int>(recieptPage));
            recieptPage.Clear();
        }
        SetIndicatorsActive();
        ShowCurrentPageReciept();
    }

    protected override void HidePanelAndItems()
    {
        nextPageButton.transform.parent.gameObject.SetActive(false);
        base.HidePanelAndItems();
    }

    private List<ItemCraftData> CheckLevelReciept(List<ItemCraftData> _reciept)
    {
        List<ItemCraftData> _filterReciept = new List<ItemCraftData>(_reciept.Count);
        foreach (var data in _reciept)
        {
            // Recipes are copied in order up to and including the first one whose level exceeds
            // the player's; for example, levels 1, 2, 5 and 7 at player level 3 keep 1, 2 and 5.
            _filterReciept.Add(data);
            if (data.Level > Player.Current.level)
            {
                break;
            }
        }
        return _filterReciept;
    }

    protected override void InitReciept(List<ItemCraftData> _reciept)
    {
        _reciept.Sort();
        getRecieptItems.Clear();
        _reciept = CheckLevelReciept(_reciept);

        // Five or fewer recipes are shown without paging and the next button is hidden; more go to
        // SetList.
        if (_reciept.Count <= itemOnPagesCount)
        {
            SetAxis(_reciept.Count > 2);
            // Cells here are numbered from 1, while the paged path starts at 0.
            int i = 1;
            foreach (var r in _reciept)
            {
                List<Item> components = r.Components;
                foreach (var c in components)
                {
                    SowItemPrefab itemPrefab = getRecieptItems.getElement(i, true, true).GetComponent<SowItemPrefab>();
                    itemPrefab.transform.localRotation = new Quaternion(0, 0, 0, 0);
                    itemPrefab.Init(c.id, r.Item.id, target, true);
                }
                i++;
            }
            nextPageButton.transform.parent.gameObject.SetActive(false);
            LoadAllItems();
        }
        else
        {
            SetList(_reciept);
        }
      
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        bool harvest = false;
        bool craft = false;
        // craft is set if any job has a drop, and harvest is set if any job without a drop has no
        // current job.
        foreach (var job in targetJobs)
        {
            if (job.GotDrop())
            {
                craft = true;
            }
            else if (job.GetCurrentJob() == null)
            {
                harvest = true;
            }
        }
        if (craft)
        {
            _info.HarvestSprite = targetJob.Settings.CollectorImage;
        }
        if (harvest)
        {
            _info.Receipes = targetJob.Settings.RecipeList;
        }
        _info.ProgressbarTargets = null;

        // The next-page panel is visible only when a recipe list ended up in _info.
        nextPageButton.transform.parent.gameObject.SetActive(_info.Receipes != null);
        ShowPanel(harvest);
    }

    public static void Show(EntityBase entity)
    {
        GUIManager.Instanse.GetWindow<UISowingInterface>().Open(entity);
    }

    public override void OnShow()
    {
        // Added before base.OnShow and removed in OnHide, so the listener is not stacked across
        // openings.
        nextPageButton.onClick.AddListener(NextPage);
        base.OnShow();
    }

    public override void OnHide()
    {
        nextPageButton.onClick.RemoveAllListeners();
        base.OnHide();
    }
}
