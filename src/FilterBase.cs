/*
 * Abstract filter asset that has a display name and description and destroys the data objects it
 * owns.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public abstract class FilterBase : ScriptableObject {
    public abstract string GetFilterName();
    public abstract string GetFilterDescription();
    public abstract void Destroy(ScriptableObject _object);
}
