using Mimenia.SDK.Entities;
using Mimenia.SDK.Resources;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Holds the prefab for one entity level.
    /// </summary>
    [System.Serializable]
    public class EntityLevelData
    {
        public EntityBase entityLevelPrefab;
    }
}
