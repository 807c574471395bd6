/*
 * Assigns one given sprite to every SpriteRenderer in its serialized array.
 */
using UnityEngine;

public class SpriteSetter : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer[] sprites;
	
    public void Set(Sprite _sprite)
    {
        foreach (SpriteRenderer renderr in sprites)
        {
            renderr.sprite = _sprite;
        }

    }
}
