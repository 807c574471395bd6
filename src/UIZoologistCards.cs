/*
 * Clickable card whose Active state is its frame's visibility; a click asks the house window to
 * activate only this card.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIZoologistCards : GUIItem, IPointerClickHandler {
    public Image myImage;
    public Image ActiveFrame;

    public bool Active
    {
        get { return ActiveFrame.enabled; }
        set { ActiveFrame.enabled = value; }
    }

    public void Init(int i)
    {
        
    }

  public void OnPointerClick(PointerEventData eventData) {
        UIZoologistHouse.Instance.ResetZoologistHundler(this);
    }
}
