// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using DRAVOVIA.Adaptos;
using UnityEngine;

public static partial class Scenes
{
    static void Services(string scene)
    {
        if (scene != "Game")
            return;
        Set(Object.FindObjectOfType<GbScenePlaylist>(), "playlist", Resources.Load<AdaptosPlaylist>("Music/GamePlaylist"));
    }
}
