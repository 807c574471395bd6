/*
 * A list element that only shows a sprite; Init assigns the sprite to myImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIItemsSprite : GUIItem
{
    public Image myImage;

    public void Init(Sprite sprite)
    {
        myImage.sprite = sprite;
    }
}
