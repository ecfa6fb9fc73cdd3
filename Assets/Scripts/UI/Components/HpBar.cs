/*
 * Fills an Image to a health fraction and tints it from red through yellow to green, or a fixed
 * gray when gray is set; the getter reads back the fill amount.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HpBar : MonoBehaviour
{
    public float Value
    {
        get
        {
            return GetComponent<Image>().fillAmount;
        }
        set
        {
            var img = GetComponent<Image>();
            img.fillAmount = value;
            img.color = gray ? new Color(0.3f, 0.3f, 0.3f) : GetColor(value);
        }
    }

    [SerializeField]
    private bool gray;

    private static Color GetColor(float value)
    {
        Color green = new Color(108 / 255f, 247 / 255f, 0);
        Color yellow = new Color(230 / 255f, 247 / 255f, 0);
        Color red = new Color(250 / 255f, 10 / 255f, 0);
        float yellowthreshold = 0.5f;

        // At or above 0.5 the colour blends yellow to green, so 0.75 gives f = 0.5, halfway; below
        // 0.5 it blends red to yellow, so 0.25 is halfway between those.
        if (value >= yellowthreshold)
        {
            float f = (value - yellowthreshold) / (1 - yellowthreshold);
            return f * green + (1 - f) * yellow;
        }

        float f2 = value / yellowthreshold;
        return f2 * yellow + (1 - f2) * red;
    }
}
