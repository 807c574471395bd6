/*
 * Abstract MonoBehaviour base whose subclasses must supply a parameterless Init.
 */
using UnityEngine;

public abstract class GUIElementBase : MonoBehaviour
{
    public abstract void Init();
}
