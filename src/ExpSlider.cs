/*
 * Clamps an assigned value to 0–1, keeps it, and copies it to the Image fill amount.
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
            fillAmount = value <= 0 ? 0 : value > 1.0f ? 1 : value;
            fillImage.fillAmount = fillAmount;
        }
    }
}
