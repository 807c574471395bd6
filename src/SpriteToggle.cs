/*
 * Holds a checked flag that chooses the active or passive sprite for one image, while SwitchImage
 * separately shows either that image or a second passive image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteToggle : MonoBehaviour
{

    [SerializeField]
    Sprite activeSprite;

    [SerializeField]
    Sprite passiveSprite;

    [SerializeField]
    Image image;

    [SerializeField]
    Image passiveImage;

    private bool isCheced = true;

    public bool active
    {
        get { return isCheced; }
        set
        {
            isCheced = value;
            image.sprite = value ? activeSprite : passiveSprite;
        }
    }

    public void SwitchImage(bool active)
    {
        image.enabled = active;
        passiveImage.enabled = !active;
    }
}
