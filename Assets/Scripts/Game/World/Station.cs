/*
 * Models one city on the world map as a station: its fixed geography copied from the map city, the
 * depots and hub built there, the tags, modifiers and detailed demands attached to it, and a
 * per-player money tally that decides who captures the city. The constructor links the station to
 * its country and picks the capture quota from the city size. Mutating methods are internal and
 * raise the matching event or delegate after the change, so views subscribed to a station only
 * learn of changes made through these methods. Serialize writes and restores the same fields in
 * one fixed order, and Dump lists the dynamic state for feedback reports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Station : Serializer.SerializableObject
{
    /// <summary>
    /// These values match the size read from Map.cities in Size and select the quota in the
    /// constructor.
    /// </summary>
    public const int SmallSize = 0;
    public const int MediumSize = 1;
    public const int LargeSize = 2;

    private string name;
    private int globalStationIndex;
    private Vector2 position;
    private int population;
    private bool isCapital;
    private bool hasRoads;
    private bool hasRails;
    private bool hasPort;
    private bool hasAirport;
    private Country country;
    private Depot roadDepot;
    private Depot railDepot;
    private Depot hangar;
    private Hub hub;
    /// <summary>
    /// Amount a single player must reach in moneyEarned to capture the city; it is set once at
    /// construction and saved with the station.
    /// </summary>
    private long moneyQuota;
    /// <summary>
    /// Null while the city is uncaptured; once set, AddEarnedMoney ignores all further earnings
    /// until RemovePlayer clears it.
    /// </summary>
    private Player bestPlayer;

    public Dictionary<Player, long> MoneyEarned
    {
        get
        {
            return this.moneyEarned;
        }
    }

    public long MoneyQuota
    {
        get
        {
            return this.moneyQuota;
        }
    }

    public Player BestPlayer
    {
        get
        {
            return this.bestPlayer;
        }
    }

    public List<GameEvent> Events
    {
        get
        {
            return this.events;
        }
    }

    public string Name { get { return this.name; } }
    public int GlobalStationIndex { get { return this.globalStationIndex; } }
    public Vector2 Position { get { return this.position; } }
    public int Population { get { return this.population; } }
    public bool IsCapital { get { return this.isCapital; } }
    public bool HasRoads { get { return this.hasRoads; } }
    public bool HasRails { get { return this.hasRails; } }
    public bool HasPort { get { return this.hasPort; } }
    public bool HasAirport { get { return this.hasAirport; } }
    public Country Country { get { return this.country; } }
    public int TagCount { get { return this.tags.Count; } }
    public IReadOnlyList<StationModifier> Modifiers { get { return this.modifiers; } }
    public IReadOnlyList<(Station otherStation, Player player, int type)> DetailedDemands { get { return this.detailedDemands; } }

    /// <summary>
    /// Read from the map city table on every access rather than stored, so it is not part of the
    /// saved station data.
    /// </summary>
    public int Size
    {
        get
        {
            return Map.cities[this.GlobalStationIndex].size;
        }
    }

    public Depot RoadDepot
    {
        get
        {
            return roadDepot;
        }
        // Setting null also raises OnRoadDepotSet with null, so subscribers must handle removal as
        // well as placement.
        internal set
        {
            roadDepot = value;
            OnRoadDepotSet?.Invoke(value);
        }
    }
    public event Action<Depot> OnRoadDepotSet;
    public Depot RailDepot
    {
        get
        {
            return railDepot;
        }
        internal set
        {
            railDepot = value;
            OnRailDepotSet?.Invoke(value);
        }
    }
    public event Action<Depot> OnRailDepotSet;
    public Depot Hangar
    {
        get
        {
            return hangar;
        }
        internal set
        {
            hangar = value;
            OnHangarSet?.Invoke(value);
        }
    }
    public event Action<Depot> OnHangarSet;
    public Hub Hub
    {
        get
        {
            return hub;
        }
        internal set
        {
            hub = value;
            OnHubSet?.Invoke(value);
        }
    }
    public event Action<Hub> OnHubSet;

    public float LastVehicleTicketPrice;
    public float LastVehicleComfort;
    public float LastVehicleSpeed;
    public float LastVehicleScore;
    public float LoadedForward;
    public float LoadedBackward;
    public float PoolThresholdForward;
    public float PoolThresholdBackward;

    /// <summary>
    /// Plain public delegate fields rather than events, so assigning with = replaces every earlier
    /// subscriber.
    /// </summary>
    public Action OnUpdateDebugText;

    public Action OnMoneyEarnChanged;

    public event Action<GameEvent> OnEventAdded;
    public event Action<GameEvent> OnEventRemoved;

    public event Action<Station, Player, int> OnDetailedDemandAdded;
    public event Action<Station, Player, int> OnDetailedDemandRemoved;

    /// <summary>
    /// Excluded from Serialize, so a reloaded station always starts with false.
    /// </summary>
    [NonSerialized]
    internal bool ClosedAirport;


    /// <summary>
    /// Used only for loading: the body is empty and Serialize fills the fields afterwards, while
    /// the collection field initializers still run, so the lists and dictionary start empty.
    /// </summary>
    public Station(Serializer.LoadConstructor loadConstructor) { }
    internal Station(int globalStationIndex, Map.City city)
    {
        this.globalStationIndex = globalStationIndex;
        this.name = city.name;
        this.position = city.position;
        this.population = city.population;
        this.isCapital = city.capital;
        // A node index of -1 means the city has no road node; rails are checked the same way.
        this.hasRoads = (city.roadNodeIndex != -1);
        this.hasRails = (city.railNodeIndex != -1);
        this.hasPort = city.coastal;
        // Starts false and becomes true only when AddTag receives the airport tag.
        this.hasAirport = false;
        this.country = World.Instance.Countries[city.areaIndex];
        this.country.AddStation(this);
        // Fallback for a size other than 0, 1 or 2; for example a city with size 1 ends with the
        // medium quota from GameData, while size 5 keeps 10000.
        moneyQuota = 10000;
        switch (Size) {
            case 0: moneyQuota = GameData.Data.GlobalModeCityQuotaSmall; break;
            case 1: moneyQuota = GameData.Data.GlobalModeCityQuotaMedium; break;
            case 2:
                moneyQuota = GameData.Data.GlobalModeCityQuotaLarge; break;
        }
    }

    internal void AddEvent(GameEvent e)
    {
        this.events.Add(e);
        this.OnEventAdded?.Invoke(e);
    }

    internal void RemoveEvent(GameEvent e)
    {
        this.events.Remove(e);
        this.OnEventRemoved?.Invoke(e);
    }

    internal void AddModifier(StationModifier modifier)
    {
        this.modifiers.Add(modifier);
        // The whole station's demands are recalculated by global index, so demand values stay
        // consistent with the modifier list after every add or remove.
        Demand.UpdateAllDemandsInStation(this.GlobalStationIndex);
    }

    internal void RemoveModifier(StationModifier modifier)
    {
        this.modifiers.Remove(modifier);
        Demand.UpdateAllDemandsInStation(this.GlobalStationIndex);
    }

    internal void AddTag(Tag tag)
    {
        this.tags.Add(tag);
        // Compared by reference against the airport TagData from GameData.
        if (tag.Data == GameData.Data.Tags.Airport)
        {
            hasAirport = true;
        }
    }

    internal void AddDetailedDemand(Station otherStation, Player player, int type)
    {
        // Duplicate triples are allowed and kept as separate entries.
        this.detailedDemands.Add((otherStation, player, type));
        this.OnDetailedDemandAdded?.Invoke(otherStation, player, type);
    }

    internal void RemoveDetailedDemand(Station otherStation, Player player, int type)
    {
        // Tuple equality compares all three parts, and only the first matching entry is removed;
        // the removed event is raised whether or not a match existed.
        this.detailedDemands.Remove((otherStation, player, type));
        this.OnDetailedDemandRemoved?.Invoke(otherStation, player, type);
    }

    internal void AddEarnedMoney(Player player, long money)
    {
        // A captured city is frozen: earnings after capture are not counted.
        if (this.BestPlayer != null)
            return;

        if (moneyEarned.TryGetValue(player, out var currentResult))
        {
            var newResult = currentResult + money;
            moneyEarned[player] = newResult;
        }
        else
        {
            moneyEarned.Add(player, money);
        }

        // See if we've won now.
        Player best = null;
        // Starting at 0 with a strict greater-than means a player only becomes leader with a
        // positive total, and on a tie the first one enumerated keeps the lead. Example: quota
        // 10000, A holds 6000, B holds 4000 and earns 7000; B reaches 11000, becomes best, and
        // 11000 >= 10000 captures the city for B.
        long bestResult = 0;
        foreach (var otherPlayer in moneyEarned)
        {
            if (otherPlayer.Value > bestResult)
            {
                best = otherPlayer.Key;
                bestResult = otherPlayer.Value;
            }
        }
        if (bestResult >= moneyQuota)
        {
            bestPlayer = best;
            // Capture happens at most once per ownership, because the early return above blocks
            // this path until bestPlayer is cleared.
            best.AddCapturedCity();
        }

        // Raised after every counted earning, whether or not it caused a capture.
        this.OnMoneyEarnChanged?.Invoke();
    }

    internal void RemovePlayer(Player player)
    {
        // Removing the captor resets the whole contest: all tallies are wiped and the city can be
        // captured again from zero.
        if (player == this.bestPlayer)
        {
            this.moneyEarned.Clear();
            this.bestPlayer = null;
            this.OnMoneyEarnChanged?.Invoke();
        }
        else
        {
            // For any other player only their own tally is dropped, and the event fires only when
            // they had an entry.
            if (this.moneyEarned.Remove(player))
            {
                this.OnMoneyEarnChanged?.Invoke();
            }
        }
    }

    public Tag GetTag(int index)
    {
        return tags[index];
    }

    public bool HasTag(TagData tagData)
    {
        foreach (var tag in tags) {
            if (tag.Data == tagData)
            {
                return true;
            }
        }

        return false;
    }

    private List<Tag> tags = new List<Tag>();
    private List<StationModifier> modifiers = new List<StationModifier>();
    private List<(Station otherStation, Player player, int type)> detailedDemands = new List<(Station, Player, int)>();
    private Dictionary<Player, long> moneyEarned = new Dictionary<Player, long>();
    private List<GameEvent> events = new List<GameEvent>();

    /// <summary>
    /// The same call sequence defines the saved layout through the ref parameters, so reordering,
    /// inserting or removing a call changes the format of existing saves.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref this.name);
        serializer.Serialize(ref this.globalStationIndex);
        serializer.Serialize(ref this.position);
        serializer.Serialize(ref this.population);
        serializer.Serialize(ref this.isCapital);
        serializer.Serialize(ref this.hasRoads);
        serializer.Serialize(ref this.hasRails);
        serializer.Serialize(ref this.hasPort);
        serializer.Serialize(ref this.hasAirport);
        serializer.Serialize(ref this.country);
        serializer.Serialize(ref this.tags);
        serializer.Serialize(ref this.modifiers);
        // Each demand tuple is stored as its three parts in order: other station, player, type.
        serializer.SerializeList(ref this.detailedDemands, delegate (ref (Station otherStation, Player player, int type) v) {
            serializer.Serialize(ref v.otherStation);
            serializer.Serialize(ref v.player);
            serializer.Serialize(ref v.type);
        });
        serializer.Serialize(ref this.roadDepot);
        serializer.Serialize(ref this.railDepot);
        serializer.Serialize(ref this.hangar);
        // Data saved before version 38 has no hub entry, so hub stays null for those saves.
        if (serializer.Version >= 38)
        {
            serializer.Serialize(ref this.hub);
        }
        serializer.SerializeDictionary(ref this.moneyEarned, delegate (ref Player player, ref long money) {
            serializer.Serialize(ref player);
            serializer.Serialize(ref money);
        });
        serializer.Serialize(ref this.moneyQuota);
        serializer.Serialize(ref this.bestPlayer);
        serializer.SerializeList(ref this.events, delegate (ref GameEvent e) {
            serializer.Serialize(ref e);
        });
    }

    /// <summary>
    /// Depots and the hub are reported by their owner's name only, and empty collections are
    /// omitted instead of producing empty sections.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        if (roadDepot != null)
        {
            feedbackDump.AddValue($"roadDepot = {roadDepot.Player.Name}");
        }
        if (this.railDepot != null)
        {
            feedbackDump.AddValue($"railDepot = {this.railDepot.Player.Name}");
        }
        if (this.hangar != null)
        {
            feedbackDump.AddValue($"hangar = {this.hangar.Player.Name}");
        }
        if (this.hub != null)
        {
            feedbackDump.AddValue($"hub = {this.hub.Player.Name}");
        }
        if (this.tags.Count > 0)
        {
            feedbackDump.BeginSection("Tags");
            foreach (var v in this.tags) {
                feedbackDump.AddValue($"{GameData.Data.Tags.GetName(v.Data)}");
            }
            feedbackDump.EndSection();
        }
        if (this.modifiers.Count > 0)
        {
            feedbackDump.BeginSection("Modifiers");
            foreach (var v in this.modifiers) {
                v.Dump(feedbackDump);
            }
            feedbackDump.EndSection();
        }
        if (this.detailedDemands.Count > 0)
        {
            feedbackDump.BeginSection("DetailedDemands");
            foreach (var v in this.detailedDemands) {
                feedbackDump.AddValue($"otherStation = {v.otherStation.Name}");
                feedbackDump.AddValue($"player = {v.player.Name}");
                feedbackDump.AddValue($"type = {v.type}");
            }
            feedbackDump.EndSection();
        }
        if (this.moneyEarned.Count > 0)
        {
            feedbackDump.BeginSection("MoneyEarned");
            foreach (var v in this.moneyEarned) {
                feedbackDump.AddValue($"player = {v.Key.Name}");
                feedbackDump.AddValue($"money = {v.Value}");
            }
            feedbackDump.EndSection();
        }
    }
}
