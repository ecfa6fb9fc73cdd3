/*
 * A Toggle that tints a separate Image and shows a delayed hover hint through the HUD singleton,
 * following IconButton except that the on state takes priority. While isOn is true the image uses
 * IconButton's pressed colour whatever the selection state; otherwise it follows the state. A
 * listener added in the constructor reapplies the tint whenever onValueChanged fires, so a value
 * change updates the colour without a state transition. Hint requests are versioned by a counter
 * as in IconButton.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class IconToggle : Toggle {
    /// <summary>
    /// この Image の color を変化させる
    /// </summary>
    public Image TargetImage;

    public GameObject uiHint;

    /// <summary>
    /// ボタンEnter後の経過
    /// </summary>
    int currentHintNumber;

    /// <summary>
    /// Registered once per instance at construction, so every value change reaches Check.
    /// </summary>
    protected IconToggle() : base() {
        onValueChanged.AddListener(this.Check);
    }

    public event Action<bool> OnHighlight;

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
    }


	/// <summary>
	/// ボタンビジュアルの更新時に呼ばれます。
	/// 親クラスでは Transition を更新します。
	/// 派生クラスで表示を更新する場合にオーバーライドしてください。
	/// DoStateTransition関数を継承し、ボタンのカラーを変更
	/// base.Normal は初期カラーで、DoStateTransion() では、閾分ればToggle、baseはButton参照。
	/// </summary>
	/// <param name="state">ボタンの状態</param>
	/// <param name="instant">アニメーション再生の有無</param>
	protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        
        SetTargetColor(isOn, state);

		if (OnHighlight != null)
            OnHighlight(state == SelectionState.Highlighted || state == SelectionState.Pressed);
    }


	/// <summary>
	/// Sprite colorを変えて表示
	/// </summary>
	/// <param name="on"></param>
	/// <param name="state"></param>
	void SetTargetColor(bool on, SelectionState state)
    {
        // An on toggle always shows the pressed colour; while off, Disabled and any unlisted state
        // leave the colour unchanged.
        if(on)
            TargetImage.color = IconButton.pressed;
        else
        switch (state) {
            case SelectionState.Normal:
                TargetImage.color = IconButton.normal;
                break;
			case SelectionState.Highlighted:
                    TargetImage.color = IconButton.highlighted;
                break;
                case SelectionState.Pressed:
                    TargetImage.color = IconButton.pressed;
                break;
                case SelectionState.Selected:
                    TargetImage.color = IconButton.normal;
                break;
        }
    }
    void Check(bool on) {
        // Pairs the new value with the current state, e.g. turning off while hovered gives the
        // highlighted colour.
        SetTargetColor(on, currentSelectionState);
    }

    /// <summary>
    /// 少し待ってhintNumberが有効ならhintを表示
    /// </summary>
    /// <param name="hintNumber"></param>
    /// <returns></returns>
    IEnumerator ShowHint(int hintNumber) {
        yield return new WaitForSecondsRealtime(0.3f);
        // Shows the hint only if the counter is unchanged since the enter that started this wait.
        if (hintNumber == currentHintNumber && HUD.Instance != null) {
            HUD.Instance.ShowHint(uiHint);
        }
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    protected override void OnDestroy() {
        // Ownership is checked against uiHint itself, since the toggle keeps no separate record of
        // the hint it showed.
        if (uiHint != null && HUD.Instance != null) {
            if (HUD.Instance.IsHintShown(uiHint)) {
                HUD.Instance.HideHint(true);
            }
        }
    }

    /// <summary>
    /// OnPointerEnter
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        if (uiHint != null) {
            StartCoroutine(ShowHint(++currentHintNumber)); // 振り直し中に表示されないように+1することでInvalidに
        }
    }

    /// <summary>
    /// OnPointerExit
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        currentHintNumber++; // 振り直し中に表示されないように+1することでInvalidに
        // Hides only if the HUD currently shows this toggle's hint.
        if (HUD.Instance && HUD.Instance.IsHintShown(uiHint)) {
            HUD.Instance.HideHint(false);
        }
    }

	/// <summary>
	/// OnDisable
	/// </summary>
	protected override void OnDisable()
    {
        base.OnDisable();
        // Started on the HUD so the hide still runs after this toggle is disabled; skipped when
        // the HUD is inactive.
        if(HUD.Instance && HUD.Instance.gameObject.activeInHierarchy)
            HUD.Instance.StartCoroutine(HideLater());
    }
    /// <summary>
    /// 遅れて隠す
    /// </summary>
    /// <returns></returns>
    IEnumerator HideLater() {
        // The bump also cancels a ShowHint wait still pending from a recent enter.
        yield return new WaitForEndOfFrame();
        currentHintNumber++; // 振り直し中に表示されないように+1することでInvalidに
        if (uiHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(uiHint)) {
            HUD.Instance.HideHint(false);
        }
    }
}
