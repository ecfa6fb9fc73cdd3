// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using DRAVOVIA.Adaptos;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Services(string scene)
    {
        if (scene != "Game")
            return;
        Set(Object.FindObjectOfType<GbScenePlaylist>(), "playlist", Resources.Load<AdaptosPlaylist>("Music/GamePlaylist"));
        object menu = Get(Object.FindObjectOfType<HUD>(), "uiIngameMenu");
        var main = (GameObject)Get(menu, "uiMain");
        var page = (GameObject)Get(menu, "uiFeedback");
        Engine.AddFilled<Feedback>(page);
        Child(main, "Feedback", typeof(Button)).GetComponent<Button>().onClick.AddListener(() =>
        {
            main.SetActive(false);
            page.SetActive(true);
        });
    }
}
