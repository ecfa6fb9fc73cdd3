/*
 * A tab toggle that tints TargetImage with the IconButton colors and hides its own background
 * Image while on or pressed. The tint is reapplied on every selection-state transition and,
 * through the listener added in the constructor, whenever isOn changes.
 */
using UnityEngine.UI;

public class TabToggle : Toggle
{
    public Image TargetImage;

    protected TabToggle()
    {
        onValueChanged.AddListener(Check);
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        SetTargetColor(isOn, state);
    }

    private void SetTargetColor(bool on, SelectionState state)
    {
        // While on, the selection state is ignored: the icon keeps the pressed color and the
        // background stays transparent.
        if (on)
        {
            TargetImage.color = IconButton.pressed;
            GetComponent<Image>().color = new UnityEngine.Color(1, 1, 1, 0);
            return;
        }
        switch (state)
        {
            case SelectionState.Normal:
                TargetImage.color = IconButton.normal;
                GetComponent<Image>().color = new UnityEngine.Color(1, 1, 1, 1);
                break;
            case SelectionState.Highlighted:
                TargetImage.color = IconButton.highlighted;
                GetComponent<Image>().color = new UnityEngine.Color(1, 1, 1, 1);
                break;
            case SelectionState.Pressed:
                TargetImage.color = IconButton.pressed;
                GetComponent<Image>().color = new UnityEngine.Color(1, 1, 1, 0);
                break;
            case SelectionState.Disabled:
                TargetImage.color = IconButton.normal;
                GetComponent<Image>().color = new UnityEngine.Color(1, 1, 1, 1);
                break;

        }
    }

    /// <summary>
    /// Pairs the new value from onValueChanged with the current selection state.
    /// </summary>
    private void Check(bool on)
    {
        SetTargetColor(on, currentSelectionState);
    }
}
