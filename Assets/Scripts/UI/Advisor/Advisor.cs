/*
 * Turns game conditions into advice items for the local player and opens a detail window when an
 * item asks for one. Start subscribes to world, player, connection, vehicle and game-event
 * callbacks, which record timestamps, counters and flags in the per-advice records. Update then
 * polls every check each frame while the advisor is enabled. Each check shows or hides its item
 * through ShowItem and HideItem, which keep at most one live UI item per advice and refuse
 * dismissed advice. ShowWindow feeds back into the checks by setting the open, read and countdown
 * fields they test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static AdvisorData;

public class Advisor : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned as a child of this object each time an advice item is shown.
    /// </summary>
    [SerializeField] private ItemAdvice uiItemAdvicePrototype;
    /// <summary>
    /// Prefab for the detail window; only one instance is kept, in the window field, and it is
    /// reused while it is still registered.
    /// </summary>
    [SerializeField] private AdvisorWindow uiWindowPrototype;
    /// <summary>
    /// Configuration holding thresholds, wait times and show durations for each advice; ShowWindow
    /// also uses its entries as identity keys.
    /// </summary>
    [SerializeField] private AdvisorData data;
    [SerializeField] private RectTransform uiWindowParent;

    private AdvisorWindow window;

    /// <summary>
    /// Each field below is the runtime state for one advice; the subclasses add timers, flags or
    /// tracking collections needed by their checks.
    /// </summary>
    private Advice buildDepot = new Advice();
    private UpgradeDepotAdvice upgradeDepot = new UpgradeDepotAdvice();
    private BuyVehicleAdvice buyVehicle = new BuyVehicleAdvice();
    private Advice repairVehicle = new Advice();
    private Advice overhaulVehicle = new Advice();
    private IdleVehicleAdvice idleVehicle = new IdleVehicleAdvice();
    private VehicleTicketPriceAdvice vehicleTicketPrice = new VehicleTicketPriceAdvice();
    private Advice wrongVehicle = new Advice();
    private ReassignVehicleAdvice reassignVehicle = new ReassignVehicleAdvice();
    private Advice vehicleLowPrice = new Advice();
    private VehicleUpgradeAdvice vehicleUpgrade = new VehicleUpgradeAdvice();
    private Advice vehicleLimit = new Advice();
    private NewRouteAdvice newRoute = new NewRouteAdvice();
    private NoDemandRouteAdvice noDemandRoute = new NoDemandRouteAdvice();
    private DeleteRouteAdvice deleteRoute = new DeleteRouteAdvice();
    private AssignManagerAdvice assignManager = new AssignManagerAdvice();
    private OverrideManagerAdvice overrideManager = new OverrideManagerAdvice();
    private CountryLicenseAdvice countryLicense = new CountryLicenseAdvice();
    private DriversStrikeAdvice driversStrike = new DriversStrikeAdvice();
    private HideVehiclesAdvice hideVehicles = new HideVehiclesAdvice();
    private Advice goalsPanel = new Advice();
    private GlobalRaceAdvice globalRace = new GlobalRaceAdvice();
    private DistantDepotAdvice distantDepot = new DistantDepotAdvice();
    private Advice subsidiaryRegions = new Advice();
    private Advice subsidiaryVehicles = new Advice();
    private SubsidiarySpendingsAdvice subsidiarySpendings = new SubsidiarySpendingsAdvice();
    private MultirouteAdvice multiroute = new MultirouteAdvice();
    private HubAdvice hub = new HubAdvice();

    /// <summary>
    /// The advisor's own on/off switch; declaring it hides the inherited Behaviour.enabled, so
    /// setting it does not stop Update, and Update returns early instead.
    /// </summary>
    private bool enabled = true;
    public bool Enabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
            // On re-enable, restarts the wait of every tracked new connection and empty route from
            // now, so time spent disabled does not make those advices appear at once.
            if (enabled)
            {
                for (int i = 0; i < buyVehicle.newConnections.Count; i++)
                {
                    (Connection connection, float time) newConnection = buyVehicle.newConnections[i];
                    // The list holds value tuples, which are copies, so the modified tuple must be
                    // written back into its slot.
                    newConnection.time = Time.time;
                    buyVehicle.newConnections[i] = newConnection;
                }
                // Keys are copied first because assigning into a Dictionary while enumerating it
                // can throw an InvalidOperationException.
                List<Connection> routes = new List<Connection>();
                foreach (KeyValuePair<Connection, float> pair in deleteRoute.connections)
                {
                    routes.Add(pair.Key);
                }
                foreach (Connection delRoute in routes)
                {
                    deleteRoute.connections[delRoute] = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Shared state of one advice: dismissed blocks any further showing, showCount counts created
    /// items, and item is the live UI object or null when hidden.
    /// </summary>
    public class Advice
    {
        public bool dismissed;
        public int showCount;
        public ItemAdvice item;
    }

    private class UpgradeDepotAdvice : Advice
    {
        public Depot fullDepot;
    }

    private class BuyVehicleAdvice : Advice
    {
        /// <summary>
        /// Connections the player created, with the time of creation; an entry leaves the list once
        /// its connection gets a vehicle or is removed.
        /// </summary>
        public List<(Connection connection, float time)> newConnections = new List<(Connection connection, float time)>();
    }

    private class IdleVehicleAdvice : Advice
    {
        /// <summary>
        /// Maps a vehicle to the time it was first seen idle in a depot.
        /// </summary>
        public Dictionary<Vehicle, float> idleVehicles = new Dictionary<Vehicle, float>();
    }

    private class VehicleTicketPriceAdvice : Advice
    {
        /// <summary>
        /// Counts consecutive passenger changes during which the vehicle was angry; a non-angry
        /// change removes the entry.
        /// </summary>
        public Dictionary<Vehicle, int> vehicles = new Dictionary<Vehicle, int>();
    }

    private class ReassignVehicleAdvice : Advice
    {
        /// <summary>
        /// open is set once the player opens the window, and only then does timer count down toward
        /// hiding the item.
        /// </summary>
        public bool open;
        public float timer;
    }

    private class VehicleUpgradeAdvice : Advice
    {
        public bool open;
    }

    private class NewRouteAdvice : Advice
    {
        public float timer;
    }

    private class NoDemandRouteAdvice : Advice
    {
        /// <summary>
        /// special marks an item raised by RouteWithNoDemand rather than by the per-frame check;
        /// countdown starts once its window is opened.
        /// </summary>
        public bool special;
        public bool countdown;
        public float timer;
    }

    private class DeleteRouteAdvice : Advice
    {
        /// <summary>
        /// Maps a route that lost its last vehicle to the time it became empty.
        /// </summary>
        public Dictionary<Connection, float> connections = new Dictionary<Connection, float>();
    }

    private class AssignManagerAdvice : Advice
    {
    }

    private class OverrideManagerAdvice : Advice
    {
        public bool open;
        public float timer;
    }

    private class CountryLicenseAdvice : Advice
    {
        public float timer;
    }

    private class DriversStrikeAdvice : Advice
    {
        /// <summary>
        /// Number of active driver strikes for this player, raised in AddEvent and lowered in
        /// RemoveEvent.
        /// </summary>
        public int strikeCount;
    }

    private class HideVehiclesAdvice : Advice
    {
        /// <summary>
        /// shown ends the advice for good; read and timer give the countdown that starts after the
        /// window is opened.
        /// </summary>
        public bool shown;
        public bool read;
        public float timer;
    }

    private class GlobalRaceAdvice : Advice
    {
        public bool open;
    }

    private class DistantDepotAdvice : Advice
    {
        public float timer;
    }

    private class SubsidiarySpendingsAdvice : Advice
    {
        public bool open;
    }

    private class MultirouteAdvice : Advice
    {
        public bool open;
    }

    private class HubAdvice : Advice
    {
        public bool open;
    }

    private void Start()
    {
        // The if has no braces, so it governs only the depot-full subscription; when depot
        // upgrades are off, the handler is never attached.
        if(World.Instance.GameSettings.allowedDepotUpgrades)
        WorldView.Instance.OnDepotFull += (depot) =>
        {
            if (enabled)
            {
                upgradeDepot.fullDepot = depot;
                ShowItem(upgradeDepot, data.UpgradeDepot);
            }
        };

        World.Instance.OnConnectionAdded += (connection, isNew) =>
        {
            // Only connections newly created by the local player start the buy-vehicle wait.
            if (isNew && connection.Player == WorldView.Instance.Player)
            {
                buyVehicle.newConnections.Add((connection, Time.time));
                // A route with more than two stations shows the player already knows about
                // multi-stop routes, so that advice is marked open and will not be offered on rail
                // unlock.
                if (connection.Stations.Count > 2)
                {
                    multiroute.open = true;
                    HideItem(multiroute);
                }
            }
        };

        World.Instance.OnConnectionRemoved += (connection) =>
        {
            if (connection.Player == WorldView.Instance.Player)
            {
                // Removes only the first matching entry, then stops; removing during a forward
                // index loop is fine because it breaks at once.
                for (int i = 0; i < buyVehicle.newConnections.Count; i++)
                {
                    if(buyVehicle.newConnections[i].connection == connection)
                    {
                        buyVehicle.newConnections.RemoveAt(i);
                        break;
                    }
                }
            }
        };

        WorldView.Instance.Player.OnVehicleAdded += (vehicle) =>
        {
            vehicle.OnPassengersChange += () =>
            {
                int value;
                // Two angry changes in a row give a count of 2, which is what
                // CheckVehicleTicketPrice needs; one non-angry change in between removes the entry
                // and the count starts over from 1.
                if (vehicle.GetSmileState == Vehicle.SmileState.Angry)
                {
                    if (vehicleTicketPrice.vehicles.TryGetValue(vehicle, out value))
                    {
                        vehicleTicketPrice.vehicles[vehicle] = value + 1;
                    }
                    else
                    {
                        vehicleTicketPrice.vehicles.Add(vehicle, 1);
                    }
                }
                else
                {
                    if (vehicleTicketPrice.vehicles.TryGetValue(vehicle, out value))
                    {
                        vehicleTicketPrice.vehicles.Remove(vehicle);
                    }
                }
            };

            vehicle.OnVehicleSentToDepotByManager += (distance) =>
            {
                // A travel type missing from the switch leaves maxDistance at 0, so any distance
                // passes the test.
                float maxDistance = 0;
                switch(vehicle.TravelType)
                {
                    case TravelType.Road:
                        maxDistance = data.DistantDepot.maxRoadDistance;
                        break;
                    case TravelType.Rail:
                        maxDistance = data.DistantDepot.maxRailDistance;
                        break;
                    case TravelType.Air:
                        maxDistance = data.DistantDepot.maxAirDistance;
                        break;
                }
                if (distance >= maxDistance && enabled && !distantDepot.dismissed)
                {
                    // Sets the display duration that CheckDistantDepot counts down before hiding
                    // the item.
                    distantDepot.timer = data.DistantDepot.time;
                    ShowItem(distantDepot, data.DistantDepot);
                }
            };
        };

        WorldView.Instance.Player.OnVehicleRemoved += (vehicle) =>
        {
            // Cleans the per-vehicle tracking so sold or removed vehicles no longer count toward
            // the ticket price or idle advice.
            if (vehicleTicketPrice.vehicles.TryGetValue(vehicle, out _))
            {
                vehicleTicketPrice.vehicles.Remove(vehicle);
            }
            idleVehicle.idleVehicles.Remove(vehicle);
        };

        // A second subscription to the same event, this one wiring per-connection vehicle
        // callbacks that track empty routes for the delete-route advice.
        World.Instance.OnConnectionAdded += (connection, isNew) =>
        {
            if (connection.Player == WorldView.Instance.Player)
            {
                connection.OnVehicleAdded += (vehicle) =>
                {
                    // A route that gets a vehicle again is no longer empty, so its empty-since
                    // time is dropped.
                    if(deleteRoute.connections.TryGetValue(connection, out _))
                    {
                        deleteRoute.connections.Remove(connection);
                    }
                };

                connection.OnVehicleRemoved += (vehicle) =>
                {
                    // The empty-since time is recorded only at the moment the last vehicle leaves.
                    if (connection.Vehicles.Count == 0)
                    {
                        deleteRoute.connections.Add(connection, Time.time);
                    }
                };
            }
        };

        World.Instance.OnConnectionRemoved += (connection) =>
        {
            if (connection.Player == WorldView.Instance.Player)
            {
                if (deleteRoute.connections.TryGetValue(connection, out _))
                {
                    deleteRoute.connections.Remove(connection);
                }
            }
        };

        World.Instance.OnVehicleSold += (vehicle) =>
        {
            if (vehicle.Player == WorldView.Instance.Player && enabled)
            {
                // Starts a fresh reassign countdown; open is reset so the countdown waits until
                // the new window is opened.
                reassignVehicle.timer = data.ReassignVehicle.time;
                reassignVehicle.open = false;
                ShowItem(reassignVehicle, data.ReassignVehicle);
            }
        };

        World.Instance.OnVehicleSentToDepot += (vehicle, distance) =>
        {
            if (vehicle.Player == WorldView.Instance.Player)
            {
                // A managed vehicle sent to a depot shows the override-manager advice, with its
                // own countdown that starts after the window is opened.
                if (vehicle.Manager != null && enabled)
                {
                    overrideManager.timer = data.OverrideManager.time;
                    overrideManager.open = false;
                    ShowItem(overrideManager, data.OverrideManager);
                }

                // Subsidiary vehicles go through this path rather than the manager callback, but
                // they use the same per-travel-type distance limits.
                if (vehicle.Subsidiary != null && enabled && !distantDepot.dismissed)
                {
                    float maxDistance = 0;
                    switch (vehicle.TravelType)
                    {
                        case TravelType.Road:
                            maxDistance = data.DistantDepot.maxRoadDistance;
                            break;
                        case TravelType.Rail:
                            maxDistance = data.DistantDepot.maxRailDistance;
                            break;
                        case TravelType.Air:
                            maxDistance = data.DistantDepot.maxAirDistance;
                            break;
                    }
                    if(distance >= maxDistance)
                    {
                        distantDepot.timer = data.DistantDepot.time;
                        ShowItem(distantDepot, data.DistantDepot);
                    }
                }
            }
        };

        WorldView.Instance.Player.OnDepotAdded += (depot) =>
        {
            // A new depot may be closer, so the distant-depot item is removed at once.
            HideItem(distantDepot);
        };

        // These handlers restart the country-license idle timer whenever the player grows, whether
        // by a new route, a vehicle or a depot.
        World.Instance.OnConnectionAdded += (connection, isNew) =>
        {
            if (connection.Player == WorldView.Instance.Player)
            {
                countryLicense.timer = 0;
            }
        };

        WorldView.Instance.Player.OnVehicleAdded += (vehicle) =>
        {
            countryLicense.timer = 0;
        };

        WorldView.Instance.Player.OnDepotAdded += (depot) =>
        {
            countryLicense.timer = 0;
        };

        WorldView.Instance.Player.OnCountryUnlocked += (country) =>
        {
            // Unlocking a country answers the advice, so the timer restarts and the item is
            // removed.
            countryLicense.timer = 0;
            HideItem(countryLicense);
        };

        WorldView.Instance.Player.OnRailsUnlocked += () => 
        {
            // Shown on rail unlock unless the player has already built a multi-stop route or
            // opened this advice's window.
            if (!multiroute.open)
            {
                ShowItem(multiroute, data.Multiroute);
            }
        };

        WorldView.Instance.Player.OnHubAdded += (_) => 
        {
            ShowItem(hub, data.Hub);
        };

        // The static GameEvent events would keep this component referenced after it is destroyed,
        // so OnDestroy removes these same handlers.
        GameEvent.OnEventCreate += AddEvent;
        GameEvent.OnEventDestroy += RemoveEvent;
    }

    private void OnDestroy()
    {
        GameEvent.OnEventCreate -= AddEvent;
        GameEvent.OnEventDestroy -= RemoveEvent;
    }

    private void AddEvent(GameEvent e)
    {
        // Counts the strike even if the item is already visible; ShowItem will not create a second
        // item.
        if(e is Drivers.DriverStrike && (e as Drivers.DriverStrike).Player == WorldView.Instance.Player && enabled)
        {
            driversStrike.strikeCount++;
            ShowItem(driversStrike, data.DriversStrike);
        }
    }

    private void RemoveEvent(GameEvent e)
    {
        if (e is Drivers.DriverStrike && (e as Drivers.DriverStrike).Player == WorldView.Instance.Player)
        {
            driversStrike.strikeCount--;
        }

        // Runs on every removed event, not only strikes, and hides the item once no strikes are
        // active.
        if (driversStrike.strikeCount == 0)
        {
            HideItem(driversStrike);
        }
    }

    private void Update()
    {
        // While disabled, no check runs, so timers that use Time.deltaTime pause and shown items
        // remain as they are.
        if (!enabled)
        {
            return;
        }

        Player player = WorldView.Instance.Player;

        CheckBuildDepot(player);
        CheckUpgradeDepot(player);
        CheckBuyVehicle();
        CheckRepairVehicle(player);
        CheckOverhaulVehicle(player);
        CheckIdleVehicle(player);
        CheckVehicleTicketPrice();
        CheckWrongVehicle();
        CheckReassignVehicle();
        CheckLowPriceVehicle();
        CheckVehicleUpgrade(player);
        CheckVehicleLimit(player);
        CheckNewRoute();
        CheckNoDemandRoute();
        CheckDeleteRoutes();
        CheckAssignManager(player);
        CheckOverrideManager();
        CheckCountryLicense();
        CheckHideVehicles(player);
        CheckGlobalRace();
        CheckDistantDepot();
        CheckSubsidiaryRegions(player);
        CheckSubsidiaryVehicles(player);
        CheckHub();
    }

    /// <summary>
    /// Public trigger that shows the no-demand advice as special; CheckNoDemandRoute then keeps it
    /// visible until its window has been opened and the countdown has run out.
    /// </summary>
    public void RouteWithNoDemand()
    {
        if (Enabled)
        {
            noDemandRoute.special = true;
            noDemandRoute.countdown = false;
            ShowItem(noDemandRoute, data.NoDemandRoute);
        }
    }

    /// <summary>
    /// Shows while the player has no depot and some vehicle's HP ratio is at or below the
    /// threshold; hides as soon as any depot exists.
    /// </summary>
    private void CheckBuildDepot(Player player)
    {
        if (buildDepot.item == null)
        {
            if (player.Depots.Count == 0)
            {
                foreach (Vehicle vehicle in player.Vehicles)
                {
                    if ((vehicle.CurrentHP / vehicle.MaxFullHP) <= data.BuildDepot.VehicleHpThreshold)
                    {
                        ShowItem(buildDepot, data.BuildDepot);
                        break;
                    }
                }
            }
        }
        else
        {
            if (player.Depots.Count != 0)
            {
                HideItem(buildDepot);
            }
        }
    }

    private void CheckUpgradeDepot(Player player)
    {
        // && binds tighter than ||, so this reads as (one depot at level 1 capacity and
        // maintenance, enough vehicles, upgrades allowed) or a depot was reported full.
        if (player.Depots.Count == 1 && player.Depots[0].CapacityLevel == 1 && player.Depots[0].MaintenanceLevel == 1 && player.Vehicles.Count >= data.UpgradeDepot.vehicleCount && World.Instance.GameSettings.allowedDepotUpgrades || upgradeDepot.fullDepot != null)
        {
            // A depot that has freed a parking spot is forgotten, but the item still shows this
            // frame; the next frame re-tests the first condition alone.
            if (upgradeDepot.fullDepot != null && upgradeDepot.fullDepot.ParkingSpotAvailable)
            {
                upgradeDepot.fullDepot = null;
            }

            ShowItem(upgradeDepot, data.UpgradeDepot);
        }
        else
        {
            HideItem(upgradeDepot);
        }
    }

    private void CheckBuyVehicle()
    {
        // Connections that got a vehicle no longer need the advice.
        buyVehicle.newConnections.RemoveAll((p) =>
        {
            return p.connection.Vehicles.Count > 0;
        });
        bool showAdvise = false;
        foreach (var pair in buyVehicle.newConnections)
        {
            float time = pair.time;
            // For example, a connection added at time 10 with a wait of 30 triggers the advice
            // from time 40 onward.
            if (Time.time >= time + data.BuyVehicle.time)
            {
                showAdvise = true;
                break;
            }
        }
        if (showAdvise)
        {
            ShowItem(buyVehicle, data.BuyVehicle);
        }
        else
        {
            HideItem(buyVehicle);
        }
    }

    private void CheckRepairVehicle(Player player)
    {
        // With no depot the item is left unchanged, because the build-depot advice covers that
        // case.
        if (player.Depots.Count > 0)
        {
            bool showAdvise = false;
            foreach (Vehicle vehicle in player.Vehicles)
            {
                if ((vehicle.CurrentHP / vehicle.MaxFullHP) <= data.RepairVehicle.HpThreshold)
                {
                    // Only damaged vehicles still running on a route with no next state queued
                    // count, so a vehicle already heading for repair does not trigger the advice.
                    if (vehicle.GetState is Vehicle.ConnectionState && !vehicle.GetState.HasNextState)
                    {
                        showAdvise = true;
                        break;
                    }
                }
            }
            if (showAdvise)
            {
                ShowItem(repairVehicle, data.RepairVehicle);
            }
            else
            {
                HideItem(repairVehicle);
            }
        }
    }

    private void CheckOverhaulVehicle(Player player)
    {
        bool showAdvise = false;
        foreach (Vehicle vehicle in player.Vehicles)
        {
            // Uses CurrentFullHP, unlike the repair check, and only counts vehicles currently in a
            // depot.
            if ((vehicle.CurrentFullHP / vehicle.MaxFullHP) <= data.OverhaulVehicle.HpThreshold)
            {
                if (vehicle.GetState is Vehicle.DepotState)
                {
                    showAdvise = true;
                    break;
                }
            }
        }
        if (showAdvise)
        {
            ShowItem(overhaulVehicle, data.OverhaulVehicle);
        }
        else
        {
            HideItem(overhaulVehicle);
        }
    }

    private void CheckIdleVehicle(Player player)
    {
        Dictionary<Vehicle, float> resultList = idleVehicle.idleVehicles;
        foreach (Vehicle vehicle in player.Vehicles)
        {
            // A vehicle counts as idle when it sits in a depot fully repaired and is not queued
            // for overhaul; its first idle time is kept across frames.
            if (vehicle.GetDepot != null && vehicle.CurrentHP == vehicle.CurrentFullHP && !vehicle.GetDepot.OverhaulList.Contains(vehicle))
            {
                if (!resultList.TryGetValue(vehicle, out float prevTime))
                {
                    resultList.Add(vehicle, Time.time);
                }
            }
            else
            {
                if (resultList.TryGetValue(vehicle, out _))
                {
                    resultList.Remove(vehicle);
                }
            }
        }
        bool showAdvise = false;
        foreach (var pair in resultList)
        {
            float time = pair.Value;
            // Shows once any vehicle has stayed idle for data.IdleVehicle.time seconds since it
            // was first recorded.
            if (Time.time >= time + data.IdleVehicle.time)
            {
                showAdvise = true;
                break;
            }
        }
        if (showAdvise)
        {
            ShowItem(idleVehicle, data.IdleVehicle);
        }
        else
        {
            HideItem(idleVehicle);
        }
    }

    private void CheckVehicleTicketPrice()
    {
        bool showAdvise = false;
        foreach (var pair in vehicleTicketPrice.vehicles)
        {
            int value = pair.Value;
            if (value >= 2)
            {
                showAdvise = true;
                break;
            }
        }
        // Suppressed in tutorial worlds even when a vehicle qualifies.
        if (showAdvise && !World.Instance.IsTutorial)
        {
            ShowItem(vehicleTicketPrice, data.VehicleTicketPrice);
        }
        else
        {
            HideItem(vehicleTicketPrice);
        }
    }

    private void CheckReassignVehicle()
    {
        if (reassignVehicle.open)
        {
            // The countdown only runs after the window has been opened; a timer at 0 or below
            // hides the item each frame.
            reassignVehicle.timer -= Time.deltaTime;
        }
        if (reassignVehicle.timer <= 0)
        {
            HideItem(reassignVehicle);
        }
    }

    private void CheckLowPriceVehicle()
    {
        bool showAdvise = false;
        foreach (Vehicle vehicle in WorldView.Instance.Player.Vehicles)
        {
            // Flags a vehicle when the two capacities times their prices add up to no more than
            // its FuelConsumption.
            if ((vehicle.Capacity1 * vehicle.PricePerKm1 + vehicle.Capacity2 * vehicle.PricePerKm2) <= vehicle.FuelConsumption)
            {
                showAdvise = true;
                break;
            }
        }
        if (showAdvise)
        {
            ShowItem(vehicleLowPrice, data.VehicleLowPrice);
        }
        else
        {
            HideItem(vehicleLowPrice);
        }
    }

    private void CheckVehicleUpgrade(Player player)
    {
        // This check never hides the item; the item goes away only through ShowWindow or Dismiss.
        if (World.Instance.GameSettings.allowedVehicleUpgrades && player.Vehicles.Count >= data.VehicleUpgrade.vehicleCount && !vehicleUpgrade.dismissed && !vehicleUpgrade.open)
        {
            ShowItem(vehicleUpgrade, data.VehicleUpgrade);
        }
    }

    private void CheckVehicleLimit(Player player)
    {
        if(player.CanBuyAdditionalVehicle)
        {
            HideItem(vehicleLimit);
        }
        else
        {
            ShowItem(vehicleLimit, data.VehicleLimit);
        }
    }

    private void CheckNewRoute()
    {
        bool routeFound = false;
        // Any route without vehicles resets the wait; the timer grows only while every route has
        // at least one vehicle, including when there are no routes.
        foreach (var view in WorldView.Instance.ConnectionViews)
        {
            if (view.Connection.Vehicles.Count == 0)
            {
                routeFound = true;
                break;
            }
        }
        if (routeFound)
        {
            newRoute.timer = 0;
        }
        else
        {
            newRoute.timer += Time.deltaTime;
        }
        // For example, with data.NewRoute.time at 60, the item appears after 60 seconds in which
        // every route kept a vehicle, and vanishes on the first frame an empty route appears.
        if (newRoute.timer >= data.NewRoute.time)
        {
            ShowItem(newRoute, data.NewRoute);
        }
        else
        {
            HideItem(newRoute);
        }
    }

    private void CheckNoDemandRoute()
    {
        bool noDemand = false;
        // Looks for a route on which no pair of stations has poor, rich or cargo demand in either
        // direction; a route with fewer than two stations has no pairs and so counts as having no
        // demand.
        foreach (var view in WorldView.Instance.ConnectionViews)
        {
            bool hasCargo1 = false;
            var stations = view.Connection.Stations;
            for (int i = 0; i < stations.Count - 1; i++)
            {
                var a = stations[i];
                for (int j = i + 1; j < stations.Count; j++)
                {
                    var b = stations[j];
                    if (Demand.DemandPoor(a, b) != null
                        || Demand.DemandPoor(b, a) != null
                        || Demand.DemandRich(a, b) != null
                        || Demand.DemandRich(b, a) != null
                        || Demand.DemandCargo(a, b) != null
                        || Demand.DemandCargo(b, a) != null)
                    {
                        hasCargo1 = true;
                        break;
                    }
                }
                if(hasCargo1)
                {
                    break;
                }
            }

            noDemand = !hasCargo1;

            if (noDemand)
            {
                break;
            }
        }
        // A route found by this check replaces any special state so the normal show/hide rules
        // apply.
        if (noDemand)
        {
            noDemandRoute.special = false;
            ShowItem(noDemandRoute, data.NoDemandRoute);
        }
        else if (noDemandRoute.special)
        {
            // A special item stays visible until its window has been opened and the countdown has
            // passed; it is not hidden just because every route has demand.
            if (noDemandRoute.countdown)
            {
                noDemandRoute.timer -= Time.deltaTime;
                if (noDemandRoute.timer <= 0)
                {
                    HideItem(noDemandRoute);
                }
            }
        }
        else
        {
            HideItem(noDemandRoute);
        }
    }

    private void CheckDeleteRoutes()
    {
        bool showAdvise = false;
        foreach (var pair in deleteRoute.connections)
        {
            float spawnTime = pair.Value;
            // Shows once some route has stayed empty for data.DeleteRoute.time seconds.
            if(Time.time >= spawnTime + data.DeleteRoute.time)
            {
                showAdvise = true;
                break;
            }
        }
        if(showAdvise)
        {
            ShowItem(deleteRoute, data.DeleteRoute);
        }
        else
        {
            HideItem(deleteRoute);
        }
    }

    private void CheckWrongVehicle()
    {
        bool showAdvise = false;
        foreach (var view in WorldView.Instance.ConnectionViews)
        {
            // For each route, flags which kinds of load its vehicles carry: cargo if any vehicle
            // is cargo, while road and rail are taken from the last non-cargo vehicle checked.
            bool road = false;
            bool rail = false;
            bool cargo = false;
            foreach (Vehicle vehicle in view.Connection.Vehicles)
            {
                if (vehicle.VehicleType.Cargo)
                {
                    cargo = true;
                }
                else
                {
                    road = vehicle.Capacity2 > 0;
                    rail = vehicle.Capacity1 > 0;
                }
            }
            // Each carried kind starts as wrong and is cleared by any station pair with matching
            // demand: poor demand for road, rich for rail and cargo demand for cargo.
            bool wrongRd = road;
            bool wrongRl = rail;
            bool wrongCrg = cargo;
            var stations = view.Connection.Stations;
            for (int i = 0; i < stations.Count - 1; i++)
            {
                var a = stations[i];
                for (int j = i + 1; j < stations.Count; j++)
                {
                    var b = stations[j];
                    if (road)
                    {
                        if (Demand.DemandPoor(a, b) != null
                            || Demand.DemandPoor(b, a) != null)
                        {
                            wrongRd = false;
                        }
                    }
                    if (rail)
                    {
                        if (Demand.DemandRich(a, b) != null
                            || Demand.DemandRich(b, a) != null)
                        {
                            wrongRl = false;
                        }
                    }
                    if (cargo)
                    {
                        if (Demand.DemandCargo(a, b) != null
                            || Demand.DemandCargo(b, a) != null)
                        {
                            wrongCrg = false;
                        }
                    }
                }
            }
            showAdvise = wrongRd || wrongRl || wrongCrg;
            if (showAdvise)
            {
                break;
            }
        }
        if(showAdvise)
        {
            ShowItem(wrongVehicle, data.WrongVehicle);
            // While a wrong vehicle exists, the reassign countdown is reset and closed every
            // frame, so that item cannot expire until the condition ends.
            reassignVehicle.timer = data.ReassignVehicle.time;
            reassignVehicle.open = false;
            ShowItem(reassignVehicle, data.ReassignVehicle);
        }
        else
        {
            HideItem(wrongVehicle);
        }
    }

    private void CheckAssignManager(Player player)
    {
        // In career mode the mission decides whether managers are allowed; elsewhere they always
        // are.
        bool missionCheck = World.Instance.CareerMode ? World.Instance.Mission.allowedManagers : true;
        // True only when no manager of any travel type has vehicles, whether or not managers
        // exist.
        bool managerCheck = (player.GetManager(TravelType.Road) == null || player.GetManager(TravelType.Road).Vehicles.Count == 0) &&
            (player.GetManager(TravelType.Rail) == null || player.GetManager(TravelType.Rail).Vehicles.Count == 0) &&
            (player.GetManager(TravelType.Air) == null || player.GetManager(TravelType.Air).Vehicles.Count == 0);
        if (player.Money >= data.AssignManager.money && player.Vehicles.Count >= data.AssignManager.vehicleCount && missionCheck && managerCheck)
        {
            ShowItem(assignManager, data.AssignManager);
        }
        else
        {
            // Falling below the money or vehicle thresholds leaves a shown item in place; it is
            // hidden only once some manager has vehicles.
            if (!managerCheck)
            {
                HideItem(assignManager);
            }
        }
    }

    private void CheckOverrideManager()
    {
        if (overrideManager.open)
        {
            overrideManager.timer -= Time.deltaTime;
        }
        if (overrideManager.timer <= 0)
        {
            HideItem(overrideManager);
        }
    }

    private void CheckCountryLicense()
    {
        // The timer grows every frame and is reset only by the growth events in Start; once shown,
        // the item stays until a country is unlocked or it is dismissed.
        countryLicense.timer += Time.deltaTime;
        if (countryLicense.timer >= data.CountryLicense.time && World.Instance.GameSettings.allowedCountries)
        {
            ShowItem(countryLicense, data.CountryLicense);
        }
    }

    private void CheckHideVehicles(Player player)
    {
        // Runs until shown is set; after the window is read and the countdown ends, the advice
        // never appears again.
        if (!hideVehicles.shown)
        {
            if (player.Vehicles.Count >= data.HideVehicles.vehicleCount)
            {
                ShowItem(hideVehicles, data.HideVehicles);
            }
            if (hideVehicles.read)
            {
                hideVehicles.timer -= Time.deltaTime;
                if (hideVehicles.timer <= 0)
                {
                    HideItem(hideVehicles);
                    hideVehicles.shown = true;
                }
            }
        }
    }

    private void CheckGlobalRace()
    {
        if (World.Instance.GlobalMode && !globalRace.dismissed && !globalRace.open)
        {
            int playersCities = 0;
            // Sums the captured cities of every player still playing, against a single global
            // threshold.
            foreach (var player in World.Instance.Players)
            {
                if (player.IsPlaying)
                {
                    playersCities += player.CapturedCityCount;
                }
            }
            if (playersCities >= data.GlobalRace.capturedCount)
            {
                ShowItem(globalRace, data.GlobalRace);
            }
        }
    }

    private void CheckDistantDepot()
    {
        // The timer keeps decreasing below zero, and HideItem does nothing once the item is gone,
        // so repeated hides are harmless.
        distantDepot.timer -= Time.deltaTime;
        if (distantDepot.timer <= 0)
        {
            HideItem(distantDepot);
        }
    }

    private void CheckSubsidiaryRegions(Player player)
    {
        bool showAdvise = false;
        // Shows while any subsidiary has no countries assigned.
        foreach (Subsidiary subsidiary in player.Subsidiaries)
        {
            if(subsidiary.Countries.Count == 0)
            {
                showAdvise = true;
                break;
            }
        }
        if (showAdvise)
        {
            ShowItem(subsidiaryRegions, data.SubsidiaryRegions);
        }
        else
        {
            HideItem(subsidiaryRegions);
        }
    }

    private void CheckSubsidiaryVehicles(Player player)
    {
        bool showAdvise = false;
        // Shows while any subsidiary has no vehicles.
        foreach (Subsidiary subsidiary in player.Subsidiaries)
        {
            if (subsidiary.Vehicles.Count == 0)
            {
                showAdvise = true;
                break;
            }
        }
        if (showAdvise)
        {
            ShowItem(subsidiaryVehicles, data.SubsidiaryVehicles);
        }
        else
        {
            HideItem(subsidiaryVehicles);
        }
    }

    private void CheckHub()
    {
        // With data.Hub.months at 3, the advice becomes eligible from day 84; once its window has
        // been opened, it is never shown again.
        if (!hub.open && World.Instance.CurrentDay >= 28 * data.Hub.months)
        {
            ShowItem(hub, data.Hub);
        }
    }

    /// <summary>
    /// The data parameter hides the field, so the configuration is reached through this.data; the
    /// UI item receives the advice record and this advisor so it can call back.
    /// </summary>
    private void ShowItem(Advice advice, BaseAdvice data)
    {
        // A live item or a dismissed advice blocks creation, so calling this every frame creates
        // at most one item.
        if (advice.item == null && !advice.dismissed)
        {
            advice.showCount++;
            advice.item = Instantiate(uiItemAdvicePrototype, transform);
            // The item offers dismissal once this advice has been created ShowDismissCount times;
            // with a count of 2, the first showing has no dismiss option and the second has one.
            advice.item.Setup(data, advice, this, advice.showCount >= this.data.ShowDismissCount);
        }
    }

    private void HideItem(Advice advice)
    {
        if (advice.item != null)
        {
            // Destroy takes effect at the end of the frame, but clearing the reference now lets a
            // later ShowItem create a new item.
            Destroy(advice.item.gameObject);
            advice.item = null;
        }
    }

    /// <summary>
    /// Public triggers for advices that depend on UI actions; each checks the enabled flag itself
    /// because Update's check does not cover callers outside Update.
    /// </summary>
    public void GoalsPanel()
    {
        if (enabled && !goalsPanel.dismissed)
        {
            ShowItem(goalsPanel, data.GoalsPanel);
        }
    }

    public void UpgradesOpen()
    {
        if (enabled && !vehicleUpgrade.dismissed && !vehicleUpgrade.open)
        {
            ShowItem(vehicleUpgrade, data.VehicleUpgrade);
        }
    }

    public void SubsidiaryWindowOpen()
    {
        if (enabled && !subsidiarySpendings.dismissed && !subsidiarySpendings.open)
        {
            ShowItem(subsidiarySpendings, data.SubsidiarySpendings);
        }
    }

    /// <summary>
    /// Dismissal is permanent for this advisor instance: ShowItem refuses the advice from then on.
    /// </summary>
    public void Dismiss(Advice advice)
    {
        advice.dismissed = true;
        HideItem(advice);
    }

    /// <summary>
    /// The config entry is compared by reference against each entry of this.data to find which
    /// advice's window is being opened and to update its state.
    /// </summary>
    public void ShowWindow(BaseAdvice data, Advice advice, bool allowDismiss)
    {
        if (data == (this.data.ReassignVehicle))
        {
            reassignVehicle.open = true;
        }
        else if (data == (this.data.OverrideManager))
        {
            overrideManager.open = true;
        }
        else if (data == (this.data.NoDemandRoute))
        {
            // Only a special no-demand item starts its countdown here; an ordinary one is left to
            // CheckNoDemandRoute.
            if (noDemandRoute.special)
            {
                noDemandRoute.timer = this.data.NoDemandRoute.time;
                noDemandRoute.countdown = true;
            }
        }
        else if (data == (this.data.HideVehicles))
        {
            hideVehicles.read = true;
            hideVehicles.timer = this.data.HideVehicles.time;
        }
        else if (data == (this.data.GoalsPanel))
        {
            HideItem(goalsPanel);
        }
        else if (data == (this.data.VehicleUpgrade))
        {
            vehicleUpgrade.open = true;
            HideItem(vehicleUpgrade);
        }
        else if (data == (this.data.GlobalRace))
        {
            globalRace.open = true;
            HideItem(globalRace);
        }
        else if (data == (this.data.SubsidiarySpendings))
        {
            subsidiarySpendings.open = true;
            HideItem(subsidiarySpendings);
        }
        else if (data == (this.data.Multiroute))
        {
            multiroute.open = true;
            HideItem(multiroute);
        }
        else if (data == (this.data.Hub))
        {
            hub.open = true;
            HideItem(hub);
        }

        // Reuses the existing window if it is still registered in Window.Windows, refreshing its
        // content and raising it; otherwise a new window replaces the reference.
        if (window != null && Window.Windows.Contains(window.GetComponent<Window>()))
        {
            window.Setup(data, advice, this, allowDismiss);
            window.GetComponent<Window>().BringToFront();
        } 
        else
        {
            window = Instantiate(uiWindowPrototype, uiWindowParent);
            window.Setup(data, advice, this, allowDismiss);
        }
    }
}
