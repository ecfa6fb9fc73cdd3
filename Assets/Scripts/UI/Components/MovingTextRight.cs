/*
 * Scrolls like MovingText, but the start position comes from the glyph widths of the text. Init
 * sums each character's advance at the current font size and style and places the text at that
 * width minus the container width, at least -1. Scrolling then runs leftward from there and wraps
 * the same way.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovingTextRight : MonoBehaviour {

    [SerializeField]
    private string text;

    [SerializeField]
    private int fontSize = 14;

    [SerializeField]
    private Text textComponent;

    public string Text {
        get {
            return text;
        }
        set {
            text = value;
            textComponent.text = value;
            Init();
        }
    }

    float pos;
    float offset;

    void Awake() {
        textComponent.text = text;
        textComponent.fontSize = fontSize;
        Init();
    }

    // Update is called once per frame
    void Update () {
        var m = transform.AsRectTransform();
        var p = textComponent.transform.AsRectTransform();
        if (p.rect.width > m.rect.width) {
            pos -= Time.deltaTime * 100f;
            if (pos < -p.rect.width) {
                pos = m.rect.width;
            }
            var p_pos = p.localPosition;
            p_pos.x = pos + offset;
            p.localPosition = p_pos;
        }
    }

    private void Init() {
        float width = 0;
        // The width comes from font advances, not from the Text's rect.
        foreach (char c in text) {
            CharacterInfo index;
            textComponent.font.GetCharacterInfo(c, out index, textComponent.fontSize, textComponent.fontStyle);
            width += index.advance;
        }
        var m = transform.AsRectTransform();
        var p = textComponent.transform.AsRectTransform();
        // Example: 250 of glyph advance in a 200 wide rect gives offset 50, while text narrower
        // than the rect gives a negative value clamped to -1.
        offset = Mathf.Max(-1f, width - m.rect.width);
        var p_pos = p.localPosition;
        p_pos.x = offset;
        p.localPosition = p_pos;
        pos = 0;
    }
}
