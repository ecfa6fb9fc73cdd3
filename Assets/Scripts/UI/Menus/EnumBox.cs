/*
 * A text selector that steps through a list of text ids and shows the translated choice. Each
 * change is reported through a UnityEvent carrying the new index, and the text is translated again
 * whenever the language changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnumBox : MonoBehaviour
{
	[SerializeField]
	private Text uiText;
	[SerializeField]
	private int currentChoice;

	public string[] choises;

	public int CurrentChoise
	{
		get => currentChoice;
		set
		{
			currentChoice = value;
			Translate();
			OnCurrentCange?.Invoke(CurrentChoise);
		}
	}

	private void Start()
	{
		Translate();
		TextDatabase.OnCurrentLanguageChanged += Translate;
	}

	private void OnDestroy()
	{
		TextDatabase.OnCurrentLanguageChanged -= Translate;
	}

	/// <summary>
	/// Up moves toward index 0 and Down toward the last entry. At either end they do nothing and
	/// raise no event.
	/// </summary>
	public void Up()
	{
		if (CurrentChoise > 0)
		{
			currentChoice--;
			Translate();
			OnCurrentCange?.Invoke(CurrentChoise);
		}
	}

	public void Down()
	{
		if (CurrentChoise + 1 < choises.Length)
		{
			currentChoice++;
			Translate();
			OnCurrentCange?.Invoke(CurrentChoise);
		}
	}

	private void Translate()
	{
		uiText.text = TextDatabase.Translate(choises[CurrentChoise]);
	}

	[System.Serializable]
	public class CurrentChangeEvent : UnityEngine.Events.UnityEvent<int>{}
	public CurrentChangeEvent OnCurrentCange = new CurrentChangeEvent();
}
