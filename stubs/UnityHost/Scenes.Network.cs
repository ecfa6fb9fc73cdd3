// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using UnityEngine;

public static partial class Scenes
{
    /// A blank element the code reaches through its parent, set in a group of its own as in the prefab.
    static void Nest(object owner, params string[] fields)
    {
        foreach (string field in fields)
        {
            Transform element = ((Component)Get(owner, field)).transform;
            element.SetParent(Child(element.parent, field + "Group").transform, false);
        }
    }

    static void Network(string scene)
    {
        if (scene != "Game")
            return;
        WorldView world = UnityEngine.Object.FindObjectOfType<WorldView>();
        foreach (string connection in new[] { "roadConnectionPrototype", "railConnectionPrototype", "airConnectionPrototype" })
            Engine.AddFilled<WayRenderer>(((Component)Get(world, connection)).gameObject);
        Nest(Get(world, "stationPrototype"), "uiPeopleCountPoor", "uiPeopleCountRich", "uiCargoCount");
        Nest(Get(world, "vehiclePrototype"), "uiCapacityPoorText", "uiCapacityRichText", "uiCapacityCargoText");
        AsPrefab(Get(UnityEngine.Object.FindObjectOfType<BottomPanel>(), "uiConnection"), "uiItemVehicle");
        HUD hud = UnityEngine.Object.FindObjectOfType<HUD>();
        var popupItem = (GameObject)Get(Get(hud, "popupWindowPrototype"), "itemPopupPrototype");
        popupItem.AddComponent<UnityEngine.UI.Button>();
        Child(popupItem, "Text", typeof(UnityEngine.UI.Text));
        Child(popupItem, "Icon", typeof(UnityEngine.UI.Image));
        Engine.AddFilled<Shop>(((Component)Get(hud, "uiShop")).gameObject);
        Engine.AddFilled<Connections>(((Component)Get(hud, "uiConnections")).gameObject);
    }
}
