/*
 * Drives free-play games through the advisor, statistics, goals, transaction log and ownership
 * windows, and checks what each one shows. Most checks send text commands through Game.Run and
 * look for substrings in the returned screen dumps. The helpers at the top build state the tests
 * need: Route makes a road connection through the same view calls a player's clicks make, Bus
 * picks a passenger road vehicle type, Click fires a button's handler directly, and
 * RouteHighlighted reads a private image by reflection. Every test starts its own game first.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InformationTests
{

    /// <summary>
    /// Starts a road connection at the first city, left-clicks the second city's station view, then
    /// leaves edit mode. It returns the last of the player's connections in World.Connections as
    /// the one just made.
    /// </summary>
    static Connection Route(string from, string to)
    {
        WorldView.Instance.NewConnection(TravelType.Road, Game.City(from));
        WorldView.Instance.OnStationClick(WorldView.Instance.StationViews[Game.City(to).GlobalStationIndex], PointerEventData.InputButton.Left);
        Game.Run("call WorldView CancelEditConnection");
        return World.Instance.Connections.Last(c => c.Player == WorldView.Instance.Player);
    }

    /// <summary>
    /// The first road vehicle type in data order that carries passengers rather than cargo.
    /// </summary>
    static VehicleType Bus => GameData.Data.Vehicles.Vehicles.First(v => v.TravelType == TravelType.Road && !v.Cargo);

    /// <summary>
    /// Invokes the button's onClick listeners directly, without sending any pointer event.
    /// </summary>
    static void Click(Component c) => c.GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// A station counts as highlighted while the GameObject of its private uiRouteHighlight image
    /// is active. The tests use this to see which stations a selected route marks.
    /// </summary>
    static bool RouteHighlighted(StationView s) => ((Image)typeof(StationView).GetField("uiRouteHighlight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s)).gameObject.activeSelf;

    [Fact]
    public void AdvisorRaisesAdviceOpensItsWindowAndDismissesIt()
    {
        Game.StartFreePlay();
        Assert.DoesNotContain("New route", Game.Run("screen Advisor"));
        // No new-route advice is shown at the start, but it appears after 61 seconds of game time.
        Assert.Contains("New route", Game.Run("seconds 61", "screen Advisor"));

        Game.Run("call Advisor RouteWithNoDemand");
        // Single fails if no advice item, or more than one, carries the no-demand label.
        ItemAdvice advice = Object.FindObjectsOfType<ItemAdvice>().Single(i => i.GetComponentInChildren<Text>().text == "No demand route");
        Click(advice);
        // One frame lets the opened window render before its parent is dumped.
        Assert.Contains("textComponent: No demand route", Game.Run("frames 1", "screen Advisor/uiWindowParent"));

        Game.Run("call AdvisorWindow Dismiss", "frames 1");
        Assert.DoesNotContain("No demand route", Game.Run("screen Advisor"));
        // Once the advice is dismissed, calling RouteWithNoDemand again does not bring it back.
        Assert.DoesNotContain("No demand route", Game.Run("call Advisor RouteWithNoDemand", "screen Advisor"));

        // A bus idle in its depot for a minute is advised on until it is sold.
        World world = World.Instance;
        Player me = WorldView.Instance.Player;
        VehicleType cityBus = GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus");
        // Buys a road depot at a station in an unlocked country that has no road depot yet, and
        // puts a CityBus in it with no route. The bus stays idle there.
        Vehicle idle = world.BuyVehicle(cityBus, me, world.BuyDepot(TravelType.Road, world.Stations.First(s => me.IsCountryUnlocked(s.Country) && s.RoadDepot == null), me));
        Assert.Contains("Idle vehicle", Game.Run("seconds 61", "screen Advisor"));
        Assert.True(world.SellVehicle(idle));
        // Selling the idle bus clears the advice after a single frame.
        Assert.DoesNotContain("Idle vehicle", Game.Run("frames 1", "screen Advisor"));

        // A bus with economy and business seats fits a route with poor and rich demand.
        Station[] pair = world.Stations.Where(s => me.IsCountryUnlocked(s.Country)).SelectMany(a => world.Stations.Where(b => me.IsCountryUnlocked(b.Country) && Demand.PoorDemand(a.GlobalStationIndex, b.GlobalStationIndex) != null
            && Demand.RichDemand(a.GlobalStationIndex, b.GlobalStationIndex) != null).Select(b => new[] { a, b })).First();
        // The pair is the first two stations in unlocked countries with both poor and rich demand
        // between them. A CityBus placed on that route should raise no wrong-vehicle advice.
        world.BuyVehicle(cityBus, world.CreateConnection(pair, TravelType.Road, me));
        Assert.DoesNotContain("Wrong vehicle", Game.Run("frames 1", "screen Advisor"));
    }

    [Fact]
    public void StatisticsShowLastMonthByKindAndTheFinalScreenDrawsTheSameHistories()
    {
        Game.StartFreePlay();
        HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Game.City("Berlin"));
        // Buys a Berlin depot through its message box, then runs 43 seconds at speed 4. That is
        // long enough for the networth history to hold two entries before the statistics panel
        // opens.
        Game.Run("call BuyDepotMessageBox Buy", "call WorldView SetGameSpeed 4", "seconds 43", "call IconToggle@uiStatisticsToggle set_isOn true", "frames 2");
        string shown = Game.Run("screen HUD/uiPanels/uiStatistics");
        // The 10,000 depot price appears both as last month's purchases and as the total.
        Assert.Contains("uiDepotPurchasesLastMonth: 10,000", shown);
        Assert.Contains("uiDepotPurchasesTotal: 10,000", shown);
        // The total expenses must equal the sum of the expense history, formatted with thousands
        // separators.
        Assert.Contains("uiTotalExpensesTotal: " + WorldView.Instance.Player.ExpensesHistory.Sum().ToString("N0"), shown);
        Assert.Equal(2, WorldView.Instance.Player.NetworthHistory.Count);
        // The final screen below must show the same count of seven entries, both as stat rows and
        // as graph lines.
        Assert.Equal(7, Object.FindObjectsOfType<GraphPlotter>().Count(g => g.transform.parent.parent.name == "networthGraph"));

        // Ten CheatMoney calls are enough here to reach Victory, which adds a third networth
        // point.
        Game.Run(Enumerable.Repeat("call HUD CheatMoney", 10).ToArray());
        string final = Game.Run("screen FinalScreen");
        Assert.Contains("uiText1: Victory", final);
        Assert.Equal(3, WorldView.Instance.Player.NetworthHistory.Count);
        Assert.Equal(7, Object.FindObjectsOfType<ItemStatPlayer>().Count(i => i.transform.IsChildOf(Object.FindObjectOfType<FinalScreen>().transform)));
        // The final screen's graph plots all three history points.
        Assert.Equal(3, Object.FindObjectsOfType<GraphPlotter>().First(g => g.transform.IsChildOf(Object.FindObjectOfType<FinalScreen>().transform)).Points.Length);
    }

    [Fact]
    public void GoalsShowEachConditionsValueTargetAndBestOpponent()
    {
        Game.StartFreePlay();
        string goals = Game.Run("call IconToggle@uiGoalsToggle set_isOn true", "frames 2", "screen HUD/uiPanels/uiGoals");
        // Each goal item dumps its target, the player's value and the best opponent. The opponent
        // expected is the first player after the human in World.Players.
        Assert.Contains("ItemGoalFreePlayGetRich(Clone)/uiGoalTarget: Net worth: 1,000,000,000", goals);
        Assert.Contains("ItemGoalFreePlayGetRich(Clone)/uiPlayerValue: 100,000", goals);
        Assert.Contains("ItemGoalFreePlayGetRich(Clone)/uiBestOpponentName: " + World.Instance.Players[1].Name, goals);
        Assert.Contains("ItemGoalFreePlayLastManStanding(Clone)/uiPlayerValue: 6", goals);
        // The last-man-standing goal shows no best-opponent name.
        Assert.DoesNotContain("ItemGoalFreePlayLastManStanding(Clone)/uiBestOpponentName: ", goals);
        Assert.Contains("ItemGoalFreePlayTransportMaster(Clone)/uiGoalTarget: Transported: ", goals);

        Game.Start();
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetMission 1", "call MainMenu StartMission", "frames 5");
        // A career mission shows its goal in the goal panel instead, as current/target net worth.
        Assert.Contains("uiGoalPanel/uiContent/uiItemPrototype(Clone)/uiText: Networth: 100,000/300,000", Game.Run("screen HUD/uiGoalPanel"));
    }

    [Fact]
    public void TransactionLogListsEachTransactionUnderItsWeekAndKeepsEightWeeks()
    {
        Game.StartFreePlay();
        HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Game.City("Berlin"));
        Game.Run("call BuyDepotMessageBox Buy");
        HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Game.City("Hamburg"));
        Game.Run("call BuyDepotMessageBox Buy");
        HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Game.City("Paris"));
        // Three depot purchases are attempted, but the log must end up with exactly two "Depot
        // purchase" rows.
        Game.Run("call BuyDepotMessageBox Buy");
        Drawer drawer = HUD.Instance.GetComponentsInChildren<TransactionLog>(true).Single().GetComponent<Drawer>();
        drawer.Change(true);
        // Opens the log's drawer and activates its object by hand. Two frames then let it build
        // its rows before the dump.
        drawer.gameObject.SetActive(true);
        Game.Run("frames 2");
        string log = Game.Run("screen HUD/uiPanels/uiTransactionLog");
        // Entries are grouped under a week label in the form year, month, week.
        Assert.Contains("uiItemDateLogPrototype(Clone)/uiDate: Y01-M01-W01", log);
        Assert.Equal(2, log.Split('\n').Count(l => l.EndsWith("uiName: Depot purchase")));
        Assert.Contains("uiValue: -10,000", log);
    }

    [Fact]
    public void WindowsAndListsShowWhatThePlayerAndOpponentsOwn()
    {
        Game.StartFreePlay();
        // No station is highlighted before anything has been selected.
        Assert.DoesNotContain(WorldView.Instance.StationViews, RouteHighlighted);
        Connection route = Route("Berlin", "Potsdam");
        HUD.Instance.ShowBuyDepotMessageBox(TravelType.Road, Game.City("Berlin"));
        Game.Run("call BuyDepotMessageBox Buy");
        WorldView.Instance.BuyVehicle(Bus, route);
        WorldView.Instance.BuyVehicle(Bus, route);
        // Two buses on the Berlin–Potsdam route run for 20 seconds, so the money panel shows a
        // changed balance.
        Game.Run("call WorldView SetGameSpeed 4", "seconds 20");
        Assert.Contains("MoneyPanel/uiMoney: " + WorldView.Instance.Player.Money.ToString("N0"), Game.Run("screen MoneyPanel"));

        WorldView.Instance.SelectStation(WorldView.Instance.StationViews[Game.City("Berlin").GlobalStationIndex]);
        Game.Run("call BottomPanel OpenWindow", "frames 2");
        Assert.NotEmpty(Game.Run("find StationWindow"));
        WorldView.Instance.SelectConnection(route);
        Game.Run("call BottomPanel OpenWindow", "frames 2");
        Assert.NotEmpty(Game.Run("find ConnectionWindow"));
        // Opening the window with a station selected and then a connection selected gives the
        // window type for each selection.
        Assert.Contains("Berlin - Potsdam", Game.Run("screen BottomPanel/uiConnection"));

        Game.Run("call IconToggle@uiVehiclesToggle set_isOn true", "call IconToggle@uiConnectionsToggle set_isOn true", "call IconToggle@uiDepotToggle set_isOn true", "frames 2");
        Assert.Equal(2, Object.FindObjectsOfType<VehiclesItemVehicle>().Length);
        Assert.Single(Object.FindObjectsOfType<ConnectionsItemConnection>());
        // The list counts match the player's two buses, one route and one depot.
        Assert.Single(Object.FindObjectsOfType<ItemDepotPanel>());

        CompetitionView opponent = Object.FindObjectsOfType<CompetitionView>().First();
        Assert.NotEqual(WorldView.Instance.Player, opponent.Vehicle.Player);
        WorldView.Instance.Deselect();
        opponent.OnPointerClick(new PointerEventData(null) { clickCount = 1 });
        // A single click on an opponent's vehicle highlights exactly its route's stations. Both
        // sides are sorted by name so that order does not matter.
        Assert.Equal(opponent.Vehicle.GetConnection.Stations.OrderBy(s => s.Name), WorldView.Instance.StationViews.Where(RouteHighlighted).Select(s => s.Station).OrderBy(s => s.Name));
        WorldView.Instance.Deselect();
        Assert.DoesNotContain(WorldView.Instance.StationViews, RouteHighlighted);
        // A double click opens the competition vehicle window for that same vehicle instead.
        opponent.OnPointerClick(new PointerEventData(null) { clickCount = 2 });
        Game.Run("frames 2");
        Assert.Equal(opponent.Vehicle, Object.FindObjectOfType<CompetitionVehicleWindow>().Vehicle);
    }
}
