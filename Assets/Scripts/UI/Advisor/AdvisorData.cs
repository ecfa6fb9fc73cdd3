using UnityEngine;

/// <summary>
/// Defines all the advices in the game.
/// </summary>
[CreateAssetMenu(fileName = "Advisor", menuName = "Advisor")]
public class AdvisorData : ScriptableObject
{
    /// <summary>
    /// A base class for all the advices.
    /// </summary>
    [System.Serializable]
    public class BaseAdvice
    {
        // Icon of the advice to show in the advisor panel.
        public Sprite Icon;

        /// <summary>
        /// Text of the advice to show in the advisor panel or the window.
        /// </summary>
        public string Text;

        /// <summary>
        /// Image to show in the advisor window.
        /// </summary>
        public Sprite Image;
    }

    /// <summary>
    /// Advice that shows a building when there are some damaged vehicles.
    /// </summary>
    [System.Serializable]
    public class BuildDepotAdvice: BaseAdvice
    {
        /// <summary>
        /// Health threshold of the vehicle which is considered damaged.
        /// </summary>
        public float VehicleHpThreshold = 0.5f;
    }

    /// <summary>
    /// Advice that shows when the depot is full.
    /// </summary>
    [System.Serializable]
    public class UpgradeDepotAdvice: BaseAdvice
    {
        /// <summary>
        /// Amount of vehicles on the depot to show the advice.
        /// </summary>
        public int vehicleCount = 5;
    }

    /// <summary>
    /// Advice that shows when a player has too small amount of active vehicles.
    /// </summary>
    [System.Serializable]
    public class BuyVehicleAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal time of the game session to show that advice.
        /// </summary>
        public float time = 30;
    }

    /// <summary>
    /// Advice that shows when health of a vehicle is small.
    /// </summary>
    [System.Serializable]
    public class RepairVehicleAdvice: BaseAdvice
    {
        /// <summary>
        /// Health threshold of the vehicle which is considered damaged.
        /// </summary>
        public float HpThreshold = 0.5f;
    }

    /// <summary>
    /// Advice that shows when health of a vehicle is critically small.
    /// </summary>
    [System.Serializable]
    public class OverhaulVehicleAdvice: BaseAdvice
    {
        /// <summary>
        /// Health threshold of the vehicle which is considered damaged.
        /// </summary>
        public float HpThreshold = 0.5f;
    }

    /// <summary>
    /// Advice that shows when there are too many unemployed vehicles.
    /// </summary>
    [System.Serializable]
    public class IdleVehicleAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal time of the game session to show that advice.
        /// </summary>
        public float time = 60;
    }

    /// <summary>
    /// Advice that shows when the ticket price is too low.
    /// </summary>
    [System.Serializable]
    public class VehicleTicketPriceAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum unhappy customer count.
        /// </summary>
        public int unhappyCount = 2;
    }

    /// <summary>
    /// Advice that shows when a wrong vehicle pulls the train.
    /// </summary>
    [System.Serializable]
    public class WrongVehicleAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Advice that shows when there are too many unemployed vehicles.
    /// </summary>
    [System.Serializable]
    public class ReassignVehicleAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal time of the game session to show that advice.
        /// </summary>
        public float time = 60;
    }

    /// <summary>
    /// These nested classes are [System.Serializable], so Unity stores their fields inside the
    /// AdvisorData asset. The field initializers are only defaults for a newly created asset;
    /// values saved in the asset replace them. This one adds no threshold, so only the icon, text
    /// and image from BaseAdvice are configured.
    /// </summary>
    [System.Serializable]
    public class VehicleLowPriceAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Advice that shows when there are too many vehicles for the stations to handle.
    /// </summary>
    [System.Serializable]
    public class VehicleUpgradeAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal amount of vehicles on a station to show that advice.
        /// </summary>
        public int vehicleCount = 6;
    }

    /// <summary>
    /// Advice that shows when depot is filled with vehicles.
    /// </summary>
    [System.Serializable]
    public class VehicleLimitAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Advice that shows when the user has a route without vehicles.
    /// </summary>
    [System.Serializable]
    public class NewRouteAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal time of the game session to show that advice.
        /// </summary>
        public float time = 60;
    }

    /// <summary>
    /// Advice that shows when the user has a route without vehicles and demand.
    /// </summary>
    [System.Serializable]
    public class NoDemandRouteAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal time a connection must exist to show that advice.
        /// </summary>
        public float time = 15;
    }

    /// <summary>
    /// The time threshold defaults to 120, twice the 60 used by most session-time advices here.
    /// </summary>
    [System.Serializable]
    public class DeleteRouteAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum time of since the last vehicle had travelled the route.
        /// </summary>
        public float time = 120;
    }

    /// <summary>
    /// Advice that shows when the user has no managers, no money and similar.
    /// </summary>
    [System.Serializable]
    public class AssignManagerAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum money balance of the user to show the advice.
        /// </summary>
        public long money = 50000;

        /// <summary>
        /// Minimum vehicle count.
        /// </summary>
        public int vehicleCount = 1;
    }

    /// <summary>
    /// Advice that shows when the user has managers busy for a while.
    /// </summary>
    [System.Serializable]
    public class OverrideManagerAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum time of game session to show the advice.
        /// </summary>
        public float time = 60;
    }

    /// <summary>
    /// Like DeleteRouteAdvice, this waits for 120 by default rather than 60.
    /// </summary>
    [System.Serializable]
    public class CountryLicenseAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum time of game session to show the advice.
        /// </summary>
        public float time = 120;
    }

    /// <summary>
    /// Has no threshold of its own; only the BaseAdvice icon, text and image are set.
    /// </summary>
    [System.Serializable]
    public class DriversStrikeAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// One of the few advices with two thresholds: a vehicle count that defaults to 6 and a session
    /// time that defaults to 60.
    /// </summary>
    [System.Serializable]
    public class HideVehiclesAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimal count of vehicles.
        /// </summary>
        public int vehicleCount = 6;

        /// <summary>
        /// Minimum time of game session.
        /// </summary>
        public float time = 60;
    }

    /// <summary>
    /// Advice that shows when the user opens the goals panel first time.
    /// </summary>
    [System.Serializable]
    public class GoalsPanelAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Triggered by a captured point count that defaults to 30, not by elapsed time.
    /// </summary>
    [System.Serializable]
    public class GlobalRaceAdvice: BaseAdvice
    {
        /// <summary>
        /// Point count to capture to activate the advice.
        /// </summary>
        public int capturedCount = 30;
    }

    /// <summary>
    /// Advice that shows when user locates too far depot.
    /// </summary>
    [System.Serializable]
    public class DistantDepotAdvice: BaseAdvice
    {
        /// <summary>
        /// Max distance of a depot to a road station.
        /// </summary>
        public float maxRoadDistance = 1500;

        /// <summary>
        /// Max distance of a depot to a rail station.
        /// </summary>
        public float maxRailDistance = 3000;

        /// <summary>
        /// Max distance of a depot to an airport.
        /// </summary>
        public float maxAirDistance = 5000;

        /// <summary>
        /// Time when the hint shoes.
        /// </summary>
        public float time = 120;
    }


    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary fields.
    /// </summary>
    [System.Serializable]
    public class SubsidiaryRegionsAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary vehicles.
    /// </summary>
    [System.Serializable]
    public class SubsidiaryVehiclesAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary spentings.
    /// </summary>
    [System.Serializable]
    public class SubsidiarySpendingsAdvice: BaseAdvice
    {
    }

    /// <summary>
    /// Has no threshold of its own; only the BaseAdvice icon, text and image are set.
    /// </summary>
    [System.Serializable]
    public class MultirouteAdvice: BaseAdvice
    {
    }
    
    /// <summary>
    /// Advice that shows when a ticket counter is quiet.
    /// </summary>
    [System.Serializable]
    public class HubAdvice: BaseAdvice
    {
        /// <summary>
        /// Minimum time of in-game months.
        /// </summary>
        public int months = 24;
    }

    /// <summary>
    /// First advice that defines a depot building.
    /// </summary>
    public BuildDepotAdvice BuildDepot;

    /// <summary>
    /// Advice that shows when the depot is full.
    /// </summary>
    public UpgradeDepotAdvice UpgradeDepot;

    /// <summary>
    /// Advice that shows when a player has too small amount of active vehicles.
    /// </summary>
    public BuyVehicleAdvice BuyVehicle;

    /// <summary>
    /// Advice that shows when health of a vehicle is small.
    /// </summary>
    public RepairVehicleAdvice RepairVehicle;

    /// <summary>
    /// Advice that shows when health of a vehicle is critically small.
    /// </summary>
    public OverhaulVehicleAdvice OverhaulVehicle;

    /// <summary>
    /// Advice that shows when vehicles are idle.
    /// </summary>
    public IdleVehicleAdvice IdleVehicle;

    /// <summary>
    /// Advice that shows when the ticket price is too low.
    /// </summary>
    public VehicleTicketPriceAdvice VehicleTicketPrice;

    /// <summary>
    /// Advice that shows when a wrong vehicle pulls the train.
    /// </summary>
    public WrongVehicleAdvice WrongVehicle;

    /// <summary>
    /// Its default time of 60 is the same as IdleVehicle's, but each asset can set the two
    /// independently.
    /// </summary>
    public ReassignVehicleAdvice ReassignVehicle;

    /// <summary>
    /// Only the icon, text and image are set here; this advice type has no tuning value.
    /// </summary>
    public VehicleLowPriceAdvice VehicleLowPrice;

    /// <summary>
    /// Advice that shows when too many vehicles on a station.
    /// </summary>
    public VehicleUpgradeAdvice VehicleUpgrade;
    
    /// <summary>
    /// Advice that shows when depot is filled with vehicles.
    /// </summary>
    public VehicleLimitAdvice VehicleLimit;

    /// <summary>
    /// The default session time is 60. NoDemandRoute uses a separate time that defaults to 15.
    /// </summary>
    public NewRouteAdvice NewRoute;

    /// <summary>
    /// Advice that shows when a route has no demand.
    /// </summary>
    public NoDemandRouteAdvice NoDemandRoute;

    /// <summary>
    /// The default time of 120 counts since a vehicle last travelled the route, not since the
    /// session started.
    /// </summary>
    public DeleteRouteAdvice DeleteRoute;

    /// <summary>
    /// Advice that shows when a user has no managers.
    /// </summary>
    public AssignManagerAdvice AssignManager;

    /// <summary>
    /// The default session time is 60.
    /// </summary>
    public OverrideManagerAdvice OverrideManager;

    /// <summary>
    /// The default session time is 120.
    /// </summary>
    public CountryLicenseAdvice CountryLicense;

    /// <summary>
    /// Only the icon, text and image are set here; this advice type has no tuning value.
    /// </summary>
    public DriversStrikeAdvice DriversStrike;

    /// <summary>
    /// Advice that shows when a user has too few vehicles.
    /// </summary>
    public HideVehiclesAdvice HideVehicles;

    /// <summary>
    /// Advice that shows first time he opens the goals panel.
    /// </summary>
    public GoalsPanelAdvice GoalsPanel;

    /// <summary>
    /// The default capture count is 30.
    /// </summary>
    public GlobalRaceAdvice GlobalRace;

    /// <summary>
    /// Advice that shows when user locates too far depot.
    /// </summary>
    public DistantDepotAdvice DistantDepot;

    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary fields.
    /// </summary>
    public SubsidiaryRegionsAdvice SubsidiaryRegions;

    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary vehicles.
    /// </summary>
    public SubsidiaryVehiclesAdvice SubsidiaryVehicles;

    /// <summary>
    /// Advice that shows when user has too low amount of subsidiary spentings.
    /// </summary>
    public SubsidiarySpendingsAdvice SubsidiarySpendings;

    /// <summary>
    /// Only the icon, text and image are set here; this advice type has no tuning value.
    /// </summary>
    public MultirouteAdvice Multiroute;

    /// <summary>
    /// Advice that shows when montior has too low load.
    /// </summary>
    public HubAdvice Hub;

    /// <summary>
    /// Amount of times the advice icon will be shown.
    /// </summary>
    public int ShowDismissCount = 3;
}
