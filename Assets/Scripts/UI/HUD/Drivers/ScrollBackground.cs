/*
 * Forwards a press on the slider track to the Scroll, which moves the handle there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollBackground : MonoBehaviour, IPointerDownHandler
{
	[SerializeField]
	Scroll uiScroll;

	public void OnPointerDown(PointerEventData eventData)
	{
		uiScroll.SetPosition(eventData);
	}
}
