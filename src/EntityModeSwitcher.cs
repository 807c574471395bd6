/*
 * Shows the objects listed for the current mode and hides every other tracked object. OnValidate
 * gathers the distinct non-null objects across all modes into allTracked. Refresh first
 * deactivates all of them, then activates the current mode's list. Setting Mode refreshes only
 * when the value changes, and an out-of-range mode logs a warning and leaves every object as it
 * is.
 */
using UnityEngine;
using System.Collections.Generic;
using Candlelight;
using System;

public class EntityModeSwitcher : MonoBehaviour
{
    [Serializable]
    public class ObjectArray
    {
        public string Name = string.Empty;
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

    [SerializeField, HideInInspector]
    GameObject[] allTracked;

    public int Mode
    {
        get { return mode; }
        set
        {
            int pmode = mode;
            // The field is assigned before the comparison, so Refresh reads the new mode.
            mode = value;

            if (pmode != value)
                Refresh();
        }
    }

    void OnValidate()
    {
        List<GameObject> objs = new List<GameObject>();

        for (int i = ModeObjects.Length - 1 ; i >= 0 ; i--)
            for (int j = ModeObjects[i].Objects.Length - 1 ; j >= 0 ; j--)
            {
                GameObject obj = ModeObjects[i][j];
                if (obj != null)
                    if (!objs.Contains(obj))
                        objs.Add(obj);
            }
        
        allTracked = objs.ToArray();
    }

    public void Refresh()
    {
        if (Mode >= ModeObjects.Length || Mode < 0)
        {
            Debug.LogWarning("Mode " + Mode + " is not specified.");
            return;
        }

        // Because everything is hidden first, an object listed under several modes ends up active
        // whenever the current mode lists it.
        for (int i = allTracked.Length - 1 ; i >= 0 ; i--)
            allTracked[i].SetActive(false);

        for (int i = ModeObjects[Mode].Objects.Length - 1 ; i >= 0 ; i--)
        {
            GameObject obj = ModeObjects[Mode][i];
            if (obj != null)
                obj.SetActive(true);
        }
    }
}
