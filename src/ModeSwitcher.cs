/*
 * Activates the objects listed under the current mode and deactivates those listed under every
 * other mode. Refresh walks every list each time from the last mode down. An object listed under
 * several modes therefore ends in the state set by the lowest-index list that contains it. Setting
 * Mode refreshes only on a change, and an out-of-range mode logs a warning and changes nothing.
 */
using UnityEngine;
using Candlelight;
using System;

public class ModeSwitcher : MonoBehaviour
{
    [Serializable]
    public class ObjectArray
    {
        public GameObject[] Objects = new GameObject[0];

        public GameObject this[int _i]
        {
            get { return Objects[_i]; }
            set { Objects[_i] = value; }
        }
    }

    [SerializeField, PropertyBackingField("Mode")]
    private int mode;

    [SerializeField]
    public ObjectArray[] ModeObjects = new ObjectArray[0];

    public int Mode
    {
        get { return mode; }
        set
        {
            int pmode = mode;
            mode = value;

            if (pmode != value)
                Refresh();
        }
    }

    public void Refresh()
    {
        if (Mode >= ModeObjects.Length || Mode < 0)
        {
            Debug.LogWarning("Mode " + Mode + " is not specified.");
            return;
        }
        
        for (int i = ModeObjects.Length - 1 ; i >= 0 ; i--)
            for (int j = ModeObjects[i].Objects.Length - 1 ; j >= 0 ; j--)
            {
                GameObject obj = ModeObjects[i][j];
                if (obj != null)
                    obj.SetActive(i == Mode);
            }
    }
}
