/*
 * Saves and restores which areas are unlocked as a list of indices under key "o". Both load paths
 * clear AreaManager.unlockedAreas and then call ApplyAreasToMap, which adds default unlocks back
 * and refreshes colliders.
 */
using Mimenia.SDK;
using Mimenia.SDK.Plugins.Backup;
using UnityEngine;

public class AreaSavedata : PlayerStored
{
    public const string NameShort = "zn";
    public const string NameFull = "Zones";

    public override void BeforeDeserialize()
    {
        // Clearing every flag leaves only the default-unlocked areas, because ApplyAreasToMap ORs
        // the defaults back in.
        for (int i = AreaManager.unlockedAreas.Length - 1; i >= 0; i--)
        {
            AreaManager.unlockedAreas[i] = false;
        }

        AreaManager.instance.ApplyAreasToMap();
    }

    public override void Deserialize(Prime31.JsonObject _data)
    {
        // Missing save data is handled like a fresh start.
        if (_data == null)
        {
            BeforeDeserialize();
            return;
        }

        for (int i = AreaManager.unlockedAreas.Length - 1; i >= 0; i--)
        {
            AreaManager.unlockedAreas[i] = false;
        }

        Prime31.JsonArray tuAreas = JSONHelper.Get<Prime31.JsonArray>(_data, "o", null);

        for (int i = tuAreas.Count - 1; i >= 0; i--)
        {
            int tuAreaIndex = tuAreas[i].Cast<int>(0);

            // Indices outside the current area list are dropped; for example, 12 is ignored when
            // only 10 areas exist.
            if (AreaManager.unlockedAreas.IsInRange(tuAreaIndex))
            {
                AreaManager.unlockedAreas[tuAreaIndex] = true;
            }
        }

        AreaManager.instance.ApplyAreasToMap();
    }

    public override Prime31.JsonObject Serialize()
    {
        Prime31.JsonArray lst = new Prime31.JsonArray();

        // Indices are written in descending order; the order does not matter on load, since each
        // index only sets a flag.
        for (int i = AreaManager.unlockedAreas.Length - 1; i >= 0; i--)
        {
            if (AreaManager.unlockedAreas[i])
            {
                lst.Add(i);
            }
        }

        // When nothing is unlocked this returns null instead of an empty object, and Deserialize
        // treats null input as a reset.
        if (lst.Count == 0)
        {
            return null;
        }

        Prime31.JsonObject result = new Prime31.JsonObject();

        result["o"] = lst;

        return result;
    }
}
