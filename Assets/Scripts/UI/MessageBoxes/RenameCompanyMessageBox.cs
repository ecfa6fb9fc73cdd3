/*
 * Box for renaming the player's company: Setup fills the field with the current name, and Rename,
 * from a button or Enter, applies it through World and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenameCompanyMessageBox : MonoBehaviour
{
	[SerializeField] private InputField uiName;
	public static bool TutorialArrow = false;

	public void Setup()
	{
		uiName.text = WorldView.Instance.Player.Name;
	}

	public void Rename()
	{
		World.Instance.SetCompanyName(WorldView.Instance.Player, uiName.text);
		Destroy(gameObject);
	}

	public void Close()
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			Rename();
		}
	}
}
