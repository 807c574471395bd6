/*
 * Scales the raw image so its texture keeps its own aspect ratio while covering the whole rect,
 * and overflows along one axis. Hide only deactivates the object.
 */
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    public class Preloader : MonoBehaviour
    {
        public UnityEngine.UI.RawImage image;

        public void Show()
        {
            gameObject.SetActive(true);
            if (image != null && image.texture != null)
            {
                // Worked example: a 200x100 texture gives scaleFactor 2. In a 100x100 rect, newX
                // is 50 and imageScale is 0.5, so x is scaled by 2 and the texture shows at
                // 200x100.
                float scaleFactor = (float) image.texture.width/image.texture.height;
                float newX = image.rectTransform.rect.size.x/scaleFactor;
                float imageScale = newX/image.rectTransform.rect.size.y;
                this.image.transform.localScale = imageScale >= 1
                                                      ? new Vector3(1, imageScale, 1)
                                                      : new Vector3(1/imageScale, 1, 1);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
