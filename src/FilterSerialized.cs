/*
 * Defines a filter base bound to a Unity object type: its global data names a field, and its local
 * data reads that field from the Target object.
 */
using UnityEngine;

public class FilterSerializedGlobalData : FilterGlobalData
{
    public string FieldName = string.Empty;
}

public abstract class FilterSerialized<TClass, TLocal> : Filter<FilterSerializedGlobalData, TLocal>
    where TClass : UnityEngine.Object
    where TLocal : FilterSerializedLocalData<TClass>
{
    protected FilterSerialized()
    {
    }
}

public class FilterSerializedLocalData<TClass> : FilterLocalData where TClass : UnityEngine.Object
{
    [SerializeField] public TClass         Target;
    [SerializeField] private   object      value;

    /// <summary>
    /// Reads the field on first access and caches it. Without Globals it returns null and caches
    /// nothing, and a null field value is read again on every access.
    /// </summary>
    public object Value
    {
        get
        {
            if (value == null)
            {
                if (Globals == null) return null;
                var fieldName = ((FilterSerializedGlobalData) Globals).FieldName;
                value = Target.GetFieldValue<object>(fieldName);
            }

            return value;
        }
    }
}
