/*
 * Keeps an ordered list of stations and builds one Subconnection for each neighbouring pair of
 * different stations, storing the path found by Map.FindPathCity, its bounding box and its length;
 * the connection's length is the sum of these. Every edit to the station list rebuilds all
 * subconnections, then UpdateName recomputes the name and display position from them, then
 * OnPathChanged fires. Two vehicle lists are kept apart: vehicles assigned to the connection and
 * vehicles currently on it, and each add or remove raises its own event. HitTest uses the stored
 * bounding boxes to skip subconnections before testing points and segments, and Serialize writes
 * and reads the fields in a fixed order with version checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A route between a number of stations.
/// </summary>
public class Connection : Serializer.SerializableObject {
    /// <summary>
    /// A subconnection between two stations.
    /// </summary>
    public class Subconnection : Serializer.SerializableObject {
        private Station from;
		private Station to;
        private Route route;
        private List<Vector2> positions;

        private Vector2 min;
        private Vector2 max;

        private float length;

        public Station From {
            get {
                return from;
            }
        }

        public Station To {
            get {
                return to;
            }
        }

        public Route Route {
            get {
                return route;
            }
        }

        public List<Vector2> Positions {
            get {
                return positions;
            }
        }

        public Vector2 Min {
            get {
                return min;
            }
        }

        public Vector2 Max {
            get {
                return max;
            }
        }

        public float Length {
            get {
                return length;
            }
        }

        public Subconnection(Serializer.LoadConstructor loadConstructor) {
        }

        /// <summary>
        /// The bounding box starts at Positions[0], so the route must have at least one position;
        /// for points (0,0), (2,-1) and (1,3) the loop gives Min (0,-1) and Max (2,3).
        /// </summary>
        internal Subconnection(Station from, Station to, Route route, float length) {
            this.from = from;
            this.to = to;
            this.positions = route.Positions;

            Vector2 min = Positions[0];
            Vector2 max = Positions[0];

            for (int i = 1; i < Positions.Count; i++) {
                Vector2 position = Positions[i];

                min.x = Mathf.Min(min.x, position.x);
                min.y = Mathf.Min(min.y, position.y);

                max.x = Mathf.Max(max.x, position.x);
                max.y = Mathf.Max(max.y, position.y);
            }

            this.route = route;
            this.length = length;

            this.min = min;
            this.max = max;
        }
        /// <summary>
        /// Saving and loading both run through these ref calls, so the order of the fields must
        /// stay the same.
        /// </summary>
        void Serializer.SerializableObject.Serialize(Serializer serializer) {
            serializer.Serialize(ref from);
            serializer.Serialize(ref to);
            serializer.Serialize(ref route);
            serializer.SerializeList(ref positions, delegate (ref Vector2 v) { serializer.Serialize(ref v); });
            serializer.Serialize(ref min);
            serializer.Serialize(ref max);
            serializer.Serialize(ref length);
        }
    }



    private List<Subconnection> subconnections = new List<Subconnection>();
    private List<Station> stations = new List<Station>();
    private string name;
    private TravelType travelType;
    private Player player;
    private Subsidiary subsidiary;
    /// <summary>
    /// Vehicles assigned to this connection, as opposed to currentVehicles, which holds the
    /// vehicles that are using it right now.
    /// </summary>
    private List<Vehicle> vehicles = new List<Vehicle>();
    private List<Vehicle> currentVehicles = new List<Vehicle>();
    private Vector2 position;
    private float length;
    
    private int transportedPassengers;
    private int balance;

    private float timeOfCreation;


    /// <summary>
	/// The name of the connection.
	/// </summary>
	public string Name {
        get {
            return name;
        }
    }

    /// <summary>
    /// The travel type of the connection.
    /// </summary>
    public TravelType TravelType {
        get {
            return travelType;
        }
    }

    /// <summary>
	/// The player this connection belongs to.
	/// </summary>
	public Player Player {
        get {
            return player;
        }
    }

    /// <summary>
    /// The subsidiary this connection belongs to.
    /// </summary>
    public Subsidiary Subsidiary {
        get {
            return subsidiary;
        }
    }

    /// <summary>
    /// The display position of the connection.
    /// </summary>
    public Vector2 Position {
        get {
            return position;
        }
    }

    /// <summary>
    /// The length of the connection.
    /// </summary>
    public float Length {
        get {
            return length;
        }
    }

    /// <summary>
    /// The total number of transported passengers.
    /// </summary>
    public int TransportedPassengers {
        get {
            return transportedPassengers;
        }
    }

    /// <summary>
    /// The total balance for the connection.
    /// </summary>
    public int Balance {
        get {
            return balance;
        }
    }

    /// <summary>
    /// The world time the connection was created at.
    /// </summary>
    public float TimeOfCreation {
        get {
            return timeOfCreation;
        }
    }

    /// <summary>
	/// The list of individual subconnections for the connection.
	/// </summary>
	public IReadOnlyList<Subconnection> Subconnections {
        get {
            return subconnections;
        }
    }

    /// <summary>
    /// The ordered list of stations of the connection.
    /// </summary>
    public IReadOnlyList<Station> Stations {
        get {
            return stations;
        }
    }

    /// <summary>
    /// The ordered list of vehicles of the connection.
    /// </summary>
    public IReadOnlyList<Vehicle> Vehicles {
        get {
            return vehicles;
        }
    }

    /// <summary>
    /// The list of vehicles currently using this connection.
    /// </summary>
    public IReadOnlyList<Vehicle> CurrentVehicles {
        get {
            return currentVehicles;
        }
    }



    /// <summary>
    /// Handlers receive the running totals of passengers and balance, not the amounts just added.
    /// </summary>
    public event Action<int, int> OnStatisticsChanged;

    public event Action OnPathChanged;

    public event Action<Vehicle> OnVehicleAdded;
    public event Action<Vehicle> OnVehicleRemoved;

    public event Action<Vehicle> OnCurrentVehicleAdded;
    public event Action<Vehicle> OnCurrentVehicleRemoved;


    
    public Connection(Serializer.LoadConstructor loadConstructor) {
    }

    /// <summary>
    /// The stations are copied into this object's own list, so later changes to the passed array
    /// have no effect here. GenerateSubconnections has to run before UpdateName, because the
    /// display position is read from the subconnections.
    /// </summary>
    internal Connection(Station[] stations, TravelType travelType, Player player, Subsidiary subsidiary) {
        this.travelType = travelType;
        this.player = player;
        this.subsidiary = subsidiary;

        timeOfCreation = World.Instance.Time;
        
        foreach (Station station in stations) {
            this.stations.Add(station);
        }

        GenerateSubconnections();
        UpdateName();
    }

    /// <summary>
    /// Only the owner changes; the subsidiary, name and path stay as they are.
    /// </summary>
    internal void SetPlayer(Player player) {
        this.player = player;
    }

    /// <summary>
    /// Generates the subconnections.
    /// </summary>
    void GenerateSubconnections() {
        // A new list replaces the old one, so any list taken from Subconnections earlier still
        // holds the old subconnections.
        subconnections = new List<Subconnection>();

        length = 0.0f;

        for (int i = 1; i < stations.Count; i++) {
            // Skip subconnections between the same station
            if (ReferenceEquals(stations[i - 1], stations[i])) {
                continue;
            }

            Route route = Map.FindPathCity(TravelType, stations[i - 1].GlobalStationIndex, stations[i].GlobalStationIndex, false);

            Subconnection subconnection = new Subconnection(stations[i - 1], stations[i], route, route.Length);
            subconnections.Add(subconnection);
            length += route.Length;
        }
    }

    /// <summary>
    /// Inserts a new station into the connection.
    /// </summary>
    internal void InsertStation(int index, Station station) {
        // The index follows List.Insert, from 0 up to Count; any other value throws before
        // anything is rebuilt.
        stations.Insert(index, station);

        GenerateSubconnections();
        UpdateName();
        OnPathChanged?.Invoke();
    }

    /// <summary>
    /// Removes the station at the index, if possible.
    /// </summary>
    internal void RemoveStation(int index) {
        // Generate new stations
        List<Station> l = new List<Station>();
        // The removal is first tried on a copy, so the real list changes only if the check below
        // passes.
        l.AddRange(this.stations);
        l.RemoveAt(index);

        // Remove duplicates
        List<Station> stations = new List<Station>();
        foreach (Station station in l) {
            // Only distinct stations are counted: removing index 1 from A, B, A leaves A, A, which
            // is one distinct station, so the method returns without changing anything.
            if (stations.IndexOf(station) == -1) {
                stations.Add(station);
            }
        }

        // Check if we have too few stations
        if (stations.Count < 2) {
            return;
        }

        // The real list keeps any duplicates; the deduplicated copy is used only for the count.
        this.stations.RemoveAt(index);

        GenerateSubconnections();
        UpdateName();
        OnPathChanged?.Invoke();
    }

    /// <summary>
    /// Moves the station at the given index up in the connection.
    /// </summary>
    internal void MoveStationUp(int index) {
        // The first station cannot move up, so nothing is rebuilt and no event fires.
        if (index == 0) {
            return;
        }
        Station station = stations[index];

        stations.RemoveAt(index);
        stations.Insert(index - 1, station);

        GenerateSubconnections();
        UpdateName();
        OnPathChanged?.Invoke();
    }

    /// <summary>
    /// Moves the station at the given index down in the connection.
    /// </summary>
    internal void MoveStationDown(int index) {
        // The last station cannot move down, so this call does nothing.
        if (index == stations.Count - 1) {
            return;
        }
        Station station = stations[index];

        stations.RemoveAt(index);
        stations.Insert(index + 1, station);

        GenerateSubconnections();
        UpdateName();
        OnPathChanged?.Invoke();
    }

    /// <summary>
    /// Updates the name and position of the connection.
    /// </summary>
    void UpdateName() {
        // Stations named A, B and C give the name "A - B - C"; with no stations the old name
        // stays.
        if (stations.Count > 0) {
            name = stations[0].Name;
            for (int i = 1; i < stations.Count; i++) {
                name += " - " + stations[i].Name;
            }
        }

        // Set the display position
        if (subconnections.Count > 0) {
            Subconnection subconnection;

            // With an even count there are two middle subconnections and the longer one is used,
            // with a tie going to the second: for four, entries 1 and 2 are compared. With an odd
            // count such as three, entry 1 is used.
            if ((subconnections.Count & 1) == 0) {
                int middle = subconnections.Count / 2;
                Subconnection a = subconnections[middle - 1];
                Subconnection b = subconnections[middle];
                if (a.Length > b.Length) {
                    subconnection = a;
                }
                else {
                    subconnection = b;
                }
            }
            else {
                subconnection = subconnections[subconnections.Count / 2];
            }

            List<Vector2> positions = subconnection.Positions;
            if (positions.Count > 0) {
                switch (TravelType) {
                    // For roads and railways, find the route position farthest from any city
                    case TravelType.Road:
                    case TravelType.Rail:
                        // For each route point the squared distance to the nearest city is found,
                        // and the point with the largest of these is kept; maxDistance holds
                        // squared values.
                        int index = -1;
                        float maxDistance = 0.0f;
                        for (int i = 0; i < positions.Count; i++) {
                            Vector2 position = positions[i];
                            float minSqrDistance = float.MaxValue;

                            foreach (var city in Map.cities) {
                                float sqrDistance = (city.position - position).sqrMagnitude;
                                if (sqrDistance < minSqrDistance) {
                                    minSqrDistance = sqrDistance;
                                }
                            }

                            if (minSqrDistance > maxDistance) {
                                maxDistance = minSqrDistance;
                                index = i;
                            }
                        }

                        position = positions[index];
                        break;
                    // For flights, use the middle between the first two positions
                    case TravelType.Air:
                        // Only the first two points are read, so an air route needs at least two
                        // positions here.
                        position = (positions[0] + positions[1]) * 0.5f;
                        break;
                }
            }
        }
        else if (stations.Count > 0) {
            // This case is reached when stations exist but no subconnection does, for example when
            // every station is the same one. For travel types other than those handled above, the
            // position is left unchanged.
            position = stations[0].Position;
        }
    }

    /// <summary>
    /// Adds the given vehicle to the connection.
    /// </summary>
    internal void AddVehicle(Vehicle vehicle) {
        // No duplicate check is done, so adding the same vehicle twice puts it in the list twice.
        vehicles.Add(vehicle);
        OnVehicleAdded?.Invoke(vehicle);
    }

    /// <summary>
    /// Removes the given vehicle from the connection.
    /// </summary>
    internal void RemoveVehicle(Vehicle vehicle) {
        // List.Remove takes out only the first match, and the event fires even if the vehicle was
        // not in the list.
        vehicles.Remove(vehicle);
        OnVehicleRemoved?.Invoke(vehicle);
    }

    /// <summary>
    /// Registers the vehicle as currently using this connection.
    /// </summary>
    internal void AddCurrentVehicle(Vehicle vehicle) {
        // Kept apart from AddVehicle, so a vehicle can be in either list, in both or in neither.
        currentVehicles.Add(vehicle);
        OnCurrentVehicleAdded?.Invoke(vehicle);
    }

    /// <summary>
    /// Unregisters the vehicle as currently using this connection.
    /// </summary>
    internal void RemoveCurrentVehicle(Vehicle vehicle) {
        currentVehicles.Remove(vehicle);
        OnCurrentVehicleRemoved?.Invoke(vehicle);
    }

    /// <summary>
    /// Adds the statistics for transporting some passengers between two cities.
    /// </summary>
    internal void AddStatistics(int transportedPassengers, int balance) {
        // Both values are added as given, so a negative balance lowers the total.
        this.transportedPassengers += transportedPassengers;
        this.balance += balance;

        OnStatisticsChanged?.Invoke(this.transportedPassengers, this.balance);
    }

    /// <summary>
    /// Checks if this connection contains the given position.
    /// </summary>
    public bool HitTest(Vector2 position, float tolerance) {
        foreach (Subconnection subconnection in subconnections) {
            // The subconnection's bounding box, widened by the tolerance, is tested first, so
            // subconnections far from the point are skipped without checking any segment.
            if (position.x < subconnection.Min.x - tolerance ||
                position.y < subconnection.Min.y - tolerance ||
                position.x > subconnection.Max.x + tolerance ||
                position.y > subconnection.Max.y + tolerance) {
                continue;
            }

            float sqrTolerance = tolerance * tolerance;

            // The first point is checked alone because the loop below tests each point only as the
            // end of a segment.
            Vector2 actualPosition = subconnection.Positions[0];

            Vector2 difference = actualPosition - position;
            if (difference.SqrMagnitude() < sqrTolerance) {
                return true;
            }

            for (int i = 1; i < subconnection.Positions.Count; i++) {
                Vector2 previousPosition = actualPosition;
                actualPosition = subconnection.Positions[i];

                difference = actualPosition - position;
                if (difference.SqrMagnitude() <= sqrTolerance) {
                    return true;
                }
                
                // The normal is perpendicular to the segment and has length one, so Dot(normal,
                // position) + factor is the signed distance from the point to the infinite line
                // through the segment.
                Vector2 vector = actualPosition - previousPosition;
                Vector2 normal = new Vector2(vector.y, -vector.x);
                normal.Normalize();

                float factor = -Vector2.Dot(normal, previousPosition);

                if (Mathf.Abs(Vector2.Dot(normal, position) + factor) <= tolerance) {
                    // f is where the point projects onto the segment, from 0 at its start to 1 at
                    // its end. For a segment from (0,0) to (10,0), point (5,0.5) and tolerance 1,
                    // the line distance is 0.5 and f is 0.5, so it counts as a hit.
                    float f = Vector2.Dot(vector, position - previousPosition) / Vector2.Dot(vector, vector);
                    // Only the open range counts, because the endpoints are already covered by the
                    // point tests.
                    if (f > 0.0f && f < 1.0f) {
                        return true;
                    }
                }
            }
        }

        return false;
    }


    void Serializer.SerializableObject.Serialize(Serializer serializer) {
        serializer.Serialize(ref name);
        serializer.Serialize(ref travelType);
        serializer.Serialize(ref player);

        // Saves older than version 32 have no subsidiary, so loading them leaves it null.
        if (serializer.Version >= 32) {
            serializer.Serialize(ref subsidiary);
        }

        serializer.Serialize(ref position);
        serializer.Serialize(ref length);

        serializer.Serialize(ref transportedPassengers);
        serializer.Serialize(ref balance);

        // Saves older than version 37 have no creation time, so it stays at its default value.
        if (serializer.Version >= 37) {
            serializer.Serialize(ref timeOfCreation);
        }

        serializer.Serialize(ref subconnections);
        serializer.Serialize(ref stations);
        serializer.Serialize(ref vehicles);

        if (serializer.Version >= 31) {
            serializer.Serialize(ref currentVehicles);
        }
        else {
            // Saves older than version 31 do not store current vehicles, so every assigned vehicle
            // is treated as currently on the connection.
            currentVehicles.AddRange(vehicles);
        }
    }

    /// <summary>
    /// Writes the connection's values and lists to the feedback dump. It reads player.Name
    /// directly, so a player must be set, and it writes only whether a subsidiary exists.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump) {
        feedbackDump.AddValue($"travelType = {travelType}");
        feedbackDump.AddValue("player = " + player.Name);
        feedbackDump.AddValue("subsidiary = " + (subsidiary != null ? "Yes" : "No"));
        feedbackDump.AddValue($"length = {length}");
        feedbackDump.AddValue($"transportedPassengers = {transportedPassengers}");
        feedbackDump.AddValue($"balance = {balance}");
        feedbackDump.AddValue($"timeOfCreation = {timeOfCreation}");

        feedbackDump.BeginSection("Cities");
        foreach (Station station in stations) {
            feedbackDump.AddValue(station.Name);
        }
        feedbackDump.EndSection();

        // Vehicles are written by type name only, so two vehicles of the same type appear as the
        // same line.
        feedbackDump.BeginSection("Vehicles");
        foreach (Vehicle vehicle in vehicles) {
            feedbackDump.AddValue(vehicle.VehicleType.Name);
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("currentVehicles");
        foreach (Vehicle vehicle in currentVehicles) {
            feedbackDump.AddValue(vehicle.VehicleType.Name);
        }
        feedbackDump.EndSection();
    }
}
