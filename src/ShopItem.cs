/*
 * Drives one row of the shop's pooled scroll list. The row shows an entity's icon, name, buy
 * status, count and price, and a buyable row can be dragged out to place the entity in the world.
 * The pool sets Data and calls OnShow, which builds a ShopItemInfo and applies it through Init.
 * Drags go to the parent ScrollRect until the pointer passes a quarter of the screen width. The
 * shop then closes, a builder draggable appears, and a confirmed build reopens the shop.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Events;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.World;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class ShopItem : GUIItem, IDragHandler, IEndDragHandler, IBeginDragHandler, IPooledScrollPanelItem {

    /// <summary>
    /// Computes every displayed value once in the constructor, so Init only copies them into the
    /// UI.
    /// </summary>
    private class ShopItemInfo : InfoBase {

        public string Name;
        public EntityData.CanBuyInfo Buyable;
        public string Text;
        public Item Price;
        public string Count;

        public ShopItemInfo(EntityData _data)
            : base(_data) {
            Name = _data.name.CapitalLocalize();
            Buyable = EntityHelper.Buyable(_data);
            Price = EntityHelper.Price(_data);
            int Max = EntityHelper.MaxCount(_data);
            // For example, 2 owned of a maximum of 5 gives "2/5"; with no positive maximum the
            // count stays empty.
            Count = Max > 0 ? EntityHelper.Count(_data) + "/" + Max : string.Empty;

            bool bBuy = Buyable == EntityData.CanBuyResult.Success;
            if (!bBuy) {
                string Message = string.Empty;
                // For a level failure, the first shop pack whose maxSelfCount exceeds the owned
                // count of this entity supplies the level shown.
                if ((Buyable & EntityData.CanBuyResult.FailInsufficientLevel) > 0) {
                    foreach (var Pack in _data.shopPacks) {
                        if (Player.Current.Entities.GetEntities(_data).Count < Pack.maxSelfCount && Message == string.Empty) {
                            Message = Pack.level.ToString();
                        }
                    }
                }
                // Falls back to the first pack's level, so shopPacks must not be empty when the
                // entity can't be bought.
                if (Message == string.Empty) {
                    Message = _data.shopPacks[0].level.ToString();
                }

                Text = Language.Format(Buyable.Message.Localize(), Message);
            } else {
                Text = (_data.name + "_info").Localize();
            }            
        }

        public new EntityData Data {
            get {
                return base.Data as EntityData;
            }
            set {
                base.Data = value;
            }
        }
    }

    /// <summary>
    /// Per-row payload held by the pool: the database entry, plus Pump, which asks OnShow to play
    /// the pulse animation.
    /// </summary>
    public class InfoBase {
        public DatabaseEntry Data;
        public bool Pump;

        public InfoBase() {
        }

        public InfoBase(DatabaseEntry _data, bool Pump = false) {
            Data = _data;
            this.Pump = Pump;
        }
    }

    [SerializeField]
    Image image;
    [SerializeField]
	GameObject newBuildingImage;    
    [SerializeField]
    Text title;
    [SerializeField]
    Text text;
    [SerializeField]
    Text price;
    [SerializeField]
    Image coinImage;
    [SerializeField]
    Text count;
    [SerializeField]
    Transform dragger;
    [SerializeField]
    Button parentButton;

    bool newItem;
    ScrollRect scroller;
    const string FreeTag = "free";

    UnityEngine.UI.ScrollRect Scroller {
        get {
            if (scroller == null)
                scroller = GetComponentInParent<ScrollRect>();
            return scroller;
        }
    }

    public EntityData entity {
        get;
        protected set;
    }

    /// <summary>
    /// While false, the icon is greyed and the price and coin are hidden; OnDrag and OnEndDrag also
    /// read it.
    /// </summary>
    bool _active;
    bool active {
        get {
            return _active;
        }
        set {
            _active = value;
            image.material = value ? null : Materials.Get(MaterialType.Grayscale);
            price.enabled = value;
            coinImage.enabled = value;
        }
    }

    bool IsDragging;

    public bool ItemActive {
        get {
            return dragger.gameObject.activeSelf;
        }
        set {
            dragger.gameObject.SetActive(value);
        }
    }
    void Init(ShopItemInfo _info) {
        newItem = Player.Current.IsNewBuilding(_info.Data.id);
        newBuildingImage.SetActive(newItem);

        entity = _info.Data;

        EntityData.CanBuyResult Buyable = _info.Buyable;
        active = Buyable == EntityData.CanBuyResult.Success;

        // Pooled rows are re-initialised with other entities, so old parent links must go.
        parentButton.onClick.RemoveAllListeners();
        // The parent button appears only when a missing parent blocks the purchase and more copies
        // may still be owned.
        if (Buyable == EntityData.CanBuyResult.FailNeedParent && EntityHelper.Count(entity) < EntityHelper.MaxCount(entity)) {
            EntityBuildData pack = entity.GetPack(null);
            if (pack != null && pack.Parent != null) {
                parentButton.gameObject.SetActive(true);
                parentButton.onClick.AddListener(() => {
                    ShopWindow.Show(pack.Parent);
                });
            } else {
                parentButton.gameObject.SetActive(false);
            }
        } else {
            parentButton.gameObject.SetActive(false);
        }

        // Set info
        image.sprite = entity.icon;
        title.text = _info.Name;
        text.text = _info.Text;
        count.text = _info.Count;

        Item itemCost = _info.Price;
        // A zero price is shown as the localized free tag with no coin.
        if (itemCost.Count > 0) {
            coinImage.gameObject.SetActive(true);
            coinImage.sprite = itemCost.Data.icon;
            price.text = itemCost.Count.ToString();
        } else {
            coinImage.gameObject.SetActive(false);
            price.text = FreeTag.CapitalLocalize();
        }
    }

    public void Init(EntityData _ent) {
        Init(new ShopItemInfo(_ent));
    }

    TweenScaleMulti tweener;
    /// <summary>
    /// The pop-in scales the dragger from 0.2 through (1.1, 0.8) and (0.95, 1.1) to full size in
    /// 0.2 s; OnEnable replays it.
    /// </summary>
    void Awake() {
        tweener = dragger.gameObject.AddComponent<TweenScaleMulti>();
        tweener.Stages = new Vector3[] { Vector3.one * 0.2f, new Vector3(1.1f, 0.8f, 1f), new Vector3(0.95f, 1.1f, 1f), Vector3.one };
        tweener.duration = 0.2f;
    }

    void OnEnable() {
        tweener.ResetToBeginning();
        tweener.PlayForward();
    }

    private static readonly Vector2 dragDelta = new Vector2(2f, 0.1f);
    /// <summary>
    /// Compared with pointer x over screen width, e.g. 270 px on a 1080 px wide screen.
    /// </summary>
    const float popTreshold = 0.25f;

    public void OnBeginDrag(PointerEventData eventData) {
        IsDragging = true;
        Scroller.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData) {
        if (!IsDragging)
            return;
        if (!active) {
            Scroller.OnDrag(eventData);
            return;
        }
        // A new drag cancels the return animation so both don't move the dragger.
        if (DragReturnCoroutine != null) {
            StopCoroutine(DragReturnCoroutine);
            DragReturnCoroutine = null;
        }

        Scroller.OnDrag(eventData);

        dragger.localPosition = new Vector2(eventData.position.x - eventData.pressPosition.x, eventData.position.y - eventData.pressPosition.y);
        // Past the threshold the drag ends here and the dragger snaps back; roads use the road
        // builder and everything else the entity builder.
        if (eventData.position.x / Screen.width > popTreshold) {
            openShop = false;
            OnEndDrag(eventData);
            dragger.localPosition = Vector3.zero;

            if (entity.Category == EntityCategory.Road)
                EntityRoadBuilder.CreateDraggable(entity);
            else
                EntityBuilder.CreateDraggable(entity);
            // EntityBuilder_OnGlobalBuilt removes this subscription once a confirm for this entity
            // arrives.
            EntityBuilder.OnGlobalConfirm += EntityBuilder_OnGlobalBuilt;

            GUIManager.Instanse.GetWindow<ShopWindow>().Close();
        } else {
            // Short of the threshold the offset is damped: a 100 px rightward drag shows 100^0.65
            // × 2 ≈ 40 px, and y is cut to a tenth.
            dragger.localPosition = new Vector3(Mathf.Pow(Mathf.Abs(dragger.localPosition.x), .65f) * Mathf.Sign(dragger.localPosition.x) * dragDelta.x, dragger.localPosition.y * dragDelta.y);
        }
    }

    void EntityBuilder_OnGlobalBuilt(EntityBase entityBase, bool built) {
        if (entity != entityBase.EntityData)
            return;
        EntityBuilder.OnGlobalConfirm -= EntityBuilder_OnGlobalBuilt;
        if (built) {
            OpenShop();
        }
    }

    bool openShop;

    /// <summary>
    /// openShop blocks a second reopen; it is reset only when a later drag crosses the threshold.
    /// The shop is closed at once either way, and shown again only while the entity is still
    /// buyable.
    /// </summary>
    public void OpenShop() {
        if (openShop)
            return;

        EntityData.CanBuyResult Buyable = EntityHelper.Buyable(entity);
        active = Buyable == EntityData.CanBuyResult.Success;

        if (active) {
            openShop = true;
            GUIManager.Instanse.GetWindow<ShopWindow>().CloseNow();
            ShopWindow.Show();
        } else {
            GUIManager.Instanse.GetWindow<ShopWindow>().CloseNow();
        }
    }
    public void OnEndDrag(PointerEventData eventData) {
        if (!IsDragging)
            return;
        Scroller.OnEndDrag(eventData);
        IsDragging = false;
        // Only buyable rows moved the dragger; the null check allows one return coroutine at a
        // time.
        if (active)
            if (DragReturnCoroutine == null)
                DragReturnCoroutine = StartCoroutine(DragReturn());
    }

    Coroutine DragReturnCoroutine;

    /// <summary>
    /// Shrinks the offset to a tenth each frame, e.g. 40 → 4 → 0.4 → 0.04, then snaps it to zero.
    /// </summary>
    IEnumerator DragReturn() {
        while (dragger.localPosition.magnitude > 0.1f) {
            dragger.localPosition = dragger.localPosition * 0.1f;
            yield return null;
        }
        dragger.localPosition = Vector3.zero;
    }

    public void HideBage() {
        if (newItem)
            newBuildingImage.SetActive(transform.position.y < 2.6f);
    }

    public void HideItem() {
        // The dragger stays visible only strictly between world y -5.5 and 5.5.
        ItemActive = transform.position.y > -5.5f & transform.position.y < 5.5f;
    }


    InfoBase data;
    public object Data {
        get {
            return data;
        }
        set {
            data = (InfoBase)value;
        }
    }
    public void OnShow() {
        // A bare InfoBase is replaced by a ShopItemInfo for its entry that keeps the Pump flag;
        // null data leaves the row unchanged.
        if (data is ShopItemInfo) {
            Init((ShopItemInfo)data);
            return;
        } else if (data != null) {
            bool InfoPump = data.Pump;
            data = new ShopItemInfo(data.Data as EntityData);
            data.Pump = InfoPump;
            Init((ShopItemInfo)data);
            if (data.Pump) {
                ShowAnimation();
            }
        }
    }

    public void OnHide() {

    }

    #region IPooledScrollPanelItem implementation
    GameObject IPooledScrollPanelItem.gameObject {
        get {
            return gameObject;
        }
    }

    Transform IPooledScrollPanelItem.transform {
        get {
            return transform;
        }
    }
    #endregion

    public void ShowAnimation() {
        StartCoroutine(Wait());
    }

    IEnumerator Wait() {
        yield return new WaitForSeconds(0.5f);
        TweenScaleMulti.Begin(gameObject, 0.5f, Vector3.one, new Vector3(.95f, .95f, 1), new Vector3(1.1f, 1.1f, 1), Vector3.one);
    }
}
