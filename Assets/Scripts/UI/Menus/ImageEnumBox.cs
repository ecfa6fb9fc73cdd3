/*
 * A sprite selector that shows one of several sprites at native size. Unlike EnumBox, Down lowers
 * the index and Up raises it, and changes raise no event.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageEnumBox : MonoBehaviour
{
	[SerializeField]
	private Image uiImage;
	[SerializeField]
	private Sprite[] choices;
	[SerializeField]
	private int currentChoice;

	public int CurrentChoise
	{
		get => currentChoice;
		set
		{
			currentChoice = value;
			uiImage.sprite = choices[value];
			uiImage.SetNativeSize();
		}
	}
		
	private void Start()
	{
		uiImage.sprite = choices[currentChoice];
		uiImage.SetNativeSize();
	}

	public void Down()
	{
		if (currentChoice > 0)
		{
			currentChoice--;
			uiImage.sprite = choices[currentChoice];
			uiImage.SetNativeSize();
		}
	}

	public void Up()
	{
		if (CurrentChoise + 1 < choices.Length)
		{
			currentChoice++;
			uiImage.sprite = choices[currentChoice];
			uiImage.SetNativeSize();
		}
	}
}
