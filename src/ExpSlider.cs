/*
 * Clamps an assigned value into 0..1, stores it and copies it straight into the image's fill
 * amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpSlider : MonoBehaviour
{
    public Image fillImage;
    private float fillAmount;

    public float value
    {
        get { return fillAmount; }
        set
        {
            fillAmount = value <= 0 ? 0 : value > 1 ? 1 : value;
            fillImage.fillAmount = fillAmount;
        }
    }
}
