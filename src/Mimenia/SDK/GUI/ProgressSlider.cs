/*
 * Shows progress as a horizontal scale of a fill rect, with the stored value equal to that scale.
 */
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    public class ProgressSlider : MonoBehaviour
    {
        public RectTransform fillRect;
        public float maxWidth = 100f;
        private float width;
        public float value
        {
            get { return width; }
            set
            {
                // The value is clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. It is then
                // used directly as the fill's x scale.
                width = value <= 0f ? 0f : value > 1f ? 1f : value;
                fillRect.localScale = new Vector3(width, fillRect.transform.localScale.y, fillRect.transform.localScale.z);
            }
        }
    }
}
