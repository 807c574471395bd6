/*
 * Marker component whose only data is the ThisObjectOnly flag, which is off by default.
 */
using UnityEngine;

public class LanguageFontSwapperException : MonoBehaviour
{
    public bool ThisObjectOnly = false;
}
