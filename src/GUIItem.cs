/*
 * Base for list rows: gives subclasses shared colours and holds the index GUIList assigns as the
 * row's position in its entries.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour
{
    protected static readonly Color goodColor = new Color32(150, 219, 0, 255);
    protected static readonly Color badColor = new Color32(244, 0, 0, 255);

    protected static readonly Color darkOutlineColor = new Color32(73, 31, 10, 255);
    protected static readonly Color lightOutlineColor = new Color32(111, 72, 48, 255);

    [HideInInspector]
    public int index;
}
