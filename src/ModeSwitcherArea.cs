/*
 * Drives a ModeSwitcher from an area's unlock state, using mode 1 when unlocked and 0 when locked.
 * The area is looked up by areaID through AreaManager and cached once found. While enabled, the
 * component applies the current state and follows OnUnlocked.
 */
using UnityEngine;

public class ModeSwitcherArea : MonoBehaviour
{
    public ModeSwitcher Switcher;
    Area area;
    [SerializeField]
    int areaID;
   
    public Area Area
    {
        get
        {
            // The lookup is retried on each access while no area has been cached and the manager
            // exists.
            if (area == null && AreaManager.instance != null)
            {
                AreaManager.AreaData data = AreaManager.instance[areaID];
                this.area = data != null ? data.area : null;
            }

            return area;
        }
    }

    void OnEnable()
    {
        if (this.Area != null)
        {
            OnUnlock(this.Area.Unlocked);
            this.Area.OnUnlocked += OnUnlock;
        }
    }

    void OnDisable()
    {
        if (this.Area != null)
        {
            this.Area.OnUnlocked -= OnUnlock;
        }
    }

    void OnUnlock(bool _b)
    {
        Switcher.Mode = _b ? 1 : 0;
    }
}
