/*
 * Serializable holder for one EntityBase prefab reference, editable in the Unity inspector.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [System.Serializable]
    public class EntityLevelData
    {
        public EntityBase entityLevelPrefab;
    }
}
