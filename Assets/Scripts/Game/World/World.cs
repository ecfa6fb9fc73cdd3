/*
 * Builds and runs one game session: the constructor loads the map, creates countries and stations,
 * hands out city tags by weighted random draws, and creates the human player and the AI opponents.
 * Tick advances the clock and turns elapsed seconds into day, week and month boundaries that drive
 * demand, loans, drivers, upkeep and player updates, then eliminates AI players whose net worth
 * drops below zero. Most public methods are commands: they check their preconditions, charge
 * through Player.CheckAndSubtractMoney, update the shared lists of connections, vehicles, depots
 * and hubs, and raise the matching event so listeners stay in sync. Save and Load write the static
 * state of several systems, the instance and the random seed through one Serializer, in a fixed
 * order that both directions must share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class World : Serializer.SerializableObject
{
    /// <summary>
    /// Assigned at the start of the game-creating constructor and restored by SerializeStatic on
    /// load; the load constructor leaves it untouched.
    /// </summary>
    private static World instance;

    /// <summary>
    /// Elapsed play time in real seconds; CurrentDay and Tick derive calendar units by dividing it
    /// by RealSecsPerGameDay.
    /// </summary>
    private float time;
    private string mapName;
    /// <summary>
    /// Names matched against Country.Name in the constructor to build defaultUnlockedCountry.
    /// </summary>
    private string[] unlockedCountryName;
    private Country[] countries;
    private Station[] stations;
    private Player[] players;
    /// <summary>
    /// One AI per opponent, in the same order as players from index 1 on, so aiPlayers[i] drives
    /// players[1 + i].
    /// </summary>
    private AI[] aiPlayers;
    /// <summary>
    /// When true, Tick skips the AI decision ticks, but AI players can still be eliminated for
    /// negative net worth.
    /// </summary>
    private bool aiStopped;

    private GameSettings gameSettings;

    /// <summary>
    /// Game-wide registries. Removing an object means removing it here and from its owner's own
    /// list, and raising the matching Removed event, or the two views drift apart.
    /// </summary>
    private List<Connection> connections = new List<Connection>();
    private List<Vehicle> vehicles = new List<Vehicle>();
    private List<Depot> depots = new List<Depot>();
    private List<Hub> hubs = new List<Hub>();
    private List<GameEvent> events = new List<GameEvent>();
    /// <summary>
    /// Countries open to the human player from the start, filled from unlockedCountryName.
    /// </summary>
    private List<Country> defaultUnlockedCountry = new List<Country>();

    /// <summary>
    /// Fallback company names for opponents with no CompanyName; the constructor draws from a copy
    /// without repeats.
    /// </summary>
    private string[] aiNames = new string[] { "Apple Express",
                                              "B Quick Logistics",
                                              "Road Rebel",
                                              "Top Dawg Deliveries",
                                              "Total Quality Logistics",
                                              "Ascent Transport Inc",
                                              "Enterprise Transportation",
                                              "Star Transport Inc",
                                              "Coyote Logistics",
                                              "Dependable Highway Express",
                                              "Euro Express",
                                              "Global Trans",
                                              "North-South Logistics",
                                              "Over Sea Express",
                                              "Global Transport Union",
                                              "XPress Transportation",
                                              "Wheels On The Bus",
                                              "Swiss Timed",
                                              "Hyper Velocity Inc",
                                              "Snail Trasport Inc",
                                              "Uncomfortable Transport Inc",
                                              "Less Is More Transportation",
                                              "Sneaky Logistic",
                                              "Eurotransit",
                                              "Underachiever Express",
                                              "On Time Global Transport",
                                              "Pollution Xpress",
                                              "Trasporti Globali",
                                              "Low Qualità Service",
                                              "European Air&Earh Services"
};

    /// <summary>
    /// -1 means no threshold. In global mode, Tick sets it to the lowest capture count among
    /// playing players once nearly every city is captured.
    /// </summary>
    private int globalModeRemovePlayersWithCaptureCount = -1;

    /// <summary>
    /// On the Added events the bool is true for a fresh purchase or creation and false when an
    /// existing object is re-registered after a subsidiary change or an ownership transfer.
    /// </summary>
    public event Action<Connection, bool> OnConnectionAdded;
    public event Action<Connection> OnConnectionRemoved;
    public event Action<Vehicle> OnVehicleAdded;
    public event Action<Vehicle> OnVehicleRemoved;
    public event Action<Depot, bool> OnDepotAdded;
    public event Action<Depot> OnDepotRemoved;
    public event Action<Hub, bool> OnHubAdded;
    public event Action<Hub> OnHubRemoved;
    public event Action<GameEvent> OnEventOccured;
    public event Action<Player> OnPlayerEliminated;
    public event Action<Vehicle> OnVehicleSold;
    public event Action<Vehicle, float> OnVehicleSentToDepot;

    public static string Version { get { return Application.version; } }

    public static World Instance { get { return instance; } }

    public string MapName { get { return mapName; } }

    public string[] UnlockedCountryName { get { return unlockedCountryName; } }

    public GameSettings GameSettings { get { return gameSettings; } }

    public float Time { get { return time; } }

    public Country[] Countries { get { return countries; } }

    public Station[] Stations { get { return stations; } }

    public Player[] Players { get { return players; } }

    /// <summary>
    /// Read-only views over the mutable lists; changes must go through the methods of this class.
    /// </summary>
    public IReadOnlyList<Connection> Connections { get { return connections; } }

    public IReadOnlyList<Vehicle> Vehicles { get { return vehicles; } }

    public IReadOnlyList<Depot> Depots { get { return depots; } }

    public IReadOnlyList<Hub> Hubs { get { return hubs; } }

    public IReadOnlyList<GameEvent> Events { get { return events; } }

    public List<Country> DefaultUnlockedCountry { get { return defaultUnlockedCountry; } }

    public int GlobalModeRemovePlayersWithCaptureCount { get { return globalModeRemovePlayersWithCaptureCount; } }

    public bool AiStopped { get { return aiStopped; } set { aiStopped = value; } }

    /// <summary>
    /// Truncates whole game days: with RealSecsPerGameDay 10 and time 25.7 the day is 2.
    /// </summary>
    public int CurrentDay { get { return (int)(Time / GameData.Data.RealSecsPerGameDay); } }

    /// <summary>
    /// Mission 0 of career mode counts as the tutorial; TakeLoan refuses loans while it runs.
    /// </summary>
    public bool IsTutorial { get {  return gameSettings.mode == GameSettings.Mode.Career && gameSettings.missionIndex == 0; } }

    public bool CareerMode { get { return gameSettings.mode == GameSettings.Mode.Career; } }

    public bool GlobalMode { get { return gameSettings.mode == GameSettings.Mode.Global; } }

    public int MissionIndex { get { return gameSettings.missionIndex; } }
    /// <summary>
    /// Indexes GameData Missions by missionIndex, so the index must be valid there whenever this is
    /// read.
    /// </summary>
    public MissionData Mission { get { return GameData.Data.Missions[gameSettings.missionIndex]; } }

    /// <summary>
    /// Used by the Serializer on load: list fields still get their initializers, and every other
    /// field is then filled by Serialize.
    /// </summary>
    public World(Serializer.LoadConstructor loadConstructor)
    {
    }

    /// <summary>
    /// The order here matters: the map must be loaded before countries and stations are sized from
    /// it, tags need the stations, Demand.Init needs the station and player counts, and PostInit
    /// runs only after every player, Drivers and Loan are set up.
    /// </summary>
    public World(string mapName, string[] unlockedCountryName, string playerCompanyName, GameSettings gameSettings)
    {
        // Set first so World.Instance already refers to this object while the rest of the
        // constructor runs.
        instance = this;

        this.gameSettings = gameSettings;
        // There is exactly one human player, placed at index 0; a null opponents array gives zero
        // AI players.
        int playerCount = 1;
        int aiPlayerCount = gameSettings.opponents?.Length ?? 0;
        int totalPlayerCount = playerCount + aiPlayerCount;

        this.mapName = mapName;
        this.unlockedCountryName = unlockedCountryName;

        // The map file is looked up under the StreamingAssets folder using mapName as the relative
        // path.
        Map.Load(Path.Combine(Application.streamingAssetsPath, mapName), 1f);
        // Event state and the fuel price factor are reset so nothing carries over from an earlier
        // session.
        GameEvent.Reset();
        Vehicle.FuelPriceFactor = 1.0f;

        countries = new Country[Map.countries.Length];
        for (int i = 0; i < countries.Length; i++)
        {
            countries[i] = new Country(i);
        }

        stations = new Station[Map.cities.Length];

        // Target number of tags per city, drawn below from the weight table for the city's size;
        // it stays 0 when no table applies.
        int[] tagCounts = new int[Map.cities.Length];
        float smallTotal = 0.0f;
        float mediumTotal = 0.0f;
        float largeTotal = 0.0f;
        // Each size's weights are summed once so the per-city draw can scale a random number to
        // the total; a missing table gives total 0.
        if (GameData.Data.Demand.SmallCityTagCountChances != null)
        {
            foreach (float value in GameData.Data.Demand.SmallCityTagCountChances)
            {
                smallTotal += value;
            }
        }
        if (GameData.Data.Demand.MediumCityTagCountChances != null)
        {
            foreach (float value in GameData.Data.Demand.MediumCityTagCountChances)
            {
                mediumTotal += value;
            }
        }
        if (GameData.Data.Demand.LargeCityTagCountChances != null)
        {
            foreach (float value in GameData.Data.Demand.LargeCityTagCountChances)
            {
                largeTotal += value;
            }
        }

        for (int i = 0; i < Map.cities.Length; i++)
        {
            Map.City city = Map.cities[i];

            float[] chances = null;
            float total = 0.0f;
            // Size 0, 1 and 2 map to small, medium and large; any other size leaves total at 0, so
            // the city keeps a target of 0.
            switch (city.size)
            {
                case 0:
                    chances = GameData.Data.Demand.SmallCityTagCountChances;
                    total = smallTotal;
                    break;

                case 1:
                    chances = GameData.Data.Demand.MediumCityTagCountChances;
                    total = mediumTotal;
                    break;

                case 2:
                    chances = GameData.Data.Demand.LargeCityTagCountChances;
                    total = largeTotal;
                    break;
            }

            if (total > 0.0f)
            {
                // Roulette draw where the chosen index is the tag count: with chances {0.5, 0.3,
                // 0.2} and a draw of 0.65, the running sums 0.5 and 0.8 select j = 1, a target of
                // one tag.
                float chance = UnityEngine.Random.Range(0.0f, total);
                float totalCheckedChance = 0.0f;
                for (int j = 0; j < chances.Length; j++)
                {
                    totalCheckedChance += chances[j];
                    if (chance < totalCheckedChance)
                    {
                        tagCounts[i] = j;
                        break;
                    }
                }
            }

            // The station is created whatever the draw gave; tags are added in the passes below.
            Station station = new Station(i, city);
            stations[i] = station;
        }

        // Capitals get their tag first, and it counts toward TagCount, so it uses up part of the
        // city's target.
        for (int i = 0; i < Map.cities.Length; i++)
        {
            if (Map.cities[i].capital)
            {
                stations[i].AddTag(new Tag(GameData.Data.Tags.Capital));
            }
        }

        // Groups cities by reachability: take a random unassigned city, move every city with a
        // positive road or rail distance from it into the same group, and repeat until none
        // remain. Each pass adds exactly one airport tag to its group.
        List<int> remaining = new List<int>();
        for (int i = 0; i < Map.cities.Length; i++)
        {
            remaining.Add(i);
        }

        List<int> island = new List<int>();
        List<int> canAddAirport = new List<int>();
        while (remaining.Count > 0)
        {
            island.Clear();
            int refIndex = UnityEngine.Random.Range(0, remaining.Count);
            int refCity = remaining[refIndex];
            island.Add(refCity);
            remaining.RemoveAt(refIndex);
            // The predicate has a side effect: each matching city is added to island in the same
            // step that removes it from remaining.
            remaining.RemoveAll(c =>
            {
                // Only a distance greater than zero counts as linked. The reference city is
                // already out of remaining, so its distance to itself is never tested.
                if (Map.CityDistance(Map.cityRoadDistances, refCity, c) > 0.0f || Map.CityDistance(Map.cityRailDistances, refCity, c) > 0.0f)
                {
                    island.Add(c);
                    return true;
                }
                else
                {
                    return false;
                }
            });

            canAddAirport.Clear();
            foreach (int city in island)
            {
                // Cities whose drawn target is not yet met are preferred for the airport, so it
                // fills a slot they were meant to get anyway.
                if (tagCounts[city] > stations[city].TagCount)
                {
                    canAddAirport.Add(city);
                }
            }

            if (canAddAirport.Count > 0)
            {
                int selectedCity = canAddAirport[UnityEngine.Random.Range(0, canAddAirport.Count)];
                stations[selectedCity].AddTag(new Tag(GameData.Data.Tags.Airport));
            }
            else
            {
                // If every city in the group is already at its target, a random one gets the
                // airport regardless and ends up above its target.
                int selectedCity = island[UnityEngine.Random.Range(0, island.Count)];
                stations[selectedCity].AddTag(new Tag(GameData.Data.Tags.Airport));
            }
        }

        // Fills each city's remaining tag slots from a weighted pool of optional tags. Airport
        // joins the pool only if the city lacks it and Port only for coastal cities.
        List<TagData> addtionalTags = new List<TagData>();
        for (int i = 0; i < Map.cities.Length; i++)
        {
            if (tagCounts[i] > stations[i].TagCount)
            {
                addtionalTags.Clear();
                int totalProbability = 0;
                addtionalTags.Add(GameData.Data.Tags.University);
                totalProbability += GameData.Data.Tags.University.Probability;
                addtionalTags.Add(GameData.Data.Tags.Industrial);
                totalProbability += GameData.Data.Tags.Industrial.Probability;
                addtionalTags.Add(GameData.Data.Tags.Tourism);
                totalProbability += GameData.Data.Tags.Tourism.Probability;
                addtionalTags.Add(GameData.Data.Tags.Sport);
                totalProbability += GameData.Data.Tags.Sport.Probability;
                if (!stations[i].HasTag(GameData.Data.Tags.Airport))
                {
                    addtionalTags.Add(GameData.Data.Tags.Airport);
                    totalProbability += GameData.Data.Tags.Airport.Probability;
                }
                addtionalTags.Add(GameData.Data.Tags.Residental);
                totalProbability += GameData.Data.Tags.Residental.Probability;
                addtionalTags.Add(GameData.Data.Tags.Winter);
                totalProbability += GameData.Data.Tags.Winter.Probability;
                if (Map.cities[i].coastal)
                {
                    addtionalTags.Add(GameData.Data.Tags.Port);
                    totalProbability += GameData.Data.Tags.Port.Probability;
                }

                // Picks are made without replacement, so a city never gets the same optional tag
                // twice.
                for (int j = stations[i].TagCount; j < tagCounts[i]; j++)
                {
                    // The loop stops early when the pool is empty or all remaining weights are
                    // zero, so a city can end with fewer tags than its target.
                    if (addtionalTags.Count == 0 || totalProbability == 0)
                    {
                        break;
                    }

                    // The integer Range excludes its maximum, so t lies in 0..total-1. With
                    // weights 2, 3 and 5 and t = 4, the running sums 2 and 5 select the second
                    // tag, and the total then drops to 7.
                    int t = UnityEngine.Random.Range(0, totalProbability);
                    int x = 0;
                    foreach (TagData tag in addtionalTags)
                    {
                        x += tag.Probability;
                        if (t < x)
                        {
                            stations[i].AddTag(new Tag(tag));
                            totalProbability -= tag.Probability;
                            // The break right after Remove leaves the foreach before it reads the
                            // changed list again.
                            addtionalTags.Remove(tag);
                            break;
                        }
                    }
                }
            }
        }

        // Demand is sized by station count and by total player count, human included.
        Demand.Init(stations.Length, totalPlayerCount);

        // Only countries with at least three cities are candidates for an opponent's random
        // starting country.
        List<Country> validStartingCountries = new List<Country>();
        foreach(Country country in Countries)
        {
            if (country.CityCount >= 3)
            {
                validStartingCountries.Add(country);
            }
        }

        // These default countries go only to the human player; opponents get their own starting
        // countries below.
        defaultUnlockedCountry.Clear();
        foreach (Country country in Countries)
        {
            if (Array.IndexOf(unlockedCountryName, country.Name) != -1)
            {
                defaultUnlockedCountry.Add(country);
            }
        }

        players = new Player[totalPlayerCount];

        for (int i = 0; i < playerCount; i++)
        {
            // The fourth argument is false for this player and true for opponents, and only this
            // player receives the default unlocked countries.
            players[i] = new Player(playerCompanyName, gameSettings.money, gameSettings.maxVehicleCount, false, defaultUnlockedCountry.ToArray());
        }

        List<string> availableNames = new List<string>();
        foreach (string name in aiNames)
        {
            availableNames.Add(name);
        }

        aiPlayers = new AI[aiPlayerCount];

        for (int i = 0; i < aiPlayerCount; i++)
        {
            // Name precedence: the opponent's own CompanyName, then a random name still in the
            // pool, then "Bot" plus the index once the pool is empty.
            string playerName = !string.IsNullOrEmpty(gameSettings.opponents[i].CompanyName) ? gameSettings.opponents[i].CompanyName :
                                availableNames.Count > 0 ? availableNames[UnityEngine.Random.Range(0, availableNames.Count)] :
                                "Bot" + i;
            // A name is taken out of the pool only when it was drawn from it, so pool names are
            // not repeated among opponents without a CompanyName.
            if (string.IsNullOrEmpty(gameSettings.opponents[i].CompanyName) && availableNames.Count > 0)
            {
                availableNames.Remove(playerName);
            }

            // With no StartingCountry set, one random valid country is used; otherwise every
            // country whose Name matches is used, which gives an empty array when nothing matches.
            Country[] playerStartingCountries = string.IsNullOrEmpty(gameSettings.opponents[i].StartingCountry) ? new[] { validStartingCountries[UnityEngine.Random.Range(0, validStartingCountries.Count)] } :
                                                Countries.Where(country => country.Name == gameSettings.opponents[i].StartingCountry).ToArray();
            // Zero in an opponent's settings means use the game default: StartingMoney 0 gives
            // gameSettings.money, and MaxVehicleCount 0 gives gameSettings.maxVehicleCount.
            long money = gameSettings.opponents[i].StartingMoney != 0 ? gameSettings.opponents[i].StartingMoney : gameSettings.money;
            int maxVehicleCount = gameSettings.opponents[i].MaxVehicleCount != 0 ? gameSettings.opponents[i].MaxVehicleCount : gameSettings.maxVehicleCount;

            players[playerCount + i] = new Player(playerName, money, maxVehicleCount, true, playerStartingCountries);

            // Each AI wraps the player just created at index playerCount + i.
            aiPlayers[i] = new AI(players[playerCount + i]);
        }

        Drivers.Setup();
        Loan.Init();

        // PostInit runs after Drivers.Setup and Loan.Init, once every player exists.
        foreach (Player player in players)
        {
            player.PostInit();
        }
    }

    /// <summary>
    /// Per-frame update. Weeks are 7 days and months 4 weeks (28 days), and a boundary is detected
    /// by comparing the unit index before and after adding deltaTime. With 10 s per day, going from
    /// 279.9 to 280.1 moves day 27 to 28, week 3 to 4 and month 0 to 1, so all three fire.
    /// </summary>
    public void Tick(float deltaTime)
    {
        float prevTime = Time;

        time += deltaTime;

        // If one tick spans several days, each unit's handler still fires once, with only the
        // newest index; the skipped days are not replayed.
        int prevDay = (int)(prevTime / GameData.Data.RealSecsPerGameDay);
        int day = (int)(Time / GameData.Data.RealSecsPerGameDay);
        int prevWeek = prevDay / 7;
        int week = day / 7;
        int prevMonth = prevWeek / 4;
        int month = week / 4;

        // -1 tells GameEvent that no boundary of that unit was crossed during this tick.
        GameEvent.TickAll(month != prevMonth ? month : -1, week != prevWeek ? week : -1, day != prevDay ? day : -1);

        if (week != prevWeek)
        {
            Demand.TickWeek();
        }

        foreach (Player player in players)
        {
            if (player.IsPlaying)
            {
                player.Tick();
            }
        }

        // Monthly upkeep is a negative transaction on each depot's and hub's owner, booked at the
        // station's position.
        if (month != prevMonth)
        {
            Loan.TickMonth();
            Drivers.TickMonth();

            foreach (Depot depot in depots)
            {
                depot.Player.AddTransaction(-depot.UpkeepCost, Player.TransactionType.DepotUpkeep, depot.Station.Position);
            }

            foreach (Hub hub in hubs)
            {
                hub.Player.AddTransaction(-hub.UpkeepCost, Player.TransactionType.HubUpkeep, hub.Station.Position);
            }

            // Only players still playing get their own and their subsidiaries' monthly update, but
            // every vehicle in the list gets TickMonth.
            foreach (Player player in players)
            {
                if (player.IsPlaying)
                {
                    player.TickMonth();

                    foreach (Subsidiary sub in player.Subsidiaries)
                    {
                        sub.TickMonth();
                    }
                }
            }

            foreach (Vehicle vehicle in vehicles)
            {
                vehicle.TickMonth();
            }
        }

        if (day != prevDay)
        {
            foreach (Player player in players)
            {
                if (player.IsPlaying)
                {
                    player.TickDay(day);
                }
            }
        }

        // Continuous updates come after the calendar handlers: subsidiaries of playing players,
        // then every vehicle, then removal of flagged vehicles, then depots.
        foreach (Player player in players)
        {
            if (player.IsPlaying)
            {
                foreach (Subsidiary sub in player.Subsidiaries)
                {
                    sub.Tick(deltaTime);
                }
            }
        }

        foreach (Vehicle vehicle in vehicles)
        {
            vehicle.Tick(deltaTime);
        }

        // Runs backwards because RemoveVehicle removes from vehicles; the indices still to be
        // visited stay valid that way.
        for (int i = vehicles.Count - 1; i >= 0; i--)
        {
            if (vehicles[i].ToDelete)
            {
                RemoveVehicle(vehicles[i]);
            }
        }

        foreach (Depot depot in depots)
        {
            depot.Tick(deltaTime);
        }

        if (!aiStopped)
        {
            // The AI receives the absolute game time, not deltaTime.
            foreach (AI aiPlayer in aiPlayers)
            {
                aiPlayer.Tick(Time);
            }
        }

        // Bankruptcy check for AI players only: a negative net worth stops play, disables the AI,
        // deletes its assets and removes it from every station.
        foreach (AI aiPlayer in aiPlayers)
        {
            if (aiPlayer.Player.IsPlaying && aiPlayer.Player.NetWorth < 0.0f)
            {
                aiPlayer.Player.SetPlaying(false);
                aiPlayer.Disable();
                RemovePlayerAssets(aiPlayer.Player);
                foreach (Station station in stations)
                {
                    station.RemovePlayer(aiPlayer.Player);
                }
            }
        }

        // Once the playing players together hold all but at most 20 cities, the threshold becomes
        // the smallest capture count among them. With 100 stations and counts 50, 25 and 5, the
        // total 80 reaches 80, so the threshold is 5.
        if (GlobalMode)
        {
            int total = 0;
            foreach (Player player in Players)
            {
                if (player.IsPlaying)
                {
                    total += player.CapturedCityCount;
                }
            }

            if (total >= Stations.Length - 20)
            {
                // Starts at the station count as an upper bound; if no player is playing, that
                // value is what gets stored.
                int minPlayerCapturedCityCount = Stations.Length;

                foreach (Player player in Players)
                {
                    if (player.IsPlaying)
                    {
                        if (player.CapturedCityCount < minPlayerCapturedCityCount)
                        {
                            minPlayerCapturedCityCount = player.CapturedCityCount;
                        }
                    }
                }

                globalModeRemovePlayersWithCaptureCount = minPlayerCapturedCityCount;
            }
            else
            {
                globalModeRemovePlayersWithCaptureCount = -1;
            }
        }
    }

    public void SetCompanyName(Player player, string name)
    {
        player.Name = name;
    }

    /// <summary>
    /// Returns false without charging if the country is already unlocked; otherwise the license
    /// cost is charged at the country's position and the country is unlocked only if the payment
    /// succeeds.
    /// </summary>
    public bool BuyCountryLicense(Country country, Player player)
    {
        if (player.IsCountryUnlocked(country))
        {
            // country already unlocked
            return false;
        }

        if (player.CheckAndSubtractMoney(country.LicenseCost, Player.TransactionType.RegionLicencePurchase, country.Position))
        {
            player.UnlockCountry(country);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same RegionLicencePurchase transaction type as country licenses, with no position.
    /// </summary>
    public bool BuyTrainsLicence(Player player)
    {
        if (player.UnlockedRails)
        {
            // trains already unlocked
            return false;
        }

        if (player.CheckAndSubtractMoney(GameData.Data.TrainsLicenceCost, Player.TransactionType.RegionLicencePurchase))
        {
            player.UnlockTrains();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same pattern as BuyTrainsLicence, for air travel.
    /// </summary>
    public bool BuyPlanesLicence(Player player)
    {
        if (player.UnlockedAir)
        {
            // planes already unlocked
            return false;
        }

        if (player.CheckAndSubtractMoney(GameData.Data.PlanesLicenceCost, Player.TransactionType.RegionLicencePurchase))
        {
            player.UnlockPlanes();

            return true;
        }

        return false;
    }

    /// <summary>
    /// A player may hold only one subsidiary per travel type per country, so a duplicate returns
    /// null before any charge. A null country is allowed: nothing is added to the subsidiary and
    /// the transaction gets no position.
    /// </summary>
    public Subsidiary BuySubsidiary(TravelType travelType, Country country, Player player)
    {
        foreach (Subsidiary tmpSub in player.Subsidiaries)
        {
            if (tmpSub.TravelType == travelType && tmpSub.Countries.Contains(country))
            {
                return null;
            }
        }

        if (player.CheckAndSubtractMoney(GameData.Data.GetSubsidiaryData(travelType).Price, Player.TransactionType.CompanySubsidiaryPurchases, country?.Position))
        {
            Subsidiary subsidiary = new Subsidiary(player, travelType);
            if (country != null)
            {
                subsidiary.AddCountry(country);
            }
            player.AddSubsidiary(subsidiary);

            return subsidiary;
        }

        return null;
    }

    /// <summary>
    /// Every vehicle is detached first, backwards, because SetVehicleSubsiduary removes the vehicle
    /// from subsidiary.Vehicles. No money is credited here.
    /// </summary>
    public void SellSubsidiary(Subsidiary subsidiary)
    {
        for (int i = subsidiary.Vehicles.Count - 1; i >= 0; i--)
        {
            SetVehicleSubsiduary(subsidiary.Vehicles[i], null);
        }
        subsidiary.Player.RemoveSubsidiary(subsidiary);
    }

    /// <summary>
    /// Does nothing, and charges nothing, once MaxUpgradeCount is reached or the payment fails.
    /// </summary>
    public void UpgradeSubsidiary(Subsidiary subsidiary)
    {
        SubsidiaryData data = GameData.Data.GetSubsidiaryData(subsidiary.TravelType);

        if (subsidiary.Upgrades < data.MaxUpgradeCount)
        {
            if (subsidiary.Player.CheckAndSubtractMoney(data.UpgradePrice, Player.TransactionType.CompanySubsidiaryPurchases))
            {
                subsidiary.Upgrade();
            }
        }
    }

    public void SetMaxDemandPrice(Subsidiary subsidiary, int price)
    {
        subsidiary.SetMaxDemandPrice(price);
    }

    public void SetDemandBudget(Subsidiary subsidiary, int budget)
    {
        subsidiary.SetDemandBudget(budget);
    }

    /// <summary>
    /// Applies the same one-subsidiary-per-type-per-country rule as BuySubsidiary, but skips the
    /// subsidiary itself, so re-adding one of its own countries is not refused here.
    /// </summary>
    public bool AddSubsidiaryCountry(Subsidiary subsidiary, Country country)
    {
        foreach (Subsidiary tmpSub in subsidiary.Player.Subsidiaries)
        {
            if (tmpSub.TravelType == subsidiary.TravelType && tmpSub != subsidiary && tmpSub.Countries.Contains(country))
            {
                return false;
            }
        }

        subsidiary.AddCountry(country);

        return true;
    }

    public void RemoveSubsidiaryCountry(Subsidiary subsidiary, Country country)
    {
        subsidiary.RemoveCountry(country);
    }

    /// <summary>
    /// Moves a vehicle between independent play and subsidiary control. Joining a subsidiary copies
    /// the current route into a new connection owned by the subsidiary. Leaving reuses the player's
    /// matching connection in the world list or registers a new one. In both cases the old
    /// connection is dropped once it has no vehicles left.
    /// </summary>
    public void SetVehicleSubsiduary(Vehicle vehicle, Subsidiary subsidiary)
    {
        // Passing the current subsidiary, or null for an independent vehicle, is a no-op.
        if (subsidiary == vehicle.Subsidiary)
        {
            return;
        }

        if (subsidiary != null)
        {
            // A full subsidiary silently refuses the vehicle.
            if (subsidiary.Vehicles.Count >= subsidiary.MaxVehicleCount)
            {
                return;
            }

            Connection oldConnection = vehicle.CurrentConnection;

            if (oldConnection != null)
            {
                // The subsidiary's connection is stored in the subsidiary through AddConnection,
                // not in the world's connections list.
                Connection connection = new Connection(oldConnection.Stations.ToArray(), oldConnection.TravelType, vehicle.Player, subsidiary);
                vehicle.ForceSwitchConnection(connection);
                subsidiary.AddConnection(connection);

                // The count is read after ForceSwitchConnection, so it reflects the old route
                // without this vehicle.
                if (oldConnection.Vehicles.Count == 0)
                {
                    if (vehicle.Subsidiary != null)
                    {
                        vehicle.Subsidiary.RemoveConnection(oldConnection);
                    }
                    else
                    {
                        // An independent vehicle's old route lives in the world list;
                        // DeleteConnection itself also requires that no vehicle is currently on
                        // it.
                        DeleteConnection(oldConnection);
                    }
                }
            }

            if (vehicle.Subsidiary != null)
            {
                vehicle.Subsidiary.RemoveVehicle(vehicle);
            }

            // Vehicles under a subsidiary are taken out of manager control.
            if (vehicle.Manager != null)
            {
                ReleaseVehicleFromManager(vehicle);
            }
            vehicle.SetSubsidiary(subsidiary);
            subsidiary.AddVehicle(vehicle);
        }
        else
        {
            Connection oldConnection = vehicle.CurrentConnection;

            if (oldConnection != null)
            {
                Connection existingConnection = null;

                // A route matches in the same or the reversed station order, so A-B-C matches both
                // A-B-C and C-B-A, and it must have the same owner and travel type.
                foreach (Connection tmpConnetcion in connections)
                {
                    if (tmpConnetcion.Player == vehicle.Player && tmpConnetcion.TravelType == oldConnection.TravelType && tmpConnetcion.Stations.Count == oldConnection.Stations.Count)
                    {
                        bool ok = true;
                        for (int i = 0; i < tmpConnetcion.Stations.Count; i++)
                        {
                            if (tmpConnetcion.Stations[i] != oldConnection.Stations[i])
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (!ok)
                        {
                            ok = true;
                            for (int i = 0; i < tmpConnetcion.Stations.Count; i++)
                            {
                                if (tmpConnetcion.Stations[i] != oldConnection.Stations[tmpConnetcion.Stations.Count - 1 - i])
                                {
                                    ok = false;
                                    break;
                                }
                            }
                        }
                        if (ok)
                        {
                            existingConnection = tmpConnetcion;
                            break;
                        }
                    }
                }

                if (existingConnection == null)
                {
                    existingConnection = new Connection(oldConnection.Stations.ToArray(), oldConnection.TravelType, vehicle.Player, null);
                    connections.Add(existingConnection);
                    // Raised with false because it stands in for a route that already existed
                    // under the subsidiary.
                    OnConnectionAdded?.Invoke(existingConnection, false);
                }
                vehicle.ForceSwitchConnection(existingConnection);

                if (oldConnection.Vehicles.Count == 0)
                {
                    // In this branch vehicle.Subsidiary is not null, since the requested null
                    // differs from it.
                    vehicle.Subsidiary.RemoveConnection(oldConnection);
                }
            }

            vehicle.Subsidiary.RemoveVehicle(vehicle);
            vehicle.SetSubsidiary(null);
        }
    }

    /// <summary>
    /// A station holds at most one depot per travel type, each in its own slot. If the slot is
    /// taken, the payment is never attempted and null is returned; a travel type with no case also
    /// returns null.
    /// </summary>
    public Depot BuyDepot(TravelType travelType, Station station, Player player)
    {
        if (!player.IsCountryUnlocked(station.Country))
        {
            // country not unlocked
            return null;
        }

        int cost = Depot.CalcBuyingCost(travelType);

        switch (travelType)
        {
            case TravelType.Road:
                if (station.RoadDepot == null && player.CheckAndSubtractMoney(cost, Player.TransactionType.DepotPurchases, station.Position))
                {
                    station.RoadDepot = new Depot(travelType, station, player);
                    depots.Add(station.RoadDepot);
                    player.AddDepot(station.RoadDepot);
                    OnDepotAdded?.Invoke(station.RoadDepot, true);
                    return station.RoadDepot;
                }
                break;

            case TravelType.Rail:
                if (station.RailDepot == null && player.CheckAndSubtractMoney(cost, Player.TransactionType.DepotPurchases, station.Position))
                {
                    station.RailDepot = new Depot(travelType, station, player);
                    depots.Add(station.RailDepot);
                    player.AddDepot(station.RailDepot);
                    OnDepotAdded?.Invoke(station.RailDepot, true);
                    return station.RailDepot;
                }
                break;

            case TravelType.Air:
                if (station.Hangar == null && player.CheckAndSubtractMoney(cost, Player.TransactionType.DepotPurchases, station.Position))
                {
                    station.Hangar = new Depot(travelType, station, player);
                    depots.Add(station.Hangar);
                    player.AddDepot(station.Hangar);
                    OnDepotAdded?.Invoke(station.Hangar, true);
                    return station.Hangar;
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Only a depot with no vehicles can be sold. SellingCost is credited, then the station slot,
    /// the owner's list and the world list are cleared, in that order, before the event fires.
    /// </summary>
    public void SellDepot(Depot depot)
    {
        if (depot != null && depot.Vehicles.Count == 0)
        {
            depot.Player.AddTransaction(depot.SellingCost, Player.TransactionType.DepotSales, depot.Station.Position);
            switch (depot.TravelType)
            {
                case TravelType.Road:
                    depot.Station.RoadDepot = null;
                    depot.Player.RemoveDepot(depot);
                    depots.Remove(depot);
                    OnDepotRemoved?.Invoke(depot);
                    break;

                case TravelType.Rail:
                    depot.Station.RailDepot = null;
                    depot.Player.RemoveDepot(depot);
                    depots.Remove(depot);
                    OnDepotRemoved?.Invoke(depot);
                    break;

                case TravelType.Air:
                    depot.Station.Hangar = null;
                    depot.Player.RemoveDepot(depot);
                    depots.Remove(depot);
                    OnDepotRemoved?.Invoke(depot);
                    break;
            }
        }
    }

    /// <summary>
    /// The availability check comes first so no money is taken when no upgrade is left.
    /// </summary>
    public bool UpgradeDepotCapacity(Depot depot)
    {
        if (depot.CapacityUpgradeAvailable && depot.Player.CheckAndSubtractMoney(depot.Data.CapacityUpgradeCost, Player.TransactionType.DepotUpgrades, depot.Station.Position))
        {
            depot.UpgradeCapacity();
            return true;
        }
        return false;
    }

    public bool UpgradeDepotMaintenance(Depot depot)
    {
        if (depot.MaintenanceUpgradeAvailable && depot.Player.CheckAndSubtractMoney(depot.Data.MaintenanceUpgradeCost, Player.TransactionType.DepotUpgrades, depot.Station.Position))
        {
            depot.UpgradeMaintenance();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The price is computed up front, but it is charged only if the vehicle is not already queued
    /// for overhaul at this depot.
    /// </summary>
    public bool Overhaul(Depot depot, Vehicle vehicle)
    {
        int price = depot.CalcOverhaulPrice(vehicle);

        if (!depot.OverhaulList.Contains(vehicle) && depot.Player.CheckAndSubtractMoney(price, Player.TransactionType.VehicleFullRepair, depot.Station.Position))
        {
            depot.Overhaul(vehicle);
            return true;
        }
        return false;
    }

    /// <summary>
    /// One hub per station at the flat base cost; the same unlocked-country rule as depots applies.
    /// </summary>
    public Hub BuyHub(Station station, Player player)
    {
        if (!player.IsCountryUnlocked(station.Country))
        {
            // country not unlocked
            return null;
        }

        int cost = GameData.Data.Hub.BaseCost;

        if (station.Hub == null && player.CheckAndSubtractMoney(cost, Player.TransactionType.HubPurchases, station.Position))
        {
            station.Hub = new Hub(station, player);
            hubs.Add(station.Hub);
            player.AddHub(station.Hub);
            OnHubAdded?.Invoke(station.Hub, true);
            return station.Hub;
        }

        return null;
    }

    /// <summary>
    /// Unlike SellDepot, selling a hub has no vehicle condition; SellingCost is credited and the
    /// station slot and both lists are cleared.
    /// </summary>
    public void SellHub(Hub hub)
    {
        if (hub != null)
        {
            hub.Player.AddTransaction(hub.SellingCost, Player.TransactionType.HubSales, hub.Station.Position);
            hub.Station.Hub = null;
            hub.Player.RemoveHub(hub);
            hubs.Remove(hub);
            OnHubRemoved?.Invoke(hub);
        }
    }

    /// <summary>
    /// Collects the six directional demands between the two stations (poor, rich and cargo, each
    /// way), splits each one at the hub's station, and stores the pieces with the new hub item so
    /// RemoveHubConnection can undo them. Null demands and null split results are skipped, so an
    /// item can end up with fewer pieces, or none.
    /// </summary>
    public void AddHubConnection(Hub hub, Station station0, Station station1)
    {
        List<Demand> demands = new List<Demand>();

        void AddDemand(Demand demand)
        {
            if (demand != null)
            {
                List<Demand> splitedDemand = demand.SplitDemand(hub.Station);
                if (splitedDemand != null)
                {
                    demands.AddRange(splitedDemand);
                }
            }
        }

        AddDemand(Demand.DemandPoor(station0, station1));
        AddDemand(Demand.DemandPoor(station1, station0));
        AddDemand(Demand.DemandRich(station0, station1));
        AddDemand(Demand.DemandRich(station1, station0));
        AddDemand(Demand.DemandCargo(station0, station1));
        AddDemand(Demand.DemandCargo(station1, station0));

        hub.AddItem(station0, station1, demands);
    }

    /// <summary>
    /// Each stored piece is removed from the global demand data before the item itself is dropped
    /// from the hub.
    /// </summary>
    public void RemoveHubConnection(Hub hub, Hub.Item item)
    {
        foreach (Demand demand in item.demands)
        {
            Demand.RemoveDemand(demand);
        }
        hub.RemoveItem(item);
    }

    public bool UpgradeHubCapacity(Hub hub)
    {
        if (hub.CapacityUpgradeAvailable && hub.Player.CheckAndSubtractMoney(hub.Data.CapacityUpgradeCost, Player.TransactionType.HubUpgrades, hub.Station.Position))
        {
            hub.UpgradeCapacity();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every condition must hold: a free parking spot, a matching travel type, the type's unlock
    /// mission reached in career mode, room under the player's vehicle cap, and the payment, which
    /// is checked last and taken from depot.Player. Nothing is charged if any earlier condition
    /// fails.
    /// </summary>
    public Vehicle BuyVehicle(VehicleType vehicleType, Player player, Depot depot)
    {
        if (depot != null && depot.ParkingSpotAvailable && depot.TravelType == vehicleType.TravelType &&
            (!CareerMode || MissionIndex >= vehicleType.unlockMission) && player.CanBuyAdditionalVehicle &&
            depot.Player.CheckAndSubtractMoney(vehicleType.Price, Player.TransactionType.VehiclePurchases, depot.Station.Position))
        {
            Vehicle vehicle = new Vehicle(vehicleType, player, depot, CurrentDay);
            vehicles.Add(vehicle);
            player.AddVehicle(vehicle);
            OnVehicleAdded?.Invoke(vehicle);
            // A new vehicle goes straight to the manager of its travel type when that manager
            // auto-assigns.
            Manager manager = player.GetManager(vehicleType.TravelType);
            if (manager != null && manager.AutoAssign)
            {
                manager.AddVehicle(vehicle);
            }
            return vehicle;
        }

        return null;
    }

    /// <summary>
    /// Places the new vehicle directly on a route; the charge is booked at the route's first
    /// station, so the route must have at least one station.
    /// </summary>
    public Vehicle BuyVehicle(VehicleType vehicleType, Connection connection)
    {
        if (connection != null && connection.TravelType == vehicleType.TravelType &&
            (!CareerMode || MissionIndex >= vehicleType.unlockMission) && connection.Player.CanBuyAdditionalVehicle &&
            connection.Player.CheckAndSubtractMoney(vehicleType.Price, Player.TransactionType.VehiclePurchases, connection.Stations[0].Position))
        {
            Vehicle vehicle = new Vehicle(vehicleType, connection.Player, connection, CurrentDay);
            // Copies fares from a vehicle of the same type and upgrades on this route, so vehicles
            // on one line charge alike.
            Vehicle similarVehicle = GetSimilarVehicle(connection, vehicle);
            if (similarVehicle != null)
            {
                vehicle.PricePerKm1 = similarVehicle.PricePerKm1;
                vehicle.PricePerKm2 = similarVehicle.PricePerKm2;
            }
            vehicles.Add(vehicle);
            connection.Player.AddVehicle(vehicle);
            OnVehicleAdded?.Invoke(vehicle);
            Manager manager = connection.Player.GetManager(vehicleType.TravelType);
            if (manager != null && manager.AutoAssign)
            {
                manager.AddVehicle(vehicle);
            }
            return vehicle;
        }

        return null;
    }

    /// <summary>
    /// Refused unless CanSell. The vehicle is detached from its manager and subsidiary and
    /// CurrentPrice is credited before it leaves the lists; Removed fires before Sold, and Destroy
    /// runs only after both.
    /// </summary>
    public bool SellVehicle(Vehicle vehicle)
    {
        if (vehicle != null && vehicle.CanSell)
        {
            if (vehicle.Manager != null)
            {
                vehicle.Manager.RemoveVehicle(vehicle);
            }
            if (vehicle.Subsidiary != null)
            {
                vehicle.Subsidiary.RemoveVehicle(vehicle);
            }
            vehicle.Player.AddTransaction(vehicle.CurrentPrice, Player.TransactionType.VehicleSales);
            vehicle.Player.RemoveVehicle(vehicle);
            vehicles.Remove(vehicle);
            OnVehicleRemoved?.Invoke(vehicle);
            OnVehicleSold?.Invoke(vehicle);
            vehicle.Destroy();
            return true;
        }

        return false;
    }

    public void WaitVehicle(Vehicle vehicle)
    {
        vehicle.Wait();
    }

    public void RerouteVehicle(Vehicle vehicle)
    {
        vehicle.Reroute();
    }

    public bool BuyVehicleUpgrade(Vehicle vehicle, int upgradeIndex)
    {
        if (vehicle.IsUpgradeActive(upgradeIndex))
        {
            return false;
        }

        VehicleUpgrade upgrade = vehicle.GetUpgrade(upgradeIndex);
        if (vehicle.Player.CheckAndSubtractMoney(upgrade.Price, Player.TransactionType.VehicleUpgrades, vehicle.Position))
        {
            vehicle.SetUpgradeActive(upgradeIndex, true);
            return true;
        }

        return false;
    }

    public void SetVehicleName(Vehicle vehicle, string name)
    {
        vehicle.SetName(name);
    }

    /// <summary>
    /// Validates that every station is in a country the player has unlocked and supports the travel
    /// type; an empty array passes both checks. On success the route is registered and announced
    /// with true.
    /// </summary>
    public Connection CreateConnection(Station[] stations, TravelType travelType, Player player)
    {
        foreach (Station station in stations)
        {
            if (!player.IsCountryUnlocked(station.Country))
            {
                // country not unlocked
                return null;
            }
        }

        switch (travelType)
        {
            case TravelType.Road:
                foreach (Station station in stations)
                {
                    if (!station.HasRoads)
                    {
                        return null;
                    }
                }
                break;

            case TravelType.Rail:
                foreach (Station station in stations)
                {
                    if (!station.HasRails)
                    {
                        return null;
                    }
                }
                break;

            case TravelType.Air:
                foreach (Station station in stations)
                {
                    if (!station.HasAirport)
                    {
                        return null;
                    }
                }
                break;
        }

        Connection connection = new Connection(stations, travelType, player, null);
        connections.Add(connection);
        OnConnectionAdded?.Invoke(connection, true);
        return connection;
    }

    /// <summary>
    /// Only a route with no current vehicles is deleted; any vehicle still pointing at it through
    /// CurrentConnection has that reference reset.
    /// </summary>
    public void DeleteConnection(Connection connection)
    {
        if (connection != null && connection.CurrentVehicles.Count == 0)
        {
            connections.Remove(connection);
            foreach (Vehicle vehicle in vehicles)
            {
                if (vehicle.CurrentConnection == connection)
                {
                    vehicle.ResetCurrentConnection();
                }
            }
            OnConnectionRemoved?.Invoke(connection);
        }
    }

    /// <summary>
    /// Fares are copied from a similar vehicle only after the move succeeds.
    /// </summary>
    public bool SendVehicleToConnection(Vehicle vehicle, Connection connection, bool immediately)
    {
        if (vehicle != null && connection != null && connection.TravelType == vehicle.TravelType)
        {
            bool sent = vehicle.GoToConnection(connection, immediately);
            if (sent)
            {
                Vehicle similarVehicle = GetSimilarVehicle(connection, vehicle);
                if (similarVehicle != null)
                {
                    vehicle.PricePerKm1 = similarVehicle.PricePerKm1;
                    vehicle.PricePerKm2 = similarVehicle.PricePerKm2;
                }
            }
            return sent;
        }

        return false;
    }

    /// <summary>
    /// Returns what GoToDepot reports: whether the vehicle was sent and the salary figure that goes
    /// with it. The event fires only on success, and failed preconditions give (false, 0).
    /// </summary>
    public (bool, float) SendVehicleToDepot(Vehicle vehicle, Depot depot, bool immediately)
    {
        if (vehicle != null && depot != null && depot.ParkingSpotAvailable && depot.TravelType == vehicle.TravelType)
        {
            (bool sentToDepot, float salary) = vehicle.GoToDepot(depot, immediately);
            if (sentToDepot)
            {
                OnVehicleSentToDepot?.Invoke(vehicle, salary);
            }
            return (sentToDepot, salary);
        }

        return (false, 0.0f);
    }

    public void InsertStationToConnection(Connection connection, int index, Station station)
    {
        // A null connection returns here as well, so the later null check always passes.
        if (connection == null || !connection.Player.IsCountryUnlocked(station.Country))
        {
            // country not unlocked
            return;
        }

        if (connection != null)
        {
            switch(connection.TravelType)
            {
                case TravelType.Road:
                    // A negative distance from the route's first station counts as unreachable.
                    // Air routes only need an airport, and the index itself is not checked here.
                    if (!station.HasRoads || Map.CityDistance(Map.cityRoadDistances, station.GlobalStationIndex, connection.Stations[0].GlobalStationIndex) < 0.0f)
                    {
                        return;
                    }
                    break;

                case TravelType.Rail:
                    if (!station.HasRails || Map.CityDistance(Map.cityRailDistances, station.GlobalStationIndex, connection.Stations[0].GlobalStationIndex) < 0.0f)
                    {
                        return;
                    }
                    break;

                case TravelType.Air:
                    if (!station.HasAirport)
                    {
                        return;
                    }
                    break;
            }

            connection.InsertStation(index, station);
        }
    }

    public void RemoveStationFromConnection(Connection connection, int stationIndex)
    {
        if (connection != null)
        {
            connection.RemoveStation(stationIndex);
        }
    }

    public void MoveStationInConnectionUp(Connection connection, int stationIndex)
    {
        if (connection != null)
        {
            connection.MoveStationUp(stationIndex);
        }
    }

    public void MoveStationInConnectionDown(Connection connection, int stationIndex)
    {
        if (connection != null)
        {
            connection.MoveStationDown(stationIndex);
        }
    }

    /// <summary>
    /// A new fare is pushed to every vehicle of the same type on the same route, keeping the rule
    /// that GetSimilarVehicle relies on.
    /// </summary>
    public void SetVehiclePricePerKm2(Vehicle vehicle, float pricePerKm)
    {
        if (vehicle != null)
        {
            vehicle.PricePerKm2 = pricePerKm;
            Connection connection = vehicle.GetConnection;
            if (connection != null)
            {
                foreach (Vehicle tmpVehicle in connection.Vehicles)
                {
                    if (tmpVehicle != vehicle && tmpVehicle.VehicleType == vehicle.VehicleType)
                    {
                        tmpVehicle.PricePerKm2 = pricePerKm;
                    }
                }
            }
        }
    }

    public void SetVehiclePricePerKm1(Vehicle vehicle, float pricePerKm)
    {
        if (vehicle != null)
        {
            vehicle.PricePerKm1 = pricePerKm;
            Connection connection = vehicle.GetConnection;
            if (connection != null)
            {
                foreach (Vehicle tmpVehicle in connection.Vehicles)
                {
                    if (tmpVehicle != vehicle && tmpVehicle.VehicleType == vehicle.VehicleType)
                    {
                        tmpVehicle.PricePerKm1 = pricePerKm;
                    }
                }
            }
        }
    }

    public void SetDriversSalaries(int salary, Player player, TravelType travelType)
    {
        player.SetDriversSalaries(salary, travelType);
    }

    /// <summary>
    /// The strike-ending cost comes from the player and is booked as a driver salary expense; the
    /// strike ends only if the payment succeeds.
    /// </summary>
    public bool EndStrike(Player player, TravelType travelType)
    {
        int cost = player.EndStrikeCost(travelType);
        if (player.CheckAndSubtractMoney(cost, Player.TransactionType.DriverSalaries))
        {
            player.EndStrike(travelType);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Raises the global bus salary demand above the player's current salary by half the neutral
    /// mood range plus 100, capped at half that range below the maximum. With salary 1000, range
    /// 200 and maximum 3000, the demand becomes min(1200, 2900) = 1200.
    /// </summary>
    public void TutorialCauseDriverStrike(Player player)
    {
        int maxValue = GameData.Data.BusDrivers.MaxSalaryDemand - GameData.Data.BusDrivers.NeutralMoodRange / 2;
        Drivers.CurrentBusDriverSalaryDemand = Mathf.Min(player.BusDrivers.CurrentSalary + GameData.Data.BusDrivers.NeutralMoodRange / 2 + 100, maxValue);
    }

    /// <summary>
    /// Loans need a positive amount, loans allowed by the current mission in career mode, no
    /// tutorial, and an amount within MaxLoanAmount.
    /// </summary>
    public bool TakeLoan(long amount, int numberOfPayments, Player player)
    {
        if (amount > 0L && (!CareerMode || Mission.allowedLoans) && !IsTutorial && amount <= player.MaxLoanAmount())
        {
            player.Loan(amount, numberOfPayments);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pays off only when the player can cover the whole remaining amount; otherwise nothing
    /// happens.
    /// </summary>
    public void PayLoan(Loan loan, Player player)
    {
        if (player.Money >= loan.RemainingToBePaid)
        {
            player.PayLoan(loan);
        }
    }

    /// <summary>
    /// Type codes 0, 1 and 2 stand for poor, rich and cargo, both here and in DemandDetailPrice.
    /// </summary>
    public bool BuyDemandDetailPoor(Station station1, Station station2, Player player, Vector2? position)
    {
        Demand demand1 = Demand.DemandPoor(station1, station2);
        Demand demand2 = Demand.DemandPoor(station2, station1);
        return BuyDemand(station1, station2, demand1, demand2, player, position, 0);
    }

    public bool BuyDemandDetailRich(Station station1, Station station2, Player player, Vector2? position)
    {
        Demand demand1 = Demand.DemandRich(station1, station2);
        Demand demand2 = Demand.DemandRich(station2, station1);
        return BuyDemand(station1, station2, demand1, demand2, player, position, 1);
    }

    public bool BuyDemandDetailCargo(Station station1, Station station2, Player player, Vector2? position)
    {
        Demand demand1 = Demand.DemandCargo(station1, station2);
        Demand demand2 = Demand.DemandCargo(station2, station1);
        return BuyDemand(station1, station2, demand1, demand2, player, position, 2);
    }

    /// <summary>
    /// A price of -1 means no demand exists in either direction, so nothing is charged or recorded.
    /// </summary>
    private bool BuyDemand(Station station1, Station station2, Demand demand1, Demand demand2, Player player, Vector2? position, int type)
    {
        int price = DemandDetailPrice(station1, station2, demand1, demand2, type);
        if (price >= 0 && player.CheckAndSubtractMoney(price, Player.TransactionType.DemandSurvey, position))
        {
            player.AddDetailedDemnand(station1, station2, type);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A player has at most one manager office per travel type; the office price is booked as a
    /// manager salary expense.
    /// </summary>
    public bool BuyManagerOffice(Player player, TravelType travelType)
    {
        if (player.GetManager(travelType) == null && player.CheckAndSubtractMoney(GameData.Data.GetManagerData(travelType).OfficePrice, Player.TransactionType.ManagersSalaries))
        {
            player.SetManager(travelType);
            return true;
        }
        return false;
    }

    public void SetManagerDefaultRepairThreshold(Manager manager, float v)
    {
        manager.RepairThreshold = v;
    }

    public void SetManagerDefaultOverhaulThreshold(Manager manager, float v)
    {
        manager.OverhaulThreshold = v;
    }

    /// <summary>
    /// A missing manager is silently ignored.
    /// </summary>
    public void SetAutoAssign(Player player, TravelType travelType, bool value)
    {
        player.GetManager(travelType)?.SetAutoAssign(value);
    }

    /// <summary>
    /// The vehicle is released from its old manager first, so it never belongs to two managers.
    /// </summary>
    public void AssignVehicleToManager(Manager manager, Vehicle vehicle)
    {
        if (vehicle.Manager != null)
        {
            ReleaseVehicleFromManager(vehicle);
        }
        manager.AddVehicle(vehicle);
    }

    /// <summary>
    /// Requires vehicle.Manager to be non-null; callers in this class check it before calling.
    /// </summary>
    public void ReleaseVehicleFromManager(Vehicle vehicle)
    {
        vehicle.Manager.RemoveVehicle(vehicle);
    }

    /// <summary>
    /// Clamped to 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public void SetVehicleRepairThreshold(Vehicle vehicle, float threshold)
    {
        vehicle.RepairThreshold = Mathf.Clamp01(threshold);
    }

    public void SetVehicleOverhaulThreshold(Vehicle vehicle, float threshold)
    {
        vehicle.OverhaulThreshold = Mathf.Clamp01(threshold);
    }

    public void SetVehicleAutomaticOverhaul(Vehicle vehicle, bool autoOverhaul)
    {
        vehicle.AutomaticOverhaul = autoOverhaul;
    }

    /// <summary>
    /// Price = ceil(base Price x distance factor x size factor of each station x type factor). With
    /// base 1000, distance factor 1.5, size factors 1.0 and 1.2, and poor factor 0.5, the result is
    /// 900. The distance comes from whichever demand exists, and an unknown type leaves the type
    /// factor at 1.
    /// </summary>
    public int DemandDetailPrice(Station station1, Station station2, Demand demand1, Demand demand2, int type)
    {
        if (demand1 == null && demand2 == null)
        {
            return -1;
        }

        float distance = demand1 != null ? demand1.distance : demand2.distance;

        DemandDetail data = GameData.Data.DemandDetail;

        float factor = DemandCityDistanceFactor(distance);
        factor *= DemandCitySizeFactor(station1);
        factor *= DemandCitySizeFactor(station2);
        switch (type)
        {
            case 0:
                factor *= data.PoorFactor;
                break;
            case 1:
                factor *= data.RichFactor;
                break;
            case 2:
                factor *= data.CargoFactor;
                break;
        }

        return Mathf.CeilToInt(data.Price * factor);
    }

    /// <summary>
    /// Locked in career mode until its unlock mission. The cost is PriceFactor times the vehicle
    /// type's price, truncated: 0.1 x 50000 gives 5000. The effect lasts a random
    /// MinTimeGameDays..MaxTimeGameDays game days, converted to real seconds.
    /// </summary>
    public void DamageVehicle(Vehicle vehicle, Player player)
    {
        DamageVehicle data = GameData.Data.DirtyActions.DamageVehicle;

        if (CareerMode && data.unlockMission > MissionIndex)
        {
            return;
        }

        int price = (int)(data.PriceFactor * vehicle.VehicleType.Price);

        if (player.CheckAndSubtractMoney(price, Player.TransactionType.DirtyActions, vehicle.Position))
        {
            float tickLeft = UnityEngine.Random.Range(data.MinTimeGameDays, data.MaxTimeGameDays) * GameData.Data.RealSecsPerGameDay;
            vehicle.AddDirtyAction(player, tickLeft, data);
        }
    }

    /// <summary>
    /// Same flow as DamageVehicle, with the crash action's data.
    /// </summary>
    public void CrashVehicle(Vehicle vehicle, Player player)
    {
        CrashVehicle data = GameData.Data.DirtyActions.CrashVehicle;

        if (CareerMode && data.unlockMission > MissionIndex)
        {
            return;
        }

        int price = (int)(data.PriceFactor * vehicle.VehicleType.Price);

        if (player.CheckAndSubtractMoney(price, Player.TransactionType.DirtyActions, vehicle.Position))
        {
            float tickLeft = UnityEngine.Random.Range(data.MinTimeGameDays, data.MaxTimeGameDays) * GameData.Data.RealSecsPerGameDay;
            vehicle.AddDirtyAction(player, tickLeft, data);
        }
    }

    /// <summary>
    /// Same flow, but with a flat price instead of a share of the vehicle price.
    /// </summary>
    public void CloseRoad(Vehicle vehicle, Player player)
    {
        CloseRoad data = GameData.Data.DirtyActions.CloseRoad;

        if (CareerMode && data.unlockMission > MissionIndex)
        {
            return;
        }

        int price = data.Price;

        if (player.CheckAndSubtractMoney(price, Player.TransactionType.DirtyActions, vehicle.Position))
        {
            float tickLeft = UnityEngine.Random.Range(data.MinTimeGameDays, data.MaxTimeGameDays) * GameData.Data.RealSecsPerGameDay;
            vehicle.AddDirtyAction(player, tickLeft, data);
        }
    }

    /// <summary>
    /// Targets a depot, so the charge is booked at the depot's station.
    /// </summary>
    public void DamageDepot(Depot depot, Player player)
    {
        DamageDepot data = GameData.Data.DirtyActions.DamageDepot;

        if (CareerMode && data.unlockMission > MissionIndex)
        {
            return;
        }

        if (player.CheckAndSubtractMoney(data.Price, Player.TransactionType.DirtyActions, depot.Station.Position))
        {
            float tickLeft = UnityEngine.Random.Range(data.MinTimeGameDays, data.MaxTimeGameDays) * GameData.Data.RealSecsPerGameDay;
            depot.AddDirtyAction(player, tickLeft, data);
        }
    }

    public void CompanyBuyOffer(Player buyer, Player buyee, long offer)
    {
        buyer.AddOffer(buyee, offer);
    }

    /// <summary>
    /// The money is booked as an EconomyClassTickets transaction, so it shows up under that
    /// category.
    /// </summary>
    public void CheatAddMoney(Player player, long money)
    {
        player.AddTransaction(money, Player.TransactionType.EconomyClassTickets);
    }

    /// <summary>
    /// Runs the same elimination steps as the bankruptcy check in Tick, for any player.
    /// </summary>
    public void PlayerLoss(Player player)
    {
        foreach (AI aiPlayer in aiPlayers)
        {
            if (aiPlayer.Player == player)
            {
                aiPlayer.Disable();
            }
        }
        player.SetPlaying(false);
        RemovePlayerAssets(player);
        foreach (Station station in stations)
        {
            station.RemovePlayer(player);
        }
    }

    /// <summary>
    /// Sizes outside 0..2 use factor 1.
    /// </summary>
    private float DemandCitySizeFactor(Station station)
    {
        switch (station.Size)
        {
            case 0: return GameData.Data.DemandDetail.SmallCityFactor;
            case 1: return GameData.Data.DemandDetail.MediumCityFactor;
            case 2: return GameData.Data.DemandDetail.LargeCityFactor;
            default: return 1;
        }
    }

    /// <summary>
    /// The bands include their upper bound: a distance equal to SmallDistance is short, and
    /// anything above MediumDistance is long.
    /// </summary>
    private float DemandCityDistanceFactor(float distance)
    {
        DemandDetail data = GameData.Data.DemandDetail;

        if (distance <= GameData.Data.Demand.SmallDistance)
        {
            return data.ShortDistanceFactor;
        }
        else if (distance <= GameData.Data.Demand.MediumDistance)
        {
            return data.MediumDistanceFactor;
        }
        else
        {
            return data.LongDistanceFactor;
        }
    }

    internal void AddEvent(GameEvent e)
    {
        events.Add(e);
        OnEventOccured?.Invoke(e);
    }

    /// <summary>
    /// Same detaching and removal as SellVehicle, but without the CanSell check, payment or Sold
    /// event.
    /// </summary>
    internal void RemoveVehicle(Vehicle vehicle)
    {
        if (vehicle.Manager != null)
        {
            vehicle.Manager.RemoveVehicle(vehicle);
        }
        if (vehicle.Subsidiary != null)
        {
            vehicle.Subsidiary.RemoveVehicle(vehicle);
        }
        vehicle.Player.RemoveVehicle(vehicle);
        vehicles.Remove(vehicle);
        OnVehicleRemoved?.Invoke(vehicle);
        vehicle.Destroy();
    }

    /// <summary>
    /// Matches routes of the player with the same stations in forward or reversed order; the travel
    /// type is not compared here, so the caller checks it.
    /// </summary>
    private Connection FindConnection(Player player, Station[] stations)
    {
        foreach (Connection connection in connections)
        {
            if (connection.Player == player && connection.Stations.Count == stations.Length)
            {
                bool ok = true;

                for (int i = 0, e = stations.Length; i < e; ++i)
                {
                    if (connection.Stations[i] != stations[i])
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    return connection;
                }

                ok = true;

                for (int i = 0, e = stations.Length; i < e; ++i)
                {
                    if (connection.Stations[e - i - 1] != stations[i])
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    return connection;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Takeover of one player by another: transported totals, depots, vehicles, the routes those
    /// vehicles use, licenses and loans move to the buyer, then the buyer's fleet is trimmed to its
    /// cap and the seller stops playing. Removed and Added events are raised again around each
    /// change of ownership so listeners see the new owner.
    /// </summary>
    internal void TransferPlayerAssets(Player from, Player to)
    {
        to.AddTransportedPoor(from.TransportedPoor);
        to.AddTransportedRich(from.TransportedRich);
        to.AddTransportedCargo(from.TransportedCargo);

        // Depots stay in the world list and only change owner; the station slot is pointed at the
        // same depot again after SetPlayer.
        while (from.Depots.Count > 0)
        {
            Depot depot = from.Depots.Last<Depot>();
            from.RemoveDepot(depot);
            OnDepotRemoved?.Invoke(depot);
            depot.SetPlayer(to);
            switch (depot.TravelType)
            {
                case TravelType.Road:    depot.Station.RoadDepot = depot; break;
                case TravelType.Rail:    depot.Station.RailDepot = depot; break;
                case TravelType.Air: depot.Station.Hangar = depot; break;
            }
            OnDepotAdded?.Invoke(depot, false);
            to.AddDepot(depot);
        }

        List<Vehicle> vehicleList = new List<Vehicle>();

        while (from.Vehicles.Count > 0)
        {
            Vehicle vehicle = from.Vehicles.Last<Vehicle>();
            if (vehicle.Manager != null)
            {
                vehicle.Manager.RemoveVehicle(vehicle);
            }
            from.RemoveVehicle(vehicle);
            OnVehicleRemoved?.Invoke(vehicle);
            vehicle.SetPlayer(to);
            Connection connection = vehicle.CurrentConnection;
            // A vehicle on a route owned by someone else switches to the buyer's matching route of
            // the same travel type if there is one; otherwise that route itself changes owner.
            if (connection != null && connection.Player != to)
            {
                Connection newConnection = FindConnection(to, connection.Stations.ToArray());
                if (newConnection != null && newConnection.TravelType == connection.TravelType)
                {
                    vehicle.ForceSwitchConnection(newConnection);
                }
                else
                {
                    OnConnectionRemoved?.Invoke(connection);
                    connection.SetPlayer(to);
                    OnConnectionAdded?.Invoke(connection, false);
                }
            }
            OnVehicleAdded?.Invoke(vehicle);
            to.AddVehicle(vehicle);
            vehicleList.Add(vehicle);
        }

        // The seller's remaining routes that still carry vehicles also pass to the buyer; routes
        // with no vehicles stay with the seller.
        foreach (Connection connection in connections)
        {
            if (connection.Player == from && connection.Vehicles.Count > 0)
            {
                OnConnectionRemoved?.Invoke(connection);
                connection.SetPlayer(to);
                OnConnectionAdded?.Invoke(connection, false);
            }
        }

        foreach (Country country in from.UnlockedCountries)
        {
            if (!to.UnlockedCountries.Contains(country))
            {
                to.UnlockCountry(country);
            }
        }

        if (from.UnlockedRails && !to.UnlockedRails)
        {
            to.UnlockTrains();
        }

        if (from.UnlockedAir && !to.UnlockedAir)
        {
            to.UnlockPlanes();
        }

        to.TransferLoansFrom(from);

        foreach (AI aiPlayer in aiPlayers)
        {
            if (aiPlayer.Player == from)
            {
                aiPlayer.Disable();
            }
        }

        from.RemoveLoans();
        from.RemoveLicences();
        from.RemoveLicences();
        from.SetZeroMoney();

        from.UpdateNetWorth();

        // A cap of 0 means unlimited. Only transferred vehicles are sold, cheapest CurrentPrice
        // first: with cap 10, 8 vehicles owned and 4 received, the 2 cheapest received ones go. A
        // vehicle that SellVehicle refuses is still dropped from the candidates, so the loop ends
        // when the list runs out.
        if (to.MaxVehicleCount > 0)
        {
            while (to.Vehicles.Count > to.MaxVehicleCount)
            {
                if (vehicleList.Count == 0)
                {
                    break;
                }
                long earnigs = long.MaxValue;
                Vehicle vehicleToSell = null;
                foreach (Vehicle vehicle in vehicleList)
                {
                    if (vehicle.CurrentPrice < earnigs)
                    {
                        earnigs = vehicle.CurrentPrice;
                        vehicleToSell = vehicle;
                    }
                }
                SellVehicle(vehicleToSell);
                vehicleList.Remove(vehicleToSell);
            }
        }

        from.SetPlaying(false);
        foreach (Station station in stations)
        {
            station.RemovePlayer(from);
        }
        OnPlayerEliminated?.Invoke(from);
    }

    /// <summary>
    /// Deletes, rather than transfers, every depot, hub, vehicle and route of the player without
    /// crediting any sale, then clears loans, licenses and money and raises OnPlayerEliminated.
    /// </summary>
    private void RemovePlayerAssets(Player player)
    {
        while (player.Depots.Count > 0)
        {
            Depot depot = player.Depots.Last<Depot>();
            player.RemoveDepot(depot);
            depots.Remove(depot);
            switch (depot.TravelType)
            {
                case TravelType.Road:
                    depot.Station.RoadDepot = null;
                    break;
                case TravelType.Rail:
                    depot.Station.RailDepot = null;
                    break;
                case TravelType.Air:
                    depot.Station.Hangar = null;
                    break;
            }
            OnDepotRemoved?.Invoke(depot);
        }

        // Hubs are found through the world list, walking backwards so RemoveAt keeps the unvisited
        // indices valid.
        for (int i = hubs.Count - 1; i >= 0; i--)
        {
            Hub hub = hubs[i];
            if (hub.Player == player)
            {
                hub.Station.Hub = null;
                player.RemoveHub(hub);
                hubs.RemoveAt(i);
                OnHubRemoved?.Invoke(hub);
            }
        }

        while (player.Vehicles.Count > 0)
        {
            Vehicle vehicle = player.Vehicles.Last<Vehicle>();
            if (vehicle.Manager != null)
            {
                vehicle.Manager.RemoveVehicle(vehicle);
            }
            player.RemoveVehicle(vehicle);
            vehicles.Remove(vehicle);
            OnVehicleRemoved?.Invoke(vehicle);
            vehicle.Destroy();
        }

        for (int i = 0; i < connections.Count; ++i)
        {
            Connection connection = connections[i];
            if (connection.Player == player)
            {
                connections.Remove(connection);
                OnConnectionRemoved?.Invoke(connection);
                // Steps back after a removal so the element that moved into this index is not
                // skipped.
                i--;
            }
        }

        player.RemoveLoans();
        player.RemoveLicences();
        player.RemoveLicences();
        player.SetZeroMoney();
        player.UpdateNetWorth();

        OnPlayerEliminated?.Invoke(player);
    }

    /// <summary>
    /// Returns the first other vehicle on the route with the same type and the same active state
    /// for every upgrade index; the fare-copying callers rely on it.
    /// </summary>
    private Vehicle GetSimilarVehicle(Connection connection, Vehicle vehicle)
    {
        foreach (Vehicle other in connection.Vehicles)
        {
            if (other != vehicle && other.VehicleType == vehicle.VehicleType)
            {
                bool ok = true;
                for (int i = 0; i < other.UpgradeCount; ++i)
                {
                    if (other.IsUpgradeActive(i) != vehicle.IsUpgradeActive(i))
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    return other;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Writes the static state first, then the extra data blob; Load reads in exactly this order.
    /// </summary>
    public static void Save(string filename, byte[] extraData)
    {
        Serializer serializer = new Serializer(filename, Serializer.SerializationType.Save);
        SerializeStatic(serializer);
        serializer.Serialize(ref extraData);
        serializer.Close();
    }

    public static void Save(Stream stream, byte[] extraData)
    {
        Serializer serializer = new Serializer(stream, Serializer.SerializationType.Save);
        SerializeStatic(serializer);
        serializer.Serialize(ref extraData);
        serializer.Close();
    }

    /// <summary>
    /// Mirrors Save so each value is read from the position it was written to.
    /// </summary>
    public static void Load(string filename, ref byte[] extraData)
    {
        Serializer serializer = new Serializer(filename, Serializer.SerializationType.Load);
        SerializeStatic(serializer);
        serializer.Serialize(ref extraData);
        serializer.Close();
    }

    /// <summary>
    /// Fields added over time are read only from the save version that introduced them: country
    /// names from 13, the capture threshold from 29, hubs from 38. Older saves keep the field
    /// defaults, such as an empty hub list and -1.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref gameSettings);
        serializer.Serialize(ref time);
        serializer.Serialize(ref mapName);
        if (serializer.Version >= 13)
        {
            serializer.SerializeArray(ref unlockedCountryName, (ref string name) => serializer.Serialize(ref name));
        }
        // On load the map is reloaded from the saved name before countries and stations are read.
        if (serializer.IsLoading)
        {
            Map.Load(Path.Combine(Application.streamingAssetsPath, mapName), 1f);
            GameEvent.Reset();
        }
        serializer.Serialize(ref countries);
        serializer.Serialize(ref stations);
        serializer.Serialize(ref players);
        serializer.Serialize(ref aiPlayers);
        serializer.Serialize(ref connections);
        serializer.Serialize(ref vehicles);
        serializer.Serialize(ref depots);
        if (serializer.Version >= 38)
        {
            serializer.Serialize(ref hubs);
        }
        serializer.Serialize(ref events);
        serializer.Serialize(ref defaultUnlockedCountry);
        serializer.Serialize(ref aiStopped);
        if (serializer.Version >= 29)
        {
            serializer.Serialize(ref globalModeRemovePlayersWithCaptureCount);
        }
    }

    /// <summary>
    /// The World instance is written first, then each system's static state and the map, then the
    /// random seed.
    /// </summary>
    private static void SerializeStatic(Serializer serializer)
    {
        serializer.Serialize(ref instance);
        Demand.SerializeStatic(serializer);
        Drivers.SerializeStatic(serializer);
        GameEvent.SerializeStatic(serializer);
        Loan.SerializeStatic(serializer);
        Vehicle.SerializeStatic(serializer);
        Map.Serialize(serializer);
        // The current seed is stored and written back on load, so the random state is restored
        // along with the world.
        int randomSeed = UnityEngine.Random.seed;
        serializer.Serialize(ref randomSeed);
        if (serializer.IsLoading)
        {
            UnityEngine.Random.seed = randomSeed;
        }
    }

    /// <summary>
    /// Writes a readable diagnostic snapshot, one section per group of objects, ending with the
    /// static demand data.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.BeginSection("Game Settings");
        gameSettings.Dump(feedbackDump);
        feedbackDump.EndSection();
        feedbackDump.AddValue($"time = {time}");
        feedbackDump.AddValue($"mapName = {mapName}");
        feedbackDump.AddValue($"unlockedCountryName = {unlockedCountryName}");
        feedbackDump.AddValue($"defaultUnlockedCountry = {defaultUnlockedCountry}");
        feedbackDump.AddValue($"aiStopped = {aiStopped}");
        feedbackDump.AddValue($"CurrentBusDriverSalaryDemand = {Drivers.CurrentBusDriverSalaryDemand}");
        feedbackDump.AddValue($"CurrentTrainDriverSalaryDemand = {Drivers.CurrentTrainDriverSalaryDemand}");
        feedbackDump.AddValue($"CurrentPilotSalaryDemand = {Drivers.CurrentPilotSalaryDemand}");
        feedbackDump.AddValue($"CurrentInterestRate = {Loan.CurrentInterestRate}");
        feedbackDump.AddValue($"FuelPriceFactor = {Vehicle.FuelPriceFactor}");
        feedbackDump.BeginSection("Cities");
        foreach (Station station in stations)
        {
            feedbackDump.BeginSection(station.Name);
            station.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Players");
        foreach (Player player in players)
        {
            feedbackDump.BeginSection(player.Name);
            player.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Connections");
        foreach (Connection connection in connections)
        {
            feedbackDump.BeginSection(connection.Name);
            connection.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Vehicles");
        foreach (Vehicle vehicle in vehicles)
        {
            feedbackDump.BeginSection(vehicle.VehicleType.Name);
            vehicle.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Depots");
        foreach (Depot depot in depots)
        {
            feedbackDump.BeginSection("Depot");
            depot.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Hubs");
        foreach (Hub hub in hubs)
        {
            feedbackDump.BeginSection("Hub");
            hub.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        feedbackDump.BeginSection("Events");
        foreach (GameEvent e in events)
        {
            feedbackDump.BeginSection(e.GetType().Name);
            e.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
        Demand.DumpStatic(feedbackDump);
    }
}
