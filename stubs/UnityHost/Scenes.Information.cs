// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// A component the prefab holds, added once.
    static T Holds<T>(object owner) where T : Component
    {
        GameObject go = GameObjectOf(owner);
        return go.GetComponent<T>() ?? Engine.AddFilled<T>(go);
    }

    static void GraphNumbers(object owner)
    {
        foreach (string graph in new[] { "transportedGraph", "vehicleGraph", "networthGraph", "incomeGraph", "expensesGraph", "netIncomeGraph" })
            foreach (string number in new[] { "uiItemVerticalNumberPrototype", "uiItemHorizontalNumberPrototype" })
                Child(Get(Get(owner, graph), number), "Text", typeof(Text));
    }

    static void Information(string scene)
    {
        if (scene != "Game")
            return;
        HUD hud = Object.FindObjectOfType<HUD>();

        Statistics statistics = Holds<Statistics>(Get(hud, "uiStatistics"));
        GraphNumbers(statistics);
        AsPrefab(statistics, "uiItemStatPlayer");
        var final = (FinalScreen)Get(Object.FindObjectOfType<WorldView>(), "finalScreen");
        GraphNumbers(final);
        AsPrefab(final, "uiItemStatPlayer");

        Goals goals = Holds<Goals>(Get(hud, "uiGoals"));
        var goalItems = new[]
        {
            ("ItemGoalFreePlayLastManStanding", "goals.last_man_standing", "goals.last_man_standing.goal", "goals.last_man_standing.target"),
            ("ItemGoalFreePlayGetRich", "goals.get_rich", "goals.get_rich.goal", "goals.networth.target"),
            ("ItemGoalFreePlayTransportMaster", "goals.transport_master", "goals.transport_master.goal", "goals.transported.target"),
            ("ItemGoalGlobalRace", "goals.global_race", "goals.global_race.goal", "goals.captured.target"),
        };
        var goalPrototypes = new ItemGoal[goalItems.Length];
        for (int i = 0; i < goalItems.Length; i++)
        {
            goalPrototypes[i] = Engine.AddFilled<ItemGoal>(Child(prefabs, goalItems[i].Item1));
            Set(goalPrototypes[i], "title", goalItems[i].Item2);
            Set(goalPrototypes[i], "goalText", goalItems[i].Item3);
            Set(goalPrototypes[i], "goalTarget", goalItems[i].Item4);
            Set(goalPrototypes[i], "playerValueText", "goals.player_value");
            Set(goalPrototypes[i], "bestOpponentNameText", "goals.best_opponent");
            Set(goalPrototypes[i], "bestOpponentValueText", "goals.best_opponent_value");
        }
        Set(goals, "goalPrototypes", goalPrototypes);
        Holds<GoalPanel>(Get(hud, "uiGoalPanel"));

        Holds<TransactionLog>(Get(hud, "uiTransactionLog"));
        Holds<Vehicles>(Get(hud, "uiVehicles"));
        Holds<DepotPanel>(Get(hud, "uiDepot"));
        Holds<Competition>(Get(hud, "uiCompetitionPanel"));
        foreach (string drawer in new[] { "uiStatistics", "uiGoals", "uiTransactionLog", "uiVehicles", "uiConnections", "uiDepot" })
            AsPrefab(hud, drawer);

        Holds<Window>(Get(Object.FindObjectOfType<Advisor>(), "uiWindowPrototype"));
        foreach (string window in new[] { "stationWindowPrototype", "depotWindowPrototype", "hubWindowPrototype", "competitionDepotWindowPrototype",
            "connectionWindowPrototype", "vehicleWindowPrototype", "competitionVehicleWindowPrototype" })
            Holds<Window>(Get(hud, window));
        object vehicleWindow = Get(hud, "vehicleWindowPrototype");
        Wire(vehicleWindow, "uiFeedbackTabToggle", "FeedbackTabOpened");
        Wire(vehicleWindow, "uiUpgradesTabToggle", "UpgradesTabOpened");
        Wire(Get(hud, "connectionWindowPrototype"), "uiAddStation", "AddStationMode");
        Wire(Get(Get(hud, "depotWindowPrototype"), "uiItemDepotPrototype"), "uiReturnToConnection", "ReturnToConnection");
        object demand = Get(Get(hud, "stationWindowPrototype"), "uiItemPrototype");
        foreach (string size in new[] { "uiPoor", "uiRich", "uiCargo" })
            if (((GameObject[])Get(demand, size)).Length == 0)
                Set(demand, size, new[] { 1, 2, 3 }.Select(i => Child(demand, size.Substring(2) + i)).ToArray());
    }
}
