/*
 * Models one player's depot at a station for one travel type: parked vehicles, a repair queue
 * served one vehicle at a time, an overhaul list that raises a vehicle's full HP toward its
 * maximum, and timed dirty actions queued against the depot. Tick drives all of this each frame.
 * While disabled time remains, it only counts that time down. Otherwise it heals the current
 * repair target and passes leftover HP to the next one, advances overhauls, and runs dirty actions
 * whose timers have expired. Costs and rates come from the DepotData picked by travel type, and
 * most state changes raise events.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using static Serializer;

public class Depot : SerializableObject
{
    public TravelType TravelType => travelType;
    public Station Station => station;
    public Player Player => player;
    public int Capacity => capacity;
    public int CapacityLevel => capacityLevel;
    public float MaintenanceSpeed => maintenanceSpeed;
    public int MaintenanceLevel => maintenanceLevel;

    /// <summary>
    /// The setter raises OnCurrentlyRepairingChanged on every assignment, including null and
    /// unchanged values.
    /// </summary>
    public Vehicle CurrentlyRepairing { get => currentlyRepairing; private set {
            currentlyRepairing = value;
            OnCurrentlyRepairingChanged?.Invoke(value);
        } }

    public IReadOnlyList<Vehicle> Vehicles => vehicles;
    public IReadOnlyList<Vehicle> RepairVehicles => repairVehicles;
    public IReadOnlyList<(Player player, float timeLeft, BaseDirtyAction dirtyAction)> DirtyActions => dirtyActions;

    public bool CapacityUpgradeAvailable => CapacityLevel < Data.MaxUpgradeCapacityLevel;
    public bool MaintenanceUpgradeAvailable => MaintenanceLevel < Data.MaxUpgradeMaintenanceLevel;
    public bool ParkingSpotAvailable => vehicles.Count < Capacity;

    /// <summary>
    /// Each level above 1 adds its per-level cost: at capacity level 3 and maintenance level 1,
    /// upkeep is base + 2 × UpkeepCostPerCapacityLevel.
    /// </summary>
    public int UpkeepCost => Data.BaseUpkeepCost
            + (CapacityLevel - 1) * Data.UpkeepCostPerCapacityLevel
            + (MaintenanceLevel - 1) * Data.UpkeepCostPerMaintenanceLevel;

    /// <summary>
    /// Returns half of the base cost plus all upgrade costs paid so far, rounded down by integer
    /// division; an unupgraded depot with BaseCost 1001 sells for 500.
    /// </summary>
    public int SellingCost => (Data.BaseCost
            + (CapacityLevel - 1) * Data.CapacityUpgradeCost
            + (MaintenanceLevel - 1) * Data.MaintenanceUpgradeCost) / 2;

    public IReadOnlyList<Vehicle> OverhaulList => overhaulList;

    public event Action<Vehicle> OnVehicleAdded;
    public event Action<Vehicle> OnVehicleRemoved;
    public event Action<Vehicle> OnRepairVehicleAdded;
    public event Action<Vehicle> OnRepairVehicleRemoved;
    public event Action<int> OnUpgradeCapacity;
    public event Action<int> OnUpgradeMaintenance;
    public event Action<Vehicle> OnOverhaulVehicleAdded;
    public event Action<Vehicle> OnOverhaulVehicleRemoved;

    public Depot(LoadConstructor loadConstructor) : base() 
    {
    }

    /// <summary>
    /// A new depot starts at level 1 for both upgrades, with the base capacity and repair rate from
    /// its travel type's data.
    /// </summary>
    internal Depot(TravelType travelType, Station station, Player player)
    {
        this.travelType = travelType;
        this.station = station;
        this.player = player;
        this.capacity = Data.BaseCapacity;
        this.maintenanceSpeed = Data.BaseRepairHpPerDay;
        capacityLevel = 1;
        maintenanceLevel = 1;
    }

    internal void SetPlayer(Player player)
    {
        this.player = player;
    }

    /// <summary>
    /// Time accumulates, so a second hit while disabled extends the pause instead of resetting it.
    /// </summary>
    internal void AddDisabledTime(int time)
    {
        disabledTimeLeft += time;
    }

    internal void AddVehicle(Vehicle vehicle)
    {
        this.vehicles.Add(vehicle);
        OnVehicleAdded?.Invoke(vehicle);
    }
    internal void RemoveVehicle(Vehicle vehicle)
    {
        // Leaving the depot also drops the vehicle from repair and overhaul; RemoveFromRepair
        // picks a new repair target if this vehicle was the active one.
        RemoveFromRepair(vehicle);
        this.vehicles.Remove(vehicle);
        overhaulList.Remove(vehicle);
        OnVehicleRemoved?.Invoke(vehicle);
    }

    internal void AddForRepair(Vehicle vehicle)
    {
        this.repairVehicles.Add(vehicle);
        OnRepairVehicleAdded?.Invoke(vehicle);
        // A vehicle starts repair at once only when the depot is idle. Its HP is not checked here,
        // and vehicles in overhaul are left to the overhaul pass in Tick.
        if (CurrentlyRepairing == null && !overhaulList.Contains(vehicle))
            CurrentlyRepairing = vehicle;
    }

    internal void RemoveFromRepair(Vehicle vehicle)
    {
        // Vehicles that are not queued are ignored, so no removal event fires for them.
        if (!repairVehicles.Contains(vehicle))
            return;

        this.repairVehicles.Remove(vehicle);
        OnRepairVehicleRemoved?.Invoke(vehicle);
        if (CurrentlyRepairing == vehicle)
        {
            CurrentlyRepairing = null;
            // Picks the first queued vehicle that is still below full HP and not in overhaul; if
            // none qualifies, the depot stays idle.
            foreach (Vehicle repair_vehicle in repairVehicles)
                if (repair_vehicle.CurrentHP < repair_vehicle.CurrentFullHP && !overhaulList.Contains(repair_vehicle))
                {
                    CurrentlyRepairing = repair_vehicle;
                    break;
                }
        }
    }

    internal void Overhaul(Vehicle vehicle)
    {
        overhaulList.Add(vehicle);
        OnOverhaulVehicleAdded?.Invoke(vehicle);

        // A vehicle in overhaul is healed by the overhaul pass in Tick, so it is dropped as repair
        // target and the same selection rule as RemoveFromRepair picks a replacement.
        if (CurrentlyRepairing == vehicle)
        {
            CurrentlyRepairing = null;

            foreach (Vehicle repair_vehicle in repairVehicles)
                if (repair_vehicle.CurrentHP < repair_vehicle.CurrentFullHP && !overhaulList.Contains(repair_vehicle))
                {
                    CurrentlyRepairing = repair_vehicle;
                    break;
                }
        }
    }

    internal void UpgradeCapacity()
    {
        capacityLevel++;
        // Capacity grows by the same fixed step at every level: with a step of 2, going from level
        // 1 to 2 moves capacity from base to base + 2.
        capacity += Data.CapacityPerUpgrade;
        OnUpgradeCapacity?.Invoke(CapacityLevel);
    }

    internal void UpgradeMaintenance()
    {
        maintenanceLevel++;
        // Tick does not read maintenanceSpeed; it recomputes its repair rate from
        // MaintenanceLevel.
        maintenanceSpeed += Data.RepairHpPerDayUpgrade;
        OnUpgradeMaintenance?.Invoke(MaintenanceLevel);
    }

    /// <summary>
    /// Unknown travel types cost 0, in line with Data returning null for them.
    /// </summary>
    public static int CalcBuyingCost(TravelType travelType) => travelType switch
    {
        TravelType.Road => GameData.Data.RoadDepot.BaseCost,
        TravelType.Rail => GameData.Data.RailDepot.BaseCost,
        TravelType.Air => GameData.Data.Hangar.BaseCost,
        _ => 0
    };

    private List<Vehicle> vehicles = new List<Vehicle>();
    private List<Vehicle> repairVehicles = new List<Vehicle>();
    private Vehicle currentlyRepairing;
    private List<(Player player, float timeLeft, BaseDirtyAction dirtyAction)> dirtyActions = new List<(Player player, float timeLeft, BaseDirtyAction dirtyAction)>();

    /// <summary>
    /// Returns null for any type other than Road, Rail and Air, so members that read Data need one
    /// of those three types.
    /// </summary>
    public DepotData Data => travelType switch
    {
        TravelType.Road => GameData.Data.RoadDepot,
        TravelType.Rail => GameData.Data.RailDepot,
        TravelType.Air => GameData.Data.Hangar,
        _ => null
    };
    
    public event Action<Vehicle> OnCurrentlyRepairingChanged;
    public event Action<Depot, Vehicle> OnVehicleRepairFinished;
    public event Action<Player, ScriptableObject> OnDirtyActionAdded;
    public event Action<Player, ScriptableObject> OnDirtyActionRemoved;
    public event Action<Player, Sprite, string, bool, Vector2?> OnDirtyActionExecuted;

    private TravelType travelType;
    private Station station;
    private Player player;
    private int capacity;
    private int capacityLevel;
    private float maintenanceSpeed;
    private int maintenanceLevel;
    private float disabledTimeLeft;
    private List<Vehicle> overhaulList = new List<Vehicle>();

    public int CalcOverhaulPrice(Vehicle vehicle)
    {
        // The price scales with the share of type HP missing from full HP, raised to
        // OverhaulPricePow. Type HP 100, price per HP 10, MaxFullHP 100, CurrentFullHP 75 and
        // power 2 give 0.25² × 1000 = 62.5, truncated to 62.
        float maximum = vehicle.VehicleType.HP * Data.OverhaulPricePerHp;
        return (int)(Mathf.Pow(Mathf.Clamp01((vehicle.MaxFullHP - vehicle.CurrentFullHP) / vehicle.VehicleType.HP), Data.OverhaulPricePow) * maximum);
    }

    internal void Tick(float deltaTime)
    {
        if (disabledTimeLeft > 0) // we decide to wait until disabled time is over, then will start repairing vehicles
        {
            disabledTimeLeft -= deltaTime;
            if (disabledTimeLeft < 0)
                disabledTimeLeft = 0;
            // Returning here also pauses overhauls and dirty-action countdowns while the depot is
            // disabled.
            return;
        }

        float repairSpeed = Data.BaseRepairHpPerDay + Data.RepairHpPerDayUpgrade * (MaintenanceLevel - 1);
        // Converts real seconds into HP healed: 20 HP per game day, 10 real seconds per game day
        // and a 0.5-second frame heal 1 HP.
        float gameSecsPassed = repairSpeed * deltaTime / GameData.Data.RealSecsPerGameDay;

        float leftDelta = gameSecsPassed;
        // When a vehicle is topped up, the surplus HP carries to the next queued vehicle in the
        // same frame, so healing is not lost at the switch.
        while (CurrentlyRepairing != null)
        {
            CurrentlyRepairing.CurrentHP += leftDelta;
            if (CurrentlyRepairing.CurrentHP >= CurrentlyRepairing.CurrentFullHP)
            {
                leftDelta = CurrentlyRepairing.CurrentHP - CurrentlyRepairing.CurrentFullHP;
                CurrentlyRepairing.CurrentHP = CurrentlyRepairing.CurrentFullHP;
                OnVehicleRepairFinished?.Invoke(this, CurrentlyRepairing);

                CurrentlyRepairing = null;
                // Same selection rule as RemoveFromRepair: the first damaged queued vehicle that
                // is not in overhaul.
                foreach (var vehicle in repairVehicles)
                    if (vehicle.CurrentHP < vehicle.CurrentFullHP && !overhaulList.Contains(vehicle))
                    {
                        CurrentlyRepairing = vehicle;
                        break;
                    }
            }
            else break;
        }

        float overhaulSpeed = Data.BaseOverhaulHpPerDay + Data.OverhaulHpPerDayUpgrade * (MaintenanceLevel - 1);
        for (int index = 0; index < overhaulList.Count; index++)
        {
            var vehicle = overhaulList[index];
            // Entries whose vehicle reports a different depot are skipped but stay in the list.
            if (vehicle.GetDepot != this)
                continue;

            // An undamaged vehicle spends the whole frame's real time on overhaul.
            float leftDelta2 = deltaTime;
            // A damaged vehicle is first healed at the repair rate. Leftover time goes to overhaul
            // only once it reaches full HP; if it is still short, its overhaul waits for a later
            // frame.
            if (vehicle.CurrentHP < vehicle.CurrentFullHP)
            {
                leftDelta2 = gameSecsPassed;
                vehicle.CurrentHP += leftDelta2;
                if (vehicle.CurrentHP >= vehicle.CurrentFullHP)
                {
                    leftDelta2 = vehicle.CurrentHP - vehicle.CurrentFullHP;
                    vehicle.CurrentHP = vehicle.CurrentFullHP;
                }
                else continue;
                // Turns surplus HP back into real seconds at the repair rate, so only the unused
                // part of the frame feeds the overhaul rate.
                leftDelta2 = leftDelta2 * GameData.Data.RealSecsPerGameDay / repairSpeed;
            }

            // Same conversion as repair, but at the overhaul rate, which also grows with each
            // maintenance level.
            float overhauledGameSecsPassed = overhaulSpeed * leftDelta2 / GameData.Data.RealSecsPerGameDay;

            vehicle.CurrentFullHP += overhauledGameSecsPassed;
            if (vehicle.CurrentFullHP >= vehicle.MaxFullHP)
            {
                vehicle.CurrentFullHP = vehicle.MaxFullHP;
                overhaulList.Remove(vehicle);
                OnOverhaulVehicleRemoved?.Invoke(vehicle);
                // Steps back so that the element shifted into this slot is not skipped.
                index--;
            }

            // Keeps current HP equal to the raised full HP, so a vehicle in overhaul stays at full
            // health.
            vehicle.CurrentHP = vehicle.CurrentFullHP;
        }

        // Iterates backwards so that RemoveAt does not shift entries that have not been visited
        // yet.
        for (int i = dirtyActions.Count - 1; i >= 0; i--)
        {
            var v = dirtyActions[i];
            v.timeLeft -= deltaTime;
            if (v.timeLeft <= 0)
            {
                ExecDirtyAction(v.player, v.dirtyAction);
                dirtyActions.RemoveAt(i);
                OnDirtyActionRemoved?.Invoke(v.player, v.dirtyAction);
                continue;
            }

            // The tuple is a value copy, so the reduced timer must be written back into the list.
            dirtyActions[i] = v;
        }
    }

    internal void AddDirtyAction(Player player, float timeLeft, BaseDirtyAction dirtyAction)
    {
        dirtyActions.Add((player, timeLeft, dirtyAction));
        OnDirtyActionAdded?.Invoke(player, dirtyAction);
    }

    private void ExecDirtyAction(Player player, ScriptableObject dirtyAction)
    {
        // Only DamageDepot is handled; any other action type expires with no effect and no
        // executed event.
        if (dirtyAction is DamageDepot damageDepotAction)
        {
            var chance = damageDepotAction.Chance;
            // The float Range includes 1, so a Chance of 1 always succeeds.
            if (UnityEngine.Random.Range(0.0f, 1.0f) <= chance)
            {
                AddDisabledTime(damageDepotAction.DisabledTimeGameSec);
                player.AddSuccessfullyExecutedDirtyAction();
                OnDirtyActionExecuted?.Invoke(player, damageDepotAction.Icon, damageDepotAction.SuccessText, true, this.Station.Position);
                return;
            }

            OnDirtyActionExecuted?.Invoke(player, damageDepotAction.Icon, damageDepotAction.FailureText, false, this.Station.Position);
        }
    }

    public bool ContainsRepairedVehicle()
    {
        foreach (var vehicle in Vehicles)
            if (vehicle.CurrentHP == vehicle.CurrentFullHP && !overhaulList.Contains(vehicle))
                return true;

        return false;
    }

    void SerializableObject.Serialize(Serializer serializer)
    {
        // Fields are written and read in this order, so the order must stay fixed for saves to
        // load.
        serializer.Serialize(ref travelType);
        serializer.Serialize(ref station);
        serializer.Serialize(ref player);
        serializer.Serialize(ref capacity);
        serializer.Serialize(ref capacityLevel);
        serializer.Serialize(ref maintenanceSpeed);
        serializer.Serialize(ref maintenanceLevel);
        serializer.Serialize(ref currentlyRepairing);
        serializer.Serialize(ref vehicles);
        serializer.Serialize(ref repairVehicles);
        // Each tuple goes through the callback field by field, in player, time, action order.
        serializer.SerializeList(ref dirtyActions, (ref (Player player, float timeLeft, BaseDirtyAction dirtyAction) v) =>
        {
            serializer.Serialize(ref v.player);
            serializer.Serialize(ref v.timeLeft);
            serializer.Serialize(ref v.dirtyAction);
        });
        serializer.Serialize(ref disabledTimeLeft);
        serializer.Serialize(ref overhaulList);
    }

    /// <summary>
    /// Writes the scalar settings first, then one section each for the vehicle, repair, overhaul
    /// and dirty-action lists, naming vehicles by their type.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue($"travelType = {travelType}");
        feedbackDump.AddValue("station = " + station.Name);
        feedbackDump.AddValue("player = " + player.Name);
        feedbackDump.AddValue($"capacity = {capacity}");
        feedbackDump.AddValue($"capacityLevel = {capacityLevel}");
        feedbackDump.AddValue($"maintenanceSpeed = {maintenanceSpeed}");
        feedbackDump.AddValue($"maintenanceLevel = {maintenanceLevel}");
        feedbackDump.AddValue("currentlyRepairing = " + (currentlyRepairing != null ? currentlyRepairing.VehicleType.name : "null"));
        feedbackDump.AddValue($"disabledTimeLeft = {disabledTimeLeft}");

        feedbackDump.BeginSection("Vehicles");
        foreach (var vehicle in vehicles)
            feedbackDump.AddValue(vehicle.VehicleType.name);
        feedbackDump.EndSection();

        feedbackDump.BeginSection("RepairVehicles");
        foreach (var vehicle in repairVehicles)
            feedbackDump.AddValue(vehicle.VehicleType.name);
        feedbackDump.EndSection();

        feedbackDump.BeginSection("OverhaulList");
        foreach (var vehicle in overhaulList)
            feedbackDump.AddValue(vehicle.VehicleType.name);
        feedbackDump.EndSection();

        feedbackDump.BeginSection("DirtyActions");
        foreach (var (player, timeLeft, da) in dirtyActions)
        {
            feedbackDump.BeginSection("DirtyAction");
            feedbackDump.AddValue($"player = {player}");
            feedbackDump.AddValue($"timeLeft = {timeLeft}");
            feedbackDump.AddValue("dirtyAction = " + da.name);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
    }
}
