/*
 * Loops an Image through sprites at fps frames per second; e.g. at 3 fps, 1.5 s gives frame 4,
 * wrapped by the sprite count.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleAnim : MonoBehaviour {

    [SerializeField]
    private float fps = 3;

    [SerializeField]
    private Sprite[] sprites;

    float time;

    Image uiImage;

    void Awake() {
        uiImage = GetComponent<Image>();
    }

    void Update() {
        time += Time.deltaTime;
        int frame = (int)(time * fps);
        uiImage.sprite = sprites[frame % sprites.Length];
    }
}
