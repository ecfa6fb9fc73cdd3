/*
 * Lets a UI element take raycasts only where the screen point, projected onto the element's
 * rectangle plane, lies inside its 2D collider.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// コライダーでのヒットテストを行います。
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class ColliderHitTest : MonoBehaviour, ICanvasRaycastFilter {
	/// <summary>
	/// 指定したスクリーン座標上にスクリーン位置のレイキャストの有効な場所があるかどうかを有効面で返します。
	/// </summary>
	/// <param name="screenPoint">スクリーン空間の座標。</param>
	/// <param name="eventCamera">ワールド空間の座標をスクリーンの座標に変換するために使用するカメラ。</param>
	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
		var rt = transform as RectTransform;
		var pos = Vector3.zero;
		var b = RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, screenPoint, eventCamera, out pos);
		// If the projection fails, the overlap test is skipped and false is returned.
		if (b) b = GetComponent<Collider2D>().OverlapPoint(pos);
		return b;
	}
}
