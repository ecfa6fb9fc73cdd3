/*
 * Shows a menu of icon-and-label entries in a window at a given position and destroys itself when
 * any entry is clicked. Add clones the prototype entry under the window and wires its button to
 * the caller's action followed by Close. On the first OnGUI call, once only, the window is pulled
 * back inside this object's right edge and kept above zero in y.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupWindow : MonoBehaviour {

    [SerializeField]
    private GameObject itemPopupPrototype;

    [SerializeField]
    private RectTransform window;

    Vector2 position;
    bool rectChecked = false;

    public void Close() {
        Destroy(gameObject);
    }

    public void SetPosition(Vector2 pos) {
        position = pos;
        window.SetPositionAndRotation(position, Quaternion.identity);
    }

    public void Add(Sprite sprite, string text, UnityEngine.Events.UnityAction call) {
        GameObject obj = Instantiate<GameObject>(itemPopupPrototype, window);
        obj.GetComponentInChildren<Text>().text = text;
        var icon = obj.transform.Find("Icon").GetComponent<Image>();
        if (icon != null) {
            icon.sprite = sprite;
            icon.SetNativeSize();
            icon.gameObject.SetActive(sprite != null);
        }
        var button = obj.GetComponent<Button>();
        button.onClick.AddListener(call);
        // Added after the caller's listener so the action runs before the popup is destroyed.
        button.onClick.AddListener(Close);
    }

    void OnGUI() {
        if (!rectChecked) {
            rectChecked = true;

            Vector2 oldPos = position;

            Vector3[] corners = new Vector3[4];
            window.GetWorldCorners(corners);
            // corners[0] is bottom-left and corners[2] top-right, so this gives the window's
            // world-space size.
            Vector2 dimension = corners[2] - corners[0];

            transform.AsRectTransform().GetWorldCorners(corners);

            if (position.x + dimension.x > corners[2].x) {
                position.x = corners[2].x - dimension.x;
            }
            // With the pivot at the top-left, the window's bottom is position.y minus its height;
            // if that falls below zero, the top moves to exactly the height.
            if (position.y - dimension.y < 0) {
                position.y = dimension.y; // pivot = (0, 1)
            }

            if (position != oldPos) {
                window.SetPositionAndRotation(position, Quaternion.identity);
            }
        }
    }

}
