/*
 * Draws a rating as MaxStarCount star images under a horizontal layout, rebuilt on each
 * SetStarCount. Stars up to the base count use BaseColor, those up to the upgrade count use
 * UpgradeColor, and the rest are black. A fractional star is a left-filled star with a
 * right-filled overlay child covering the remainder.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
public class Stars : MonoBehaviour
{
    [SerializeField]
    private Sprite star;
    public float BaseStarCount { get; private set; }
    public float UpgradeStarCount { get; private set; }
    public int MaxStarCount { get; private set; } = 5;
    [SerializeField]
    private Color BaseColor = Color.white;
    [SerializeField]
    private Color UpgradeColor = new Color(0, 1f, 0, 1f);

    public void SetStarCount(float baseCount, float upgradeCount)
    {
        BaseStarCount = baseCount;
        UpgradeStarCount = upgradeCount;
        UpdateStarCount();
    }

    private void UpdateStarCount()
    {
        // Destroy is deferred to the end of the frame, so the old stars are still children while
        // the new ones are added.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        var basefloor = Mathf.FloorToInt(BaseStarCount);
        var baseceil = Mathf.CeilToInt(BaseStarCount);
        var upgradefloor = Mathf.FloorToInt(UpgradeStarCount);
        var upgradeceil = Mathf.CeilToInt(UpgradeStarCount);
        // Example: base 2.5 and upgrade 3.5 give slots 0-1 full base, slot 2 half base with an
        // upgrade-colored right half, slot 3 half upgrade and half black, and slot 4 black;
        // UpgradeStarCount is a total, not an addition to the base.
        for (int i = 0; i < MaxStarCount; i++)
        {
            if (i < basefloor)
            {
                CreateStar(1, 0, BaseColor, transform);
            }
            else if (i < baseceil)
            {
                float baseFraction = BaseStarCount - basefloor;
                var starTransform = CreateStar(baseFraction, 0, BaseColor, transform);
                if (UpgradeStarCount > BaseStarCount)
                {
                    CreateStar(1 - baseFraction, 1, UpgradeColor, starTransform);
                }
                else
                {
                    CreateStar(1 - baseFraction, 1, Color.black, starTransform);
                }
            }
            else if (i < upgradefloor)
            {
                CreateStar(1, 0, UpgradeColor, transform);
            }
            else if (i < upgradeceil)
            {
                float upgradeFraction = UpgradeStarCount - upgradefloor;
                var starTransform = CreateStar(upgradeFraction, 0, UpgradeColor, transform);
                CreateStar(1 - upgradeFraction, 1, Color.black, starTransform);
            }
            else
            {
                CreateStar(1, 1, Color.black, transform);
            }
        }
    }

    /// <summary>
    /// f is the fill fraction, and origin 0 fills from the left while 1 fills from the right;
    /// parenting without keeping world position lets an overlay sit on its base star.
    /// </summary>
    private Transform CreateStar(float f, int origin, Color color, Transform parent)
    {
        var newStar = new GameObject("Star");
        newStar.transform.SetParent(parent, false);
        var img = newStar.AddComponent<Image>();
        img.type = Image.Type.Filled;
        img.fillMethod = Image.FillMethod.Horizontal;
        img.fillOrigin = origin;
        img.fillAmount = f;
        img.sprite = star;
        img.color = color;
        img.SetNativeSize();
        return newStar.transform;
    }
}
