/*
 * A drag handle that, while the edit window is open, lays footpath tiles one cell at a time
 * without routing as the pointer moves, and rests over the path's current tile.
 */
using Mimenia.SDK.Road;
using UnityEngine;

public class PathFlag : RoadFlagBase
{
    /// <summary>
    /// The first call only records the pointer; later ones add a tile once the pointer has moved at
    /// least half a cell width.
    /// </summary>
    protected override void Drag(ref Transform _draggedObject)
    {
        if (!Path.Instance.EditMode || (_draggedObject != null)) return;

        _draggedObject = transform;

        if (lastMousePosition == Vector3.zero || (lastMousePosition == Input.mousePosition))
        {
            lastMousePosition = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);
            return;
        }

        float distance = Vector3.Distance(lastMousePosition, GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition));
        if (distance < Path.Instance.CellWidth / 2f) return;

        lastMousePosition = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);

        RoadPoint newPoint = new RoadPoint(lastMousePosition, Path.Instance);
        Path.Instance.AddPoint(newPoint, false);

        _draggedObject = transform;
    }

    public override void MoveToDefault()
    {
        transform.position = new Vector3(Path.Instance.CurrentPoint.PointToWorld.x, 0.6f, Path.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
