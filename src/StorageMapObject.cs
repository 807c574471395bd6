/*
 * Shows the storage interface whenever this map object is tapped.
 */
using UnityEngine;

public class StorageMapObject : MapObject
{
    public override void OnTap()
    {
        UIStorageInterface.Show();
    }
}
