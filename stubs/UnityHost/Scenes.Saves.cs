// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Saves(string scene)
    {
        if (scene == "MainMenu")
        {
            SaveLoadList list = Engine.RootObjects().Select(o => o.GetComponent<SaveLoadList>()).First(c => c != null);
            SaveListItem(list);
            var open = Child(Get(Object.FindObjectOfType<MainMenu>(), "uiMainMenu"), "LoadGame", typeof(Toggle)).GetComponent<Toggle>();
            open.onValueChanged.AddListener(on => list.gameObject.SetActive(on));
            Set(list, "uiMenuToggle", open);
        }
        if (scene == "Game")
        {
            HUD hud = Object.FindObjectOfType<HUD>();
            var menu = (IngameMenu)Get(hud, "uiIngameMenu");
            var list = (SaveLoadList)Get(menu, "saveLoadList");
            SaveListItem(list);
            var toggle = (Toggle)Get(hud, "uiMenuToggle");
            Set(list, "uiMenuToggle", toggle);
            toggle.onValueChanged.AddListener(on => menu.gameObject.SetActive(on));
            Set(menu, "uiMenuToggle", toggle);
            Hide(menu, "uiExitMessageBox");
        }
    }

    static void SaveListItem(SaveLoadList list)
    {
        var item = (Toggle)Get(list, "uiItemPrototype");
        Child(item, "Name", typeof(Text));
        Child(item, "Date", typeof(Text));
        Hide(list, "uiMessageBox", "uiLoading");
    }
}
