/*
 * Ensures a number of entities of one type exist on the map, or instantiates copies of a prefab,
 * at a set position. It can make the results the stage's targets. In entity mode it creates only
 * the shortfall and then moves the views of the entities already present. In GameObject mode it
 * always instantiates Count copies. It records each copy in a static pool keyed by root
 * controller, and RootOnStop destroys those copies when that root stops.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSpawn : TutorialAction
{
    public const string Name = "Entities/Spawn";

    public enum Option
    {
        Entity,
        GameObject
    }

    public Option SpawnType;
    public bool SetTarget;

    /// <summary>
    /// Being a byte, Count ranges from 0 to 255; 0 spawns nothing in either mode.
    /// </summary>
    [Tooltip("Количество сущностей, которые должны быть на карте.")]
    public byte Count = 1;

    [DatabaseEntryFilter]
    public EntityData Entity;
    public GameObject Object;
    [VectorPositioner]
    public Vector3 Position;
    public bool ForcePosition;

    protected override void Begin()
    {
        Vector3 position = Position;

        // Target lists are cleared only when this action is to set the targets.
        if (SetTarget)
        {
            Owner.Targets.Clear();
            Owner.UITargets.Clear();
        }

        switch (SpawnType)
        {
            case Option.Entity:
                {
                    List<EntityBase> spawnedEntities = Player.Current.Entities.GetEntities(Entity);

                    // Creates Count minus the existing count. For example, Count 3 with 1 existing
                    // gives i = 2 and 1, so two entities are created. When the existing count
                    // reaches Count, none are created.
                    for (int i = Count - 1; i >= spawnedEntities.Count; i--)
                    {
                        EntityBase entity = EntityBase.Create(Entity, position);
                        if (SetTarget)
                        {
                            Owner.Targets.Add(entity);
                        }

                        entity.ViewObjectCreate();
                        // ForcePosition re-applies the position after the view is created.
                        if (ForcePosition)
                        {
                            entity.ViewObjectWorldPosition = position;
                        }
                    }

                    // Each pre-existing entity has its view created at the position and, with
                    // SetTarget, is added to the targets after the new ones.
                    foreach (EntityBase entity in spawnedEntities)
                    {
                        entity.ViewObjectCreate(position);
                        if (SetTarget)
                        {
                            Owner.Targets.Add(entity);
                        }
                        if (ForcePosition)
                        {
                            entity.ViewObjectWorldPosition = position;
                        }
                    }
                    break;
                }
            case Option.GameObject:
                {
                    // Removing the handler before adding it keeps one stop subscription per root.
                    Root.OnStopEvent -= RootOnStop;
                    Root.OnStopEvent += RootOnStop;

                    List<GameObject> spawnObject = SpawnPool.GetOrNew(Root);

                    // Each run adds Count new objects, whatever already exists.
                    for (int i = Count - 1; i >= 0; i--)
                    {
                        GameObject spawned = (GameObject)UnityEngine.Object.Instantiate(Object);
                        spawned.transform.position = position;

                        spawnObject.Add(spawned);
                        if (SetTarget)
                        {
                            Owner.UITargets.Add(spawned);
                        }
                    }
                    break;
                }
        }

        if (SetTarget)
        {
            GameCamera.UpdateRestrictions();
        }

        Complete();
    }

    #region static
    /// <summary>
    /// Objects instantiated under each root controller, kept so RootOnStop can destroy them.
    /// </summary>
    private static Dictionary<ITutorialStageController, List<GameObject>> SpawnPool = new Dictionary<ITutorialStageController, List<GameObject>>();

    private static void RootOnStop(ITutorialStageController _tutorialStageController)
    {
        // The handler unsubscribes itself, so the pool entry is processed once per stop.
        _tutorialStageController.OnStopEvent -= RootOnStop;

        List<GameObject> list = SpawnPool.GetOrDefault(_tutorialStageController);
        if (list == null)
        {
            return;
        }

        foreach (GameObject gameObject in list)
        {
            // Entries already destroyed elsewhere are skipped.
            if (gameObject != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
        SpawnPool.Remove(_tutorialStageController);
    }
    #endregion
}
