/*
 * One row of the key bindings list. It shows the translated action name and the bound key, and its
 * grouped icon toggle starts a rebind.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class KeyBinding : MonoBehaviour
{
	[SerializeField]
	private Text uiName;
	[SerializeField]
	private Text uiKey;
	[SerializeField]
	private IconToggle uiSet;

	private string nameId;

	public void Setup(string nameId, KeyCode keyCode, Action<KeyBinding> action, ToggleGroup group)
	{
		this.nameId = nameId;
		Translate();
		uiKey.text = KeyBindings.ToString(keyCode);

		uiSet.group = group;
		// The action runs only when the toggle turns on and receives this row. SetKey turns the
		// toggle off after a key is assigned, which this listener ignores.
		uiSet.onValueChanged.AddListener((bool b) =>
		{
			if (b)
				action(this);
		});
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

	public void SetKey(KeyCode keyCode)
	{
		uiKey.text = KeyBindings.ToString(keyCode);
		uiSet.isOn = false;
	}

	private void Translate()
	{
		uiName.text = TextDatabase.Translate(nameId);
	}
}
