using UnityEngine;

namespace Mimenia.SDK.Road
{
/// <summary>
/// A handle shown while a road is edited. Pressing it and moving the pointer drags it: each frame
/// Drag is called while it is held, with the transform already dragged in this frame (only one
/// handle drags at a time). Letting go puts it back at its default place.
/// </summary>
public abstract class RoadFlagBase : MonoBehaviour
{
    /// <summary>Offset of the handle from the tile it belongs to.</summary>
    public Vector3 defaultPosition;

    /// <summary>Where the pointer was last handled; zero before the first step of a drag.</summary>
    protected Vector3 lastMousePosition;

    private static Transform draggedThisFrame;
    private static int draggedFrame = -1;

    private bool held;

    protected abstract void Drag(ref Transform _draggedObject);
    public abstract void MoveToDefault();

    protected virtual void Update()
    {
        if (Input.GetMouseButtonDown(0) && IsUnderPointer())
        {
            held = true;
            lastMousePosition = Vector3.zero;
        }

        if (!held) return;

        if (Input.GetMouseButton(0))
        {
            if (draggedFrame != Time.frameCount)
            {
                draggedFrame = Time.frameCount;
                draggedThisFrame = null;
            }
            Drag(ref draggedThisFrame);
            return;
        }

        held = false;
        lastMousePosition = Vector3.zero;
        MoveToDefault();
    }

    private bool IsUnderPointer()
    {
        if (GameCamera.instance == null) return false;
        foreach (GameObject hit in GameCamera.instance.GetScreenPointObjects())
        {
            if (hit.transform.IsChildOf(transform)) return true;
        }
        return false;
    }
}
}
