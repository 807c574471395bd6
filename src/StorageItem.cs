/*
 * A clickable storage cell that shows either an item or an entity. Each Init overload sets the
 * icon and count and clears the other field, so only one of _myItem and entityData is set. For
 * items, the count leaves out units already in UIAborigeneShip's list; for entities, it counts
 * those held in storage. Pointer down selects the item in an active UILoadGoods window. Pointer up
 * either passes on to the base click or opens a hint.
 */
using Mimenia.SDK.Entities;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.Items;

public class StorageItem : ClickableItemPrefab {
    private Item _myItem;
    private EntityData entityData;

    public void Init(Item item)
    {
        ItemData data = ItemDatabase.instance[item.id];
        entityData = null;
        _myItem = item;
        image.sprite = data.icon;
        int itemsInList = UIAborigeneShip.Instance.ItemInListCount(item);
        // Example: with 10 owned and 3 already in the ship's list, the cell shows 7.
        int i = (int) item.Count - itemsInList;
        countText.text = i.ToString();
    }

    public void Init(EntityData entity) {
        _myItem = null;
        entityData = EntityDatabase.instance[entity.id];
        image.sprite = entityData.icon;
        int i = Player.Current.Entities.GetEntitiesInStorage(entityData.id).Count;
        countText.text = i.ToString();
    }

    protected override void ShowHint()
    {
        if (_myItem != null)
        { 
            Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIItemHint>().Init(_myItem, ItemDescription.Type.STORAGE);
        }
        else
        {
            Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIItemHint>().Init(entityData);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        MaximazeIcon();
        if (_myItem != null && UILoadGoods.Instance != null && UILoadGoods.Instance.isActiveAndEnabled)
            UILoadGoods.Instance.SelectItem(_myItem.Data);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        // A release that ends a drag does nothing, so scrolling the list triggers neither a click
        // nor a hint.
        if (eventData.dragging)
        { 
            return;
        }

        if (UILoadGoods.Instance != null && UILoadGoods.Instance.isActiveAndEnabled)
            base.OnPointerUp(eventData);
        else
            ShowHint();
    }
}
