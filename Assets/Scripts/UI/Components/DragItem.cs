/*
 * Lets a UI element be dragged only when a listener on onDragEvent supplies a payload. Each drag
 * start or hover builds an Item and invokes onDragEvent so listeners can fill Item.item; with no
 * payload, nothing further happens. During a drag, the element is lifted onto the HUD drag canvas
 * and follows the pointer. On end it returns to its saved parent and position. The payload is
 * shared through the static CurrentDragObject and draggingEvent, which gets the payload at start
 * and null at end.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A simple drag and drop class 
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class DragItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Static, so every DragItem shares it; Restart replaces it, which drops all listeners added
    /// before.
    /// </summary>
    public static DraggingEvent draggingEvent = new DraggingEvent();

    public DragEvent onDragEvent;

    private Transform originalParent;

    private Vector2 originalPosition;

    public static object CurrentDragObject { get; private set; }

    private int dragCursorId;
    private int HoverCursorId;

    /// <summary>
    /// Filled in by onDragEvent listeners: drag is true when asked at drag start and false when
    /// asked on hover, and item stays null if nothing can be dragged.
    /// </summary>
    public class Item
    {
        public bool drag;
        public object item;
    }

    [Serializable]
    public class DraggingEvent : UnityEngine.Events.UnityEvent<object> { }

    [Serializable]
    public class DragEvent : UnityEngine.Events.UnityEvent<Item> { }

    public void OnBeginDrag(PointerEventData eventData)
    {
        var item = new Item()
        {
            drag = true
        };

        onDragEvent?.Invoke(item);
        // Set even when null, so OnDrag and OnEndDrag can use null to tell that this drag never
        // started.
        CurrentDragObject = item.item;

        if (item.item == null)
        {
            return;
        }
        originalPosition = transform.localPosition;
        originalParent = transform.parent;

        // Stops this element from catching raycasts, so UI under the pointer still gets pointer
        // events while the element sits on top of it.
        GetComponent<CanvasGroup>().blocksRaycasts = false;

        // The parent and local position saved above are what OnEndDrag restores.
        transform.SetParent(HUD.Instance.DragCanvas.transform);
        draggingEvent?.Invoke(CurrentDragObject);

        // The returned id is kept so OnEndDrag can pass it to ResetCursor.
        dragCursorId = HUD.Instance.SetCursor(HUD.CursorType.Dragging, 20);

        HUD.Instance.HideHint(false);
        if (CurrentDragObject is VehicleType || CurrentDragObject is Vehicle)
        {
            WorldView.Instance.SetVehiclesTransparentDrag(true);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (CurrentDragObject == null)
        {
            return;
        }
        transform.position = eventData.position;

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (CurrentDragObject == null)
        {
            return;
        }
        WorldView.Instance.SetVehiclesTransparentDrag(false);
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        transform.SetParent(originalParent);
        transform.localPosition = originalPosition;
        CurrentDragObject = null;
        draggingEvent?.Invoke(null);
        HUD.Instance.ResetCursor(dragCursorId);
        Tutorial.Instance?.DragEnded();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var item = new Item() { drag = false };
        onDragEvent?.Invoke(item);
        // -1 marks that no hover cursor was set, which OnPointerExit checks before resetting.
        HoverCursorId = item.item != null ? HUD.Instance.SetCursor(HUD.CursorType.Draggable, 10) : -1;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (HoverCursorId != -1)
        {
            HUD.Instance.ResetCursor(HoverCursorId);
        }
    }

    public void OnDisable()
    {
        if (HUD.Instance)
        {
            HUD.Instance.ResetCursor(HoverCursorId);
        }
    }

    public static void Restart()
    {
        draggingEvent = new DraggingEvent();
        CurrentDragObject = null;
    }
}
