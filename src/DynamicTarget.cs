/*
 * Keeps a global registry of enabled components. Enabling one adds it to Existing and to its
 * per-name list in Links, then fires the static OnEnabled and its own OnThisEnabled. Disabling
 * undoes both registry steps and fires the disabled events in the same order.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class DynamicTarget : MonoBehaviour
{
    /// <summary>
    /// Key of this component in Links. Change it only while disabled, because OnDisable looks up
    /// the list by the current value.
    /// </summary>
    public StringHashed Name = "testTarget";

    #region Links

    public static List<DynamicTarget> Existing = new List<DynamicTarget>();
    public static event System.Action<DynamicTarget> OnEnabled;
    public static event System.Action<DynamicTarget> OnDisabled;

    private static Dictionary<string, List<DynamicTarget>> Links = new Dictionary<string, List<DynamicTarget>>();

    [CanBeNull]
    public static List<DynamicTarget> Find(string _name)
    {
        // Returns null only for a name that was never enabled. The shown code never removes a key,
        // so a name whose targets are all disabled yields an empty list.
        return Links.TryGetValue(_name, out List<DynamicTarget> output) ? output : null;
    }

    #endregion

    #region Events

    public event System.Action<DynamicTarget> OnThisEnabled;
    public event System.Action<DynamicTarget> OnThisDisabled;

    #endregion

    #region MonoBehaviour

    private void OnEnable()
    {
        Existing.Add(this);

        var list = Links.GetOrNew(Name);
        list.Add(this);

        OnEnabled.Execute(this);
        OnThisEnabled.Execute(this);
    }

    private void OnDisable()
    {
        Existing.Remove(this);

        var list = Links.GetOrNew(Name);
        list.Remove(this);

        OnDisabled.Execute(this);
        OnThisDisabled.Execute(this);
    }

    #endregion
}
