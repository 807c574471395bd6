/*
 * Gives each visible Nest entity that is an EntityYard one animal bubble. The static yards list
 * records which entities already have one. An entity leaves the list when its view turns
 * invisible, and the whole list is cleared before a player load, so bubbles are created again
 * afterward.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public static class AnimalBubbleCreator
{
    private static readonly List<EntityBase> yards = new List<EntityBase>();

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        EntityBase.OnEntityVisibility += EntityYardOnOnEntityVisibility;
        Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
    }

    private static void EntityYardOnOnEntityVisibility(EntityView entityView, bool b)
    {
        if (entityView.Entity.EntityData.Category != EntityCategory.Nest) return;

        if (b)
            Create(entityView.Entity);
        else
            yards.Remove(entityView.Entity);
    }

    private static void PlayerOnOnBeforeLoad(Player player, bool b)
    {
        yards.Clear();
    }

    private static void Create(EntityBase entityBase)
    {
        // Skips entities that already have a bubble, that have no view object, or that are not
        // yards.
        if (yards.Contains(entityBase) || entityBase.ViewObject == null || !(entityBase is EntityYard yard))
            return;
        
        Bubbles.ShowCustom(entityBase.BubbleNode, Bubbles.BAnimal(yard));
        yards.Add(entityBase);
    }
}
