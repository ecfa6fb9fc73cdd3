// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using UnityEngine;

public static partial class Scenes
{
    static void Company(string scene)
    {
        if (scene != "Game")
            return;
        HUD hud = Object.FindObjectOfType<HUD>();
        GameObject drivers = ((Drawer)Get(hud, "uiDrivers")).gameObject;
        Engine.AddFilled<DriversPanel>(drivers);
        GameObject managers = Child(Get(hud, "uiManagers"), "Content");
        foreach (TravelType travelType in new[] { TravelType.Road, TravelType.Rail, TravelType.Air })
        {
            DriverGroup group = Engine.AddFilled<DriverGroup>(Child(drivers, travelType.ToString()));
            Set(group, "TravelType", travelType);
            Hide(group, "uiStrikeImage");
            Set(Engine.AddFilled<ManagersPanel>(Child(managers, "Tab" + ((int)travelType + 1))), "travelType", travelType);
        }
        Engine.AddFilled<Loans>(((Drawer)Get(hud, "uiLoans")).gameObject);
        Engine.AddFilled<Companies>(((Drawer)Get(hud, "uiCompanies")).gameObject);
        Engine.AddFilled<Subsidiaries>(((Drawer)Get(hud, "uiSubsidiaries")).gameObject);
    }
}
