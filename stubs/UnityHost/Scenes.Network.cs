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
        BottomPanel bottom = UnityEngine.Object.FindObjectOfType<BottomPanel>();
        AsPrefab(Get(bottom, "uiConnection"), "uiItemVehicle");
        Wire(Get(bottom, "uiConnection"), "uiRemoveConnection", "DeleteConnection");
        object station = Get(bottom, "uiStation");
        foreach (string travelType in new[] { "Road", "Rail", "Air" })
            Wire(station, "uiCreate" + travelType + "Connection", "New" + travelType + "Connection");
        // A depot's build button also opens the depot once bought (its hint then reads "open").
        foreach (string depot in new[] { "RoadDepot", "RailDepot", "Hangar" })
        {
            Wire(station, "ui" + depot + "Build", "Buy" + depot, "Open" + depot);
            Wire(station, "ui" + depot, "Open" + depot);
        }
        HUD hud = UnityEngine.Object.FindObjectOfType<HUD>();
        var popupItem = (GameObject)Get(Get(hud, "popupWindowPrototype"), "itemPopupPrototype");
        popupItem.AddComponent<UnityEngine.UI.Button>();
        Child(popupItem, "Text", typeof(UnityEngine.UI.Text));
        Child(popupItem, "Icon", typeof(UnityEngine.UI.Image));
        Shop shop = Engine.AddFilled<Shop>(((Component)Get(hud, "uiShop")).gameObject);
        // The train and plane items sit in the lists the shop hides while their licence is missing.
        foreach (var (items, list) in new[] { ("trainList", "uiTrainList"), ("planeList", "uiPlaneList") })
            ((Transform)Get(shop, items)).SetParent(((GameObject)Get(shop, list)).transform, false);
        Engine.AddFilled<Connections>(((Component)Get(hud, "uiConnections")).gameObject);
    }
}
