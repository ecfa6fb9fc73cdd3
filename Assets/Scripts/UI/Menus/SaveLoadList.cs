/*
 * Lists the save files in the save folder as toggles, and lets the player sort, delete, load, or
 * save under a typed name. UpdateList rebuilds the list each time the object is enabled, keeping
 * each row's toggle, name and write time in items for sorting. Load records the chosen file in
 * WorldView.LoadFilename and loads the Game scene asynchronously, while Update drives the progress
 * bar.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SaveLoadList : MonoBehaviour
{
	private enum Sort
	{
		Date,
		Alphabet
	}

	[SerializeField] private Toggle uiItemPrototype;
	[SerializeField] private Transform uiContent;
	[SerializeField] private InputField uiNewSaveName;
	[SerializeField] private Button uiSave;
	[SerializeField] private GameObject uiLoading;
	[SerializeField] private Image uiLoadingBar;
	[SerializeField] private GameObject uiMain;
	[SerializeField] private Toggle uiMenuToggle;
	[SerializeField] private GameObject uiSaveScreen;
	[SerializeField] private GameObject uiMessageBox;
	/// <summary>
	/// One entry per listed row: its toggle, the name without folder or extension, and the file's
	/// last write time.
	/// </summary>
	private List<(Toggle, string, DateTime)> items = new List<(Toggle, string, DateTime)>();
	private AsyncOperation loading;
	private Sort sort = Sort.Date;

	[Serializable]
	public class ItemSelectEvent : UnityEngine.Events.UnityEvent<bool>
	{ }

	public ItemSelectEvent OnItemSelected = new ItemSelectEvent();

	private void Awake()
	{
		// Save stays disabled while the name field is empty.
		uiNewSaveName.onValueChanged.AddListener((string s) => uiSave.interactable = s.Length > 0);

		uiNewSaveName.onValidateInput += ValidateInput;
	}

	private char ValidateInput(string text, int charIndex, char addedChar)
	{
		// Only ASCII letters, digits, '_' and '~' are accepted; returning '\0' makes the
		// InputField drop the typed character.
		if (
			(addedChar >= 'a' && addedChar <= 'z')
			|| (addedChar >= 'A' && addedChar <= 'Z')
			|| (addedChar >= '0' && addedChar <= '9')
			|| addedChar == '_' || addedChar == '~'
		   )
		{
			return addedChar;
		}
		else
		{
			//deny this character
			return '\0';
		}
	}

	public void UpdateList()
	{
		for (int i = 0; i < items.Count; i++)
		{
			Destroy(items[i].Item1.gameObject);
		}
		items.Clear();
		// A missing or unreadable folder leaves the list empty instead of throwing.
		try
		{
			AddSavesToList(Directory.GetFiles(Serializer.SavePath, "*.sav"));
		}
		catch (Exception)
		{
		}
		SortItems();
	}

	private void AddSavesToList(string[] files)
	{
		int baseNameStart = Serializer.SavePath.Length + 1;

		foreach (string path in files)
		{
			// Files that fail the save version check are not listed.
			if (!Serializer.CheckSaveVersion(path)) continue;

			// Strips the folder and the 4-character ".sav": with SavePath "/s" and path
			// "/s/game1.sav", start 3 and length 12-3-4 = 5 give "game1".
			string filename = path.Substring(baseNameStart, path.Length - baseNameStart - 4);
			DateTime date = File.GetLastWriteTime(path);

			Toggle newItem = Instantiate(uiItemPrototype, uiContent);
			newItem.group = uiContent.GetComponent<ToggleGroup>();
			newItem.transform.Find("Name").GetComponent<Text>().text = filename;
			newItem.transform.Find("Date").GetComponent<Text>().text = date.ToString();

			newItem.onValueChanged.AddListener(
				(bool b) =>
				{
					OnItemSelected.Invoke(b);
					// Selecting a row copies its name into the name field, so Save reuses that
					// name.
					if (b && uiNewSaveName != null)
					{
						uiNewSaveName.text = filename;
					}
				}
			);
			items.Add((newItem, filename, date));
		}
	}

	private void SortItems()
	{
		switch (sort)
		{
			case Sort.Date:
				items.Sort(CompareDate);
				break;
			case Sort.Alphabet:
				items.Sort(CompareAlphabet);
				break;
		}
		
		foreach (var item in items)
		{
			// Moving each row to the end in sorted order makes the on-screen order match items.
			item.Item1.transform.SetAsLastSibling();
		}
	}

	private int CompareDate((Toggle, string, DateTime) item1, (Toggle, string, DateTime) item2)
	{
		// Arguments are swapped, so the newest save comes first.
		return item2.Item3.CompareTo(item1.Item3);
	}

	private int CompareAlphabet((Toggle, string, DateTime) item1, (Toggle, string, DateTime) item2)
	{
		return item1.Item2.CompareTo(item2.Item2);
	}

	public void DeleteSave()
	{
		for (int i = 0; i < uiContent.childCount; i++)
		{
			// Only the first selected row is deleted; its displayed name gives the file path.
			if (uiContent.GetChild(i).GetComponent<Toggle>().isOn)
			{
				var filename = uiContent.GetChild(i).transform.Find("Name").GetComponent<Text>().text;
				File.Delete(Serializer.SavePath + "/" + filename + ".sav");
				Transform child = uiContent.GetChild(i);
				items.RemoveAll(item => item.Item1.transform == child);
				Destroy(uiContent.GetChild(i).gameObject);
				return;
			}
		}
	}

	public void Load()
	{
		for (int i = 0; i < uiContent.childCount; i++)
		{
			if (uiContent.GetChild(i).GetComponent<Toggle>().isOn)
			{
				// Static, so the value outlives this scene; only the first selected row is used.
				WorldView.LoadFilename = uiContent.GetChild(i).transform.Find("Name").GetComponent<Text>().text + ".sav";
				uiLoading.SetActive(true);
				loading = SceneManager.LoadSceneAsync("Game");
				return;
			}
		}
	}

	public void Save()
	{
		try
		{
			WorldView.Instance.Save(uiNewSaveName.text + ".sav");
			if (uiSaveScreen != null)
			{
				uiSaveScreen.SetActive(false);
			}
			if (uiMain != null)
			{
				uiMain.SetActive(true);
			}
			if (uiMenuToggle != null)
			{
				uiMenuToggle.isOn = false;
			}
		}
		catch (Exception)
		{
			// Any failure while saving shows the message box and leaves the save screen open.
			uiMessageBox.SetActive(true);
		}
	}

	public void SortByDate()
	{
		sort = Sort.Date;
		SortItems();
	}

	public void SortByName()
	{
		sort = Sort.Alphabet;
		SortItems();
	}

	void OnEnable()
	{
		UpdateList();
	}

	private void Update()
	{
		if (loading != null)
		{
			uiLoadingBar.fillAmount = loading.progress;
		}
	}
}
