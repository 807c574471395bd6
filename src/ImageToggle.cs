/*
 * Swaps one Image between two sprites; a sprite is only applied when Active is set, not from the
 * initial true value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageToggle : MonoBehaviour
{
    [SerializeField]
    Sprite activeSprite, passiveSprite;

    [SerializeField]
    Image image;

    bool _isCheced = true;

    public bool Active
    {
        get { return _isCheced; }
        set
        {
            _isCheced = value;
            image.sprite = value ? activeSprite : passiveSprite;
        }
    }
}
