/*
 * Keeps this object at zero world rotation while UIRoulette.rolling is true.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LookDown : MonoBehaviour
{
    void LateUpdate()
    {
        if (UIRoulette.rolling)
            transform.rotation = Quaternion.Euler(Vector3.zero);
    }
}
