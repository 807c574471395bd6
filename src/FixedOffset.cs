/*
 * Every frame, places this object at its parent's world position plus Offset, ignoring the
 * parent's rotation and scale, and applies a fixed billboard rotation. It runs in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FixedOffset : MonoBehaviour
{
    public Vector3 Offset;

    Transform trans;
    Quaternion billboardRoation;

    void OnEnable()
    {
        trans = transform;
        billboardRoation = Quaternion.Euler(30, -135, 0);
    }

    void LateUpdate()
    {
        trans.position = trans.parent.position + Offset;
        Billboard.ApplyBillboardRotation(trans, billboardRoation, false, false);
    }
}
