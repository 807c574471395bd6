/*
 * Cutscene character that stands on the map as a fixed, dynamic object in a hungry, sad animation.
 * Its required building is the parent of the first shop pack of its entity data. Clicking it
 * outside IDLE state shows that building's icon in a bubble and its minimum level as floating
 * text, stops any walk and plays a click animation. Its view gets a manually initialized Unit,
 * adding one if the prefab lacks it, and every state change stops walking.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class _EntityCutscenePanda : EntityBase
{
    protected ComponentAnimatorData Anim;
    protected ComponentMapObjectData Map;

    protected Unit unit;

    EntityData RequiredBuilding;

    protected override void Init()
    {
        Map = GetData<ComponentMapObjectData>();

        Map.IsDraggable = false;

		Map.IsDynamic = true;

        Anim = GetData<ComponentAnimatorData>();

        Anim.SetBool("IsHungry", true);
        Anim.SetBool("IsReady", false);

        Map.OnSelectSecond += _b =>
        {
            if (CurrentEntityState != EntityState.IDLE)
            {
                Bubbles.ShowIcon(BubbleNode, RequiredBuilding.icon, 2);
                SoaringText.instance.Init(RequiredBuilding.GetMinLevel());

                unit.StopWalking();
                Anim.SetTrigger("Click");
            }
        };

        // This assumes the entity data has at least one shop pack. The click handler above reads
        // RequiredBuilding, so it relies on this assignment.
        RequiredBuilding = EntityData.shopPacks.First().Parent;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        GameObject r = UnityEngine.Object.Instantiate(_entity.prefab);

        unit = r.GetComponent<Unit>();
        // The prefab may lack a Unit, so one is added and initialized manually. The returned
        // object is the Unit's GameObject.
        if (unit == null) unit = r.AddComponent<Unit>();
        unit.InitManual();

        return unit.gameObject;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        Anim.SwitchToState("Sad1");
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        if (unit != null) unit.StopWalking();

        return _newState;
    }
}
