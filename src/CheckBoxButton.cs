/*
 * Clicking the object flips a checked state whose only storage is whether the check image is
 * enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CheckBoxButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    Image checkImage;

    public bool Active
    {
        get { return checkImage.enabled; }
        set
        {
            checkImage.enabled = value;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        Active = !Active;
    }
}
