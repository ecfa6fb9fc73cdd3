/*
 * Plays whole games at high speed and checks time control, earnings, random events, opponents,
 * bankruptcy, victory conditions, the final screen, career missions and each shipped map. FreeGame
 * seeds Unity's random generator with 7 and starts a Germany free game through MainMenu commands,
 * and a test can slip its own commands in before the start. RunDays turns game days into frames at
 * the fastest speed. Private state such as the fuel price factor is read by reflection. The event
 * test changes shared GameData tables and puts them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RunningTests
{
    static World W => World.Instance;
    static Player Me => WorldView.Instance.Player;
    /// <summary>
    /// Reads Vehicle's private static fuel price factor. The event test compares it with the active
    /// fuel price change and expects it back at 1 once that change ends.
    /// </summary>
    static float FuelPriceFactor => (float)typeof(Vehicle).GetField("FuelPriceFactor", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>
    /// The extra commands run after region setup and before StartGame, so a test can change menu
    /// settings first, such as the earn target.
    /// </summary>
    static void FreeGame(params string[] before)
    {
        Game.Start();
        // A fixed seed makes the generated opponents and random rolls repeat from run to run.
        UnityEngine.Random.InitState(7);
        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion Germany");
        Game.Run(before);
        Game.Run("call MainMenu StartGame", "frames 5");
    }

    /// Runs game time at the fastest step the view takes (0.3 s a frame).
    static void RunDays(int days)
    {
        WorldView.Instance.SetGameSpeed(9f);
        // For example, if a game day took 1.5 real seconds, 28 days would be 28 × 1.5 / 0.3 = 140
        // frames. Ceiling rounds any fraction up, so at least the requested days pass.
        Game.Run("frames " + (int)Math.Ceiling(days * GameData.Data.RealSecsPerGameDay / 0.3f));
    }

    [Fact]
    public void TimeRunsBySpeedAndBusesEarnTicketsOnTheirRoute()
    {
        FreeGame();
        // Switching on the 2x toggle sets speed 2 and turns the 1x toggle off.
        Assert.Equal(2f, float.Parse(Game.Run("call IconToggle@uiPlay2x set_isOn true", "get WorldView GameSpeed")));
        Assert.Contains("uiPlay1x: (off)", Game.Run("screen HUD/uiPlay1x"));
        Assert.Equal("0\n", Game.Run("key Space", "get WorldView GameSpeed"));
        float paused = W.Time;
        // The tuple first runs two paused seconds and then reads W.Time, which must not have
        // moved.
        Assert.Equal(paused, (Game.Run("seconds 2"), W.Time).Item2);
        // Space pauses to 0, and pressing it again resumes at the previous speed of 2. Alpha0 and
        // Alpha3 pick 0.5 and 4.
        Assert.Equal("2\n", Game.Run("key Space", "get WorldView GameSpeed"));
        Assert.Equal("0.5\n", Game.Run("key Alpha0", "get WorldView GameSpeed"));
        Assert.Equal("4\n", Game.Run("key Alpha3", "get WorldView GameSpeed"));

        Vector3 camera = WorldView.Instance.MainCamera.transform.position;
        // Zooming out by 10 ends at an orthographic size of 200.
        Assert.Equal("200\n", Game.Run("call WorldView Zoom -10", "get WorldView MainCamera.orthographicSize"));
        Game.Run("key LeftArrow");
        Assert.NotEqual(camera.x, WorldView.Instance.MainCamera.transform.position.x);
        // A station view for Berlin must exist under the world canvas.
        Assert.Contains("WorldView/worldCanvas/Berlin", Game.Run("find StationView"));

        var income = new Dictionary<Player.TransactionType, long>();
        // Sums amounts per transaction type, with income positive and costs negative, as the
        // checks below expect.
        Me.OnTransaction += (amount, type) => income[type] = income.GetValueOrDefault(type) + amount;
        Depot depot = W.BuyDepot(TravelType.Road, Game.City("Berlin"), Me);
        Connection route = W.CreateConnection(new[] { Game.City("Berlin"), Game.City("Potsdam") }, TravelType.Road, Me);
        VehicleType bus = GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus");
        WorldView.Instance.BuyVehicle(bus, depot);
        WorldView.Instance.BuyVehicle(bus, depot);
        // Both buses start in the Berlin depot and are then sent to the route.
        foreach (Vehicle vehicle in Me.Vehicles)
            WorldView.Instance.SendVehicleToConnection(vehicle, route);
        Game.Run("seconds 45");
        Assert.Contains("M02", Game.Run("screen Calendar"));
        // By month two, each bus has either left the depot's station or earned money.
        Assert.True(Me.Vehicles.All(v => v.Position != depot.Station.Position || v.BalanceTotal > 0));
        Assert.True(income[Player.TransactionType.EconomyClassTickets] > 0);
        Assert.True(income[Player.TransactionType.DepotUpkeep] < 0);
        Assert.Contains("MoneyPanel/uiMoney: " + Me.Money.ToString("N0"), Game.Run("screen MoneyPanel"));
    }

    [Fact]
    public void EachGameEventStartsShowsAndEnds()
    {
        FreeGame();
        var started = new List<GameEvent>();
        var ended = new List<GameEvent>();
        GameEvent.OnEventCreate += started.Add;
        GameEvent.OnEventDestroy += ended.Add;
        EventsData events = GameData.Data.Events;
        var chances = new List<(BaseEventData, FieldInfo, float)>();
        foreach (FieldInfo list in typeof(EventsData).GetFields())
            foreach (BaseEventData data in (BaseEventData[])list.GetValue(events))
            {
                // Only event data types that declare a ChancePerDay field take part.
                FieldInfo chance = data.GetType().GetField("ChancePerDay");
                if (chance != null)
                {
                    chances.Add((data, chance, (float)chance.GetValue(data)));
                    // Saves the old chance for the finally block, then forces the event to roll
                    // every day.
                    chance.SetValue(data, 1f);
                }
            }
        // Crash protection periods are saved too, because the test sets them to zero.
        int[] protection = events.VehicleCrash.Select(c => c.ProtectionPeriodDays).ToArray();
        Connection route = W.CreateConnection(new[] { Game.City("Berlin"), Game.City("Hamburg") }, TravelType.Road, Me);
        W.BuyVehicle(GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus"), route);
        try
        {
            // The first bus is damaged on the first day; a second one, out of its protection period, crashes.
            RunDays(1);
            foreach (VehicleCrashEventData crash in events.VehicleCrash)
                crash.ProtectionPeriodDays = 0;
            W.BuyVehicle(GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus"), route);
            RunDays(29);
            foreach (var (data, chance, value) in chances)
                chance.SetValue(data, 0f);
            var kinds = started.Select(e => e.GetType().Name).Distinct().ToList();
            foreach (string kind in new[] { "Holidays", "Concert", "VehicleCrash", "VehicleDamage", "RoadClosure", "RoadRepair", "Riot", "NaturalDisaster",
                "Disease", "FuelPriceChange", "Fire" })
                Assert.True(kinds.Contains(kind), kind + " not in " + string.Join(",", kinds));
            // Sport, semester and closed-airport events need a station with the matching tag, so
            // each one is expected exactly when the map has such a station.
            foreach (var (kind, tag) in new[] { ("Sport", GameData.Data.Tags.Sport), ("Semester", GameData.Data.Tags.University), ("ClosedAirport", GameData.Data.Tags.Airport) })
                Assert.Equal(W.Stations.Any(s => s.HasTag(tag)), kinds.Contains(kind));
            // The active fuel price change must have set Vehicle's factor to its own value.
            Assert.Contains(started, e => e is GameEvent.FuelPriceChange f && f.IsActive && FuelPriceFactor == f.FuelPriceFactor);
            Assert.NotEmpty(Game.Run("find MapEventView"));
            Assert.NotEmpty(WorldView.Instance.GetComponentsInChildren<ItemStationEvent>(true));

            W.BuyVehicle(GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus"), route);
            // Road drivers' salaries set to zero should lead to a strike. The handler flags one
            // that belongs to the player and has stopped road travel.
            W.SetDriversSalaries(0, Me, TravelType.Road);
            bool strikeStopsRoad = false;
            GameEvent.OnEventCreate += e => strikeStopsRoad |= e is Drivers.DriverStrike strike && strike.Player == Me && Me.IsStrike(TravelType.Road);
            RunDays(56);
            // After 56 days, it waits up to six more 28-day spans for the strike.
            for (int month = 0; month < 6 && !strikeStopsRoad; month++)
                RunDays(28);
            Assert.True(strikeStopsRoad);
            Assert.Contains(ended, e => e is GameEvent.RoadClosure);
            // Once they end, road closures, disasters and fuel changes leave no active closure, a
            // fuel factor of 1 and no map event views.
            Assert.Empty(GameEvent.Events.OfType<GameEvent.RoadClosure>());
            Assert.Contains(ended, e => e is GameEvent.NaturalDisaster);
            Assert.Contains(ended, e => e is GameEvent.FuelPriceChange);
            Assert.Equal(1f, FuelPriceFactor);
            Assert.Empty(Game.Run("find MapEventView"));
        }
        finally
        {
            // Restores the shared GameData values so later tests see the data's own chances and
            // protection periods.
            foreach (var (data, chance, value) in chances)
                chance.SetValue(data, value);
            for (int i = 0; i < protection.Length; i++)
                events.VehicleCrash[i].ProtectionPeriodDays = protection[i];
        }
    }

    [Fact]
    public void OpponentsBuildTheirNetworkAndGoBankruptWithoutMoney()
    {
        FreeGame();
        Player[] ais = W.Players.Where(p => p.IsAi).ToArray();
        // Six AI opponents start with no vehicles.
        Assert.Equal(6, ais.Length);
        Assert.All(ais, ai => Assert.Empty(ai.Vehicles));
        RunDays(28);
        // Within 28 days, every AI has a depot, vehicles and a connection; at least one has taken
        // a loan and one has unlocked a second country.
        Assert.All(ais, ai => Assert.NotEmpty(ai.Depots));
        Assert.Contains(ais, ai => ai.Loans.Count > 0);
        Assert.Contains(ais, ai => ai.UnlockedCountries.Count > 1);
        Assert.All(ais, ai => Assert.NotEmpty(ai.Vehicles));
        Assert.All(ais, ai => Assert.Contains(W.Connections, c => c.Player == ai));

        Player broke = ais[0];
        // Gives the AI the hub's base cost so it can buy one, then takes away its whole net worth
        // plus 1,000,000.
        W.CheatAddMoney(broke, GameData.Data.Hub.BaseCost);
        Hub hub = W.BuyHub(broke.Depots[0].Station, broke);
        W.CheatAddMoney(broke, -broke.NetWorth - 1000000);
        Game.Run("frames 2");
        // Bankruptcy removes the player's vehicles, depots and hub, including the station's link
        // back to the hub, while the other AIs keep playing.
        Assert.False(broke.IsPlaying);
        Assert.Empty(broke.Vehicles);
        Assert.DoesNotContain(W.Depots, d => d.Player == broke);
        Assert.DoesNotContain(hub, W.Hubs);
        Assert.Null(hub.Station.Hub);
        Assert.True(ais[1].IsPlaying);
    }

    [Fact]
    public void FinalScreenShowsTheResultAndItsButtonsAct()
    {
        // Replaces the menu's earn target with 150,000 before the start, so a single CheatMoney
        // reaches victory.
        FreeGame("call InputField@uiEarn set_text \"\"", "type uiEarn 150000");
        // Before any win, ContinueGame finds no active final screen.
        Assert.Contains("no active FinalScreen", Game.Run("find FinalScreen", "call FinalScreen ContinueGame"));
        string screen = Game.Run("call HUD CheatMoney", "frames 2", "screen FinalScreen");
        Assert.Contains("FinalScreen/uiText1: Victory", screen);
        Assert.Contains("networthGraph", screen);
        // The player list holds one stat row per player.
        Assert.Equal(W.Players.Length, Game.Run("find ItemStatPlayer").Split('\n').Count(path => path.Contains("uiPlayerList")));
        Assert.Equal("0\n", Game.Run("get WorldView GameSpeed"));
        // The final screen holds the game at speed 0, and continuing resumes at speed 1 and closes
        // the screen.
        Assert.Equal("1\n", Game.Run("call FinalScreen ContinueGame", "get WorldView GameSpeed"));
        Assert.Empty(Game.Run("find FinalScreen"));
    }

    [Fact]
    public void BankruptcyEndsTheGameWithRestartAndQuit()
    {
        FreeGame();
        // Taking away exactly the player's net worth is enough for Defeat.
        W.CheatAddMoney(Me, -Me.NetWorth);
        Assert.Contains("uiText1: Defeat", Game.Run("frames 2", "screen FinalScreen"));
        World before = W;
        Game.Run("call FinalScreen RestartGame", "frames 3");
        // Restarting builds a new World, and the player starts again with 100,000.
        Assert.NotSame(before, W);
        Assert.Equal(100000, Me.Money);
        W.CheatAddMoney(Me, -Me.NetWorth);
        Game.Run("frames 2", "call FinalScreen QuitGame", "frames 2");
        // Quitting from the final screen returns to the main menu.
        Assert.NotEmpty(Game.Run("find MainMenu"));
    }

    [Fact]
    public void CareerChapterWinContinuesToTheNextMissionOrEndsTheCareer()
    {
        Game.Start();
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetMission 1", "call MainMenu StartMission", "frames 5");
        Assert.Equal(1, W.MissionIndex);
        string screen = Game.Run("call HUD CheatMoney", "frames 2", "screen FinalScreen");
        Assert.Contains("uiText1: Victory", screen);
        Game.Run("call FinalScreen ContinueGame", "frames 3");
        // Winning mission 1 and continuing loads mission 2 with that mission's starting money.
        Assert.Equal(2, W.MissionIndex);
        Assert.Equal(GameData.Data.Missions[2].money, Me.Money);
        World mission = W;
        W.CheatAddMoney(Me, -Me.NetWorth);
        Game.Run("frames 2", "call FinalScreen EndCareer", "frames 3");
        // Ending the career after a loss replaces the mission's World.
        Assert.NotSame(mission, W);
    }

    [Fact]
    public void VictoryConditionsDecideWinOrLoss()
    {
        FreeGame();
        // Creates a fresh condition asset and lets the caller set its fields before checking it.
        T Make<T>(Action<T> set) where T : VictoryCondition
        {
            T c = ScriptableObject.CreateInstance<T>();
            set(c);
            return c;
        }
        VictoryCondition.CheckResultType Check(VictoryCondition c) => c.Check(Me).type;
        const VictoryCondition.CheckResultType win = VictoryCondition.CheckResultType.Win, none = VictoryCondition.CheckResultType.None,
            loss = VictoryCondition.CheckResultType.Loss;

        // The money condition wins at exactly the 100,000 starting money and not at one more, so
        // its limit is inclusive.
        Assert.Equal(win, Check(Make<MoneyVictoryCondition>(c => c.amount = 100000)));
        Assert.Equal(none, Check(Make<MoneyVictoryCondition>(c => c.amount = 100001)));
        // A low net worth limit of 0 gives no result while the player still has net worth. It
        // turns into a win after bankruptcy below.
        Assert.Equal(none, Check(Make<LowNetworthVictoryCondition>(c => c.amount = 0)));
        Assert.Equal(none, Check(Make<BackruptcyVictoryCondition>(c => { })));
        Assert.Equal(none, Check(Make<BuyDepotVictoryCondition>(c => c.count = 1)));
        Assert.Equal(none, Check(Make<LastManStandingVictoryCondition>(c => { })));
        Assert.Equal(none, Check(Make<VehicleCountVictoryCondition>(c => { c.count = 1; c.busses = true; })));
        Assert.Equal(none, Check(Make<TransportVictoryCondition>(c => { c.amount = 1; c.poor = true; })));
        Assert.Equal(none, Check(Make<BuyCountryLicenceVictoryCondition>(c => c.count = 1)));
        Assert.Equal(none, Check(Make<AssignVehiclesToManagerVictoryCondition>(c => c.count = 1)));
        Assert.Equal(none, Check(Make<CaptureCitiesVictoryCondition>(c => c.targetCount = 1)));
        var timeLimit = Make<TimeLimitVictoryCondition>(c => c.months = 1);
        // A one-month time limit counts as a win while the month is unfinished. It becomes a loss
        // after 29 days.
        Assert.Equal(win, Check(timeLimit));

        Depot depot = W.BuyDepot(TravelType.Road, Game.City("Berlin"), Me);
        // A depot in Dublin is refused and returns null.
        Assert.Null(W.BuyDepot(TravelType.Road, Game.City("Dublin"), Me));
        W.BuyVehicle(GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus"), Me, depot);
        Assert.Equal(win, Check(Make<BuyDepotVictoryCondition>(c => c.count = 1)));
        Assert.Equal(win, Check(Make<VehicleCountVictoryCondition>(c => { c.count = 1; c.busses = true; })));
        Assert.Equal(none, Check(Make<VehicleCountVictoryCondition>(c => { c.count = 1; c.cargoPlane = true; })));
        Assert.True(W.BuyManagerOffice(Me, TravelType.Road));
        W.AssignVehicleToManager(Me.GetManager(TravelType.Road), Me.Vehicles[0]);
        Assert.Equal(win, Check(Make<AssignVehiclesToManagerVictoryCondition>(c => c.count = 1)));
        // Either the licence purchase succeeds or the player's money is below zero.
        Assert.True(W.BuyCountryLicense(W.Countries.First(c => !Me.IsCountryUnlocked(c)), Me) || Me.Money < 0);
        Assert.Equal(win, Check(Make<BuyCountryLicenceVictoryCondition>(c => c.count = 1)));

        var all = Make<CompoundVictoryCondition>(c => { c.type = CompoundVictoryCondition.Type.All; c.conditions = new VictoryCondition[] {
            Make<BuyDepotVictoryCondition>(d => d.count = 1), timeLimit }; });
        // An All compound wins while both of its parts win. It loses once the time limit loses.
        Assert.Equal(win, Check(all));
        RunDays(29);
        Assert.Equal(loss, Check(timeLimit));
        Assert.Equal(loss, Check(all));

        Player[] ais = W.Players.Where(p => p.IsAi).ToArray();
        foreach (Player ai in ais)
            W.PlayerLoss(ai);
        // With every AI declared lost, last man standing wins.
        Assert.Equal(win, Check(Make<LastManStandingVictoryCondition>(c => { })));
        W.CheatAddMoney(Me, -Me.NetWorth);
        Assert.Equal(loss, Check(Make<BackruptcyVictoryCondition>(c => { })));
        Assert.Equal(win, Check(Make<LowNetworthVictoryCondition>(c => c.amount = 0)));
    }

    [Fact]
    public void EachShippedMapLoadsAndStartsAWorld()
    {
        Game.Start();
        string[] maps = Directory.GetFiles(Application.streamingAssetsPath, "*.map").Select(Path.GetFileName).ToArray();
        // Six .map files must ship in StreamingAssets.
        Assert.Equal(6, maps.Length);
        // Each shipped map is tried along with every map a mission names, and each name only once.
        foreach (string map in maps.Concat(GameData.Data.Missions.Select(m => m.mapName)).Distinct())
        {
            Map.Load(Path.Combine(Application.streamingAssetsPath, map), 1f);
            Assert.NotEmpty(Map.cities);
            // A mission's starting region is used where one exists; otherwise the map's first
            // country is used.
            string start = GameData.Data.Missions.FirstOrDefault(m => m.mapName == map)?.startingRegion;
            var settings = new GameSettings { mode = GameSettings.Mode.Free, money = 100000, victoryCondition = ScriptableObject.CreateInstance<MoneyVictoryCondition>(),
                opponents = new GameSettings.Opponent[2] };
            var world = new World(map, new[] { start ?? Map.countries[0].name }, "Player", settings);
            Assert.Same(world, World.Instance);
            Assert.Equal(Map.cities.Length, world.Stations.Length);
            Assert.Equal(3, world.Players.Length);
            // One 0.3-second tick checks that the new world can advance.
            world.Tick(0.3f);
        }
    }
}
