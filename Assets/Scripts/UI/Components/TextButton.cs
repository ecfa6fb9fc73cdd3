/*
 * A button that recolors TargetText for each selection state and reports hover changes: OnHover
 * fires when the state becomes Highlighted, and OnHighlight gets true for Highlighted or Pressed
 * and false otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextButton : Button
{
    public Text TargetText;
    /// <summary>
    /// Static colors for the label; pressed is a light green tint.
    /// </summary>
    public static readonly Color normal = new Color(0.9f, 0.9f, 0.9f, 1);
    public static readonly Color highlighted = new Color(1, 1, 1, 1);
    public static readonly Color pressed = new Color(181 / 255f, 1, 158 / 255f, 1);

    public event Action<bool> OnHighlight;
    public ButtonHoverEvent OnHover;
    [Serializable]
    public class ButtonHoverEvent : UnityEngine.Events.UnityEvent { }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        SetTargetColor(state);
        if (state == SelectionState.Highlighted)
        {
            OnHover?.Invoke();
        }
        OnHighlight?.Invoke(state == SelectionState.Highlighted || state == SelectionState.Pressed);
    }

    private void SetTargetColor(SelectionState state)
    {
        switch (state)
        {
            case SelectionState.Normal:
                TargetText.color = normal;
                break;
            case SelectionState.Highlighted:
                TargetText.color = highlighted;
                break;
            case SelectionState.Pressed:
                TargetText.color = pressed;
                break;
            case SelectionState.Disabled:
                TargetText.color = normal;
                break;

        }
    }
}
