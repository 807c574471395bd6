/*
 * Base window for feed panels aimed at one or more entities: Open stores the entity, OnShow makes
 * this the current window, binds it through Init and subscribes to recipe drag events, and OnHide
 * undoes both. Init caches each target's job queue data and rebuilds the UI when a job finishes,
 * asking the subclass through SetUIInfo what to show. A recipe drag start runs a coroutine that
 * passes the objects under the pointer to DragHandle each frame until the mouse button is
 * released.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using System.Collections.Generic;
using JetBrains.Annotations;
using Mimenia.SDK.Plugins;



public abstract class UIFeedBase : WindowBase, ITargetedWindow {

	/// <summary>
	/// Filled by SetUIInfo; a field left null means that part of the panel is not built.
	/// </summary>
	protected class FeedUIResult {
        [CanBeNull] public Sprite HarvestSprite;
        [CanBeNull] public List<ItemCraftData> Receipes;
        [CanBeNull] public ComponentJobQueueData[] ProgressbarTargets;
	}

	#region variables
	public enum ItemCount { One = 1, Two = 2 };

	[SerializeField] private GroupLayoutPool recieptItems;
	[SerializeField] protected GameObject bigBgGameObject;
	[SerializeField] private GameObject smallBgGameObject, arrowAnimator;
    [SerializeField, Tooltip( "Бабл, отображающий над сущностями, добавлеными в очередь на докупку" )]
    private IconBubble loadBubble;

    /// <summary>
    /// The first element is the primary target; the target setter replaces the whole array with
    /// that one entity.
    /// </summary>
    protected EntityBase[] targets;

    /// <summary>
    /// Entities whose ingredients could not be taken during a drag, paid for together in
    /// StartQueueJobStart; null when nothing is queued.
    /// </summary>
    [CanBeNull] protected List <EntityBase> startQueue;

    /// <summary>
    /// Set in OnShow and cleared in OnHide, so GetItemObject only searches a showing window.
    /// </summary>
    public static UIFeedBase CurrentFeedWindow;
    EntityBase _openTarget;
    /// <summary>
    /// Entities already handled during the current drag; cleared when a recipe drag starts.
    /// </summary>
    List <EntityBase> CollectedItem = new List <EntityBase> ();
    #endregion


    #region properties

    public GroupLayoutPool getRecieptItems {
    get {
      return recieptItems;
    }}

    /// <summary>
    /// Parallel to targets: entry i is the job queue data of targets[i], and may be null.
    /// </summary>
    protected ComponentJobQueueData[] targetJobs { get; private set; }

    protected ComponentJobQueueData targetJob {
    get {
      if (targetJobs == null || targetJobs.Length == 0)
        {
            return null;
        }

        return targetJobs[0];
    }}

    protected EntityBase target {
    get {
      if (targets == null || targets.Length == 0)
        {
            return null;
        }

        return targets[0];
    }
    set { targets = new [] { value }; }
    }

  /// <summary>
  /// Walks the current window's pool from element 0 until it yields null, returning the first
  /// element whose DragItemPrefab has the item's id; a null item searches for id -1.
  /// </summary>
  public static GameObject GetItemObject([CanBeNull] ItemData _item) {
    if (CurrentFeedWindow == null)
    {
        return null;
    }

    var pool = CurrentFeedWindow.recieptItems;

    int id = _item != null ? _item.id : -1;
    int i = 0;
    var findGameObject = pool.getElement(i++, false);
    while ( findGameObject != null ) {
      var item = findGameObject.GetComponent<DragItemPrefab>();
      if (item.ItemId == id) {
        return findGameObject.gameObject;
      }

      findGameObject = pool.getElement(i++, false);
    }

    return null;
  }
    #endregion


    #region private methods

    protected void SetAxis (bool vertical) {
    recieptItems.GetComponent<GridLayoutGroup>().startAxis = vertical ?
      GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal;
  }

    /// <summary>
    /// Dragged items stay visible with their background off, unlike Close, which ends their drag.
    /// </summary>
    protected virtual void HidePanelAndItems () {
    HidePanel();
    arrowAnimator.SetActive(false);
    var prefabList = GetComponentsInChildren<DragItemPrefab>();
    foreach ( var item in prefabList ) {
      if ( !item.isDragged ) {
        item.gameObject.SetActive ( false );
      } else {
        item.ActiveBG ( false );
      }
    }
  }

  protected void ShowPanel ( bool showBig ) {
    HidePanel();
    bool isActive = false;
    // The arrow shows if any pool element has no DragItemPrefab or has an active one.
    foreach ( LayoutElement element in recieptItems ) {
      var item = element.GetComponent<DragItemPrefab>();
      if ( item == null || item.Active ) {
        isActive = true;
        break;
      }
    }

    arrowAnimator.gameObject.SetActive( isActive );

    // The big background is used only when asked for and assigned; otherwise the small one, if
    // assigned.
    if (showBig && bigBgGameObject != null) {
      bigBgGameObject.SetActive( true );
    } else if ( smallBgGameObject != null ) {
      smallBgGameObject.SetActive( true );
    }
  }

  protected void HidePanel () {
    if ( smallBgGameObject != null ) smallBgGameObject.SetActive( false );
    if ( bigBgGameObject != null ) bigBgGameObject.SetActive( false );
  }

  #endregion


  #region CollectedItem methods

  protected bool IsInCollectedItem(EntityBase entity) {
    return CollectedItem.Contains( entity );
  }

  protected void AddInCollectedItem (EntityBase addedEntity) {
    CollectedItem.AddOnce(addedEntity);
  }

    protected bool IsCollected { get {
    return CollectedItem.Count > 0;
  }}
    #endregion

    protected void ReciepeDragStart (int _reciepeId) {
    CollectedItem.Clear();
    StartCoroutine ( DragHandlerRoutine ( _reciepeId ) );
  }

  protected virtual bool UseMultiraycast() {
    return false;
  }

  /// <summary>
  /// Runs each frame while the left button is held and ends on release; the multi-raycast branch
  /// handles every object found, last to first.
  /// </summary>
  IEnumerator DragHandlerRoutine ( int _reciepeId ) {

    if ( UseMultiraycast() ) {
      while (Input.GetMouseButton ( 0 )) {
        var find = GameCamera.instance.GetScreenPointObjects();
        for ( int i = find.Length - 1; i >= 0; i-- ) {
          DragHandle ( find[i], _reciepeId );
        }
        yield return null;
      }
    } else {
      while (Input.GetMouseButton ( 0 )) {
        var find = GameCamera.instance.GetScreenPointObject();
        if ( find != null ) {
          DragHandle(find, _reciepeId);
        }

        yield return null;
      }
    }
  }

  protected virtual void ReciepeDragEnd (int _id) {
    Close ();
  }

  #region Start queue

  protected void StartQueueAdd(EntityBase _prod, Sprite _icon) {
    if (startQueue == null) {
      startQueue = new List <EntityBase>();
    }

    startQueue.Add(_prod);

    if (loadBubble == null) {
      return;
    }

    var iconBubble = (IconBubble) Bubbles.BPrefab(loadBubble.gameObject);
    iconBubble.Set( _icon, null );
    Bubbles.ShowCustom(_prod.BubbleNode, "start", iconBubble);
  }

  protected void StartQueueClear() {
    if (startQueue == null) {
      return;
    }


    if (loadBubble != null) {
      foreach (var prod in startQueue) {
        Bubbles.Hide (prod.BubbleNode, "start");
      }
    }

    startQueue = null;
  }

  protected void StartQueueJobStart (int _recipeId) {
    if (startQueue == null) {
      return;
    }

    // The local reference keeps the list for the payment callback, since the caller nulls
    // startQueue through StartQueueClear right after this returns.
    var reference = startQueue;

    var allItem = new List<Item>(4);
    foreach (var entity in reference) {
      var jobdata = entity.GetData <ComponentJobQueueData>();
      // Each entity's recipe components are merged into one list so a single payment covers the
      // whole queue.
      PlayerItems.AddItemsToListWithoutDuplicates (jobdata.Settings.GetRecipe(_recipeId).Components, allItem );
    }

    Payment.Pay(allItem, StatisticTag.MONEYSINK, delegate {
      foreach (var entity in reference) {
        entity.GetData <ComponentJobQueueData>().AddJob( ItemDatabase.instance [_recipeId] );
      }
    },  null, reference[0].ViewGameObject, true);
  }

  #endregion

	#region:')'
	#region static functions
	/// <summary>
	/// One gives a single offset; Two and any other value give two.
	/// </summary>
	public static Vector3[] GetPosition (ItemCount count) {
		switch (count) {
			case ItemCount.One: 
				return new [] { new Vector3(45, 5, 0) };
			case ItemCount.Two: 
			default:
				return new [] { new Vector3(40, 45, 0), new Vector3(0, -60, 0) };
		}
	}
	#endregion
  #endregion


  protected virtual void SetTargets ( EntityBase _entity ) {
    target = _entity;
  }

  public void Init ( EntityBase _entity ) {
    // Removes handlers from the previous targets' jobs before they are replaced, so old jobs stop
    // refreshing this window.
    Unsubscribe();

    if ( _entity == null ) {
      Close();
      return;
    }

    SetTargets( _entity );

    // A SetTargets override may leave targets null, which also closes the window.
    if ( targets == null ) {
      Close();
      return;
    }

    targetJobs = new ComponentJobQueueData[ targets.Length ];
    for ( int i = targets.Length - 1; i >= 0; i-- ) {
      targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();
    }


    foreach ( var job in targetJobs ) {
      if ( job == null ) continue;
      job.OnProduceBegin += OnProduceBegin;
      job.OnProduceFinish += OnProduceEnd;
    }

    UpdateUI( false );
  }

  void OnProduceBegin ( ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob ) {
  }

  /// <summary>
  /// Passing true rebuilds the panel without letting an empty result close it.
  /// </summary>
  void OnProduceEnd ( ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob ) {
    UpdateUI( true );
  }

  protected virtual void UpdateUI(bool _noclose = false) {
    recieptItems.Clear();

    var info = new FeedUIResult();
    SetUIInfo( ref info);

    if ( info.HarvestSprite != null ) {
      InitBasket( info.HarvestSprite );
    }

    if ( info.Receipes != null ) {
      InitReciept( info.Receipes );
    }

    if (!_noclose && info.HarvestSprite == null && info.Receipes == null) {
      Close();
    }



    if ( info.ProgressbarTargets != null ) {
      var progressbar = GetElement <UIProgressInterface>();
      // While this window is open the progress bar opens with popup and secondary flags added,
      // then its own settings are restored.
      if (IsOpened) {
        var tmpSettings = progressbar.Settings;
        progressbar.Settings = tmpSettings | WindowSettingPopup | WindowSettings.Secondary;
        progressbar.Open( info.ProgressbarTargets);
        progressbar.Settings = tmpSettings;
      } else {
        progressbar.Open (info.ProgressbarTargets);
      }
    }
  }

  protected abstract void DragHandle(GameObject _mouseObject, int _reciepeId);

  protected virtual void InitReciept ( List <ItemCraftData> _reciept ) {
    // Pool index 0 holds the basket, so recipe items start at 1; the sort reorders the caller's
    // list in place.
    int i = 1;
    _reciept.Sort ();
    foreach ( var recipe in _reciept ) {
      var components = recipe.Components;
      var prefab = recieptItems.getElement(i, true).GetComponent <SowItemPrefab>();
      // The icon is the first component's id, or the crafted item's id when the recipe has no
      // components.
      prefab.Init( components.Count == 0 ? recipe.Item.id : components[0].id, recipe.Item.id, target, true );
      prefab.transform.localPosition = GetPosition( ItemCount.One ) [ 0 ];
      i++;
    }
  }

  protected abstract void SetUIInfo(ref FeedUIResult _info);

  protected virtual void InitBasket (Sprite _spr)
  {
    var basketIcon = recieptItems.getElement(0).GetComponent <SowItemPrefab>();
    basketIcon.transform.localPosition = GetPosition( ItemCount.One )[0];
    var cat = target.EntityData.Category;
    basketIcon.Init( _spr, cat, true );
  }

  void Unsubscribe() {
    if ( targets == null ) return;
    foreach ( var job in targetJobs ) {
      if ( job == null ) continue;
      job.OnProduceBegin -= OnProduceBegin;
      job.OnProduceFinish -= OnProduceEnd;
    }
  }

  /// <summary>
  /// Items still being dragged get OnEndDrag(null) so their drag ends with the window.
  /// </summary>
  public virtual void Close() {
    base.Close();
    var prefabList = GetComponentsInChildren<DragItemPrefab>();
    foreach ( var item in prefabList ) {
      if ( !item.isDragged ) {
        item.gameObject.SetActive ( false );
      } else {
        item.OnEndDrag( null );
      }
    }
  }

    public override void Open (EntityBase _entity) {
      _openTarget = _entity;
      Open();
  }

  public override void OnShow() {
      CurrentFeedWindow = this;
      Init(_openTarget);
      // Removing before adding keeps a repeated OnShow from registering the handlers twice.
      UIEventManager.onReciepeDragStart -= ReciepeDragStart;
      UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;

      UIEventManager.onReciepeDragStart += ReciepeDragStart;
      UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
  }

  public override void OnHide() {
      CurrentFeedWindow = null;
      UIEventManager.onReciepeDragStart -= ReciepeDragStart;
      UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
    // Drops any unpaid queue and its bubbles, then detaches from the target jobs.
    StartQueueClear();
    Unsubscribe();
  }

  public EntityBase[] GetTargets()
  {
      return targets;
  }
}
