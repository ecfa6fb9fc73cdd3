/*
 * Turns mouse-wheel movement into repeated events when this exact GameObject is among the UI
 * raycast hits under the mouse, raycasting in each frame the wheel moves and firing
 * OnValueChangedUp or OnValueChangedDown once per started unit of scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseWheelHandler : MonoBehaviour
{
    [Serializable]
    public class ValueChangeEvent : UnityEngine.Events.UnityEvent { }
    public ValueChangeEvent OnValueChangedUp = new ValueChangeEvent();
    public ValueChangeEvent OnValueChangedDown = new ValueChangeEvent();

    private void Update()
    {
        var scroll = Input.mouseScrollDelta.y;
        if (scroll != 0)
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);

            foreach (var objectUnderMouse in raycastResults)
            {
                // Matches only this object itself, not its children.
                if (objectUnderMouse.gameObject == gameObject)
                {
                    if (scroll > 0)
                    {
                        // Counts down past zero, so 2.5 fires three times (2.5, 1.5, 0.5) and 1
                        // fires once; the negative branch mirrors this.
                        for (; scroll > 0; scroll--)
                        {
                            OnValueChangedUp?.Invoke();
                        }
                    }
                    else
                    {
                        while (scroll < 0)
                        {
                            OnValueChangedDown?.Invoke();
                            scroll++;
                        }
                    }

                    break;
                }
            }
        }
    }
}
