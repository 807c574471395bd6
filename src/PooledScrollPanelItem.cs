/*
 * A base row for PooledScrollPanel. It stores the row's data, offers empty OnShow/OnHide hooks for
 * subclasses and exposes its GameObject and Transform through the interface.
 */
using UnityEngine;

public class PooledScrollPanelItem : MonoBehaviour, IPooledScrollPanelItem
{
    public virtual object Data { get; set; }

    public virtual void OnShow()
    {
        
    }

    public virtual void OnHide()
    {
        
    }

    /// <summary>
    /// These explicit implementations let the interface reach the component's own gameObject and
    /// transform.
    /// </summary>
    GameObject IPooledScrollPanelItem.gameObject
    {
        get { return gameObject; }
    }

    Transform IPooledScrollPanelItem.transform
    {
        get { return transform; }
    }
}
