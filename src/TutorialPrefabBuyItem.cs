/*
 * Walks the player through buying one entity from the shop and placing it on the map, then
 * completes the tutorial step. OnBegin works out the target count, subscribes to shop, builder,
 * map and inventory events, and picks a starting State. Each event handler updates that State or
 * the visibility flag and calls UpdateStage, which first clears every hint and then redraws the
 * message, arrow, hand and camera limits for the current step. Finisher either loops back to
 * Shopping while more copies are needed or moves the built object near PreferedPosition and ends.
 * OnEnd removes the handlers and the temporary marker object.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Extend;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;
using UnityEngine;

public class TutorialPrefabBuyItem : TutorialPrefab
{
    
    public const string Name = "Entities/BuyEntity";
    public const string Description = "Последовательность действий для покупки предмета в магазине";
    
    [Header("Base")]
    public EntityData Entity;
    /// <summary>
    /// When true, CanBuy also fails while Entity.CanBuy does not return Success, so the step
    /// completes at begin, or stops looping after a build, instead of waiting for the player to
    /// afford it.
    /// </summary>
    public bool QuitIsUnbuyable = false;
    
    [Tooltip("Требуемое количество сущностей на карте. Если ввести отрицательное число, то будет (Текущее количество - Число). Т.е. -1 - это купить ещё одно здание.")]
    public int DesiredCount = -1;
    /// <summary>
    /// When set, each successful build replaces the owner's target list with the new object, so
    /// later steps act on it.
    /// </summary>
    public bool AutoTarget = true;
    public bool AutoCloseShop = true;

    /// <summary>
    /// Only when this is set does OnBegin create preferedPositionTrans; every other use of the
    /// preferred position checks that transform for null.
    /// </summary>
    public bool UsePreferedPosition;
    [VectorPositioner]
    public Vector3 PreferedPosition;
    /// <summary>
    /// Temporary scene object that marks the preferred spot and parents the faded preview; created
    /// once in OnBegin, reused while it exists, destroyed in OnEnd.
    /// </summary>
    Transform preferedPositionTrans;
    
    [Header("Text")]
    public StringLocale TextClickShop;
    public StringLocale TextSelectCategory; 
    public StringLocale TextSelectSubcategory;
    public StringLocale TextBuyObject;
    public StringLocale TextConfirmBought;
    [HideInInspector]
    public GameObject SpeakerObject;
    
    
    [Header("Misc")]
    public bool UnblockOpenPart;
    public OpenType AutoOpen;
    /// <summary>
    /// Off leaves the shop alone; OpenShop opens it on the entity in OnBegin; CategorySelect
    /// switches to the entity's category each time the shop opens.
    /// </summary>
    public enum OpenType
    {
        Off,
        CategorySelect,
        OpenShop,
    }
    
    
    //vars
    State state;
    /// <summary>
    /// WaitForAvailable and Shopping share the same shop hints in UpdateStage; the difference is
    /// that CheckAvailable only acts in WaitForAvailable, moving to Shopping once the entity
    /// becomes buyable.
    /// </summary>
    enum State
    {
        WaitForAvailable,
        Shopping,
        Placing,
        End,
    }
    /// <summary>
    /// Category and subcategory location of Entity in the shop, looked up once in OnBegin and used
    /// for every selection check and hint target.
    /// </summary>
    ShopWindow.ShopItemPath path;
    /// <summary>
    /// The builder reported by OnPlaced; the Placing branch of UpdateStage reads its view object,
    /// so Placing is only entered after this is set.
    /// </summary>
    EntityBuilder builder;
    /// <summary>
    /// Absolute entity count that CanBuy compares against, fixed at begin from DesiredCount.
    /// </summary>
    int desiredCountTemp;

    /// <summary>
    /// Raised with this instance's name when a drag of an unplaced builder for Entity is cancelled.
    /// </summary>
    public static event Action<string> TutorialPurchaseActionFail;

    protected override string Autoname()
    {
        if (Entity == null)
            return base.Autoname();
        
        return base.Autoname() + ": " + Entity.name;
    }

    protected override void OnBegin()
    {
        Owner.Targets.Clear();
        Owner.UITargets.Clear();

        // Must be computed before CanBuy, which compares the owned count with this value.
        desiredCountTemp = DesiredCount > 0 ?
            DesiredCount : Player.Current.Entities.GetEntities(Entity).Count - DesiredCount;
        
        // Returns before any subscription, so an already satisfied step completes without touching
        // the shop or camera.
        if (!CanBuy())
        {
            Complete();
            return;
        }
        
        // The marker is created only once and then positioned by snapping PreferedPosition to the
        // nav grid.
        if (UsePreferedPosition && preferedPositionTrans == null)
        {
            preferedPositionTrans = (new GameObject("temp")).transform;
            UpdatePreferedPosition();
        }

        builder = default;
        // NotAllowed can veto drag cancels while the camera restrictions include Move.
        Map.BeforeDragCancel += NotAllowed;
        EntityBuilder.OnGlobalPlaced += OnPlaced;

        // Entities with a build time finish through the confirm event, the others through the
        // built event; both end in OnBuilt and Finisher.
        if(Entity.GetBuildTime(Player.Current) > 0)
            EntityBuilder.OnGlobalConfirm += OnBought;
        else
            EntityBuilder.OnGlobalBuilt += OnBuilt;
        
        ShopWindow.instance.OnThisOpened += OnShopOpen;
        ShopWindow.instance.OnThisClosed += UpdateStage;
        ShopWindow.OnCategoryChanged += OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged += OnCategoryChanged;
        
        Player.Current.Items.ItemsUpdatedEvent += CheckAvailable;
        Map.BeforeDragCancel += OnMissplaced;
        
        // The player may lack resources at begin; in that case hints are still shown and
        // CheckAvailable switches to Shopping later.
        state = Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success ? 
            State.Shopping : State.WaitForAvailable;
        
        path = ShopWindow.instance.GetItemPath(Entity);
        
        AddStage<TutorialActionPause>();

        if (AutoOpen == OpenType.OpenShop)
            ShopWindow.Show(Entity);
        
        UpdateStage();
    }

    private void OnCategoryChanged()
    {
        // Re-evaluated whenever the category or subcategory changes, since the item list then
        // holds a different set of entries.
        ElementVisible = 
            ShopWindow.instance.items.Find(Match, false) != null;
        
        UpdateStage();
    }

    private bool Match(object _o)
    {
        // The list entries are expected to be ShopItem.InfoBase; any other type makes this cast
        // throw.
        var _itemInfo = (ShopItem.InfoBase) _o;
        return _itemInfo.Data == Entity;
    }


    void OnShopOpen()
    {
        if(AutoOpen == OpenType.CategorySelect)
            ShopWindow.instance.changeCategory(Entity);
    }

    
    protected override void OnEnd()
    {
        //Remove effects
        if(preferedPositionTrans != null)
            Destroy(preferedPositionTrans.gameObject);
        
        if(AutoCloseShop)
            ShopWindow.instance.Close();
        UITutorialInterface.Hide(true);
        FloatingGUI.Hide(Root);

        // Every handler added in OnBegin or UpdateStage is removed here; removing a handler that
        // was never added, as when OnBegin completed early, does nothing.
        EntityBuilder.OnGlobalPlaced -= OnPlaced;
        EntityBuilder.OnGlobalConfirm -= OnBought;
        EntityBuilder.OnGlobalBuilt -= OnBuilt;
        Map.BeforeDragCancel -= NotAllowed;
        ShopWindow.instance.OnThisOpened -= OnShopOpen;
        ShopWindow.instance.OnThisClosed -= UpdateStage;
        ShopWindow.OnCategoryChanged -= OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged -= OnCategoryChanged;
        
        Player.Current.Items.ItemsUpdatedEvent -= CheckAvailable;
        Map.BeforeDragCancel -= OnMissplaced;
        
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
    }
    
    bool CanBuy()
    {
        // Enough copies already exist, e.g. 4 owned with a target of 4.
        if (Player.Current.Entities.GetEntities(Entity).Count >= desiredCountTemp) 
            return false;
        
        if (QuitIsUnbuyable && Entity.CanBuy(Player.Current) != EntityData.CanBuyResult.Success)
            return false;
        
        return true;
    }

    private void CheckAvailable(int obj1, int obj2, Mimenia.SDK.Plugins.StatisticTag obj3)
    {
        // Inventory updates are ignored once shopping or placing has started.
        if (state != State.WaitForAvailable)
            return;
        
        if (Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success)
        {
            state = State.Shopping;
            UpdateStage();
        }
    }

    protected override StateRes OnStageChangedLast()
    {
        UITutorialInterface.Hide(false);
        return StateRes.Continue;
    }
    

    /// <summary>
    /// Shows one tutorial text either as a bubble over the speaker/target or in the fixed tutorial
    /// panel; an unassigned string shows nothing.
    /// </summary>
    void ShowMessage(StringLocale _str, UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.Top)
    {
        if(!_str.IsAssigned())
            return;

        // An over-head bubble would sit behind an open window, so the panel in the top-left corner
        // is used instead.
        if (_position == UITutorialInterface.TutorialPosition.OverHead &&
            GUIManager.Instance.AnyWindowsOpened())
            _position = UITutorialInterface.TutorialPosition.TopLeft;

        var target = BubbleDialog.GetTarget(
            Targets.First(),
            SpeakerObject
        );
        
        if (_position != UITutorialInterface.TutorialPosition.OverHead ||
            target == null)
        {
            // The cast to object makes this a plain reference check; when no target is found the
            // speaker object is handed to the panel.
            UITutorialInterface.Show((string) _str, null, _position, TriLogic.Any, (object)target == null ? (UnityEngine.Object)SpeakerObject : target );
        }
        else
        {
            BubbleDialog.Show(target, Root, (string) _str);
        }
    }
    
    void UpdateStage()
    {
        // Events can still arrive after completion; this guard keeps them from redrawing hints.
        if(IsComplete)
            return;
        
        UITutorialInterface.Hide(true);
        BubbleDialog.Hide(Root);
        FloatingGUI.Hide(Root);
        GameCamera.Disallow(this);
        // Item show/hide handlers are removed on every call and re-added only in the final shop
        // branch, so they never stack up.
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;

        switch (state)
        {
            case State.WaitForAvailable:
            case State.Shopping:
            {
                // The shop-related hints are chosen from the outermost missing step inward: open
                // the shop, select the category, select the subcategory, then drag the item.
                if (!ShopWindow.instance.IsOpened || ShopWindow.instance.isLoading)
                {

                    ShowPosition(false);
                    ShowMessage(TextClickShop, UITutorialInterface.TutorialPosition.OverHead);
                    FloatingGUI.ArrowShow(Root, ShopButton.Instance.transform, Vector3.right, _rotation: -90);
                    // With UnblockOpenPart the Move, MoveBack, Sprite and Zoom flags are passed in
                    // addition to allowing the shop button; otherwise 0 is passed and only the
                    // shop button is allowed.
                    GameCamera.Allow(this, UnblockOpenPart ? 
                        GameCamera.Restrictions.Move | 
                        GameCamera.Restrictions.MoveBack |
                        GameCamera.Restrictions.Sprite | 
                        GameCamera.Restrictions.Zoom : 0, 
                        null, 
                        ShopButton.Instance.gameObject);
                    
                } else if (!ShopWindow.instance.IsCategorySelected(path))
                {

                    // The preview is hidden while the player is still navigating the shop menus.
                    ShowPosition(false);
                    ShowMessage(TextSelectCategory, UITutorialInterface.TutorialPosition.TopRight);
                    var obj = ShopWindow.instance.GetCategoryObject(path).gameObject;
                    FloatingGUI.ArrowShow(Root, obj.transform, Vector3.right, _rotation: -90);
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, obj);
                }
                else if (!ShopWindow.instance.IsSubcatSelected(path))
                {
                    ShowPosition(false);
                    var obj = ShopWindow.instance.GetSubcategoryObject(path);
                    ShowMessage(TextSelectSubcategory, UITutorialInterface.TutorialPosition.TopRight);
                    FloatingGUI.ArrowShow(Root, obj.transform, Vector3.right, _rotation: -90);
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, obj.gameObject);
                }
                else
                {
                    // From here the item's scroll entry can be pooled out or back in; these
                    // handlers update ElementVisible and redraw.
                    ShopWindow.instance.items.OnItemHide += OnTargetHidden;
                    ShopWindow.instance.items.OnItemShow += OnTargetShown;
                    
                    if (ElementVisible)
                    {
                        var item = ShopWindow.instance.GetItemObject(path);
                        // The entry can be missing even when visible; the method stops here,
                        // leaving the hints cleared.
                        if (item == null)
                            return;
                        var itemTrans = item.transform;
                        FloatingGUI.HandBegin(Root, itemTrans, Easing.easeInOutBack);
                        
                        // Without a preferred spot, the hand points at the first existing entity
                        // of the parent type, or at a fixed offset from the item when there is
                        // none.
                        if (preferedPositionTrans == null)
                        {
                            var entities = Player.Current.Entities.GetEntities(
                                Entity.GetParent(Player.Current));
                            
                            if (entities.Count == 0)
                            {
                                FloatingGUI.HandAppend(Root, itemTrans, _offset: new Vector3(3f, -1f));
                            }
                            else
                            {
                                GameCamera.instance.Show(entities[0].ViewObjectWorldPosition);
                                FloatingGUI.HandAppend(Root, entities[0].ViewObjectTransform);
                            }
                        }
                        else
                        {
                            // With a preferred spot, the faded preview is shown there and the
                            // camera moves in close on it.
                            ShowPosition(true);
                            
                            GameCamera.instance.Show(PreferedPosition);
                            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
                            FloatingGUI.HandAppend(Root, preferedPositionTrans);
                        }

                        // Only the item and its parent container stay interactive, so the player
                        // can start the drag and nothing else.
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null, itemTrans.gameObject,
                            itemTrans.parent.gameObject);
                        ShowMessage(TextBuyObject, UITutorialInterface.TutorialPosition.TopRight);
                    }
                    else
                    {
                        // While the item is scrolled out of view only the scroller content is
                        // allowed, letting the player scroll it back.
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null,
                            ShopWindow.instance.items.Scroller.content.gameObject);
                    }
                }
                break;
            }
            case State.Placing:
            {
                // No position argument, so the panel uses the top position.
                ShowMessage(TextConfirmBought);
                ShowPosition(true);

                // The hand runs from the dragged object to the marker, or to the first parent-type
                // entity if there is no marker; with neither no hand is drawn.
                if (Map.instance.DraggedObject != null)
                {
                    if (preferedPositionTrans != null) //because if exists - Always show it
                    {
                        FloatingGUI.HandBegin(Root, Map.instance.DraggedObject.transform, Easing.easeInOutBack);
                        FloatingGUI.HandAppend(Root, preferedPositionTrans);
                    }
                    else
                    {
                        var entities = Player.Current.Entities.GetEntities(
                            Entity.GetParent(Player.Current));
                        
                        if (entities.Count > 0)
                        {
                            FloatingGUI.HandBegin(Root, Map.instance.DraggedObject.transform, Easing.easeInOutBack);
                            FloatingGUI.HandAppend(Root, entities[0].ViewObjectTransform);
                        }
                    }
                }
                
                // Only the placed builder and its bubble node remain usable, with the Zoom and
                // Move flags passed.
                GameCamera.Allow(this, GameCamera.Restrictions.Zoom |GameCamera.Restrictions.Move,
                    new EntityBuilder[] { builder }, builder.ViewObject.BubbleNode.gameObject);
                break;
            }
            
        }
    }

    /// <summary>
    /// Starts true and is kept current by OnCategoryChanged and the pooled item show/hide events.
    /// </summary>
    bool ElementVisible = true;
    /// <summary>
    /// Fires for every pooled entry; only the entry for Entity changes visibility and redraws.
    /// </summary>
    private void OnTargetShown(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        var info = (ShopItem.InfoBase) _pooledScrollPanelItem.Data;
        if (info.Data == Entity)
        {
            ElementVisible = true;
            UpdateStage();
        }
    }

    private void OnTargetHidden(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        var info = (ShopItem.InfoBase) _pooledScrollPanelItem.Data;
        if (info.Data == Entity)
        {
            ElementVisible = false;
            UpdateStage();
        }
    }

    /// <summary>
    /// Builders of other entities are ignored so unrelated placements do not advance the step.
    /// </summary>
    void OnPlaced(EntityBuilder _entityBuilder)
    {
        if(_entityBuilder.Entity != Entity)
            return;

        builder = _entityBuilder;
        
        GameCamera.Disallow(this);
        state = State.Placing;
        // Moves the marker to free space near PreferedPosition that fits this builder's map
        // object.
        UpdatePreferedPosition(_entityBuilder);
        UpdateStage();
    }

    /// <summary>
    /// Build-time entities complete through the confirm event; the same checks and Finisher are
    /// reused.
    /// </summary>
    void OnBought(EntityBuilder _entityBuilder, bool _b)
    {
        OnBuilt(_entityBuilder, _b);
    }

    /// <summary>
    /// A builder is matched by the entity it builds, any other object by its EntityData.
    /// </summary>
    void OnBuilt([NotNull] EntityBase _entityBase, bool _b)
    {
        if (_entityBase is EntityBuilder)
        {
            if(((EntityBuilder)_entityBase).Entity != Entity)
                return;
        }
        else if(_entityBase.EntityData != Entity)
            return;
        
        Finisher(_entityBase, _b);
    }

    /// <summary>
    /// Only acts when the second argument is true, something is being dragged, and it is a not yet
    /// set builder of Entity.
    /// </summary>
    private void OnMissplaced(ref bool agr1, bool arg2)
    {
        if (!arg2 || Map.instance.DraggedObject == null)
            return;

        var entityBuilder = Map.instance.DraggedObject.data.Entity as EntityBuilder;
        
        if(entityBuilder == null || entityBuilder.IsSet || 
           !entityBuilder.Entity.Equals(Entity)) return;
        
        TutorialPurchaseActionFail?.Invoke(instanceName);
    }

    /// <summary>
    /// Handles the end of one build: a failure returns to Shopping, success either loops for
    /// another copy or ends the step.
    /// </summary>
    void Finisher(EntityBase _target, bool _success)
    {
        ShowPosition(false);
        
        // A cancelled build sends the player back to the shop hints instead of ending the step.
        if (!_success)
        {
            Debug.Log("It was cancelled! Damn it!");
            state = State.Shopping;
            UpdateStage();
            return;
        }

        //updating targets
        if(AutoTarget)
        {
            // The owner's target list is replaced so it holds only the new object.
            Owner.Targets.Clear();
            Owner.Targets.Add(_target);
        }
        
        //Cycle
        if (CanBuy())
        {
            // More copies are needed, e.g. target 4 with 3 now owned, so the shop hints start
            // again.
            state = State.Shopping;
            UpdateStage();
        }
        else
        {
            //repositioning
            var data = _target.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>();
            // Distance on the map between the preferred spot and where the object actually ended
            // up.
            var dist = (PreferedPosition - _target.ViewObjectWorldPosition).magnitude;
            // The footprint with Y zeroed; e.g. a 2 by 2 size gives a magnitude of about 2.83, so
            // the threshold below is about 2.12.
            var objSize = data.MapSize.SetY(0);
            Vector3 pos;
            // An object ending within three quarters of its footprint diagonal of the preferred
            // spot is moved to a free position found near that spot; farther placements are left
            // where they are.
            if(dist <= objSize.magnitude * .75f && 
                Map.FindFreeSpace(data.mapObject, PreferedPosition, out pos))
               _target.ViewObjectWorldPosition = pos;

            // End is set before TryContinue so later events meet a finished state.
            state = State.End;
            TryContinue();
        }
    }

    /// <summary>
    /// Shows or removes a faded, inert copy of the entity's prefab at the marker; does nothing when
    /// there is no marker.
    /// </summary>
    void ShowPosition(bool _isVisible)
    {
        if (preferedPositionTrans == null)
            return;

        if (_isVisible)
        {
            // One preview at most: an existing child means it is already shown.
            if(preferedPositionTrans.childCount > 0)
                return;
            
            var go = Instantiate(Entity.prefab);
            foreach (var ev in go.GetComponentsInChildren<IEntityView>())
                ev.Init(null, Entity);
            
            var tr = go.transform;
            tr.SetParent(preferedPositionTrans, false);
            tr.localPosition = Vector3.zero;
            // Animation and particle emission are switched off so the preview stays still.
            var anim = go.GetComponentInChildren<Animator>();
            if (anim != null)
                anim.enabled = false;

            var particles = go.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var particle in particles)
            {
                particle.enableEmission = false;
            }
            
            // Includes inactive renderers; each sprite keeps its colour at 0.2 alpha.
            var sprites = go.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var sprite in sprites)
            {
                var col = sprite.color;
                col.a = 0.2f;
                sprite.color = col;
            }
        }
        else if (preferedPositionTrans.childCount > 0)
        {
            Destroy(preferedPositionTrans.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Positions the marker for either the builder being placed or, with no builder, the entity's
    /// default size.
    /// </summary>
    void UpdatePreferedPosition(EntityBase _entityBuilder = null)
    {
        if (preferedPositionTrans == null)
            return;
        
        var pos = PreferedPosition;
        
        // The spot is adjusted to free space that fits the builder's own map object.
        if (_entityBuilder != null)
        {
            Map.FindFreeSpace(_entityBuilder.GetData<ComponentMapObjectData>().mapObject, 
                pos, out pos, 8);
        }
        else
        {
            // Before any builder exists, PreferedPosition is snapped to the nav grid using the
            // size from the entity settings.
            pos = Map.SnapToNavGrid(pos, Entity.GetSettings<ComponentMapObjectSettings>().Size);    
        }
        
        preferedPositionTrans.position = pos;
    }

    /// <summary>
    /// While the camera restrictions include the Move flag, drag cancels are vetoed.
    /// </summary>
    void NotAllowed(ref bool _isAllowed, bool _isFailed)
    {
        if((GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) > 0)
            _isAllowed = false;
    }
}
