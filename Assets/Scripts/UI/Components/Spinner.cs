/*
 * A number picker driven by vertical drags: each pixel of drag moves the value by 0.2, clamped to
 * minValue..maxValue, and the Text on this object shows it with the neighbours above and below.
 * The value is kept as a float so that small drags add up; OnValueChanged fires once, with the
 * truncated int, when the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Spinner
    : MonoBehaviour
    , IBeginDragHandler
    , IDragHandler
    , IEndDragHandler
{
    [SerializeField]
    private float value = 50;

    [SerializeField]
    private int minValue = 1;

    [SerializeField]
    private int maxValue = 1000;

    [SerializeField]
    private Text upperText;

    [SerializeField]
    private Text lowerText;

    private Text text;

    private bool dragging;

    public int Value {
        get {
            return (int)value;
        }
        set {
            // Assignments from code are ignored during a drag so they cannot override the user's
            // input.
            if (!dragging) {
                this.value = Mathf.Clamp(value, minValue, maxValue);
                UpdateText();
            }
        }
    }

    [System.Serializable]
	public class ValueChangeEvent : UnityEvent<int> {}

    public ValueChangeEvent OnValueChanged = new ValueChangeEvent();

    private void UpdateText() {
        if (text == null) {
            text = GetComponent<Text>();
        }
        int intValue = (int)value;
        // The neighbour labels are the value minus and plus one, without clamping.
        upperText.text = (intValue - 1).ToString("N0");
        text.text = intValue.ToString("N0");
        lowerText.text = (intValue + 1).ToString("N0");
    }

    public void OnBeginDrag(PointerEventData eventData) {
        dragging = true;
    }

    public void OnDrag(PointerEventData eventData) {
		value += eventData.delta.y * 0.2f;
        value = Mathf.Clamp(value, (float)minValue, (float)maxValue);
        UpdateText();
    }

    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;
        OnValueChanged.Invoke((int)value);
    }
}
