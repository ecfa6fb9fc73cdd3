/*
 * A Button that tints a separate Image by selection state and shows a hover hint through the HUD
 * singleton. Entering the pointer starts a 0.3 s realtime wait, and the hint appears only if no
 * later enter, exit or hide has bumped the counter in the meantime. Exit, click and disable hide
 * the hint, but only if the HUD still shows the one this button put up. OnHighlight reports true
 * while the state is Highlighted or Pressed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アイコンボタン用のボタンコンポーネント
/// iOSの標準ボタンの派手な効果がいらない場合用
/// </summary>
public class IconButton: Button
{
    /// <summary>
    /// この Image の color を変化させる
    /// </summary>
    public Image TargetImage;

    /// <summary>
    /// ボタンへの説明でがを表示する Image
    /// </summary>
    public GameObject uiHint;
    /// <summary>
    /// The hint this button last asked the HUD to show; it is checked before hiding so that another
    /// button's hint is left alone.
    /// </summary>
    GameObject currentHint;

    /// <summary>
    /// ボタンEnter後の経過
    /// </summary>
    int currentHintNumber;

    /// <summary>
    /// Shared tint colours, also read by IconToggle.
    /// </summary>
    public static readonly Color normal = new Color(0.9f, 0.9f, 0.9f, 1);
    public static readonly Color highlighted = new Color(1, 1, 1, 1);
    public static readonly Color pressed = new Color(181f / 255f, 255f / 255f, 158f / 255f, 1);

    public event System.Action<bool> OnHighlight;

    public override void OnPointerClick(PointerEventData eventData) {
        base.OnPointerClick(eventData);
        // Runs on the HUD because a coroutine started on this object stops when it is disabled; it
        // is skipped when the HUD is inactive, since an inactive object cannot start one.
        if(HUD.Instance && HUD.Instance.gameObject.activeInHierarchy)
            HUD.Instance.StartCoroutine(HideLater());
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
	protected override void DoStateTransition(UnityEngine.UI.Selectable.SelectionState state, bool instant)
    {
        // The base call runs the configured transition first, and the tint below is applied on top
        // of it.
        base.DoStateTransition(state, instant);

        SetTargetColor(state);

		if (OnHighlight != null)
			OnHighlight(state == SelectionState.Highlighted || state == SelectionState.Pressed);
    }

	/// <summary>
	/// state によって Sprite の色を変更する
	/// </summary>
	/// <param name="state"></param>
	void SetTargetColor(SelectionState state)
    {
        if (TargetImage != null) {
            switch (state) {
				// Disabled leaves the last tint unchanged.
				case SelectionState.Disabled:
                    break;
                case SelectionState.Normal:
                    TargetImage.color = normal;
                    break;
                case SelectionState.Highlighted:
                    TargetImage.color = highlighted;
                    break;
                case SelectionState.Pressed:
                    TargetImage.color = pressed;
                    break;
                case SelectionState.Selected:
                    TargetImage.color = normal;
                    break;
            }
        }
    }

    /// <summary>
    /// 少し待ってhintNumberが有効ならhintを表示
    /// </summary>
    /// <param name="hintNumber"></param>
    /// <returns></returns>
    IEnumerator ShowHint(int hintNumber) {
        yield return new WaitForSecondsRealtime(0.3f);
        // A mismatch means the pointer left or re-entered during the wait, so this stale request
        // is dropped.
        if (hintNumber == currentHintNumber && HUD.Instance != null) {
            currentHint = uiHint;
            HUD.Instance.ShowHint(uiHint);
        }
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    protected override void OnDestroy() {
        // Passes true to HideHint, unlike the exit and deferred paths, and only when the HUD still
        // shows this button's hint.
        if (currentHint != null && HUD.Instance != null) {
            if (HUD.Instance.IsHintShown(currentHint)) {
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
        if (HUD.Instance && currentHint != null) {
            if (HUD.Instance.IsHintShown(currentHint)) {
                HUD.Instance.HideHint(false);
            }
        }
    }

	/// <summary>
	/// OnDisable
	/// </summary>
	protected override void OnDisable()
    {
        base.OnDisable();
        if(HUD.Instance && HUD.Instance.gameObject.activeInHierarchy)
            HUD.Instance.StartCoroutine(HideLater());
    }
    /// <summary>
    /// 遅れて隠す
    /// </summary>
    /// <returns></returns>
    IEnumerator HideLater() {
        // Waiting for the end of the frame puts the hide after the current frame's event handling.
        yield return new WaitForEndOfFrame();
        currentHintNumber++; // 振り直し中に表示されないように+1することでInvalidに
        if (currentHint != null && HUD.Instance != null && HUD.Instance.IsHintShown(currentHint)) {
            HUD.Instance.HideHint(false);
        }
    }
}
