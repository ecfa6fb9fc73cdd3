/*
 * Runs an automated manager for one travel type on a player's behalf. Tick counts down to
 * ExecuteAction, which makes at most one change per period: it drops a connection with no
 * vehicles, or sends a worn vehicle to a nearby depot or a repaired one back to work, or walks the
 * station pairs built by AddCountry looking for unserved demand. When it finds such demand it buys
 * demand details within a monthly budget and moves the most profitable vehicle onto a new
 * connection. TickMonth refills that budget and charges upkeep, and CheckPrice runs after each
 * vehicle trip to move ticket prices toward full occupancy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Subsidiary : Serializer.SerializableObject {
    private Player player;
    private TravelType travelType;
    private int maxDemandPrice;
    private int demandBudget;
    /// <summary>
    /// Money still available this month for buying demand details. It is refilled from demandBudget
    /// only in TickMonth, so a SetDemandBudget change takes effect at the next month.
    /// </summary>
    private int currentDemandBudget;

    private List<Country> countries = new List<Country>();
    private List<Vehicle> vehicles = new List<Vehicle>();
    private List<Connection> connections = new List<Connection>();

    /// <summary>
    /// Countdown to the next ExecuteAction, in the units of Tick's deltaTime; it starts at the
    /// data's ActionPeriod.
    /// </summary>
    private float timeToAction;
    /// <summary>
    /// Ordered station pairs built by AddCountry and walked round-robin by
    /// CheckVehicleConnectionSwitch; currentStationPairIndex is the resume point kept between
    /// actions and saved with the rest.
    /// </summary>
    private List<(Station, Station)> stationPairs = new List<(Station, Station)>();
    private int currentStationPairIndex;

    private int upgrades;
    private int maxVehicleCount;
    private int upkeep;

    public Player Player => player;
    public TravelType TravelType => travelType;
    public int MaxDemandPrice => maxDemandPrice;
    public int DemandBudget => demandBudget;

    public IReadOnlyList<Country> Countries => countries;
    public IReadOnlyList<Vehicle> Vehicles => vehicles;
    public IReadOnlyList<Connection> Connections => connections;
    
    public int Upgrades => upgrades;
    public int MaxVehicleCount => maxVehicleCount;
    public int Upkeep => upkeep;
	
    #region Events

    public event Action<Country> onCountryAdded;
    public event Action<Country> onCountryRemoved;

    public event Action<Vehicle> onVehicleAdded;
    public event Action<Vehicle> onVehicleRemoved;

    public event Action<int> onMaxDemandPriceChanged;
    public event Action<int> onDemandBudgetChanged;
    
    public event Action<int> onUpgraded;

    #endregion

    /// <summary>
    /// Used when loading; every field is then filled by Serialize.
    /// </summary>
    public Subsidiary(Serializer.LoadConstructor loadConstructor) {}
    internal Subsidiary(Player player, TravelType travelType) {
        this.player = player;
        this.travelType = travelType;

        // Defaults come from the per-travel-type data record; Upgrade later grows the vehicle cap
        // and upkeep from the same record.
        SubsidiaryData data = GameData.Data.GetSubsidiaryData(TravelType);
        // Set default parameters from data
        maxDemandPrice = data.MaxDemandPrice;
        demandBudget = data.DemandBudget;
        currentDemandBudget = demandBudget;

        timeToAction = data.ActionPeriod;
        
        upgrades = 0;
        maxVehicleCount = data.MaxVehicleCount;
        upkeep = data.Upkeep;
    }

    internal void AddCountry(Country country) {
        // The country is added before pairing, so its stations are paired with each other as well
        // as with stations of earlier countries, always as the first element. E.g. adding stations
        // A,B after a country with C gives (A,C),(A,B),(B,C),(B,A). Adding the same country twice
        // adds its pairs again.
        countries.Add(country);

        // Add the station pairs to the list
        foreach(var station1 in country.Stations)
            foreach (var country2 in countries)
                foreach (var station2 in country2.Stations)
                    if (station1 != station2) 
                        stationPairs.Add((station1, station2));
        
        onCountryAdded?.Invoke(country);
    }
    internal void RemoveCountry(Country country) {
        countries.Remove(country);

        // Remove affected station pairs
        stationPairs.RemoveAll(item => country.Stations.Contains(item.Item1) || country.Stations.Contains(item.Item2));

        onCountryRemoved?.Invoke(country);
    }

    internal void AddVehicle(Vehicle vehicle) {
        vehicles.Add(vehicle);
        // Each added vehicle is repriced by CheckPrice after every trip; RemoveVehicle
        // unsubscribes the same handler so a removed vehicle is no longer repriced.
        vehicle.OnEndTrip += CheckPrice;
        onVehicleAdded?.Invoke(vehicle);
    }
    internal void RemoveVehicle(Vehicle vehicle) {
        vehicles.Remove(vehicle);
        vehicle.OnEndTrip -= CheckPrice;
        onVehicleRemoved?.Invoke(vehicle);
    }

    internal void AddConnection(Connection connection)
        => connections.Add(connection);
    internal void RemoveConnection(Connection connection)
        => connections.Remove(connection);

    internal void SetMaxDemandPrice(int price) {
        maxDemandPrice = price;
        onMaxDemandPriceChanged?.Invoke(price);
    }

    internal void SetDemandBudget(int budget) {
        demandBudget = budget;
        onDemandBudgetChanged?.Invoke(budget);
    }

    internal void Upgrade() {
        var data = GameData.Data.GetSubsidiaryData(TravelType);
        // Each upgrade adds the data's fixed increments; e.g. with UpgradeVehicles 2 and a base
        // cap of 5, two upgrades give a cap of 9.
        upgrades++;
        maxVehicleCount += data.UpgradeVehicles;
        upkeep += data.UpgradeUpkeep;
        onUpgraded?.Invoke(upgrades);
    }

    internal void Tick(float deltaTime) {
        // Action
        timeToAction -= deltaTime;
        if (timeToAction <= 0) {
            // The countdown is reset to a full period rather than extended, so leftover time is
            // dropped and at most one action runs per Tick, even for a large deltaTime.
            timeToAction = GameData.Data.GetSubsidiaryData(TravelType).ActionPeriod; // Reset time to the next action
            ExecuteAction();
        }
    }

    internal void TickMonth() {
        // Refills the demand-detail budget, then charges the monthly upkeep as a negative
        // transaction.
        currentDemandBudget = demandBudget;
        // Apply the subsidiary upkeep
        player.AddTransaction(-upkeep, Player.TransactionType.CompanySubsidiaryPurchases);
    }

    void ExecuteAction() {
        // Priority order, with at most one change per action: cleanup first, then repairs by air,
        // rail and road, then moving a vehicle to new demand.
        if (CheckUnusedConnections())
            return;
        if (CheckVehicleForRepair(TravelType.Air) || 
            CheckVehicleForRepair(TravelType.Rail) || 
            CheckVehicleForRepair(TravelType.Road))
            return;
        // Its return value is not used here; the method advances the pair index itself.
        CheckVehicleConnectionSwitch();
    }

    bool CheckUnusedConnections() {
        // The list changes inside the foreach only right before returning, so enumeration never
        // continues after a removal; each call removes at most one empty connection.
        foreach (var connection in connections) {
            if (connection.Vehicles.Count == 0) {
                RemoveConnection(connection);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Acts on the first vehicle of the given type that needs a depot trip or is ready to leave
    /// one, and returns true once it does. A vehicle qualifies for repair when its CurrentHP to
    /// MaxFullHP ratio is below 0.3 or it is broken. It must also be broken, on a connection, or in
    /// transit that is not already bound for a depot.
    /// </summary>
    bool CheckVehicleForRepair(TravelType travelType) {
        foreach (var vehicle in vehicles) {
            // Broken
            if (!vehicle.IsCrashed && vehicle.TravelType == travelType) {
                if (vehicle.CurrentHP / vehicle.MaxFullHP < 0.3f || vehicle.IsBroken) {
                    var state = vehicle.GetState;
                    if (state is Vehicle.BrokenState || state is Vehicle.ConnectionState || state is Vehicle.TransitionState tstate && !tstate.ToDepot) {
                        List<(Depot, float)> depots = new List<(Depot, float)>() { };
                        var endStation = vehicle.EndStation;
                        // With an end station, distance to each same-type depot comes from the
                        // map, and a negative distance means there is no route. Without one, the
                        // current route position is rerouted to each depot and the new route
                        // length is used.
                        if (endStation != null) {
                            foreach (Depot depot in player.Depots) {
                                if (depot.TravelType == vehicle.TravelType) {
                                    float dist = Map.CityDistance(vehicle.TravelType, endStation.GlobalStationIndex, depot.Station.GlobalStationIndex);
                                    if (dist >= 0)
                                        depots.Add((depot, dist));
                                }
                            }
                        } else {
                            var position = vehicle.CurrentPosition;
                            if (position != null) {
                                foreach (Depot depot in player.Depots) {
                                    if (depot.TravelType == vehicle.TravelType) {
                                        Route.Position newPosition = position.Reroute(depot.Station.GlobalStationIndex, false);
                                        if (newPosition != null) {
                                            depots.Add((depot, newPosition.Length));
                                        }
                                    }
                                }
                            }
                        }
                        // Ascending distance, so index 0 is the nearest reachable depot.
                        depots.Sort((a, b) => a.Item2 < b.Item2 ? -1 : a.Item2 == b.Item2 ? 0 : 1);

                        if (depots.Count == 0)
                            continue;

                        // Only depots within 1.3 times the nearest distance are tried, in order.
                        // E.g. if the nearest is at 100, depots from 100 to under 130 are tried,
                        // and one at 130 stops the loop. If no depot has a free spot and accepts
                        // the vehicle, the next vehicle is checked.
                        float closestDist = float.MaxValue;
                        for (int i = 0; i < depots.Count; i++) {
                            var (depot, dist) = depots[i];
                            if (dist >= closestDist)
                                break;

                            if(i == 0)
                                closestDist = dist * 1.3f;

                            if (depot.ParkingSpotAvailable && World.Instance.SendVehicleToDepot(vehicle, depot, false).Item1) {
                                // A vehicle whose full HP has fallen to 60% or less of MaxFullHP
                                // is also queued for overhaul at that depot.
                                if (vehicle.CurrentFullHP / vehicle.MaxFullHP <= 0.6f)
                                    World.Instance.Overhaul(depot, vehicle);
                                return true;
                            }
                        }
                    }
                } if (vehicle.CurrentHP == vehicle.CurrentFullHP) {
                    Depot depot = vehicle.GetDepot;
                    if (depot != null) {
                        foreach (var v in depot.Vehicles) {
                            if (v == vehicle) {
                                if(vehicle.CurrentHP != vehicle.CurrentFullHP)
                                    break;
                                // The repeated HP check and the overhaul-list check keep a vehicle
                                // in the depot while it is still being restored.
                                bool check = false;
                                foreach (var vv in depot.OverhaulList)
                                    if (vv == vehicle) { check = true; break; }
                                if (check || !World.Instance.SendVehicleToConnection(vehicle, vehicle.CurrentConnection, false))
                                    break;
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    bool CheckVehicleConnectionSwitch() {
        // Wraps to the start once the end is reached, including after pairs were removed.
        if (currentStationPairIndex >= stationPairs.Count)
            currentStationPairIndex = 0;

        // Check for new demands
        bool continueSearch = true;
        // Stops after the first pair where a vehicle was moved or a demand detail was bought;
        // otherwise one call can run to the end of the list.
        while (continueSearch && currentStationPairIndex < stationPairs.Count) {
            var (from, to) = stationPairs[currentStationPairIndex];
            
            Demand poorFromTo = Demand.PoorDemand(from.GlobalStationIndex, to.GlobalStationIndex);
            Demand poorToFrom = Demand.PoorDemand(to.GlobalStationIndex, from.GlobalStationIndex);
            Demand richFromTo = Demand.RichDemand(from.GlobalStationIndex, to.GlobalStationIndex);
            Demand richToFrom = Demand.RichDemand(to.GlobalStationIndex, from.GlobalStationIndex);
            Demand cargoFromTo = Demand.CargoDemand(from.GlobalStationIndex, to.GlobalStationIndex);
            Demand cargoToFrom = Demand.CargoDemand(to.GlobalStationIndex, from.GlobalStationIndex);

            // Stop if there is no demand for either passengers or goods between these stations
            if (poorFromTo != null || poorToFrom != null ||
                richFromTo != null || richToFrom != null ||
                cargoFromTo != null || cargoToFrom != null) 
            {
                // See which vehicles serve these stations and on which connection
                var serveConnections = new List<Connection>();
                // Connections serving both stations are gathered from the player's own world
                // connections and from the connections of every subsidiary of the player, this one
                // included.
                foreach (var connection in World.Instance.Connections)
                    if (connection.Player == player 
                        && connection.Stations.Contains(from) && connection.Stations.Contains(to))
                        serveConnections.Add(connection);
                foreach (var subsidiary in player.Subsidiaries)
                    foreach (var connection in subsidiary.connections)
                        if (connection.Stations.Contains(from) && connection.Stations.Contains(to))
                            serveConnections.Add(connection);

                // A demand kind counts as covered once any serving vehicle carries it. Poor
                // passengers ride in Capacity2 of non-cargo vehicles, rich passengers in
                // Capacity1, and goods in cargo vehicles.
                foreach (var connection in serveConnections) {
                    foreach (var vehicle in connection.Vehicles) {
                        if (vehicle.Capacity2 > 0 && !vehicle.VehicleType.Cargo) {
                            poorFromTo = null;
                            poorToFrom = null;
                        }
                        if (vehicle.Capacity1 > 0) {
                            richFromTo = null;
                            richToFrom = null;
                        }
                        if (vehicle.VehicleType.Cargo) {
                            cargoFromTo = null;
                            cargoToFrom = null;
                        }
                    }
                }
                // See which vehicles have decent prices for these
                if (poorFromTo != null || poorToFrom != null ||
                    richFromTo != null || richToFrom != null ||
                    cargoFromTo != null || cargoToFrom != null) 
                {
                    var availableVehicles = new List<(Vehicle, float, float, float)>();
                    // Per-kind state for CheckDemand, shared by all vehicles of this pair: -1 not
                    // checked yet, 1 owned, 0 not owned. This way each detail is looked up or
                    // bought at most once per pair.
                    int poorDemandOwned = -1;
                    int richDemandOwned = -1;
                    int cargoDemandOwned = -1;
                    foreach (var vehicle in vehicles) {
                        // profit sums ideal price times sellable units over the unserved kinds
                        // this vehicle carries. priceKmSum sums its current price times capacity
                        // over the same kinds, so their ratio compares new earnings with current
                        // ones.
                        float profit = 0;
                        float priceKmSum = 0;
                        float repricePerKm1 = 0;
                        float repricePerKm2 = 0;
                        if (vehicle.Capacity2 > 0 && !vehicle.VehicleType.Cargo) {
                            if (poorFromTo != null || poorToFrom != null) {
                                if (CheckDemand(ref poorDemandOwned, ref continueSearch, from, to, poorFromTo, poorToFrom, 0)) {
                                    var (price, maxPass) = Demand.CalcIdealTicketPricePoorPeople(from, to, vehicle.Capacity2, vehicle.Comfort2, vehicle.Speed, vehicle.TravelType);
                                    profit += price * Mathf.Min(vehicle.Capacity2, maxPass);
                                    repricePerKm2 = price;
                                }
                                priceKmSum += vehicle.PricePerKm2 * vehicle.Capacity2;
                            }
                        }
                        if(vehicle.Capacity1 > 0) {
                            if (richFromTo != null || richToFrom != null) {
                                if (CheckDemand(ref richDemandOwned, ref continueSearch, from, to, richFromTo, richToFrom, 1)) {
                                    var (price, maxPass) = Demand.CalcIdealTicketPriceRichPeople(from, to, vehicle.Capacity1, vehicle.Comfort1, vehicle.Speed, vehicle.TravelType);
                                    profit += price * Mathf.Min(vehicle.Capacity1, maxPass);
                                    repricePerKm1 = price;
                                }
                                priceKmSum += vehicle.PricePerKm1 * vehicle.Capacity1;
                            }
                        }
                        if (vehicle.VehicleType.Cargo) {
                            if (cargoFromTo != null || cargoToFrom != null) {
                                if (CheckDemand(ref cargoDemandOwned, ref continueSearch, from, to, cargoFromTo, cargoToFrom, 2)) {
                                    var (price, maxPass) = Demand.CalcIdealTicketPriceCargo(from, to, vehicle.Capacity2, vehicle.Speed, vehicle.TravelType);
                                    profit += price * Mathf.Min(vehicle.Capacity2, maxPass);
                                    repricePerKm2 = price;
                                }
                                priceKmSum += vehicle.PricePerKm2 * vehicle.Capacity2;
                            }
                        }
                        if (vehicle.CurrentConnection == null) // If vehicle is idle (give it a chance to not be treated as a zero (and preferably be the first one)
                            priceKmSum = 0.00001f;
                        // E.g. a profit of 150 against a current 100 gives 1.5 and is kept, while
                        // 120 gives 1.2 and is dropped. An idle vehicle's tiny divisor makes its
                        // ratio very large, so it sorts first.
                        if (profit > 0) {
                            float profitKm = profit / priceKmSum;
                            // Ignore if the vehicle can't produce at least 30% profit
                            if (profitKm > 1.3f)
                                availableVehicles.Add((vehicle, profitKm, repricePerKm1, repricePerKm2));
                        }
                    }
                    // Highest ratio first.
                    availableVehicles.Sort((a, b) => a.Item2 > b.Item2 ? -1 : a.Item2 == b.Item2 ? 0 : 1);

                    Connection firstNewConnection = null;
                    foreach (var item in availableVehicles) {
                        Vehicle vehicle = item.Item1;
                        float price1 = item.Item3;
                        float price2 = item.Item4;
                        var connectionStations = new Station[] { from, to };

                        // The connection is created once, from the first vehicle whose travel type
                        // can link both stations. Road and rail need their network at both ends
                        // and a non-negative map distance; air needs an airport at both ends.
                        // Later vehicles in the list are offered that same connection.
                        if (firstNewConnection == null) {
                            switch (vehicle.TravelType) {
                                case TravelType.Road:
                                    if (!from.HasRoads || !to.HasRoads) continue;
                                    if (Map.CityDistance(Map.cityRoadDistances, from.GlobalStationIndex, to.GlobalStationIndex) < 0)
                                        continue;
                                    break;
                                case TravelType.Rail:
                                    if (!from.HasRails || !to.HasRails) continue;
                                    if (Map.CityDistance(Map.cityRailDistances, from.GlobalStationIndex, to.GlobalStationIndex) < 0)
                                        continue;
                                    break;
                                case TravelType.Air:
                                    if (!from.HasAirport || !to.HasAirport) continue;
                                    break;
                            }
                            firstNewConnection = new Connection(connectionStations, vehicle.TravelType, Player, this);
                            AddConnection(firstNewConnection);
                        }

                        // Only the first successful send is applied: that vehicle's prices for the
                        // classes it carries are set to the ideal prices found above, and the
                        // search ends.
                        if (World.Instance.SendVehicleToConnection(vehicle, firstNewConnection, false)) {
                            if (vehicle.Capacity1 > 0)
                                vehicle.PricePerKm1 = price1;
                            if (vehicle.Capacity2 > 0)
                                vehicle.PricePerKm2 = price2;
                            continueSearch = false;
                            break;
                        }
                    }
                }
            }
            currentStationPairIndex++;
        }

        // Return if some vehicles were set to a new connection
        return !continueSearch;
    }

    /// <summary>
    /// Resolves ownership of one demand detail (type 0 poor, 1 rich, 2 cargo). A detail the player
    /// already holds counts as owned. Otherwise it is bought only if its price fits within both
    /// maxDemandPrice and the remaining monthly budget. A purchase spends budget and ends the pair
    /// search after this pair, but still returns true so the vehicle is scored.
    /// </summary>
    bool CheckDemand(ref int demandOwned, ref bool continueSearch, Station from, Station to, Demand demand1, Demand demand2, int type) {
        if (demandOwned == -1) {
            if (!player.HasDetailedDemnand(from, to, type)) {
                demandOwned = 1;

                // Check price
                int demandPrice = World.Instance.DemandDetailPrice(from, to, demand1, demand2, type);
                if (demandPrice <= maxDemandPrice && demandPrice <= currentDemandBudget) {
                    bool success = false;
                    switch(type) {
                        case 0:
                            success = World.Instance.BuyDemandDetailPoor(from, to, Player, from.Position);
                            break;
                        case 1:
                            success = World.Instance.BuyDemandDetailRich(from, to, Player, from.Position);
                            break;
                        case 2:
                            success = World.Instance.BuyDemandDetailCargo(from, to, Player, from.Position);
                            break;
                    }
                    if (success) {
                        currentDemandBudget -= demandPrice;
                        demandOwned = 1;
                        continueSearch = false;
                    } else
                        demandOwned = 0;
                } else
                    demandOwned = 0;
            } else
                demandOwned = 1;
        }
        return demandOwned == 1;
    }

    /// <summary>
    /// Runs after each trip of a vehicle in this subsidiary. Below full occupancy the price drops
    /// in proportion to the empty share, down to a floor; a full trip raises it by 0.01. E.g.
    /// poor-class occupancy of 0.6 lowers PricePerKm2 by 0.4 × 0.05 = 0.02, never below 0.2.
    /// </summary>
    void CheckPrice(Vehicle vehicle, int tripMoney, float tripOccupancy1, float tripOccupancy2) {
        if (vehicle.Capacity2 > 0 && !vehicle.VehicleType.Cargo) {
            float newPrice;
            // If there are some free spots, decrease the ticket price
            if (tripOccupancy2 < 1)
                newPrice = Mathf.Max(vehicle.PricePerKm2 - (1 - tripOccupancy2) * 0.05f, 0.2f);
            // If no spot is free, increase the ticket price
            else
                newPrice = vehicle.PricePerKm2 + 0.01f;
            vehicle.PricePerKm2 = newPrice;
        }
        // The rich class falls twice as fast per empty share, with a floor of 0.4.
        if (vehicle.Capacity1 > 0) {
            float newPrice;
            if (tripOccupancy1 < 1)
                newPrice = Mathf.Max(vehicle.PricePerKm1 - (1 - tripOccupancy1) * 0.1f, 0.4f);
            else
                newPrice = vehicle.PricePerKm1 + 0.01f;
            vehicle.PricePerKm1 = newPrice;
        }
        // Cargo uses the Capacity2 occupancy with a floor of 0.1. The poor-class branch excludes
        // cargo, so PricePerKm2 is adjusted only once per trip.
        if (vehicle.VehicleType.Cargo) {
            float newPrice;
            if (tripOccupancy2 < 1)
                newPrice = Mathf.Max(vehicle.PricePerKm2 - (1 - tripOccupancy2) * 0.05f, 0.1f);
            else
                newPrice = vehicle.PricePerKm2 + 0.01f;
            vehicle.PricePerKm2 = newPrice;
        }
    }

    /// <summary>
    /// Saving and loading share this field order, so changing it breaks existing saves.
    /// </summary>
    public void Serialize(Serializer serializer) {
        serializer.Serialize(ref player);
        serializer.Serialize(ref travelType);
        serializer.Serialize(ref maxDemandPrice);
        serializer.Serialize(ref demandBudget);
        serializer.Serialize(ref currentDemandBudget);
        serializer.Serialize(ref countries);
        serializer.Serialize(ref vehicles);
        serializer.Serialize(ref connections);

        serializer.Serialize(ref timeToAction);
        serializer.SerializeList(ref stationPairs, (ref (Station, Station) v) => {
            serializer.Serialize(ref v.Item1);
            serializer.Serialize(ref v.Item2);
        });
        serializer.Serialize(ref currentStationPairIndex);

        // Saves older than version 33 lack the upgrade fields and get the data defaults.
        // travelType is read before this point, so the lookup uses the loaded type.
        if (serializer.Version >= 33) {
            serializer.Serialize(ref upgrades);
            serializer.Serialize(ref maxVehicleCount);
            serializer.Serialize(ref upkeep);
        } else {
            SubsidiaryData data = GameData.Data.GetSubsidiaryData(TravelType);
            upgrades = 0;
            maxVehicleCount = data.MaxVehicleCount;
            upkeep = data.Upkeep;
        }
    }
}
