/*
 * Shop window with coin and gem tabs. ShowCoins and ShowGem activate the singleton, pick a tab and
 * open the window. Each tab filters BankBundles by page, and a coroutine fills one BankItem row
 * per bundle, pausing between rows so the list builds up over AnimationTime. Button listeners are
 * added on show and removed on hide.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIBank : WindowBase
{
    //      Constants         ///
    const string coinLocaleKey = "buy_coin";
    const string gemLocaleKey = "buy_gem";


    [HideInInspector] public static StatisticTag statisticTag = StatisticTag.shop;

    //      Fields            ///
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button coinTabButton;

    [SerializeField]
    private Button gemTabButton;

    [SerializeField]
    private GUIList items;

    [SerializeField]
    private Sprite[] typeSprite;

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Sprite[] coinImageSprites;

    [SerializeField]
    private Sprite[] gemImageSprites;

    [SerializeField]
    private GameObject[] badges;


    /// <summary>
    /// Assigned in Awake; the static Show methods dereference it, so they need the window to have
    /// woken first.
    /// </summary>
    public static UIBank instance;
    //      Methods           ///

    void LoadItems(string page)
    {
        var bundles = BankBundles.list.FindAll(vg => vg.page.Equals(page));

        // Stops a fill still running from the other tab before starting a new one.
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine(bundles));
    }

    System.Collections.IEnumerator LoadItemCoroutine(System.Collections.Generic.List<VirtualGood> bundles)
    {
        var i = 0;
        items.Clear(bundles.Count);
        while (i < bundles.Count)
        {
            var bi = items.getElement(i) as BankItem;
            bi.transform.localPosition = bi.transform.localPosition;
            var gem = bundles[i].id == Player.Current.Items.Gems.id;
            // Sprites are chosen by row position and badges by the bundle's showBanner value, so
            // those arrays must hold enough entries for every bundle on a page. Gem rows use
            // typeSprite[1], and coin rows use typeSprite[0].
            var itemSprite = gem ? gemImageSprites[i] : coinImageSprites[i];
            var index = i;
            bi.Init(i, bundles[index], typeSprite[gem ? 1 : 0], itemSprite, badges[(int) bundles[i].showBanner],
                bundles[i].price, bundles[i].amount);
            i++;
            // The total time is split evenly: an AnimationTime of 1 over 4 bundles waits 0.25
            // seconds per row.
            yield return new WaitForSeconds(AnimationTime / bundles.Count);
        }

        StopAllCoroutines();
    }

    public void ShowCoinItems()
    {
        gemTabButton.GetComponent<TabItem>().SetActive(false);
        coinTabButton.GetComponent<TabItem>().SetActive(true);
        LoadItems("coins");
        titleText.text = Language.Get(coinLocaleKey);
    }


    public void ShowGemItems()
    {
        gemTabButton.GetComponent<TabItem>().SetActive(true);
        coinTabButton.GetComponent<TabItem>().SetActive(false);
        LoadItems("gems");
        titleText.text = Language.Get(gemLocaleKey);
    }


    //      Base              ///
    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void OnShow()
    {
        closeButton.onClick.AddListener(Close);
        coinTabButton.onClick.AddListener(ShowCoinItems);
        gemTabButton.onClick.AddListener(ShowGemItems);
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        coinTabButton.onClick.RemoveAllListeners();
        gemTabButton.onClick.RemoveAllListeners();
    }

    public static void ShowCoins()
    {
        instance.gameObject.SetActive(true);
        instance.ShowCoinItems();
        GUIManager.Instanse.GetWindow<UIBank>().Open();
    }

    public static void ShowGem()
    {
        instance.gameObject.SetActive(true);
        instance.ShowGemItems();
        GUIManager.Instanse.GetWindow<UIBank>().Open();
    }
}
