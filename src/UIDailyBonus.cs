/*
 * Daily bonus window. On open it fills the reward list for the current streak day, then reveals
 * the day cells one at a time, and the strip of days can be stepped left or right. Dragging the
 * machete item focuses the camera on the daily object and claims table items the pointer passes
 * over while the button is held. Releasing closes the window and restores the zoom; if anything
 * was claimed, it collects all rewards.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.BannerRouter;
using Pathfinding.Serialization.JsonFx;
using Mimenia.SDK.Items;

public class UIDailyBonus : WindowBase
{
    /// <summary>
    /// Set in Awake; LeftBorder and RightBorder also fill it from the GUI manager while it is still
    /// null.
    /// </summary>
    public static UIDailyBonus Instance;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private GUIList daysList;

    [SerializeField]
    private GUIList rewardList;

    [SerializeField]
    private Button prevButton;

    [SerializeField]
    private Button nextButton;

    [SerializeField]
    private ScrollRect scroller;

    [SerializeField]
    private DailyDragItem machete;

    [SerializeField]
    private Image bonusImage;

    [SerializeField]
    private Text bonusCount;

    [SerializeField]
    private GameObject hidePanel;

    /// <summary>
    /// Width of one day cell in list units; MoveLeft and MoveRight shift the grid by this amount.
    /// </summary>
    private const float CELL_WIDTH = 106.5f;

    private const float LIST_DEF_POS = -400f;
    /// <summary>
    /// Number of cells visible at once; only days beyond this count need scrolling.
    /// </summary>
    private const int CELL_SHOWN = 7;

    private DayItemPrefab[] allDays = new DayItemPrefab[0];

    [SerializeField]
    private Image[] bonus = new Image[10];

    private float prevZoom = 1;

    /// <summary>
    /// Becomes true when any table item is claimed during the current drag.
    /// </summary>
    private bool collectAll = false;
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public override void OnShow()
    {
        closeButton.onClick.AddListener(Close);
        prevButton.onClick.AddListener(MoveLeft);
        nextButton.onClick.AddListener(MoveRight);

        machete.onDragStart += ReciepeDragStart;
        machete.onDragEnd += OnDragEnd;
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        prevButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();
        scroller.onValueChanged.RemoveAllListeners();

        machete.onDragStart -= ReciepeDragStart;
        machete.onDragEnd -= OnDragEnd;

        daysList.Clear();

        BannerRouter.ResetTimer();
    }

    public override void Open()
    {
        hidePanel.SetActive(true);
        base.Open();
        LoadData();
    }

    private void LoadData()
    {
        int countDays = ClickerManager.Instance.DailyBonus.Length;

        allDays = new DayItemPrefab[countDays];

        // Stopping first keeps a reveal from an earlier open from running alongside the new one.
        StopAllCoroutines();
        StartCoroutine(LoadDays(countDays));
    }

    private IEnumerator LoadDays(int countDays)
    {
        SetTrees();
        yield return new WaitForSeconds(AnimationTime);
        for (int i = 0; i < countDays; i++)
        {
            var day = (DayItemPrefab)daysList.getElement(i);
            allDays[i] = day;
            day.Show(i);
            yield return new WaitForSeconds(AnimationTime);
        }
        // Scroll updates start only after every cell has been shown and stored in allDays.
        scroller.onValueChanged.AddListener(CheckPosition);
        yield return null;
    }

    public static float LeftBorder
    {
        get
        {
            var w = Instance ?? (Instance = GUIManager.Instanse.GetWindow<UIDailyBonus>());
            return w.prevButton.gameObject.transform.position.x;
        }
    }

    public static float RightBorder
    {
        get
        {
            var w = Instance ?? (Instance = GUIManager.Instanse.GetWindow<UIDailyBonus>());
            return w.nextButton.gameObject.transform.position.x;
        }
    }

    private void CheckPosition(Vector2 scrollPos)
    {
        // Re-runs Show with each cell's own day so cells update as the list scrolls; null entries
        // are skipped.
        foreach (DayItemPrefab dayGUI in allDays)
        {
            if (dayGUI != null)
                dayGUI.Show(dayGUI.myDay);
        }
    }

    private void MoveLeft()
    {
        Vector3 pos = daysList.grid.transform.localPosition;
        // The check happens before the step, so movement is refused only once x is already above
        // LIST_DEF_POS.
        if (pos.x > LIST_DEF_POS)
            return;
        pos.x += CELL_WIDTH;
        daysList.grid.transform.localPosition = pos;
    }

    private void MoveRight()
    {
        Vector3 pos = daysList.grid.transform.localPosition;
        // The right limit depends on the day count. With 10 days it is -400 - 106.5 * 3 = -719.5,
        // and a step is refused once x is below that.
        if (pos.x < LIST_DEF_POS - CELL_WIDTH * (allDays.Length - CELL_SHOWN))
            return;
        pos.x -= CELL_WIDTH;
        daysList.grid.transform.localPosition = pos;
    }

    protected void ReciepeDragStart()
    {
        hidePanel.SetActive(false);
        WindowBackground.Close();
        collectAll = false;

        StartCoroutine(WaitZoom());
        StartCoroutine(DragHandlerRoutine());
    }

    private IEnumerator WaitZoom()
    {
        // Waits two frames before reading the current zoom and moving the camera.
        yield return null;
        yield return null;

        prevZoom = GameCamera.instance.zoom;
        GameCamera.instance.Show(EntityDaily.Current.ViewObjectWorldPosition);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.HIGH);
    }

    private IEnumerator DragHandlerRoutine()
    {
        // Polls every frame while the left mouse button is held; the loop ends when the button is
        // released.
        while (Input.GetMouseButton(0))
        {
            var find = GameCamera.instance.GetScreenPointObject();
            if (find != null)
            {
                DragHandle(find);
            }
            yield return null;
        }
    }

    private void DragHandle(GameObject _object)
    {
        var index = _object.GetComponent<TableItem>();
        if (index != null)
        {
            // One successful claim is enough to trigger CollectAll when the drag ends.
            if (index.TryClaim())
                collectAll = true;
        }
    }

    private void OnDragEnd()
    {
        Close();
        GameCamera.instance.Zoom(prevZoom);

        if (collectAll)
        {
            EntityDaily.Current.CollectAll();
            UIMainInterface.ShowVote();
        }
    }

    private void SetTrees()
    {
        // InARow indexes the daily bonus array, so the streak count picks the reward item for the
        // current day.
        Item dayBonus = ClickerManager.Instance.DailyBonus[EntityDaily.Current.InARow];

        foreach (Image img in bonus)
            img.sprite = dayBonus.Data.icon;

        var bon = ClickerManager.Instance.DailyBonusFind(EntityDaily.Current.InARow);

        int gemNeed = bon.Gems;
        int coinNeed = bon.Coins;

        int index = 0;
        ItemPrefab item;

        // Coins take the first row when present and gems take the next free one. With 0 coins and
        // 5 gems, gems use row 0.
        if (coinNeed > 0)
        {
            item = (ItemPrefab)rewardList.getElement(index);
            item.Init(Player.Current.Items.Coins.id, coinNeed.ToString());
            index++;
        }
        if (gemNeed > 0)
        {
            item = (ItemPrefab)rewardList.getElement(index);
            item.Init(Player.Current.Items.Gems.id, gemNeed.ToString());
        }

        bonusImage.sprite = dayBonus.Data.icon;
        bonusCount.text = dayBonus.Count.ToString();
    }
}
