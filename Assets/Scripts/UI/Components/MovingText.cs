/*
 * Scrolls a Text leftward at 100 units per second while it is wider than this object's rect, and
 * wraps it to start again from the right edge once it has moved fully out. offset keeps the text's
 * original local x so that scrolling is relative to it; setting Text resets the scroll to that
 * origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovingText : MonoBehaviour {

    [SerializeField]
    private string text;

    [SerializeField]
    private int fontSize = 14;

    [SerializeField]
    private Text textComponent;

    private bool initialized = false;

    public string Text {
        get {
            return text;
        }
        set {
            text = value;
            textComponent.text = value;
            // The first assignment may come before Awake, so the origin is captured here too; the
            // flag keeps a later, scrolled position from replacing it.
            if (!initialized) {
                offset = textComponent.transform.localPosition.x;
                initialized = true;
            }
            var p = textComponent.transform.AsRectTransform();
            var pos = p.localPosition;
            pos.x = offset;
            p.localPosition = pos;
            this.pos = 0;
        }
    }


    float pos;
    float offset;

    void Awake() {
        textComponent.text = text;
        textComponent.fontSize = fontSize;
        if (!initialized) {
            offset = textComponent.transform.localPosition.x;
            initialized = true;
        }
    }

    // Update is called once per frame
    void Update () {
        var m = transform.AsRectTransform();
        var p = textComponent.transform.AsRectTransform();
        if (p.rect.width > m.rect.width) {
            pos -= Time.deltaTime * 100f;
            // Example: text 300 wide in a 200 wide rect moves from pos 0 to below -300, then
            // restarts at 200, just past the right edge.
            if (pos < -p.rect.width) {
                pos = m.rect.width;
            }
            var p_pos = p.localPosition;
            p_pos.x = pos + offset;
            p.localPosition = p_pos;
        }
    }
}
