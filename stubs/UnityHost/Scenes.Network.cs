// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    /// A prefab the scene refers to in a field not named as one: a template, not in the scene, in place of the blank child.
    static void Prefab<T>(object owner, string field) where T : Component
    {
        UnityEngine.Object.DestroyImmediate(((Component)Get(owner, field)).gameObject);
        var go = (GameObject)Activator.CreateInstance(typeof(GameObject), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { field, true }, null);
        Set(owner, field, Engine.AddFilled<T>(go));
    }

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
        var bottom = new GameObject("BottomPanel");
        Engine.AddFilled<Drawer>(bottom);
        Prefab<ItemConnectionVehicleBP>(Get(Engine.AddFilled<BottomPanel>(bottom), "uiConnection"), "uiItemVehicle");
        HUD hud = UnityEngine.Object.FindObjectOfType<HUD>();
        var popupItem = (GameObject)Get(Get(hud, "popupWindowPrototype"), "itemPopupPrototype");
        popupItem.AddComponent<UnityEngine.UI.Button>();
        Child(popupItem, "Text", typeof(UnityEngine.UI.Text));
        Child(popupItem, "Icon", typeof(UnityEngine.UI.Image));
        Engine.AddFilled<Shop>(((Component)Get(hud, "uiShop")).gameObject);
        Engine.AddFilled<Connections>(((Component)Get(hud, "uiConnections")).gameObject);
    }
}
