/*
 * Moves the target entities' views to a fixed offset plus a random offset. The offset can be
 * measured from the world origin or from the first target. It completes at once.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;


public class TutorialActionSetPosition : TutorialAction
{
    public const string Name = "Entities/SetPosition";

    [Tooltip("Если истина - позиция будет выставлена относительно первой сущности в целях")]
    public bool FirstEntityAsRoot;
    [VectorPositioner]
    public Vector3 Position;
    [Tooltip("Дополнительное случайное смещение относительно итоговой точки")]
    public Vector3 RandomOffset = Vector3.zero;

    protected override void Begin()
    {
        Vector3 root;
        int initIndex;

        // A root entity is used only when there are at least two targets. With a single target,
        // the offset is taken from the world origin and that target is moved too.
        if (FirstEntityAsRoot && Targets.Count > 1)
        {
            root = Targets[0].ViewObjectWorldPosition;
            // The root entity itself is not moved.
            initIndex = 1;
        }
        else
        {
            root = Vector3.zero;
            initIndex = 0;
        }

        for (int i = initIndex; i < Targets.Count; i++)
        {
            // Each target gets its own random offset. For example, with the root at (10,0,0),
            // Position (0,0,2) and a zero RandomOffset, every other target lands at (10,0,2).
            Targets[i].ViewObjectWorldPosition = root + Position + RandomOffset.RandomXYZ();

        }

        Complete();
    }
}
