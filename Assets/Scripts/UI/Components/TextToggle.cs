/*
 * A toggle with a text label and an optional delayed hint. TargetText takes the IconButton colors,
 * staying in the pressed color while on, and is recolored on each state transition and on each
 * isOn change via the constructor's listener. The hint uses a token scheme: each pointer enter
 * bumps currentHintNumber and starts a 0.3 s unscaled wait, while exit and disable bump it again
 * so a pending show is dropped. OnHighlight reports true while highlighted or pressed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextToggle : Toggle
{
    public Text TargetText;
    public GameObject uiHint;

    private int currentHintNumber;

    public event Action<bool> OnHighlight;

    protected TextToggle()
    {
        onValueChanged.AddListener(Check);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        SetTargetColor(isOn, state);
        OnHighlight?.Invoke(state == SelectionState.Highlighted || state == SelectionState.Pressed);
    }

    private void SetTargetColor(bool on, SelectionState state)
    {
        if (on)
        {
            TargetText.color = IconButton.pressed;
            return;
        }
        switch (state)
        {
            case SelectionState.Normal:
                TargetText.color = IconButton.normal;
                break;
            case SelectionState.Highlighted:
                TargetText.color = IconButton.highlighted;
                break;
            case SelectionState.Pressed:
                TargetText.color = IconButton.pressed;
                break;
            case SelectionState.Disabled:
                TargetText.color = IconButton.normal;
                break;

        }
    }

    private void Check(bool on)
    {
        SetTargetColor(on, currentSelectionState);
    }
    private IEnumerator ShowHint(int hintNumber)
    {
        yield return new WaitForSecondsRealtime(0.3f);
        if (hintNumber == currentHintNumber && HUD.Instance != null)
        {
            HUD.Instance.ShowHint(uiHint);
        }
    }

    protected override void OnDestroy()
    {
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(true);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        // The base call keeps the Selectable's highlight transition working before the hint logic
        // runs.
        base.OnPointerEnter(eventData);
        if (uiHint != null)
        {
            StartCoroutine(ShowHint(++currentHintNumber));
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        currentHintNumber++;
        if (HUD.Instance && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The hide is started on the HUD because this object is being disabled, and it waits for
        // the end of the frame before checking whether the hint is still shown.
        if (HUD.Instance && HUD.Instance.gameObject.activeInHierarchy)
        {
            HUD.Instance.StartCoroutine(HideLater());
        }
    }

    private IEnumerator HideLater()
    {
        yield return new WaitForEndOfFrame();
        currentHintNumber++;
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint))
        {
            HUD.Instance.HideHint(false);
        }
    }
}
