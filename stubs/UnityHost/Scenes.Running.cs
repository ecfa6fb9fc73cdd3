// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Running(string scene)
    {
        if (scene != "Game")
            return;
        HUD hud = UnityEngine.Object.FindObjectOfType<HUD>();
        var speeds = Child(hud, "uiSpeed", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        foreach (string toggle in new[] { "uiPause", "uiPlayHalfx", "uiPlay1x", "uiPlay2x", "uiPlay4x" })
            Set(Get(hud, toggle), "m_Group", speeds);
    }
}
