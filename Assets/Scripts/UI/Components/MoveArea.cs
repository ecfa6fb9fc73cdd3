/*
 * Lets a window be dragged by this handle within its parent rectangle. OnPointerDown raises the
 * window to the top and stores the pointer's offset from the window's position in parent space.
 * OnDrag places the window at the pointer minus that offset, then pushes it back so its corners
 * stay inside the parent bounds captured in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveArea : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Rect boundingRect;
    private Vector2 pointerOffset;
    private RectTransform canvasRectTransform;

    [SerializeField]
    private RectTransform windowRectTransform;

    void Awake()
    {
        canvasRectTransform = windowRectTransform.parent as RectTransform;
        boundingRect = canvasRectTransform.rect;
    }

    public void OnPointerDown(PointerEventData data)
    {
        windowRectTransform.SetAsLastSibling();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, data.position, data.pressEventCamera, out pointerOffset);
        // Subtracting the window position keeps the grab point under the pointer, so the window
        // does not jump on the first drag.
        pointerOffset -= new Vector2(windowRectTransform.localPosition.x, windowRectTransform.localPosition.y);
        data.dragging = true;
    }

    public void OnDrag(PointerEventData data)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, data.position, data.pressEventCamera, out var pointer))
        {
            windowRectTransform.localPosition = pointer - pointerOffset;
            var corners = new Vector3[4];
            windowRectTransform.GetWorldCorners(corners);
            // GetWorldCorners gives bottom-left at index 0 and top-right at index 2; here max
            // holds the bottom-left and min the top-right, both moved into parent space so rect
            // spans the window.
            Vector3 max = new Vector3(corners[0].x, corners[0].y, 0);
            Vector3 min = new Vector3(corners[2].x, corners[2].y, 0);
            Matrix4x4 mat = canvasRectTransform.worldToLocalMatrix;
            max = mat.MultiplyPoint(max);
            min = mat.MultiplyPoint(min);
            Rect rect = new Rect(max, min - max);
            Vector3 correction = new Vector3(0, 0, 0);
            // Example: bounds xMin -400 and a window left edge at -450 give correction.x = 50; the
            // right and top checks run later, so for a window larger than the bounds they decide
            // the correction.
            if (rect.min.x < boundingRect.xMin)
            {
                correction.x = boundingRect.xMin - rect.min.x;
            }
            if (rect.min.y < boundingRect.yMin)
            {
                correction.y = boundingRect.yMin - rect.min.y;
            }
            if (rect.max.x > boundingRect.xMax)
            {
                correction.x = boundingRect.xMax - rect.max.x;
            }
            if (rect.max.y > boundingRect.yMax)
            {
                correction.y = boundingRect.yMax - rect.max.y;
            }
            windowRectTransform.localPosition += correction;
            Tutorial.Instance?.WindowMoved();
        }
    }
}
