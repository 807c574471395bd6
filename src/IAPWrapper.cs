/*
 * Abstract base for store wrappers. A subclass sets the static Instance when it starts, and
 * Purchase forwards to that instance or logs an error when none is set.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Prime31;
using UnityEngine;

public abstract class IAPWrapper : MonoBehaviour
{
    protected static IAPWrapper Instance;

    static public void Purchase(string pBundle)
    {
        if (Instance != null)
        {
            Instance.Buy(pBundle);
        }
        else
        {
            Debug.LogError("Store not initialized ");
        }
    }

    public abstract void Buy(string pBundle);
}
