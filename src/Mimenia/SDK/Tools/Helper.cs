/*
 * Two static GameObject utilities: setting the active state across a list, and destroying the
 * objects that carry a given component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mimenia.SDK.Tools
{
    public static class Helper
    {
        public static void SetActiveGameObjects(IList<GameObject> objects, bool active)
        {
            foreach (var o in objects)
            {
                // Skips SetActive on objects already in the requested state.
                if (o.activeSelf != active)
                    o.SetActive(active);
            }
        }

        public static void DestroyChildsOfGameObject<T>(GameObject go) where T : MonoBehaviour
        {
            // The search includes inactive children and go itself. If go carries T, go is
            // destroyed too, and Destroy takes effect at the end of the frame.
            T[] ts = go.GetComponentsInChildren<T>(true);
            for (int i = 0; i < ts.Length; i++)
                Object.Destroy(ts[i].gameObject);
        }
    }
}
