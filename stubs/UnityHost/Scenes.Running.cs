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
        // The final screen's player row is a prefab, not a live row of the scene.
        FinalScreen final = Engine.RootObjects().Select(o => o.GetComponent<FinalScreen>()).First(c => c != null);
        GameObject prefabs = Child(final, "Prefabs");
        prefabs.SetActive(false);
        ((Component)Get(final, "uiItemStatPlayer")).transform.SetParent(prefabs.transform, false);
    }
}
