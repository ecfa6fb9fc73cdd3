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
        // A city's opponent-route highlight, its depots' repaired-vehicle highlights, a vehicle's damage and crash hints and manager-slot highlight,
        // and the tutorial's marks show only on their event.
        Hide(Get(world, "stationPrototype"), "uiRouteHighlight", "uiRoadDepotHighlight", "uiRoadDepotHighlight2", "uiRailDepotHighlight", "uiRailDepotHighlight2",
            "uiHangarHighlight", "uiTutorialArrow", "uiTutorialFrame", "uiTutorialDepotArrow", "uiTutorialDepotArrow2", "uiDemandHighlightNumeric",
            "uiInvalidDemandErrorHighlight", "uiInvalidDemandPass1ErrorHighlight", "uiInvalidDemandPass2ErrorHighlight", "uiInvalidDemandPass3ErrorHighlight");
        Hide(Get(world, "vehiclePrototype"), "uiDamagedHint", "uiCrashedHint", "uiHighlight2", "uiTutorialArrow", "uiTutorialFrame");
        Hide(Get(world, "competitionPrototype"), "uiTutorialFrame");
        Hide(world, "competitionConnectionRenderer");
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
        // The subsidiary window's upgrade figures show only while its upgrade button is hovered.
        Hide(Get(hud, "subsidiaryWindowPrototype"), "uiCapacityUpgrade", "uiUpkeepUpgrade", "uiBottomBarMoneyIcon", "uiBottomBarMoney");
        // A fare typed in a field reaches the price handlers: poor and cargo fares set price 2, rich fares price 1.
        foreach (object fares in new[] { Get(bottom, "uiVehicle"), Get(hud, "vehicleWindowPrototype"), Get(Get(hud, "connectionWindowPrototype"), "itemVehiclePrototype") })
            foreach (var (field, handler) in new[] { ("uiPricePoor", "SetPrice2"), ("uiPriceCargo", "SetPrice2"), ("uiPriceRich", "SetPrice1") })
                Wire(fares, field, handler);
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
