/*
 * Holds an ordered list of node transforms and exposes their live positions by index, their count,
 * and a reversed copy.
 */
using UnityEngine;

public class BezierPath : MonoBehaviour
{
    public Transform[] nodes;

    /// <summary>
    /// Builds a new array on each read; nodes A, B, C give C, B, A.
    /// </summary>
    public Transform[] reverseNodes
    {
        get
        {
            Transform[] array = new Transform[nodes.Length];

            for (int i = 0; i < nodes.Length; i++)
            {
                array[i] = nodes[nodes.Length - 1 - i];
            }

            return array;
        }
    }

    public Vector3 this[int index]
    {
        get
        {
            return nodes[index].position;
        }
    }

    public int count
    {
        get
        {
            return nodes.Length;
        }
    }
}
