/*
 * Draggable handle of a horizontal value slider. Its local x maps linearly onto MinValue..MaxValue
 * across the parent's width minus its own, centred on zero. Setting CurrentValue or the range only
 * moves the handle. A drag, or a press on the track routed in through SetPosition, moves it and
 * raises OnValueChanged with the value floored to Step. The pointer cursor changes while the
 * handle is hovered.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Scroll : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	float MinValue;
	[SerializeField]
	float MaxValue = 1000f;
	[SerializeField]
	float Step = 10f;

	float currentValue = 100f;
	public float CurrentValue
	{
		get
		{ return currentValue; }
		set
		{
			currentValue = value;

			float parentWidth = (transform.parent.transform as RectTransform).rect.width;
			float width = (transform as RectTransform).rect.width;
			float rangeX = parentWidth - width;

			Vector3 position = transform.localPosition;
			// Example: range 0..1000, parent 300 wide, handle 20 wide gives rangeX 280; value 250
			// gives 0.25 * 280 - 140 = -70.
			position.x = ((currentValue - MinValue) / (MaxValue - MinValue)) * rangeX - rangeX * 0.5f;
			transform.localPosition = position;
		}
	}

	[SerializeField]
	Sprite normalSprite;
	[SerializeField]
	Sprite disabledSprite;

	private bool interactable = true;
	public bool Interactable
	{
		get
		{ return interactable; }
		set
		{
			interactable = value;
			// Only the sprite follows the state; OnDrag and SetPosition check the flag themselves.
			GetComponent<Image>().sprite = value ? normalSprite : disabledSprite;
		}
	}

	public ValueChangeEvent OnValueChanged = new ValueChangeEvent();
	[System.Serializable]
	public class ValueChangeEvent : UnityEvent<float> { }

	void Start()
	{
		// This sets the threshold on the shared EventSystem, so it applies to every drag handler
		// in the scene.
		EventSystem.current.pixelDragThreshold = 5;
	}

	public void SetMinMaxValue(float min, float max)
	{
		MinValue = min;
		MaxValue = max;

		// Places the handle for the current value against the new range, using the same mapping as
		// the CurrentValue setter.
		float parentWidth = (transform.parent.transform as RectTransform).rect.width;
		float width = (transform as RectTransform).rect.width;
		float rangeX = parentWidth - width;

		Vector3 position = transform.localPosition;
		position.x = ((currentValue - MinValue) / (MaxValue - MinValue)) * rangeX - rangeX * 0.5f;
		transform.localPosition = position;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!interactable)
		{
			return;
		}

		RectTransform parent = transform.parent.transform as RectTransform;
		float parentWidth = parent.rect.width;
		float width = (transform as RectTransform).rect.width;
		float rangeX = parentWidth - width;
		// The pointer is converted into the parent's local space with a null camera, as Unity
		// expects for a screen-space overlay canvas.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, null, out Vector2 localPointerPosition);

		Vector3 position = transform.localPosition;
		// Clamping keeps the whole handle inside the track.
		position.x = Mathf.Clamp(localPointerPosition.x, -rangeX * 0.5f, rangeX * 0.5f);
		transform.localPosition = position;

		// Inverse of the setter mapping. With rangeX 280 and range 0..1000, x -66 gives 264.3,
		// floored with Step 10 to 260; the handle itself stays at the pointer.
		currentValue = ((position.x + rangeX * 0.5f) / rangeX) * (MaxValue - MinValue) + MinValue;
		currentValue = Mathf.Floor(currentValue / Step) * Step;

		OnValueChanged?.Invoke(currentValue);
	}

	/// <summary>
	/// Same steps as OnDrag, for a press on the track forwarded by ScrollBackground.
	/// </summary>
	public void SetPosition(PointerEventData eventData)
	{
		if (!interactable)
		{
			return;
		}

		RectTransform parent = transform.parent.transform as RectTransform;
		float parentWidth = parent.rect.width;
		float width = (transform as RectTransform).rect.width;
		float rangeX = parentWidth - width;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, null, out Vector2 localPointerPosition);

		Vector3 position = transform.localPosition;
		position.x = Mathf.Clamp(localPointerPosition.x, -rangeX * 0.5f, rangeX * 0.5f);
		transform.localPosition = position;

		currentValue = ((position.x + rangeX * 0.5f) / rangeX) * (MaxValue - MinValue) + MinValue;
		currentValue = Mathf.Floor(currentValue / Step) * Step;

		OnValueChanged?.Invoke(currentValue);
	}

	/// <summary>
	/// Id returned by SetCursor and passed back to ResetCursor on exit; -1 before the first hover.
	/// </summary>
	int cursorId = -1;

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Both cursor calls are skipped when there is no HUD instance.
		if (HUD.Instance)
		{
			cursorId = HUD.Instance.SetCursor(HUD.CursorType.Slider, 11);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (HUD.Instance)
		{
			HUD.Instance.ResetCursor(cursorId);
		}
	}
}
