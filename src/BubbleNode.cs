using UnityEngine;

/// <summary>
/// Marks the "bubble node" of an object, the parent of its bubble groups; the delayed hiding of
/// the groups runs on it.
/// </summary>
public class BubbleNode : MonoBehaviour {
}
