/*
 * Greys out a toggle row along with its title, background and text, and remembers the toggle's
 * value while disabled so that it comes back when the row is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class LastManStanding : MonoBehaviour
{
	[SerializeField]
	private Text uiTitle;
	[SerializeField]
	private Toggle uiToggle;
	[SerializeField]
	private Image uiTextBackground;
	[SerializeField]
	private Text uiText;

	[SerializeField]
	private Color normalTitleColor = Color.white;
	[SerializeField]
	private Color disabledTitleColor = Color.white;
	[SerializeField]
	private Color normalTextColor = Color.white;
	[SerializeField]
	private Color disabledTextColor = Color.white;
	[SerializeField]
	private Sprite normalTextBackground;
	[SerializeField]
	private Sprite disabledTextBackground;

	/// <summary>
	/// This holds the toggle value captured while the control was interactable, and it is restored
	/// on re-enable.
	/// </summary>
	private bool wasOn;

	public void SetEnabled(bool enabled)
	{
		// Sample the toggle only while it is interactable. Once disabled it is forced off, so
		// reading it again would overwrite the saved value with false. For example: on, then
		// disable, disable again and enable gives on.
		if (uiToggle.interactable)
			wasOn = uiToggle.isOn;
		if (enabled)
		{
			uiToggle.isOn = wasOn;
		}
		else
		{
			uiToggle.isOn = false;
		}
		uiTitle.color = enabled ? normalTitleColor : disabledTitleColor;
		uiToggle.interactable = enabled;
		uiTextBackground.sprite = enabled ? normalTextBackground : disabledTextBackground;
		uiText.color = enabled ? normalTextColor : disabledTextColor;
	}
}
