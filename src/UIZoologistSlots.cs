/*
 * Card slot that is free while its image is hidden; Init shows the image for ids above 0,
 * otherwise the empty text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZoologistSlots : MonoBehaviour {
    public Image myImage;
    public Text emptyText;

    public bool Free
    {
        get { return !myImage.enabled; }
    }

    public void Init(int cardId)
    {
        myImage.enabled = cardId > 0;
        emptyText.enabled = cardId <= 0;
    }
}
