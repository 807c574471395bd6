/*
 * Pops up a hint for a quest objective, an item or an entity, with small icons in ItemsList.
 * Init(Objective) picks the content from the type of the objective's owner, and Init(id, isEntity)
 * chooses directly. InitItem shows the item's name and maker with the producer's icon. InitEntity
 * shows the entity's name and info with up to three recipe icons. OnShow subscribes to
 * window-closed events, wires the shadow button and positions the hint; OnHide undoes those steps
 * and clears the icons.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UIQuestHint : WindowBase, IPointerClickHandler
{
	#region Fields

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;
    public RectTransform hintTransform;
    public RectTransform hintBG;
    public Button hintShadow;
    public GUIList ItemsList;

    private Canvas _myCanvas;
    private const string LocaleKey = "made_by";

    #endregion Fields

    #region Public methods

    public override void OnHide()
    {
        GUIManager.OnWindowClosed -= UIManager_OnWindowClosed;
        hintShadow.onClick.RemoveAllListeners();
        // The shadow is put back under this window when the hint hides.
        hintShadow.transform.SetParent(transform);
        ItemsList.Clear();
        base.OnHide();
    }

    public override void OnShow()
    {
        GUIManager.OnWindowClosed += UIManager_OnWindowClosed;
        hintShadow.onClick.AddListener(() => OnPointerClick());
        SetPosition();
        base.OnShow();
    }

    protected override void Awake()
    {
        _myCanvas = GUIManager.Instanse.Canvas;
        base.Awake();
    }

    private void UIManager_OnWindowClosed(WindowBase obj)
    {
        Close();
    }

    public void OnPointerClick(PointerEventData eventData = null)
    {
        Close();
    }
	
    public void SetPosition()
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _myCanvas.transform as RectTransform,
            Input.mousePosition,
            _myCanvas.worldCamera,
            out localPoint);
        // The pointer is turned into canvas-local coordinates, then into a world position for
        // hintTransform.
        localPoint = _myCanvas.transform.TransformPoint(localPoint);
        var width = hintBG.rect.width;
        // Near the left edge the hint opens to the right of the pointer. With hintBG 300 wide, a
        // pointer at x 200 (below 340) gets pivot x -0.25, which leaves a quarter-width gap to the
        // right. A pointer at x 500 gets pivot x 1.25, placing the hint on the left.
        if (Input.mousePosition.x < width + 40)
        {
            hintTransform.pivot = new Vector2(-0.25f, 0.5f);
        }
        else
        {
            hintTransform.pivot = new Vector2(1.25f, 0.5f);
        }
        hintTransform.transform.position = localPoint;
    }

    #endregion Public methods

    #region Show methods

    public void Init(QuestActions.Objective obj)
    {
        // The title stays hidden unless one of the owner types matches; a clicker with no drops
        // shows only the description.
        titleText.gameObject.SetActive(false);
        Open();

        if (obj.Owner is QuestLogicUseRecipe)
        {
            var item = (QuestLogicUseRecipe)obj.Owner;
            InitItem(item.Item.id);
        }
        else if (obj.Owner is QuestLogicBuild)
        {
            var entity = (QuestLogicBuild)obj.Owner;
            InitEntity(entity.Data.id);
        }
        else if (obj.Owner is QuestLogicUseClicker)
        {
            var item = (QuestLogicUseClicker)obj.Owner;
            var types = item.ClickerTypes;
            // Only the first clicker type and its first dropped item are used.
            var dropedItems = ToolsDropper.GetAllDropItems(types.Get(0));
            if (dropedItems != null && dropedItems.Length > 0)
                InitItem(dropedItems[0].Data.id);
        }
        // A null Hint becomes an empty string.
        descriptionText.text = obj.Hint ?? string.Empty;
    }

    public void Init(int id, bool isEntity)
    {
        Open();
        if (isEntity)
            InitEntity(id);
        else
            InitItem(id);
    }

    private void InitProducer(Sprite icon)
    {
        // The producer icon always takes list element 0.
        UIItemsSprite item = ItemsList.getElement(0, true) as UIItemsSprite;
        item.Init(icon);
    }

    private void InitItem(int id)
    {
        titleText.gameObject.SetActive(true);
        var producer = EntityDatabase.instance.GetProducer(id);
        var recipe = ItemDatabase.instance[id].GetRecipe(producer);
        // The title uses the same rule as UIHintInterface: a yield above 1 adds a second line such
        // as "x3".
        titleText.text = recipe != null && recipe.Item.Count > 1 ? ItemDatabase.instance[id].name.CapitalLocalize() + "\r\nx" + recipe.Item.Count : ItemDatabase.instance[id].name.CapitalLocalize();
        descriptionText.gameObject.SetActive(true);
        // With a producer, the description names the maker through the "made_by" key; otherwise it
        // shows the item's info description.
        descriptionText.text = producer != null ? Language.Get(LocaleKey, producer.name.CapitalLocalize()) : ItemDatabase.instance[id].GetDecription(ItemDescription.Type.info);

        if (producer != null)
            InitProducer(producer.icon);
    }

    private void InitEntity(int id)
    {
        titleText.gameObject.SetActive(true);
        var entity = EntityDatabase.instance[id];
        titleText.text = entity.name.CapitalLocalize();
        descriptionText.gameObject.SetActive(true);
        descriptionText.text = (entity.name + "_info").Localize();
        // Entities without ComponentJobQueueSettings get no recipe icons.
        var renipeProducer = entity.GetSettings<ComponentJobQueueSettings>();
        if (renipeProducer != null)
        {
            InitReciept(renipeProducer.RecipeList);
        }
    }

    private void InitReciept(List<ItemCraftData> st)
    {
        // The entity's recipe list is sorted in place before the first icons are chosen.
        st.Sort();
        if (st != null && st.Count > 0)
        {
            UIItemsSprite item;
            // At most three icons are shown; five recipes give three icons.
            int cnt = st.Count > 3 ? 3 : st.Count;
            for (int i = 0; i < cnt; i++)
            {
                item = ItemsList.getElement(i, true) as UIItemsSprite;
                item.Init(ItemDatabase.instance[st[i].Item.id].icon);
            }
        }
    }

    #endregion Show methods
}
