using System.Reflection;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Marker base for stored objects whose saved data may be absent.
    /// </summary>
    public abstract class PlayerStoredOptional : PlayerStored
    {

    }

    /// <summary>
    /// Object, that belong to some specific <see cref="Player"/>, and thus will be saved independently
    /// </summary>
    public abstract class PlayerStored : MonoBehaviour, ISerializable<JsonObject>
    {
        /// <summary>
        /// Link to the player, that currently owns this object
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public Player Player;

        /// <summary>
        /// Name of the static field holding the short name for this object
        /// </summary>
        public const string NameShort = "NameShort";

        /// <summary>
        /// Name of the static field holding the full name for this object
        /// </summary>
        public const string NameFull = "NameFull";

        /// <summary>
        /// May return null when there is nothing to store.
        /// </summary>
        [CanBeNull]
        public abstract JsonObject Serialize();
        /// <summary>
        /// Must accept null data.
        /// </summary>
        public abstract void Deserialize([CanBeNull] JsonObject _data);

        public virtual string GetNameShort()
        {
            // Reads the static field named by NameShort, including inherited and non-public ones,
            // so subclasses can declare it privately.
            return this.GetType().GetStaticFieldValue<string>(NameShort,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public virtual string GetNameFull()
        {
            return this.GetType().GetStaticFieldValue<string>(NameFull,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public virtual bool CanSave()
        {
            // Only the active player's objects are saved; reference comparison, not equality.
            return object.ReferenceEquals(Player.Active, Player);
        }

        public virtual void OnActivated()
        {

        }

        public virtual void OnDeactivated()
        {

        }

        public virtual void BeforeDeserialize()
        {

        }
    }

}
