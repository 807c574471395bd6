/*
 * Feed window for sowing and harvesting: while a recipe or basket icon is dragged over the world,
 * each hovered entity sharing the target's category gets a job queued or its drop claimed.
 * Entities whose ingredients can't be taken from the inventory go into the base class's start
 * queue and are paid for together at drag end. The collected-item list stops an entity being
 * handled twice in one drag.
 */
using System;
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

using UnityEngine;
using UnityEngine.UI;

public class SowOrHarwestInterface : UIFeedBase {

  public static event Action<EntityView> OnDrag;
  public static event Action OnDragEnd;


  /// <summary>
  /// Only the harvest sprite is set, from the first target's job settings, so UpdateUI builds just
  /// the basket icon.
  /// </summary>
  protected override void SetUIInfo (ref FeedUIResult _info) {
    _info.HarvestSprite = targetJob.Settings.CollectorImage;
  }

  protected override void DragHandle ( GameObject _object, int _reciepeId ) {
    var entityView = _object.GetComponent<EntityView>();

    if ( entityView != null ) {
      if ( target.EntityData.Category == entityView.Entity.EntityData.Category ) {
        OnDrag.Execute(entityView);
        OnRecieptEnter( _reciepeId, entityView.Entity );
      }
      HidePanelAndItems();
    }
  }

  void OnRecieptEnter ( int id, EntityBase entity ) {
    // A positive id is a recipe; zero or below is the basket icon, which claims drops instead.
    if( id > 0) {
      if ( entity.EntityDataActual != target.EntityDataActual ) return;
      // Skipped when already handled this drag, or, for farms before anything is collected, when
      // not one of the window's targets.
      if ( IsInCollectedItem(entity)|| (entity.EntityData.Category == EntityCategory.Farm && !IsCollected && targets.IndexOf (entity) < 0))return;
      var job = entity.GetData <ComponentJobQueueData>();
      var jobs = job.GetJobs();

      // There is room while the job count does not exceed the queue slots, e.g. with 2 slots up to
      // 2 existing jobs still admit one more.
      if ( jobs == null || jobs.Count < job.GetQueueSlots() + 1) {
        if( !job.GotDrop()) {
          var targetItems = new List<Item>();
          var components = ItemDatabase.instance[id].GetRecipe(entity).Components;
          foreach ( var item in components ) {
            // The component matching the recipe's own id is left out only when
            // EntityFarm.IsAllSpent holds for its data.
            if ( item.id != id || !EntityFarm.IsAllSpent(item.Data)) {
              targetItems.Add(new Item(item.id, (int) item.Count ));
            }
          }

          var isOk = Player.Current.Items.RemoveItems ( targetItems, entity.ViewGameObject, StatisticTag.RECIPE, DisplayType.Normal );
          // On failure the entity waits in the start queue, shown with the first component's icon,
          // until paid for at drag end; either way it is marked collected.
          if ( isOk ) {
            AddJob ( id, entity );
          } else {
            StartQueueAdd( entity, components[0].Data.icon );
          }
          AddInCollectedItem( entity );
        }
      }
    } else {
      OnBasketEnter ( entity );
    }
  }

  protected override void ReciepeDragEnd (int _id) {
    if ( startQueue != null ) {
      StartQueueJobStart(_id);
      StartQueueClear();
    }
    OnDragEnd.Execute();
    Close();
  }

  void OnBasketEnter ( EntityBase entity ) {
    var job = entity.GetData <ComponentJobQueueData>();

    if ( !job.GotDrop()) {
      return;
    }

    if ( !job.ClaimDropAll( true ) ) {
      UIExtendStorageInterface.Show(job.GetDrop()[0]);
    }
  }

  void AddJob ( int id, EntityBase entity ) {
    entity.GetData<ComponentJobQueueData>().AddJob( ItemDatabase.instance[id] );
  }
}
