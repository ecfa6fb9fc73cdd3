/*
 * Groups one player's vehicles of one travel type and keeps each vehicle's Manager reference in
 * step with the list, raising an event on every add and removal. Vehicles the world removes are
 * dropped through the world's removal event. On each Tick, a vehicle that sits in a depot at full
 * HP and is not queued for overhaul is sent back to its current connection. Repair and overhaul
 * thresholds are saved only from save version 34.
 */
using static Serializer;
using System;
using System.Collections.Generic;

public class Manager : SerializableObject
{
    private Player player;
    private TravelType travelType;
    private List<Vehicle> vehicles = new List<Vehicle>();
    private bool autoAssign;

    private float repairThreshold = 0.3f;
    private float overhaulThreshold = 0.6f;

    public event Action<Vehicle> OnVehicleAdded;
    public event Action<Vehicle> OnVehicleRemoved;
    public Player Player => player;
    public TravelType TravelType => travelType;
    public IReadOnlyList<Vehicle> Vehicles => vehicles;
    public bool AutoAssign => autoAssign;

    public float RepairThreshold
    {
        get => repairThreshold;
        internal set
        {
            repairThreshold = value;
        }
    }

    public float OverhaulThreshold
    {
        get => overhaulThreshold;
        set
        {
            overhaulThreshold = value;
        }
    }


    public Manager(LoadConstructor loadConstructor) {}

    internal Manager(Player player, TravelType travelType) {
        this.player = player;
        this.travelType = travelType;
        // Every manager made here subscribes, so RemoveVehicle is called for vehicles of other
        // managers too.
        World.Instance.OnVehicleRemoved += RemoveVehicle;
    }

    internal void AddVehicle(Vehicle vehicle){
        vehicles.Add(vehicle);
        vehicle.Manager = this;
        OnVehicleAdded?.Invoke(vehicle);
    }

    internal void RemoveVehicle(Vehicle vehicle)
    {
        // A vehicle not in this list gives -1 and is ignored, which covers removals of other
        // managers' vehicles.
        int index = vehicles.IndexOf(vehicle);
        if (index != -1)
        {
            vehicle.Manager = null;
            vehicles.RemoveAt(index);
            OnVehicleRemoved?.Invoke(vehicle);
        }
    }

    internal void RemoveAllVehicles()
    {
        // Taking the last item each time avoids shifting the list, and every vehicle still gets
        // its own removal event.
        while(vehicles.Count > 0)
        {
            int last = vehicles.Count - 1;
            Vehicle vehicle = vehicles[last];
            vehicle.Manager = null;
            vehicles.RemoveAt(last);
            OnVehicleRemoved?.Invoke(vehicle);
        }
    }

    internal void SetAutoAssign(bool value)
    {
        autoAssign = value;
    }

    internal void Tick()
    {
        foreach (Vehicle vehicle in vehicles)
        {
            Depot depot = vehicle.GetDepot;
            // Only vehicles parked in a depot and fully repaired qualify.
            if (depot != null && vehicle.CurrentHP == vehicle.CurrentFullHP)
            {
                bool isInOverhaulQueue = false;
                // A full-HP vehicle still in the overhaul list stays in the depot for its
                // overhaul.
                for (int i = 0; i < depot.OverhaulList.Count; i++)
                {
                    if (depot.OverhaulList[i] == vehicle)
                    {
                        isInOverhaulQueue = true;
                        break;
                    }
                }

                if (isInOverhaulQueue == false)
                {
                    Connection connection = vehicle.CurrentConnection;
                    if (connection != null) World.Instance.SendVehicleToConnection(vehicle, connection, false);
                }
            }
        }
    }

    void SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref player);
        serializer.Serialize(ref travelType);
        serializer.Serialize(ref vehicles);
        serializer.Serialize(ref autoAssign);
        // Older saves keep the default thresholds of 0.3 and 0.6.
        if (serializer.Version >= 34)
        {
            serializer.Serialize(ref repairThreshold);
            serializer.Serialize(ref overhaulThreshold);
        }
    }
}
