using UnityEngine;
using UnityEngine.UI;

public class GlowAnim : MonoBehaviour
{
    private Image uiImage;

    // Start is called before the first frame update
    void Start()
    {
        this.uiImage = this.gameObject.GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        Color newColor = this.uiImage.color;
        // Alpha swings between 0 and 1, completing one pulse every 2π/5 ≈ 1.26 seconds.
        newColor.a = 0.5f + Mathf.Sin(Time.time * 5f) * 0.5f;
        this.uiImage.color = newColor;
    }
}
