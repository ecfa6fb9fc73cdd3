/*
 * Models passenger and cargo demand between pairs of stations. Three static tables (poor, rich,
 * cargo) map an origin station index and a destination index to a Demand, which holds price,
 * comfort and speed ranges, a daily income, and a pool of waiting people for each direction. Init
 * fills the tables by random generation for each city size. After that, UpdateDemandPool refills
 * pools over time, UpdateDemandIncome sets capacities from station tags and modifiers, and
 * TickWeek rerolls incomes when their countdown ends. Vehicles draw from the pools through
 * TakePeople or TakeCargo, which return a Revert delegate that undoes the draw. SplitDemand links
 * child legs through a hub station to a parent, and loading any leg also lowers related demands of
 * the same split.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;

public class Demand: Serializer.SerializableObject
{
    // These are not serialized. There is a separate serialization part in Demand.SerializeStatic() that serializes
    // these two values (as a part of dictionary) so that we can have at most either demandForward or
    // demandBackward be non-null
    private static Dictionary<int, Demand>[] poorDemands; // key = destination station index
    private static Dictionary<int, Demand>[] richDemands; // key = destination station index

    /// <summary>
    /// Same layout as the people tables. Cargo is scored without a comfort term, in TakeCargo and
    /// CalcIdealTicketPriceCargo.
    /// </summary>
    private static Dictionary<int, Demand>[] cargoDemands; // key = destination station index

    /// <summary>
    /// Origin and destination station indices. They match the demand's position in its table
    /// (demands[from][to]), and RemoveDemand uses them to find the entry to delete.
    /// </summary>
    public int from;
    public int to;
    /// <summary>
    /// Category flags. RemoveDemand and SplitDemand test cargo before rich. CreateChildDemand
    /// chooses the table from these flags, so children land in their parent's table.
    /// </summary>
    public bool rich;
    public bool cargo;
    /// <summary>
    /// Accepted price per km. TicketPriceMax is TicketPriceMin plus the configured range. The worst
    /// score, scoreMin, is computed at TicketPriceMax.
    /// </summary>
    public float TicketPriceMin;
    public float TicketPriceMax;
    /// <summary>
    /// Accepted comfort. ComfortMax is capped at 5 when the demand is built.
    /// </summary>
    public float ComfortMin;
    public float ComfortMax;
    /// <summary>
    /// Accepted speed. SpeedMax is SpeedMin plus the configured range, with no cap.
    /// </summary>
    public float SpeedMin;
    public float SpeedMax;
    public float maxWaitTime; // number of days people are willing to wait for vehicle with the best possible ticket price
    public float baseIncome; // number of people per day without modifiers
    public float baseIncomeChangeFactor; // baseIncome = original baseIncome * (1 + a random value between [-baseIncomeChangeFactor .. +baseIncomeChangeFactor])
    public float incomeChangeWeeksLeft; // duration of current random income factor in weeks
    /// <summary>
    /// Daily people before station bonuses. It is derived from baseIncome as described above and
    /// redrawn in TickWeekDemand when incomeChangeWeeksLeft runs out.
    /// </summary>
    public float incomePerDayNoBonus;
    /// <summary>
    /// Daily income after tag bonuses and modifiers, kept per direction and zero while that
    /// direction is disabled. For a child demand it is incomePerDayNoBonus times the parent's bonus
    /// ratio.
    /// </summary>
    public float totalIncomePerDayForward; // number of people per day
    public float totalIncomePerDayBackward; // number of people per day
    /// <summary>
    /// Distance from GetStationsDistance (road, else rail, else air). Ticket prices are divided by
    /// it to get a price per km.
    /// </summary>
    public float distance;
    /// <summary>
    /// Scores of the worst combination (highest price, lowest comfort and speed) and the best one.
    /// A vehicle's score is placed between them to decide what share of a pool it can reach.
    /// </summary>
    public float scoreMin;
    public float scoreMax;
    /// <summary>
    /// Set to 1 for generated and dynamic demands, and to the hub factor f for legs made by
    /// SplitDemand. Only the parent branch of UpdateDemandIncome multiplies capacity by it.
    /// </summary>
    public float poolCapacityFactor; // pool, income and other attributes will be multiplied by this factor
    /// <summary>
    /// Capacity per direction is floor(totalIncomePerDay × maxWaitTime). For example, 65 a day with
    /// a 2-day wait gives 130.
    /// </summary>
    public float poolCapacityForward;
    public float poolCapacityBackward;
    /// <summary>
    /// People waiting per direction, as floats. UpdateDemandPool and UpdateDemandIncome keep them
    /// at or below capacity. TakePeople and TakeCargo lower them, and their Revert delegates add
    /// the same amounts back.
    /// </summary>
    public float poolForward;
    public float poolBackward;
    public int transfered; // people transfered in this demand (just for testing)
    /// <summary>
    /// Raised with the new transfered total whenever a load or a revert changes it.
    /// </summary>
    public event System.Action<int> OnTransfered;
    /// <summary>
    /// Values of World.Instance.Time at the last pool refill in each direction. Both generators set
    /// them to 0.
    /// </summary>
    private float lastUpdateForward;
    private float lastUpdateBackward;

    /// <summary>
    /// Legs created by SplitDemand on this demand. Loading any demand in the tree also lowers the
    /// pools of ancestors and descendants that start or end at the loading station.
    /// </summary>
    private List<Demand> children = new List<Demand>();
    /// <summary>
    /// Null for a root demand. Only SplitDemand sets it, and RemoveDemand clears it.
    /// </summary>
    private Demand parent;

    public Demand Parent => parent;

    /// <summary>
    /// Used when loading. Serialize then fills every stored field; children keeps the empty list
    /// from its initializer unless the data carries one.
    /// </summary>
    public Demand(Serializer.LoadConstructor loadConstructor)
    {

    }

    /// <summary>
    /// Sets only the identity of the demand. GenerateDemand and NewDynamicDemand fill in ranges,
    /// income and pools before adding it to a table.
    /// </summary>
    internal Demand(int from, int to, bool rich, bool cargo)
    {
        this.from = from;
        this.to = to;
        this.rich = rich;
        this.cargo = cargo;
    }

    /// <summary>
    /// Rebuilds all three tables from scratch. Within each category, large cities (size 2) are
    /// generated first, then medium, then small. Generation skips a pair when the other city
    /// already demands the reverse direction, so the city processed first keeps that pair. Disabled
    /// categories are still generated and then emptied, so their slots stay non-null dictionaries.
    /// </summary>
    public static void Init(int stationCount, int playerCount)
    {
        poorDemands = new Dictionary<int, Demand>[stationCount];
        richDemands = new Dictionary<int, Demand>[stationCount];
        cargoDemands = new Dictionary<int, Demand>[stationCount];

        // Generate new demands
        GenerateDemands(poorDemands, GameData.Data.Demand.Poor, null, 0, 2, false, false);
        GenerateDemands(poorDemands, GameData.Data.Demand.Poor, null, 0, 1, false, false);
        GenerateDemands(poorDemands, GameData.Data.Demand.Poor, null, 0, 0, false, false);

        // MatchPoorDemandChance is the chance, on each pick, that a rich demand goes to a city
        // that already shares a poor demand with this city in either direction.
        GenerateDemands(richDemands, GameData.Data.Demand.Rich, poorDemands, GameData.Data.Demand.MatchPoorDemandChance, 2, true, false);
        GenerateDemands(richDemands, GameData.Data.Demand.Rich, poorDemands, GameData.Data.Demand.MatchPoorDemandChance, 1, true, false);
        GenerateDemands(richDemands, GameData.Data.Demand.Rich, poorDemands, GameData.Data.Demand.MatchPoorDemandChance, 0, true, false);

        // Cargo gets no match table, so its destinations are chosen independently of passenger
        // demands.
        GenerateDemands(cargoDemands, GameData.Data.Demand.Cargo, null, 0, 2, false, true);
        GenerateDemands(cargoDemands, GameData.Data.Demand.Cargo, null, 0, 1, false, true);
        GenerateDemands(cargoDemands, GameData.Data.Demand.Cargo, null, 0, 0, false, true);

        // Clear keeps each dictionary object. Later lookups such as RichDemand or TakeRichPeople
        // then see an empty row instead of null.
        if (!World.Instance.GameSettings.allowedRich)
        {
            foreach (var richDemand in richDemands)
            {
                richDemand.Clear();
            }
        }

        if (!World.Instance.GameSettings.allowedCargo)
        {
            foreach (var cargoDemand in cargoDemands)
            {
                cargoDemand.Clear();
            }
        }
    }

    /// <summary>
    /// Refreshes every demand that starts or ends at stationIndex in one table. Each demand first
    /// accrues its pools at the old income, then recomputes income and capacity from both stations'
    /// current tags and modifiers. That order credits the elapsed time at the rate that applied
    /// during it. The second loop scans every origin row for entries keyed by stationIndex.
    /// </summary>
    private static void UpdateAllDemandsInStation(Dictionary<int, Demand>[] demands, int stationIndex, bool cargo)
    {
        foreach (var demandPair in demands[stationIndex])
        {
            Station fromStation = World.Instance.Stations[stationIndex];
            Station toStation = World.Instance.Stations[demandPair.Key];
            demandPair.Value.UpdateDemandPool(true);
            demandPair.Value.UpdateDemandPool(false);
            demandPair.Value.UpdateDemandIncome(fromStation, toStation, cargo, true);
            demandPair.Value.UpdateDemandIncome(fromStation, toStation, cargo, false);
        }

        for (int index=0; index<demands.Length; ++index)
        {
            foreach (var demandPair in demands[index])
            {
                // Only demands arriving at the station are handled here; the first loop already
                // covered the ones leaving it.
                if (demandPair.Key == stationIndex)
                {
                    Station fromStation = World.Instance.Stations[index];
                    Station toStation = World.Instance.Stations[demandPair.Key];
                    demandPair.Value.UpdateDemandPool(true);
                    demandPair.Value.UpdateDemandPool(false);
                    demandPair.Value.UpdateDemandIncome(fromStation, toStation, cargo, true);
                    demandPair.Value.UpdateDemandIncome(fromStation, toStation, cargo, false);
                }
            }
        }
    }

    /// <summary>
    /// Rich demands pass cargo false, so like poor demands they read PeopleFactors from modifiers.
    /// Only the cargo table reads CargoFactors.
    /// </summary>
    public static void UpdateAllDemandsInStation(int stationIndex)
    {
        UpdateAllDemandsInStation(poorDemands, stationIndex, false);
        UpdateAllDemandsInStation(richDemands, stationIndex, false);
        UpdateAllDemandsInStation(cargoDemands, stationIndex, true);
    }

    public static void AddPopularity(float value, int stationIndex, int playerIndex)
    {

    }

    public static void SetPopularity(float value, int stationIndex, int playerIndex)
    {

    }

    public static float GetPopularity(int stationIndex, int playerIndex)
    {

        return 0;
    }

    /// <summary>
    /// Returns the road distance if positive, else the rail distance if positive, else the air
    /// distance. A non-positive value means there is no route of that kind. Road wins even when
    /// rail is shorter.
    /// </summary>
    private static float GetStationsDistance(int station1, int station2)
    {
        float d = Map.CityDistance(TravelType.Road, station1, station2);
        if (d > 0)
        {
            return d;
        }
        d = Map.CityDistance(TravelType.Rail, station1, station2);
        if (d > 0)
        {
            return d;
        }
        return Map.CityDistance(TravelType.Air, station1, station2);
    }

    /// <summary>
    /// Drops every demand leaving the station by clearing its rows, and every demand arriving at it
    /// by removing its key from all rows of all three tables.
    /// </summary>
    internal static void RemoveStationDemands(Station station)
    {
        poorDemands[station.GlobalStationIndex].Clear();
        richDemands[station.GlobalStationIndex].Clear();
        cargoDemands[station.GlobalStationIndex].Clear();

        for (int i=0,count=poorDemands.Length; i<count; ++i)
        {
            poorDemands[i].Remove(station.GlobalStationIndex);
        }

        for (int i=0, count=richDemands.Length; i<count; ++i)
        {
            richDemands[i].Remove(station.GlobalStationIndex);
        }

        for (int i=0, count=cargoDemands.Length; i<count; ++i)
        {
            cargoDemands[i].Remove(station.GlobalStationIndex);
        }
    }

    /// <summary>
    /// The three wrappers pick the table and category flags. NewDynamicDemand adds with
    /// Dictionary.Add, which throws if the origin already has a demand to that destination.
    /// </summary>
    public static Demand NewDynamicDemandPoor(int from, int to, DynamicDemandData data)
    {
        return NewDynamicDemand(poorDemands[from], from, to, data, false, false);
    }

    public static Demand NewDynamicDemandRich(int from, int to, DynamicDemandData data)
    {
        return NewDynamicDemand(richDemands[from], from, to, data, true, false);
    }

    public static Demand NewDynamicDemandCargo(int from, int to, DynamicDemandData data)
    {
        return NewDynamicDemand(cargoDemands[from], from, to, data, false, true);
    }

    /// <summary>
    /// Builds a root demand like GenerateDemand, but the ranges come straight from
    /// DynamicDemandData. There are no city factors, no income cap and a pool capacity factor of 1.
    /// With no parent, both income updates take the tag and modifier path, and the pools start
    /// full.
    /// </summary>
    private static Demand NewDynamicDemand(Dictionary<int, Demand> cityDemands, int from, int to, DynamicDemandData data, bool rich, bool cargo)
    {
        Demand demand = new Demand(from, to, rich, cargo);
        demand.TicketPriceMin = UnityEngine.Random.Range(data.MinBaseTicketPricePerKm, data.MaxBaseTicketPricePerKm);
        demand.TicketPriceMax = demand.TicketPriceMin + data.TicketPricePerKmRange;
        demand.ComfortMin = UnityEngine.Random.Range(data.MinBaseComfort, data.MaxBaseComfort);
        demand.ComfortMax = Mathf.Min(demand.ComfortMin + data.ComfortRange, 5);
        demand.SpeedMin = UnityEngine.Random.Range(data.MinBaseSpeed, data.MaxBaseSpeed);
        demand.SpeedMax = demand.SpeedMin + data.SpeedRange;
        // Wait time is stored in game days: real seconds divided by RealSecsPerGameDay.
        demand.maxWaitTime = data.MaxWaitTimeRealSecs / GameData.Data.RealSecsPerGameDay;
        demand.baseIncome = UnityEngine.Random.Range(data.MinBaseIncome, data.MaxBaseIncome);
        demand.baseIncomeChangeFactor = UnityEngine.Random.Range(GameData.Data.Demand.BaseIncomeChangeFactorMin, GameData.Data.Demand.BaseIncomeChangeFactorMax);
        // For example, a baseIncome of 100 and a change factor of 0.2 give a daily income anywhere
        // from 80 to 120.
        demand.incomePerDayNoBonus = demand.baseIncome * (1 + UnityEngine.Random.Range(-demand.baseIncomeChangeFactor, demand.baseIncomeChangeFactor));
        demand.incomeChangeWeeksLeft = UnityEngine.Random.Range(GameData.Data.Demand.BaseIncomeDurationWeeksMin, GameData.Data.Demand.BaseIncomeDurationWeeksMax);
        demand.distance = GetStationsDistance(from, to);
        // The worst score uses the highest price with the lowest comfort and speed; the best uses
        // the opposite ends.
        demand.scoreMin = CalculateVehicleScore(demand.TicketPriceMax, demand.ComfortMin, data.ComfortWeight, demand.SpeedMin, data.SpeedWeight);
        demand.scoreMax = CalculateVehicleScore(demand.TicketPriceMin, demand.ComfortMax, data.ComfortWeight, demand.SpeedMax, data.SpeedWeight );
        demand.lastUpdateForward = 0;
        demand.lastUpdateBackward = 0;
        demand.poolCapacityFactor = 1;
        demand.UpdateDemandIncome(World.Instance.Stations[from], World.Instance.Stations[to], cargo, true);
        demand.UpdateDemandIncome(World.Instance.Stations[from], World.Instance.Stations[to], cargo, false);
        demand.poolForward = demand.poolCapacityForward;
        demand.poolBackward = demand.poolCapacityBackward;

        cityDemands.Add(to, demand);
        return demand;
    }

    /// <summary>
    /// Looks only at the from→to entry and returns null when that direction has no demand, even if
    /// to→from exists.
    /// </summary>
    public static Demand PoorDemand(int from, int to)
    {
        if (poorDemands[from].TryGetValue(to, out var demand))
        {
            return demand;
        }
        return null;
    }

    public static Demand RichDemand(int from, int to)
    {
        if (richDemands[from].TryGetValue(to, out var demand))
        {
            return demand;
        }
        return null;
    }

    /// <summary>
    /// These return the live arrays, so changes made through them alter the tables used by every
    /// method here.
    /// </summary>
    internal static Dictionary<int, Demand>[] PoorDemands
    {
        get{return poorDemands;}
    }

    internal static Dictionary<int, Demand>[] RichDemands
    {
        get{return richDemands;}
    }

    internal static Dictionary<int, Demand>[] CargoDemands
    {
        get{return cargoDemands;}
    }

    public static Demand CargoDemand(int from, int to)
    {
        if (cargoDemands[from].TryGetValue(to, out var demand))
        {
            return demand;
        }
        return null;
    }

    /// <summary>
    /// These drop only the table entry. Unlike RemoveDemand, they leave parent and child links
    /// untouched.
    /// </summary>
    public static void RemovePoorDemand(int from, int to)
    {
        poorDemands[from].Remove(to);
    }

    public static void RemoveRichDemand(int from, int to)
    {
        richDemands[from].Remove(to);
    }

    public static void RemoveCargoDemand(int from, int to)
    {
        cargoDemands[from].Remove(to);
    }

    /// <summary>
    /// Builds one demand, registers it in cityDemands under to, and returns it. distData holds the
    /// base ranges for the distance class. cityData scales price, comfort and speed by the city's
    /// factors, and groupData supplies the score weights. Income is drawn from [incomeMin,
    /// incomeMax] and capped at maxIncome, which SplitDemand uses to keep legs below their parent.
    /// </summary>
    private static Demand GenerateDemand(Dictionary<int, Demand> cityDemands, int from, int to,
    float incomeMin, float incomeMax, DemandGroupData groupData, DemandCityData cityData, DemandDistanceRequirementsData distData, float poolCapacityFactor,
    float maxIncome, bool rich, bool cargo)
    {
        Demand demand = new Demand(from, to, rich, cargo);
        // For example, a base of 0.08 per km and a TicketPriceFactor of 1.25 give a TicketPriceMin
        // of 0.1. A PricePerKmRange of 0.05 then gives a maximum of 0.15.
        demand.TicketPriceMin = UnityEngine.Random.Range(distData.BasePricePerKmMin, distData.BasePricePerKmMax) * cityData.TicketPriceFactor;
        demand.TicketPriceMax = demand.TicketPriceMin + distData.PricePerKmRange;
        demand.ComfortMin = UnityEngine.Random.Range(distData.BaseComfortMin, distData.BaseComfortMax) * cityData.ComfortFactor;
        demand.ComfortMax = Mathf.Min(demand.ComfortMin + distData.ComfortRange, 5);
        demand.SpeedMin = UnityEngine.Random.Range(distData.BaseSpeedMin, distData.BaseSpeedMax) * cityData.SpeedFactor;
        demand.SpeedMax = demand.SpeedMin + distData.SpeedRange;
        demand.maxWaitTime = distData.MaxWaitTimeRealSecs / GameData.Data.RealSecsPerGameDay;
        // Generation passes float.MaxValue here, so only child legs are actually capped.
        demand.baseIncome = Mathf.Min(UnityEngine.Random.Range(incomeMin, incomeMax), maxIncome);
        demand.baseIncomeChangeFactor = UnityEngine.Random.Range(GameData.Data.Demand.BaseIncomeChangeFactorMin, GameData.Data.Demand.BaseIncomeChangeFactorMax);
        demand.incomePerDayNoBonus = demand.baseIncome * (1 + UnityEngine.Random.Range(-demand.baseIncomeChangeFactor, demand.baseIncomeChangeFactor));
        demand.incomeChangeWeeksLeft = UnityEngine.Random.Range(GameData.Data.Demand.BaseIncomeDurationWeeksMin, GameData.Data.Demand.BaseIncomeDurationWeeksMax);
        demand.distance = GetStationsDistance(from, to);
        // With non-negative weights, scoreMin ≤ scoreMax, because the minimum takes the highest
        // price and the lowest comfort and speed.
        demand.scoreMin = CalculateVehicleScore(demand.TicketPriceMax, demand.ComfortMin, groupData.ComfortWeight, demand.SpeedMin, groupData.SpeedWeight);
        demand.scoreMax = CalculateVehicleScore(demand.TicketPriceMin, demand.ComfortMax, groupData.ComfortWeight, demand.SpeedMax, groupData.SpeedWeight);
        demand.lastUpdateForward = 0;
        demand.lastUpdateBackward = 0;
        demand.poolCapacityFactor = poolCapacityFactor;
        // Capacities are computed before the pools are set to them, so a new demand starts full in
        // both directions. parent is still null at this point, so even a child leg takes the tag
        // and modifier path here.
        demand.UpdateDemandIncome(World.Instance.Stations[from], World.Instance.Stations[to], cargo, true);
        demand.UpdateDemandIncome(World.Instance.Stations[from], World.Instance.Stations[to], cargo, false);
        demand.poolForward = demand.poolCapacityForward;
        demand.poolBackward = demand.poolCapacityBackward;

        cityDemands.Add(to, demand);
        return demand;
    }

    /// <summary>
    /// Fills the rows for every city of the given size. The other cities are sorted into short,
    /// medium and long classes by distance. For each class, a random count of destinations is drawn
    /// without repeats. A fractional count acts as a chance: with 2.4, two demands are made for
    /// certain and a third with 40% chance.
    /// </summary>
    private static void GenerateDemands(Dictionary<int, Demand>[] demands, DemandGroupData data, Dictionary<int, Demand>[] otherDemands, float matchOtherDemandChance, int citySize, bool rich, bool cargo)
    {
        List<int> shortCities = new List<int>();
        List<int> mediumCities = new List<int>();
        List<int> longCities = new List<int>();
        // Global mode uses its own pair of distance thresholds. A distance equal to a threshold
        // falls into the shorter class.
        float smallDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalSmallDistance : GameData.Data.Demand.SmallDistance;
        float mediumDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalMediumDistance : GameData.Data.Demand.MediumDistance;
        for (int cityIndex=0,cityCount=demands.Length; cityIndex<cityCount; ++cityIndex)
        {
            if (Map.cities[cityIndex].size != citySize)
            {
                continue;
            }
            // The row is assigned before destinations are picked. Cities handled later in this
            // call see it when they check for reverse demands.
            Dictionary<int, Demand> cityDemands = new Dictionary<int, Demand>();
            demands[cityIndex] = cityDemands;
            shortCities.Clear();
            mediumCities.Clear();
            longCities.Clear();
            for (int otherIndex=0;otherIndex<Map.cities.Length;++otherIndex)
            {
                if (otherIndex == cityIndex)
                {
                    continue;
                }
                float distance = GetStationsDistance(cityIndex, otherIndex);
                if (distance <= smallDistance)
                {
                    shortCities.Add(otherIndex);
                }
                else if (distance <= mediumDistance)
                {
                    mediumCities.Add(otherIndex);
                }
                else
                {
                    longCities.Add(otherIndex);
                }
            }
            DemandCityData cityData;
            switch (Map.cities[cityIndex].size)
            {
                // Sizes outside 0 to 2 leave the freshly assigned row empty.
                default: continue;
                case 0: cityData = data.SmallCity; break;
                case 1: cityData = data.MediumCity; break;
                case 2: cityData = data.LargeCity; break;
            }
            // short
            float count = UnityEngine.Random.Range(cityData.SmallDistanceDemandCountMin, cityData.SmallDistanceDemandCountMax);
            while (count > 0 && shortCities.Count > 0)
            {
                // Once count is below 1, the remainder is the chance to make one more demand. A
                // random value ≥ count ends this class.
                if (count < 1 && UnityEngine.Random.Range(0.0f, 1.0f) >= count)
                {
                    break;
                }
                int index = -1;
                // With probability matchOtherDemandChance, FindDemand looks for a candidate
                // already linked in otherDemands. A result of -1 falls back to a random candidate.
                if (otherDemands != null && UnityEngine.Random.Range(0.0f, 1.0f) < matchOtherDemandChance)
                {
                    index = FindDemand(cityIndex, shortCities, otherDemands);
                }
                if (index == -1)
                {
                    index = UnityEngine.Random.Range(0, shortCities.Count);
                }
                int otherCity = shortCities[index];
                // demands[otherCity] is null until that city has been processed. If it already has
                // a demand back to this city, the candidate is dropped and count is not used up.
                if (demands[otherCity] != null && demands[otherCity].ContainsKey(cityIndex))
                {
                    shortCities.RemoveAt(index);
                    continue;
                }
                // Demands made here are roots, with a capacity factor of 1 and no income cap.
                GenerateDemand(cityDemands, cityIndex, otherCity, cityData.SmallDistanceIncomeMin, cityData.SmallDistanceIncomeMax, data, cityData, data.ShortDistanceRequirements, 1, float.MaxValue, rich, cargo);
                shortCities.RemoveAt(index);
                --count;
            }

            // medium
            count = UnityEngine.Random.Range(cityData.MediumDistanceDemandCountMin, cityData.MediumDistanceDemandCountMax);
            while (count > 0 && mediumCities.Count > 0)
            {
                if (count < 1 && UnityEngine.Random.Range(0.0f, 1.0f) >= count)
                {
                    break;
                }
                int index = -1;
                if (otherDemands != null && UnityEngine.Random.Range(0.0f, 1.0f) < matchOtherDemandChance)
                {
                    index = FindDemand(cityIndex, mediumCities, otherDemands);
                }
                if (index == -1)
                {
                    index = UnityEngine.Random.Range(0, mediumCities.Count);
                }
                int otherCity = mediumCities[index];
                if (demands[otherCity] != null && demands[otherCity].ContainsKey(cityIndex))
                {
                    mediumCities.RemoveAt(index);
                    continue;
                }
                // Medium class: the same selection steps, with the medium income range and
                // MediumDistanceRequirements.
                GenerateDemand(cityDemands, cityIndex, otherCity, cityData.MediumDistanceIncomeMin, cityData.MediumDistanceIncomeMax, data, cityData, data.MediumDistanceRequirements, 1, float.MaxValue, rich, cargo);
                mediumCities.RemoveAt(index);
                --count;
            }

            // long
            count = UnityEngine.Random.Range(cityData.LargeDistanceDemandCountMin, cityData.LargeDistanceDemandCountMax);
            while (count > 0 && longCities.Count > 0)
            {
                if (count < 1 && UnityEngine.Random.Range(0.0f, 1.0f) >= count)
                {
                    break;
                }
                int index = -1;
                if (otherDemands != null && UnityEngine.Random.Range(0.0f, 1.0f) < matchOtherDemandChance)
                {
                    index = FindDemand(cityIndex, longCities, otherDemands);
                }
                if (index == -1)
                {
                    index = UnityEngine.Random.Range(0, longCities.Count);
                }
                int otherCity = longCities[index];
                if (demands[otherCity] != null && demands[otherCity].ContainsKey(cityIndex))
                {
                    longCities.RemoveAt(index);
                    continue;
                }
                // Long class: the same selection steps, with the large income range and
                // LongDistanceRequirements.
                GenerateDemand(cityDemands, cityIndex, otherCity, cityData.LargeDistanceIncomeMin, cityData.LargeDistanceIncomeMax, data, cityData, data.LongDistanceRequirements, 1, float.MaxValue, rich, cargo);
                longCities.RemoveAt(index);
                --count;
            }
        }
    }

    /// <summary>
    /// Returns the index in cityList of the first candidate linked to city in either direction in
    /// the given table, or -1 if none is. It reads demands[city] and every candidate's row without
    /// null checks, so all those rows must already exist.
    /// </summary>
    private static int FindDemand(int city, List<int> cityList, Dictionary<int, Demand>[] demands)
    {
        for (int i=0; i<cityList.Count; ++i)
        {
            if (demands[city].TryGetValue(cityList[i], out var demand))
            {
                return i;
            }
            if (demands[cityList[i]].TryGetValue(city, out demand))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Recomputes one direction's daily income and capacity, and lowers the pool if it now exceeds
    /// the capacity. It never raises the pool; UpdateDemandPool does that. Child legs copy their
    /// parent's bonus ratio. Roots sum tag bonuses and modifier factors into one multiplier, or
    /// zero the direction when a modifier disables it.
    /// </summary>
    void UpdateDemandIncome(Station from, Station to, bool cargo, bool forward)
    {
        // Both directions of the parent are refreshed first, recursively up to the root, so the
        // parent's bonus ratio is current. The from, to and cargo arguments are not read on this
        // path.
        if (parent != null)
        {
            var stations = World.Instance.Stations;
            parent.UpdateDemandIncome(stations[parent.from], stations[parent.to], parent.cargo, true);
            parent.UpdateDemandIncome(stations[parent.from], stations[parent.to], parent.cargo, false);
            if (forward)
            {
                // For example, a parent making 150 a day from 100 without bonus gives a factor of
                // 1.5. A child with 40 a day without bonus then gets 60.
                float factor = parent.totalIncomePerDayForward / parent.incomePerDayNoBonus;
                totalIncomePerDayForward = incomePerDayNoBonus * factor;
                // Only this branch scales capacity by poolCapacityFactor, the hub factor f given
                // by SplitDemand.
                poolCapacityForward = Mathf.Floor(totalIncomePerDayForward * maxWaitTime) * poolCapacityFactor;
                if (poolForward > poolCapacityForward)
                {
                    poolForward = poolCapacityForward;
                }
            }
            else
            {
                float factor = parent.totalIncomePerDayBackward / parent.incomePerDayNoBonus;
                totalIncomePerDayBackward = incomePerDayNoBonus * factor;
                poolCapacityBackward = Mathf.Floor(totalIncomePerDayBackward * maxWaitTime) * poolCapacityFactor;
                if (poolBackward > poolCapacityBackward)
                {
                    poolBackward = poolCapacityBackward;
                }
            }
            return;
        }
        // The multiplier starts at 1, and tags and modifiers add to it. It does not depend on
        // forward, so both directions of a root get the same income unless one is disabled.
        float factorf = 1.0f;
        // An origin tag's OutgoingBonus counts only if distance is within the tag's MaxDistance.
        // If the destination has the same tag data, the bonus is cut by its Exclusive share. For
        // example, a bonus of 0.5 with Exclusive 0.4 adds 0.3.
        for (int i=0,count=from.TagCount; i<count; ++i)
        {
            var tag = from.GetTag(i);
            if (distance > tag.Data.MaxDistance)
            {
                continue;
            }
            float exclusive = tag.Data.Exclusive > 0.0f && to.HasTag(tag.Data) ? tag.Data.Exclusive : 0.0f;
            factorf += (1.0f - exclusive) * tag.OutgoingBonus;
        }
        // Destination tags add their IncomingBonus under the same distance and Exclusive rules,
        // checked against the origin's tags.
        for (int i=0,count=to.TagCount; i<count; ++i)
        {
            var tag = to.GetTag(i);
            if (distance > tag.Data.MaxDistance)
            {
                continue;
            }
            float exclusive = tag.Data.Exclusive > 0.0f && from.HasTag(tag.Data) ? tag.Data.Exclusive : 0.0f;
            factorf += (1.0f - exclusive) * tag.IncomingBonus;
        }
        bool disable = false;
        // An origin modifier disables forward if it blocks outgoing traffic, and backward if it
        // blocks incoming traffic. Cargo reads CargoFactors and people read PeopleFactors.
        // CountryQuarantine, always read from PeopleFactors, disables pairs in different
        // countries. OutgoingFactor is added within MaxDistance even after a disable is set.
        foreach (var modifier in from.Modifiers)
        {
            var factors = cargo ? modifier.CargoFactors : modifier.PeopleFactors;
            if (forward ? factors.DisableOutgoing : factors.DisableIncoming)
            {
                disable = true;
            }
            if (modifier.PeopleFactors.CountryQuarantine && from.Country != to.Country)
            {
                disable = true;
            }
            if (distance <= modifier.MaxDistance)
                factorf += factors.OutgoingFactor;
        }
        // Destination modifiers mirror the origin ones: DisableIncoming blocks forward and
        // DisableOutgoing blocks backward. IncomingFactor is added within the modifier's
        // MaxDistance.
        foreach (var modifier in to.Modifiers)
        {
            var factors = cargo ? modifier.CargoFactors : modifier.PeopleFactors;
            if (forward ? factors.DisableIncoming : factors.DisableOutgoing)
            {
                disable = true;
            }
            if (modifier.PeopleFactors.CountryQuarantine && from.Country != to.Country)
            {
                disable = true;
            }
            if (distance <= modifier.MaxDistance)
                factorf += factors.IncomingFactor;
        }

        // A disabled direction has its pool, income and capacity set to zero. TakePeople then
        // finds nothing, and UpdateDemandPool adds nothing, until a later update lifts the block.
        if (disable)
        {
            if (forward)
            {
                poolForward = 0;
                totalIncomePerDayForward = 0;
                poolCapacityForward = 0;
            }
            else
            {
                poolBackward = 0;
                totalIncomePerDayBackward = 0;
                poolCapacityBackward = 0;
            }
            return;
        }

        // For example, 50 a day with factorf 1.3 gives an income of 65. A maxWaitTime of 2 days
        // then gives a capacity of floor(130) = 130, and a larger pool is cut down to it.
        if (forward)
        {
            totalIncomePerDayForward = incomePerDayNoBonus * factorf;
            poolCapacityForward = Mathf.Floor(totalIncomePerDayForward * maxWaitTime);
            if (poolForward > poolCapacityForward)
            {
                poolForward = poolCapacityForward;
            }
        }
        else
        {
            totalIncomePerDayBackward = incomePerDayNoBonus * factorf;
            poolCapacityBackward = Mathf.Floor(totalIncomePerDayBackward * maxWaitTime);
            if (poolBackward > poolCapacityBackward)
            {
                poolBackward = poolCapacityBackward;
            }
        }
    }

    /// <summary>
    /// Adds the people that arrived since this direction's last refill, at the current daily income
    /// and up to capacity, then stamps the time. A call at the same instant returns early. For
    /// example, 65 a day over 0.5 game days adds 32.5. After a 10-day gap with a 2-day maxWaitTime,
    /// only 2 days' worth, 130, are added.
    /// </summary>
    void UpdateDemandPool(bool forward)
    {
        float newTime = World.Instance.Time - (forward ? lastUpdateForward : lastUpdateBackward);
        if (newTime == 0)
        {
            return;
        }
        // Convert to days.
        newTime /= GameData.Data.RealSecsPerGameDay;
        // Limit to one max wait time. This way we make sure that people will never disappear completely.
        if (newTime > maxWaitTime)
        {
            newTime = maxWaitTime;
        }
        // Pools stay fractional. Callers truncate them when they count people to load.
        float addedPoolSize = (forward ? totalIncomePerDayForward : totalIncomePerDayBackward) * newTime;
        if (forward)
        {
            poolForward = Mathf.Min(poolCapacityForward, poolForward + addedPoolSize);
            lastUpdateForward = World.Instance.Time;
        }
        else
        {
            poolBackward = Mathf.Min(poolCapacityBackward, poolBackward + addedPoolSize);
            lastUpdateBackward = World.Instance.Time;
        }
    }

    /// <summary>
    /// Higher is better. Each unit of price per km costs 100 points, and comfort and speed add
    /// their weighted values. For example, 0.1 per km, comfort 3 at weight 5 and speed 100 at
    /// weight 0.1 give 100 − 10 + 15 + 10 = 115. CalcIdealTicketPricePeople inverts this formula.
    /// </summary>
    static float CalculateVehicleScore(float pricePerKm, float comfort, float comfortWeight, float speed, float speedWeight)
    {
        return 100.0f - pricePerKm * 100.0f + comfort * comfortWeight + speed * speedWeight;
    }

    /// <summary>
    /// Same scale without a comfort term. CalcIdealTicketPriceCargo inverts it.
    /// </summary>
    static float CalculateCargoVehicleScore(float pricePerKm, float speed, float speedWeight)
    {
        return 100.0f - pricePerKm * 100.0f + speed * speedWeight;
    }

    /// <summary>
    /// Walks demand and all its descendants depth first, recording changes without applying them. A
    /// descendant starting at station s gets a forward change, and one ending at s a backward
    /// change. Each change is min(whole people in that pool, cnt), so the pool cannot drop below
    /// zero. Non-matching demands are skipped, but their children are still visited.
    /// </summary>
    static void ChangeChildrenPool(Demand demand, int s, int cnt, List<(Demand, int)> forwardDemandChange, List<(Demand, int)> backwardDemandChange)
    {
        if (demand.from == s)
        {
            forwardDemandChange.Add((demand, Mathf.Min((int)demand.poolForward, cnt)));
        }
        else if (demand.to == s)
        {
            backwardDemandChange.Add((demand, Mathf.Min((int)demand.poolBackward, cnt)));
        }
        foreach (Demand child in demand.children)
        {
            ChangeChildrenPool(child, s, cnt, forwardDemandChange, backwardDemandChange);
        }
    }
    
    /// <summary>
    /// Returned by TakePeople and TakeCargo. Calling it adds back every pool change and transfer
    /// count of that load.
    /// </summary>
    public delegate void Revert();

    /// <summary>
    /// Loads people travelling between two stations from one table, drawing on the from→to demand
    /// (forward pool) and the to→from demand (backward pool). It returns (empty, ticket, comf, spd,
    /// revert, count). empty is true only when every existing pool was at capacity; ticket, comf
    /// and spd place the vehicle within the ranges. With no demand either way, count is -1.
    /// </summary>
    static (bool, float, float, float, Revert, int) TakePeople(List<Vehicle.Passenger> passengers, Station from, Station to, float ticketPrice, ref int maxCount, float comfort, float speed, Dictionary<int, Demand>[] demands, DemandGroupData groupData)
    {
        demands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demandForward);
        demands[to.GlobalStationIndex].TryGetValue(from.GlobalStationIndex, out var demandBackward);
        if (demandForward == null && demandBackward == null)
        {
            return (true, 0, 0, 0, null, -1);
        }
        // Both directions use the pair's stored distance, taken from the forward demand when it
        // exists.
        float distance = demandForward != null ? demandForward.distance : demandBackward.distance;
        float ticketPricePerKm = ticketPrice / distance;
        float vehicleScore = CalculateVehicleScore(ticketPricePerKm, comfort, groupData.ComfortWeight, speed, groupData.SpeedWeight);
        Demand potentialDemand = demandForward == null ? demandBackward : demandForward;
        // ticket is 1 at TicketPriceMin and 0 at TicketPriceMax; comf and spd are 0 at the minimum
        // and 1 at the maximum. None is clamped, so values beyond the ranges fall outside 0..1.
        float ticket = 1.0f - (ticketPricePerKm - potentialDemand.TicketPriceMin) / (potentialDemand.TicketPriceMax - potentialDemand.TicketPriceMin);
        float comf = (comfort - potentialDemand.ComfortMin) / (potentialDemand.ComfortMax - potentialDemand.ComfortMin);
        float spd = (speed - potentialDemand.SpeedMin) / (potentialDemand.SpeedMax - potentialDemand.SpeedMin);
        // The station's debug fields are reset first, so a missing direction reports 0.
        from.PoolThresholdForward = 0;
        from.PoolThresholdBackward = 0;
        bool empty = true;
        int countForward = 0;

        if (demandForward != null)
        {
            demandForward.UpdateDemandPool(true);
            // The reachable share is the vehicle score's position between scoreMin and scoreMax,
            // clamped to 0..1. For example, scores 80 to 120 with a vehicle at 110 give 0.75. With
            // capacity 200 and 120 waiting, min(120, 150) = 120 are taken, and the threshold is
            // 50.
            float poolCapacity = Mathf.Clamp01((vehicleScore - demandForward.scoreMin) / (demandForward.scoreMax - demandForward.scoreMin));
            countForward = (int)Mathf.Min(demandForward.poolForward, poolCapacity * demandForward.poolCapacityForward);
            from.PoolThresholdForward = (1.0f - poolCapacity) * demandForward.poolCapacityForward;
            // This sets empty from the forward pool alone. The backward block can only clear it.
            if (demandForward.poolForward == demandForward.poolCapacityForward)
            {
                empty = true;
            }
            else
            {
                empty = false;
            }
        }
        int countBackward = 0;
        if (demandBackward != null)
        {
            demandBackward.UpdateDemandPool(false);
            float poolCapacity = Mathf.Clamp01((vehicleScore - demandBackward.scoreMin) / (demandBackward.scoreMax - demandBackward.scoreMin));
            countBackward = (int)Mathf.Min(demandBackward.poolBackward, poolCapacity * demandBackward.poolCapacityBackward);
            from.PoolThresholdBackward = (1.0f - poolCapacity) * demandBackward.poolCapacityBackward;
            if (demandBackward.poolBackward < demandBackward.poolCapacityBackward)
            {
                empty = false;
            }
        }
        from.LastVehicleTicketPrice = ticketPrice / distance;
        from.LastVehicleComfort = comfort;
        from.LastVehicleSpeed = speed;
        from.LastVehicleScore = vehicleScore;
        from.LoadedForward = 0;
        from.LoadedBackward = 0;
        int count = countForward + countBackward;
        // Nothing to load: there is no Revert, and passengers and maxCount are left unchanged.
        if (count <= 0)
        {
            from.OnUpdateDebugText?.Invoke();
            return (empty, ticket, comf, spd, null, 0);
        }
        // When both directions together exceed the room left, each first gets its proportional
        // share rounded down. The rest is handed out one at a time, forward first, never past
        // either direction's count. For example, 30 forward and 10 backward into 25 give 18 and 6,
        // then 19 and 6. The loop ends because the two counts exceed maxCount.
        if (count > maxCount)
        {
            int countForward2 = (maxCount * countForward) / count;
            int countBackward2 = (maxCount * countBackward) / count;
            Assert.IsTrue(countForward2 <= countForward);
            Assert.IsTrue(countBackward2 <= countBackward);
            count = countForward2 + countBackward2;
            while (true)
            {
                if (count == maxCount)
                {
                    break;
                }
                if (countForward2 < countForward)
                {
                    ++countForward2;
                    ++count;
                }
                if (count == maxCount)
                {
                    break;
                }
                if (countBackward2 < countBackward)
                {
                    ++countBackward2;
                    ++count;
                }
            }
            countForward = countForward2;
            countBackward = countBackward2;
        }
        from.LoadedForward = countForward;
        from.LoadedBackward = countBackward;
        from.OnUpdateDebugText?.Invoke();

        // Changes are collected before any is applied, so the same lists can be replayed in
        // reverse by the Revert delegate.
        List<(Demand, int)> forwardDemandChange = new List<(Demand, int)>();
        List<(Demand, int)> backwardDemandChange = new List<(Demand, int)>();

        // The forward demand loses the full count. Each ancestor and descendant that starts or
        // ends at the loading station also loses up to that count, so the draw shows in every leg
        // of the split touching this station.
        if (countForward > 0)
        {
            forwardDemandChange.Add((demandForward, countForward));
            // Ancestors are matched only against the loading station from. Their forward pool is
            // used when they start there, and their backward pool when they end there.
            for (Demand p = demandForward.parent;p!=null;p=p.parent)
            {
                if (p.from == from.GlobalStationIndex)
                {
                    forwardDemandChange.Add((p, Mathf.Min((int)p.poolForward, countForward)));
                }
                else if (p.to == from.GlobalStationIndex)
                {
                    backwardDemandChange.Add((p, Mathf.Min((int)p.poolBackward, countForward)));
                }
            }
            foreach (Demand demand in demandForward.children)
            {
                ChangeChildrenPool(demand, from.GlobalStationIndex, countForward, forwardDemandChange, backwardDemandChange);
            }
        }

        // The backward demand is handled the same way with its own count. Its relatives are still
        // matched against the loading station, not against to.
        if (countBackward > 0)
        {
            backwardDemandChange.Add((demandBackward, countBackward));
            for (Demand p = demandBackward.parent;p!=null;p=p.parent)
            {
                if (p.from == from.GlobalStationIndex)
                {
                    forwardDemandChange.Add((p, Mathf.Min((int)p.poolForward, countBackward)));
                }
                else if (p.to == from.GlobalStationIndex)
                {
                    backwardDemandChange.Add((p, Mathf.Min((int)p.poolBackward, countBackward)));
                }
            }
            foreach (Demand child in demandBackward.children)
            {
                ChangeChildrenPool(child, from.GlobalStationIndex, countBackward, forwardDemandChange, backwardDemandChange);
            }
        }

        // Each pool drops, transfered rises by the same amount, and OnTransfered reports the new
        // total.
        foreach ((Demand, int) p in forwardDemandChange)
        {
            p.Item1.poolForward -= p.Item2;
            p.Item1.transfered += p.Item2;
            p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
        }
        foreach ((Demand, int) p in backwardDemandChange)
        {
            p.Item1.poolBackward -= p.Item2;
            p.Item1.transfered += p.Item2;
            p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
        }

        // The closure captures both lists and later adds exactly the recorded amounts back while
        // subtracting them from transfered. It does not clamp pools, and the passenger entry and
        // maxCount are left to the caller.
        Revert revert = new Revert(() =>
            {
                foreach ((Demand, int) p in forwardDemandChange)
                {
                    p.Item1.poolForward += p.Item2;
                    p.Item1.transfered -= p.Item2;
                    p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
                }
                foreach ((Demand, int) p in backwardDemandChange)
                {
                    p.Item1.poolBackward += p.Item2;
                    p.Item1.transfered -= p.Item2;
                    p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
                }
            });

        // Forward and backward people share one entry with origin from, destination to and the
        // price per km. maxCount shrinks by the number loaded.
        Vehicle.Passenger passenger;
        passenger.origin = from;
        passenger.ticketPrice = ticketPrice / distance;
        passenger.count = count;
        passenger.destination = to;
        passengers.Add(passenger);
        maxCount -= count;
        return (empty, ticket, comf, spd, revert, countForward + countBackward);
    }

    /// <summary>
    /// Rich passengers are scored with the vehicle's Comfort1 against the rich table and weights.
    /// </summary>
    public static (bool, float, float, float, Revert, int) TakeRichPeople(List<Vehicle.Passenger> passengers, Station from, Station to, Vehicle vehicle, float ticketPrice, ref int maxCount)
    {
        return TakePeople(passengers, from, to, ticketPrice, ref maxCount, vehicle.Comfort1, vehicle.Speed, richDemands, GameData.Data.Demand.Rich);
    }

    /// <summary>
    /// Poor passengers are scored with the vehicle's Comfort2 against the poor table and weights.
    /// </summary>
    public static (bool, float, float, float, Revert, int) TakePoorPeople(List<Vehicle.Passenger> passengers, Station from, Station to, Vehicle vehicle, float ticketPrice, ref int maxCount)
    {
        return TakePeople(passengers, from, to, ticketPrice, ref maxCount, vehicle.Comfort2, vehicle.Speed, poorDemands, GameData.Data.Demand.Poor);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    private static (float, int) CalcIdealTicketPricePeople(Station from, Station to, int capacity, float comfort, float speed, TravelType travelType, Dictionary<int, Demand>[] demands, DemandGroupData groupData)
    {
        // Estimates the ticket price at which a vehicle of this capacity would just fill up, and
        // how many people gather in one trip cycle. It first finds the score that makes enough of
        // the pools reachable to match capacity. It then solves CalculateVehicleScore for the
        // price at that score.
        demands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demandForward);
        demands[to.GlobalStationIndex].TryGetValue(from.GlobalStationIndex, out var demandBackward);
        if (demandForward == null && demandBackward == null)
        {
            return (-1, 0);
        }

        // A travel type not listed keeps a stop time of 0.
        float stopTimeRealSecs = 0;
        switch (travelType)
        {
            case TravelType.Road:stopTimeRealSecs = GameData.Data.BusStopTimeRealSecs; break;
            case TravelType.Rail:stopTimeRealSecs = GameData.Data.TrainStopTimeRealSecs; break;
            case TravelType.Air:stopTimeRealSecs = GameData.Data.PlaneStopTimeRealSecs; break;
        }
        float distance = Map.CityDistance(travelType, from.GlobalStationIndex, to.GlobalStationIndex);
        // Travel time at the vehicle's speed plus one stop, doubled, in real seconds. Dividing by
        // RealSecsPerGameDay below gives game days. For example, 120 s at 60 s per day is 2 days,
        // so 65 a day yields 130 people, capped at the pool capacity.
        float gameStopTime = ((distance / (speed * GameData.Data.GameMovingSpeedPerRealSec)) + stopTimeRealSecs) * 2;
        // kmDistance is the demand's stored distance, used for pricing; distance is this travel
        // type's map distance, used for timing.
        float kmDistance = demandForward != null ? demandForward.distance : demandBackward.distance;
        float score;
        int passengerCount;
        if (demandForward != null && demandBackward != null)
        {
            demandForward.UpdateDemandPool(true);
            demandBackward.UpdateDemandPool(true);
            (float, float, float, float) minScoreDemand, maxScoreDemand;
            // Each tuple is (scoreMin, scoreMax, pool capacity, daily income ×
            // poolCapacityFactor). minScoreDemand is the direction with the lower scoreMin.
            if (demandForward.scoreMin <= demandBackward.scoreMin)
            {
                minScoreDemand = (demandForward.scoreMin, demandForward.scoreMax, demandForward.poolCapacityForward, demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor);
                maxScoreDemand = (demandBackward.scoreMin, demandBackward.scoreMax, demandBackward.poolCapacityBackward, demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor);
            }
            else
            {
                maxScoreDemand = (demandForward.scoreMin, demandForward.scoreMax, demandForward.poolCapacityForward, demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor);
                minScoreDemand = (demandBackward.scoreMin, demandBackward.scoreMax, demandBackward.poolCapacityBackward, demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor);
            }
            // Expected people: what each direction gathers during the cycle, each capped at its
            // capacity, then summed.
            int countMin = (int)Mathf.Min(minScoreDemand.Item3, gameStopTime * minScoreDemand.Item4 / GameData.Data.RealSecsPerGameDay);
            int countMax = (int)Mathf.Min(maxScoreDemand.Item3, gameStopTime * maxScoreDemand.Item4 / GameData.Data.RealSecsPerGameDay);
            passengerCount = countMin + countMax;
            // When the score ranges overlap, the seats reachable at a score are the sum of both
            // demands' shares. That is a piecewise linear curve with breaks at the four range
            // ends, sorted into vals. The loop stops at the first break where reachable seats
            // reach capacity and interpolates within that segment; otherwise the higher scoreMax
            // is kept.
            if (maxScoreDemand.Item1 < minScoreDemand.Item2)
            {
                float[] vals = new float[4];
                vals[0] = minScoreDemand.Item1;
                vals[1] = maxScoreDemand.Item1;
                if (minScoreDemand.Item2 < maxScoreDemand.Item2)
                {
                    vals[2] = minScoreDemand.Item2;
                    vals[3] = maxScoreDemand.Item2;
                }
                else
                {
                    vals[2] = maxScoreDemand.Item2;
                    vals[3] = minScoreDemand.Item2;
                }
                // For example, take ranges 80–120 and 100–140, each with capacity 100, and a
                // 120-seat vehicle. At 100 the seats are 50, and at 120 they are 100 + 50 = 150.
                // So score = (120 − 50) / (150 − 50) × 20 + 100 = 114.
                float prevScore = vals[0];
                float prevCapacity = 0;
                score = Mathf.Max(minScoreDemand.Item2, maxScoreDemand.Item2);
                for(int i=1;i<4;++i)
                {
                    float minScore1 = Mathf.Clamp01((vals[i] - minScoreDemand.Item1) / (minScoreDemand.Item2 - minScoreDemand.Item1));
                    float maxScore1 = Mathf.Clamp01((vals[i] - maxScoreDemand.Item1) / (maxScoreDemand.Item2 - maxScoreDemand.Item1));
                    float scoreCapacity = minScore1 * minScoreDemand.Item3 + maxScore1 * maxScoreDemand.Item3;
                    if (scoreCapacity >= capacity)
                    {
                        score = (capacity - prevCapacity) / (scoreCapacity - prevCapacity) * (vals[i] - prevScore) + prevScore;
                        break;
                    }
                    prevScore = vals[i];
                    prevCapacity = scoreCapacity;
                }
            }
            else
            {
                // With disjoint ranges, the lower demand is filled first along its own range, and
                // seats beyond its capacity go along the higher range. For example, take 80–100
                // and 110–130, each with capacity 100, and 150 seats. Then score = 50 / 100 × 20 +
                // 110 = 120.
                if (capacity <= minScoreDemand.Item3)
                {
                    score = (capacity / minScoreDemand.Item3) * (minScoreDemand.Item2 - minScoreDemand.Item1) + minScoreDemand.Item1;
                }
                else
                {
                    score = ((capacity - minScoreDemand.Item3) / maxScoreDemand.Item3) * (maxScoreDemand.Item2 - maxScoreDemand.Item1) + maxScoreDemand.Item1;
                }
            }
        }
        else if (demandForward != null)
        {
            // A single direction scales linearly. For example, 50 seats of a 200 capacity over
            // 80–120 give 90.
            score = (capacity / demandForward.poolCapacityForward) * (demandForward.scoreMax - demandForward.scoreMin) + demandForward.scoreMin;
            passengerCount = (int)Mathf.Min(demandForward.poolCapacityForward, gameStopTime * demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor / GameData.Data.RealSecsPerGameDay);
        }
        else
        {
            score = (capacity / demandBackward.poolCapacityBackward) * (demandBackward.scoreMax - demandBackward.scoreMin) + demandBackward.scoreMin;
            passengerCount = (int)Mathf.Min(demandBackward.poolCapacityBackward, gameStopTime * demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor / GameData.Data.RealSecsPerGameDay);
        }

        // Inverting CalculateVehicleScore gives the price per km that yields exactly score, which
        // is then scaled by kmDistance / distance. For example, comfort and speed terms of 25 and
        // a score of 114 give (125 − 114) × 0.01 = 0.11 per km.
        float tp = (((100.0f + comfort * groupData.ComfortWeight + speed * groupData.SpeedWeight) - score) * 0.01f) * kmDistance / distance;

        return (tp, passengerCount);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float, int) CalcIdealTicketPricePoorPeople(Station from, Station to, VehicleType vehicleType)
    {
        // The VehicleType overload uses the second-class figures, Capacity2 and Comfort2, for poor
        // passengers.
        return CalcIdealTicketPricePeople(from, to, vehicleType.Capacity2, vehicleType.Comfort2, vehicleType.Speed, vehicleType.TravelType, poorDemands, GameData.Data.Demand.Poor);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float, int) CalcIdealTicketPricePoorPeople(Station from, Station to, int capacity, float comfort, float speed, TravelType travelType)
    {
        return CalcIdealTicketPricePeople(from, to, capacity, comfort, speed, travelType, poorDemands, GameData.Data.Demand.Poor);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float, int) CalcIdealTicketPriceRichPeople(Station from, Station to, VehicleType vehicleType)
    {
        // The VehicleType overload uses the first-class figures, Capacity1 and Comfort1, for rich
        // passengers.
        return CalcIdealTicketPricePeople(from, to, vehicleType.Capacity1, vehicleType.Comfort1, vehicleType.Speed, vehicleType.TravelType, richDemands, GameData.Data.Demand.Rich);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float, int) CalcIdealTicketPriceRichPeople(Station from, Station to, int capacity, float comfort, float speed, TravelType travelType)
    {
        return CalcIdealTicketPricePeople(from, to, capacity, comfort, speed, travelType, richDemands, GameData.Data.Demand.Rich);
    }

    /// <summary>
    /// Cargo version of TakePeople. It has the same forward and backward draw, proportional split,
    /// relative updates and Revert. The score has no comfort term, the tuple has no comfort value,
    /// and the station reports a comfort of 1.
    /// </summary>
    public static (bool, float, float, Revert, int) TakeCargo(List<Vehicle.Passenger> passengers, Station from, Station to, Vehicle vehicle, float ticketPrice, ref int maxCount)
    {
        cargoDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demandForward);
        cargoDemands[to.GlobalStationIndex].TryGetValue(from.GlobalStationIndex, out var demandBackward);
        if (demandForward == null && demandBackward == null)
        {
            return (true, 0, 0, null, -1);
        }
        float speed = vehicle.Speed;
        DemandGroupData groupData = GameData.Data.Demand.Cargo;
        float distance = demandForward != null ? demandForward.distance : demandBackward.distance;
        float ticketPricePerKm = ticketPrice / distance;
        float vehicleScore = CalculateCargoVehicleScore(ticketPricePerKm, speed, groupData.SpeedWeight);
        Demand potentialDemand = demandForward == null ? demandBackward : demandForward;
        // ticket and spd are normalised like in TakePeople, unclamped, against the forward demand
        // when present.
        float ticket = 1.0f - (ticketPricePerKm - potentialDemand.TicketPriceMin) / (potentialDemand.TicketPriceMax - potentialDemand.TicketPriceMin);
        float spd = (speed - potentialDemand.SpeedMin) / (potentialDemand.SpeedMax - potentialDemand.SpeedMin);
        from.PoolThresholdForward = 0;
        from.PoolThresholdBackward = 0;
        bool empty = true;
        int countForward = 0;

        if (demandForward != null)
        {
            demandForward.UpdateDemandPool(true);
            // The reachable share is the cargo score's position between scoreMin and scoreMax,
            // clamped to 0..1.
            float poolCapacity = Mathf.Clamp01((vehicleScore - demandForward.scoreMin) / (demandForward.scoreMax - demandForward.scoreMin));
            countForward = (int)Mathf.Min(demandForward.poolForward, poolCapacity * demandForward.poolCapacityForward);
            from.PoolThresholdForward = (1.0f - poolCapacity) * demandForward.poolCapacityForward;
            if (demandForward.poolForward == demandForward.poolCapacityForward)
            {
                empty = true;
            }
            else
            {
                empty = false;
            }
        }
        int countBackward = 0;
        if (demandBackward != null)
        {
            demandBackward.UpdateDemandPool(false);
            float poolCapacity = Mathf.Clamp01((vehicleScore - demandBackward.scoreMin) / (demandBackward.scoreMax - demandBackward.scoreMin));
            countBackward = (int)Mathf.Min(demandBackward.poolBackward, poolCapacity * demandBackward.poolCapacityBackward);
            from.PoolThresholdBackward = (1.0f - poolCapacity) * demandBackward.poolCapacityBackward;
            if (demandBackward.poolBackward < demandBackward.poolCapacityBackward)
            {
                empty = false;
            }
        }
        from.LastVehicleTicketPrice = ticketPrice / distance;
        from.LastVehicleComfort = 1;
        from.LastVehicleSpeed = speed;
        from.LastVehicleScore = vehicleScore;
        from.LoadedForward = 0;
        from.LoadedBackward = 0;
        int count = countForward + countBackward;
        if (count <= 0)
        {
            from.OnUpdateDebugText?.Invoke();
            return (empty, ticket, spd, null, 0);
        }
        // Same split as TakePeople: floored proportional shares first, then single units, forward
        // first, until maxCount is reached.
        if (count > maxCount)
        {
            int countForward2 = (maxCount * countForward) / count;
            int countBackward2 = (maxCount * countBackward) / count;
            Assert.IsTrue(countForward2 <= countForward);
            Assert.IsTrue(countBackward2 <= countBackward);
            count = countForward2 + countBackward2;
            while (true)
            {
                if (count == maxCount)
                {
                    break;
                }
                if (countForward2 < countForward)
                {
                    ++countForward2;
                    ++count;
                }
                if (count == maxCount)
                {
                    break;
                }
                if (countBackward2 < countBackward)
                {
                    ++countBackward2;
                    ++count;
                }
            }
            countForward = countForward2;
            countBackward = countBackward2;
        }
        from.LoadedForward = countForward;
        from.LoadedBackward = countBackward;
        from.OnUpdateDebugText?.Invoke();

        List<(Demand, int)> forwardDemandChange = new List<(Demand, int)>();
        List<(Demand, int)> backwardDemandChange = new List<(Demand, int)>();

        // Legs of the same split lose cargo the same way people are taken in TakePeople, matched
        // against the loading station.
        if (countForward > 0)
        {
            forwardDemandChange.Add((demandForward, countForward));
            for (Demand p = demandForward.parent;p!=null;p=p.parent)
            {
                if (p.from == from.GlobalStationIndex)
                {
                    forwardDemandChange.Add((p, Mathf.Min((int)p.poolForward, countForward)));
                }
                else if (p.to == from.GlobalStationIndex)
                {
                    backwardDemandChange.Add((p, Mathf.Min((int)p.poolBackward, countForward)));
                }
            }
            foreach (Demand demand in demandForward.children)
            {
                ChangeChildrenPool(demand, from.GlobalStationIndex, countForward, forwardDemandChange, backwardDemandChange);
            }
        }
        if (countBackward > 0)
        {
            backwardDemandChange.Add((demandBackward, countBackward));
            for (Demand p = demandBackward.parent;p!=null;p=p.parent)
            {
                if (p.from == from.GlobalStationIndex)
                {
                    forwardDemandChange.Add((p, Mathf.Min((int)p.poolForward, countBackward)));
                }
                else if (p.to == from.GlobalStationIndex)
                {
                    backwardDemandChange.Add((p, Mathf.Min((int)p.poolBackward, countBackward)));
                }
            }
            foreach (Demand child in demandBackward.children)
            {
                ChangeChildrenPool(child, from.GlobalStationIndex, countBackward, forwardDemandChange, backwardDemandChange);
            }
        }

        foreach ((Demand, int) p in forwardDemandChange)
        {
            p.Item1.poolForward -= p.Item2;
            p.Item1.transfered += p.Item2;
            p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
        }
        foreach ((Demand, int) p in backwardDemandChange)
        {
            p.Item1.poolBackward -= p.Item2;
            p.Item1.transfered += p.Item2;
            p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
        }

        // Undoes exactly the recorded pool and transfered changes; the passenger entry and
        // maxCount stay with the caller.
        Revert revert = new Revert(() =>
            {
                foreach ((Demand, int) p in forwardDemandChange)
                {
                    p.Item1.poolForward += p.Item2;
                    p.Item1.transfered -= p.Item2;
                    p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
                }
                foreach ((Demand, int) p in backwardDemandChange)
                {
                    p.Item1.poolBackward += p.Item2;
                    p.Item1.transfered -= p.Item2;
                    p.Item1.OnTransfered?.Invoke(p.Item1.transfered);
                }
            });

        Vehicle.Passenger passenger;
        passenger.origin = from;
        passenger.ticketPrice = ticketPrice / distance;
        passenger.count = count;
        passenger.destination = to;
        passengers.Add(passenger);
        maxCount -= count;
        return (empty, ticket, spd, revert, countForward + countBackward);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float,int) CalcIdealTicketPriceCargo(Station from, Station to, VehicleType vehicleType)
    {
        // Cargo uses Capacity2, the same capacity field as poor passengers.
        return CalcIdealTicketPriceCargo(from, to, vehicleType.Capacity2, vehicleType.Speed, vehicleType.TravelType);
    }

    // Returns -1, 0 if there's no demand anywhere at all between the two cities.
    public static (float,int) CalcIdealTicketPriceCargo(Station from, Station to, int capacity, float speed, TravelType travelType)
    {
        // Same estimate as CalcIdealTicketPricePeople, on the cargo table and with a score that
        // has no comfort term.
        cargoDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demandForward);
        cargoDemands[to.GlobalStationIndex].TryGetValue(from.GlobalStationIndex, out var demandBackward);
        if (demandForward == null && demandBackward == null)
        {
            return (-1, 0);
        }

        float stopTimeRealSecs = 0;
        switch (travelType)
        {
            case TravelType.Road:stopTimeRealSecs = GameData.Data.BusStopTimeRealSecs; break;
            case TravelType.Rail:stopTimeRealSecs = GameData.Data.TrainStopTimeRealSecs; break;
            case TravelType.Air:stopTimeRealSecs = GameData.Data.PlaneStopTimeRealSecs; break;
        }
        float distance = Map.CityDistance(travelType, from.GlobalStationIndex, to.GlobalStationIndex);
        float gameStopTime = ((distance / (speed * GameData.Data.GameMovingSpeedPerRealSec)) + stopTimeRealSecs) * 2;
        float kmDistance = demandForward != null ? demandForward.distance : demandBackward.distance;
        float score;
        int passengerCount;
        if (demandForward != null && demandBackward != null)
        {
            demandForward.UpdateDemandPool(true);
            demandBackward.UpdateDemandPool(true);
            (float, float, float, float) minScoreDemand, maxScoreDemand;
            if (demandForward.scoreMin <= demandBackward.scoreMin)
            {
                minScoreDemand = (demandForward.scoreMin, demandForward.scoreMax, demandForward.poolCapacityForward, demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor);
                maxScoreDemand = (demandBackward.scoreMin, demandBackward.scoreMax, demandBackward.poolCapacityBackward, demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor);
            }
            else
            {
                maxScoreDemand = (demandForward.scoreMin, demandForward.scoreMax, demandForward.poolCapacityForward, demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor);
                minScoreDemand = (demandBackward.scoreMin, demandBackward.scoreMax, demandBackward.poolCapacityBackward, demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor);
            }
            int countMin = (int)Mathf.Min(minScoreDemand.Item3, gameStopTime * minScoreDemand.Item4 / GameData.Data.RealSecsPerGameDay);
            int countMax = (int)Mathf.Min(maxScoreDemand.Item3, gameStopTime * maxScoreDemand.Item4 / GameData.Data.RealSecsPerGameDay);
            passengerCount = countMin + countMax;
            // Overlapping ranges: walk the sorted breakpoints and interpolate where reachable
            // capacity first meets the vehicle's capacity.
            if (maxScoreDemand.Item1 < minScoreDemand.Item2)
            {
                float[] vals = new float[4];
                vals[0] = minScoreDemand.Item1;
                vals[1] = maxScoreDemand.Item1;
                if (minScoreDemand.Item2 < maxScoreDemand.Item2)
                {
                    vals[2] = minScoreDemand.Item2;
                    vals[3] = maxScoreDemand.Item2;
                }
                else
                {
                    vals[2] = maxScoreDemand.Item2;
                    vals[3] = minScoreDemand.Item2;
                }
                float prevScore = vals[0];
                float prevCapacity = 0;
                score = Mathf.Max(minScoreDemand.Item2, maxScoreDemand.Item2);
                for(int i=1;i<4;++i)
                {
                    float minScore1 = Mathf.Clamp01((vals[i] - minScoreDemand.Item1) / (minScoreDemand.Item2 - minScoreDemand.Item1));
                    float maxScore1 = Mathf.Clamp01((vals[i] - maxScoreDemand.Item1) / (maxScoreDemand.Item2 - maxScoreDemand.Item1));
                    float scoreCapacity = minScore1 * minScoreDemand.Item3 + maxScore1 * maxScoreDemand.Item3;
                    if (scoreCapacity >= capacity)
                    {
                        score = ((capacity - prevCapacity) / (scoreCapacity - prevCapacity)) * (vals[i] - prevScore) + prevScore;
                        break;
                    }
                    prevScore = vals[i];
                    prevCapacity = scoreCapacity;
                }
            }
            else
            {
                if (capacity <= minScoreDemand.Item3)
                {
                    score = (capacity / minScoreDemand.Item3) * (minScoreDemand.Item2 - minScoreDemand.Item1) + minScoreDemand.Item1;
                }
                else
                {
                    score = ((capacity - minScoreDemand.Item3) / maxScoreDemand.Item3) * (maxScoreDemand.Item2 - maxScoreDemand.Item1) + maxScoreDemand.Item1;
                }
            }
        }
        else if (demandForward != null)
        {
            score = (capacity / demandForward.poolCapacityForward) * (demandForward.scoreMax - demandForward.scoreMin) + demandForward.scoreMin;
            passengerCount = (int)Mathf.Min(demandForward.poolCapacityForward, gameStopTime * demandForward.totalIncomePerDayForward * demandForward.poolCapacityFactor / GameData.Data.RealSecsPerGameDay);
        }
        else
        {
            score = (capacity / demandBackward.poolCapacityBackward) * (demandBackward.scoreMax - demandBackward.scoreMin) + demandBackward.scoreMin;
            passengerCount = (int)Mathf.Min(demandBackward.poolCapacityBackward, gameStopTime * demandBackward.totalIncomePerDayBackward * demandBackward.poolCapacityFactor / GameData.Data.RealSecsPerGameDay);
        }

        // The cargo score is inverted to (100 + speed × SpeedWeight − score) / 100 per km, then
        // scaled by kmDistance / distance.
        float tp = (((100.0f + speed * GameData.Data.Demand.Cargo.SpeedWeight) - score) * 0.01f) * kmDistance / distance;

        return (tp, passengerCount);
    }
    
    public static void DecreacePopularityRich(Station from, Station to, int count, Player player)
    {

    }

    public static void DecreacePopularityPoor(Station from, Station to, int count, Player player)
    {

    }

    /// <summary>
    /// Forward daily income truncated to whole people, or 0 with no from→to demand. It reads the
    /// stored value without refreshing it, unlike DemandRich.
    /// </summary>
    public static int IncomeRich(Station from, Station to)
    {
        if (richDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            return (int)demand.totalIncomePerDayForward;
        }
        return 0;
    }

    public static int IncomePoor(Station from, Station to)
    {
        if (poorDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            return (int)demand.totalIncomePerDayForward;
        }
        return 0;
    }

    public static int IncomeCargo(Station from, Station to)
    {
        if (cargoDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            return (int)demand.totalIncomePerDayForward;
        }
        return 0;
    }

    /// <summary>
    /// Returns the from→to demand after refreshing both directions. Pools are refilled first at the
    /// old income, then income and capacity are recomputed from current station state. Returns null
    /// when only to→from exists.
    /// </summary>
    public static Demand DemandRich(Station from, Station to)
    {
        if (richDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            demand.UpdateDemandPool(true);
            demand.UpdateDemandPool(false);
            demand.UpdateDemandIncome(from, to, false, true);
            demand.UpdateDemandIncome(from, to, false, false);
            return demand;
        }
        return null;
    }

    public static Demand DemandPoor(Station from, Station to)
    {
        if (poorDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            demand.UpdateDemandPool(true);
            demand.UpdateDemandPool(false);
            demand.UpdateDemandIncome(from, to, false, true);
            demand.UpdateDemandIncome(from, to, false, false);
            return demand;
        }
        return null;
    }

    public static Demand DemandCargo(Station from, Station to)
    {
        if (cargoDemands[from.GlobalStationIndex].TryGetValue(to.GlobalStationIndex, out var demand))
        {
            demand.UpdateDemandPool(true);
            demand.UpdateDemandPool(false);
            // cargo is true here, so modifiers apply their CargoFactors.
            demand.UpdateDemandIncome(from, to, true, true);
            demand.UpdateDemandIncome(from, to, true, false);
            return demand;
        }
        return null;
    }

    /// <summary>
    /// Shortest distance between two stations over a graph where each pair is linked by the
    /// shortest of road, rail and, when both have airports, straight-line distance. Stations go
    /// through a FIFO queue and are requeued whenever their distance drops, so one can be processed
    /// several times, each pass scanning all stations. Returns float.MaxValue when to is
    /// unreachable.
    /// </summary>
    float FindShortestPath(int from, int to)
    {
        var stations = World.Instance.Stations;
        int count = stations.Length;
        float[] nextA = new float[count];
        for (int i=0;i<count;++i)
        {
            nextA[i] = float.MaxValue;
        }
        nextA[from] = 0;
        List<int> indices = new List<int>(){from};
        while(indices.Count>0)
        {
            int index = indices[0];
            indices.RemoveAt(0);
            for (int i=0;i<count;++i)
            {
                float distance = float.MaxValue;
                // A non-positive value means no link of that kind. distance stays at
                // float.MaxValue when no kind links the pair, including a station with itself.
                float tempDist = Map.CityDistance(Map.cityRoadDistances, index, i);
                if (tempDist > 0)
                {
                    distance = tempDist;
                }
                tempDist = Map.CityDistance(Map.cityRailDistances, index, i);
                if (tempDist > 0)
                {
                    distance = Mathf.Min(tempDist, distance);
                }
                if (stations[index].HasAirport && stations[i].HasAirport)
                {
                    // Air links use the straight line between the two cities' map positions.
                    tempDist = Vector2.Distance(Map.cities[index].position, Map.cities[i].position);
                    if (tempDist > 0)
                    {
                        distance = Mathf.Min(tempDist, distance);
                    }
                }
                if (distance < float.MaxValue)
                {
                    float d = nextA[i];
                    float newD = nextA[index] + distance;
                    if (newD < d)
                    {
                        nextA[i] = newD;
                        indices.Add(i);
                    }
                }
            }
        }
        return nextA[to];
    }

    void Swap(ref int a, ref int b)
    {
        int t = a;
        a = b;
        b = t;
    }

    /// <summary>
    /// Creates one leg of a split in this demand's own table. If from→to is taken, the leg is made
    /// as to→from; if both are taken, it returns null. The leg's distance class picks its income
    /// range and requirements, f becomes its pool capacity factor, and maxIncome caps its base
    /// income. The caller sets parent afterwards.
    /// </summary>
    Demand CreateChildDemand(int from, int to, float f, float maxIncome, DemandGroupData data, DemandCityData cityData)
    {
        var demands = rich ? richDemands : (cargo ? cargoDemands : poorDemands);
        if (demands[from].TryGetValue(to, out var demand))
        {
            if (demands[to].TryGetValue(from, out demand))
            {
                return null;
            }
            Swap(ref from, ref to);
        }

        float smallDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalSmallDistance : GameData.Data.Demand.SmallDistance;
        float mediumDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalMediumDistance : GameData.Data.Demand.MediumDistance;
        float distance = GetStationsDistance(from, to);
        if (distance <= smallDistance)
        {
            return GenerateDemand(demands[from], from, to, cityData.SmallDistanceIncomeMin, cityData.SmallDistanceIncomeMax, data, cityData, data.ShortDistanceRequirements, f, maxIncome, rich, cargo);
        }
        else if (distance <= mediumDistance)
        {
            return GenerateDemand(demands[from], from, to, cityData.MediumDistanceIncomeMin, cityData.MediumDistanceIncomeMax, data, cityData, data.MediumDistanceRequirements, f, maxIncome, rich, cargo);
        }
        else
        {
            return GenerateDemand(demands[from], from, to, cityData.LargeDistanceIncomeMin, cityData.LargeDistanceIncomeMax, data, cityData, data.LongDistanceRequirements, f, maxIncome, rich, cargo);
        }
    }

    /// <summary>
    /// Splits this demand through a hub station into legs from→station and station→to. It returns
    /// null when any path is missing or the detour through the station is too long. Otherwise it
    /// returns the legs that could be created, which may be none.
    /// </summary>
    internal List<Demand> SplitDemand(Station station)
    {
        var path = FindShortestPath(from, to);
        var pathA = FindShortestPath(from, station.GlobalStationIndex);
        var pathB = FindShortestPath(station.GlobalStationIndex, to);
        if (path == float.MaxValue || pathA == float.MaxValue || pathB == float.MaxValue)
        {
            return null;
        }

        // f is 1 when the station lies on the shortest path and shrinks with the detour, then is
        // rescaled so that 1/Hub.MaxDistance maps to 0. For example, MaxDistance 2, a path of 100
        // and a detour of 125 give 0.8, rescaled to (0.8 − 0.5) / 0.5 = 0.6. Detours of 200 or
        // more give no split.
        float f = path / (pathA + pathB);
        float df = 1.0f / GameData.Data.Hub.MaxDistance;
        f = (f - df) / (1 - df);
        if (f <= 0)
        {
            return null;
        }
        DemandGroupData data = cargo ? GameData.Data.Demand.Cargo : (rich ? GameData.Data.Demand.Rich : GameData.Data.Demand.Poor);
        DemandCityData cityData = null;
        // City factors come from the root demand's origin city, so every level of a split uses the
        // same city data. A size outside 0 to 2 leaves cityData null.
        Demand demand = this;
        while(demand.parent != null)
        {
            demand = demand.parent;
        }
        switch (Map.cities[demand.from].size)
        {
            case 0: cityData = data.SmallCity; break;
            case 1: cityData = data.MediumCity; break;
            case 2: cityData = data.LargeCity; break;
        }
        // Each leg's base income is capped at this demand's baseIncome × Hub.IncomeFactor.
        var incomeFactor = GameData.Data.Hub.IncomeFactor;
        Demand childA = CreateChildDemand(from, station.GlobalStationIndex, f, baseIncome * incomeFactor, data, cityData);
        Demand childB = CreateChildDemand(station.GlobalStationIndex, to, f, baseIncome * incomeFactor, data, cityData);
        // This local list shadows the field. Only the new legs are returned, while this.children
        // keeps every leg ever added.
        List<Demand> children = new List<Demand>();
        if (childA != null)
        {
            childA.parent = this;
            this.children.Add(childA);
            children.Add(childA);
        }
        if (childB != null)
        {
            childB.parent = this;
            this.children.Add(childB);
            children.Add(childB);
        }
        return children;
    }

    /// <summary>
    /// Removes a demand and its whole subtree. It unlinks the demand from its parent, deletes its
    /// table entry using from, to and the category flags, then recurses into each child. The loop
    /// runs over a copy because each recursive call removes the child from this list through its
    /// parent link.
    /// </summary>
    internal static void RemoveDemand(Demand demand)
    {
        if (demand.parent != null)
        {
            demand.parent.children.Remove(demand);
            demand.parent = null;
        }
        if (demand.cargo)
        {
            cargoDemands[demand.from].Remove(demand.to);
        }
        else if (demand.rich)
        {
            richDemands[demand.from].Remove(demand.to);
        }
        else
        {
            poorDemands[demand.from].Remove(demand.to);
        }
        foreach (Demand child in new List<Demand>(demand.children))
        {
            RemoveDemand(child);
        }
    }

    public static float PopularityPoor(int fromStationIndex, int toStationIndex, int playerIndex)
    {
        if (poorDemands[fromStationIndex] == null)
        {
            return 0;
        }
        foreach (var pair in poorDemands[fromStationIndex])
        {
            if (pair.Key == toStationIndex)
            {
                return 0;
            }
        }
        return 0;
    }

    public static float PopularityRich(int fromStationIndex, int toStationIndex, int playerIndex)
    {
        if (richDemands[fromStationIndex] == null)
        {
            return 0;
        }
        foreach (var pair in richDemands[fromStationIndex])
        {
            if (pair.Key == toStationIndex)
            {
                return 0;
            }
        }
        return 0;
    }

    /// <summary>
    /// True as soon as any row of any table has an entry. Every row must be non-null for this to
    /// run.
    /// </summary>
    public static bool DemandsExist
    {
        get
        {
            foreach (var d in poorDemands)
            {
                if (d.Count != 0)
                {
                    return true;
                }
            }
            foreach (var d in richDemands)
            {
                if (d.Count != 0)
                {
                    return true;
                }
            }
            foreach (var d in cargoDemands)
            {
                if (d.Count != 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Counts down each demand's incomeChangeWeeksLeft by one week. When it reaches zero, the pools
    /// are first refilled at the old income. Then a new no-bonus income is drawn around baseIncome,
    /// a new duration is drawn, and income and capacity are recomputed. Child legs are rerolled
    /// too, keeping their parent's bonus ratio.
    /// </summary>
    private static void TickWeekDemand(Dictionary<int, Demand>[] demands, bool cargo)
    {
        for (int index=0,count=demands.Length; index<count; ++index)
        {
            var demand = demands[index];
            Station fromStation = World.Instance.Stations[index];
            foreach (var p in demand)
            {
                var d = p.Value;
                if (--d.incomeChangeWeeksLeft == 0)
                {
                    Station toStation = World.Instance.Stations[p.Key];
                    d.UpdateDemandPool(true);
                    d.UpdateDemandPool(false);
                    d.incomePerDayNoBonus = d.baseIncome * (1 + UnityEngine.Random.Range(-d.baseIncomeChangeFactor, d.baseIncomeChangeFactor));
                    d.incomeChangeWeeksLeft = UnityEngine.Random.Range(GameData.Data.Demand.BaseIncomeDurationWeeksMin, GameData.Data.Demand.BaseIncomeDurationWeeksMax);
                    d.UpdateDemandIncome(fromStation, toStation, cargo, true);
                    d.UpdateDemandIncome(fromStation, toStation, cargo, false);
                }
            }
        }
    }

    /// <summary>
    /// Rich passes cargo false, so rich demands use the people factors of modifiers.
    /// </summary>
    internal static void TickWeek()
    {
        TickWeekDemand(poorDemands, false);
        TickWeekDemand(richDemands, false);
        TickWeekDemand(cargoDemands, true);
    }

    /// <summary>
    /// Reads or writes the fields through the same ordered Serialize(ref) calls, with some fields
    /// behind checks on serializer.Version. Data below version 38 has no identity fields, and
    /// SerializeStatic fills them from the table position. Below 41, poolCapacityFactor is set to
    /// 1. transfered and OnTransfered are not stored.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        if (serializer.Version >= 38)
        {
            serializer.Serialize(ref from);
            serializer.Serialize(ref to);
            serializer.Serialize(ref rich);
            serializer.Serialize(ref cargo);
        }
        serializer.Serialize(ref TicketPriceMin);
        serializer.Serialize(ref TicketPriceMax);
        serializer.Serialize(ref ComfortMin);
        serializer.Serialize(ref ComfortMax);
        serializer.Serialize(ref SpeedMin);
        serializer.Serialize(ref SpeedMax);
        serializer.Serialize(ref maxWaitTime);
        serializer.Serialize(ref baseIncome);
        serializer.Serialize(ref baseIncomeChangeFactor);
        serializer.Serialize(ref incomeChangeWeeksLeft);
        serializer.Serialize(ref incomePerDayNoBonus);
        serializer.Serialize(ref totalIncomePerDayForward);
        serializer.Serialize(ref totalIncomePerDayBackward);
        serializer.Serialize(ref distance);
        serializer.Serialize(ref scoreMin);
        serializer.Serialize(ref scoreMax);
        serializer.Serialize(ref poolCapacityForward);
        serializer.Serialize(ref poolCapacityBackward);
        serializer.Serialize(ref poolForward);
        serializer.Serialize(ref poolBackward);
        serializer.Serialize(ref lastUpdateForward);
        serializer.Serialize(ref lastUpdateBackward);
        if (serializer.Version >= 40)
        {
            serializer.Serialize(ref parent);
            serializer.Serialize(ref children);
        }
        if (serializer.Version >= 41)
        {
            serializer.Serialize(ref poolCapacityFactor);
        }
        else
        {
            poolCapacityFactor = 1;
        }
    }

    /// <summary>
    /// Writes the numeric state as name = value lines. Identity, flags and links are left out,
    /// since DumpStaticDemandArray already nests each demand under its origin and destination city
    /// sections.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue($"TicketPriceMin = {TicketPriceMin}");
        feedbackDump.AddValue($"TicketPriceMax = {TicketPriceMax}");
        feedbackDump.AddValue($"ComfortMin = {ComfortMin}");
        feedbackDump.AddValue($"ComfortMax = {ComfortMax}");
        feedbackDump.AddValue($"SpeedMin = {SpeedMin}");
        feedbackDump.AddValue($"SpeedMax = {SpeedMax}");
        feedbackDump.AddValue($"maxWaitTime = {maxWaitTime}");
        feedbackDump.AddValue($"baseIncome = {baseIncome}");
        feedbackDump.AddValue($"baseIncomeChangeFactor = {baseIncomeChangeFactor}");
        feedbackDump.AddValue($"incomeChangeWeeksLeft = {incomeChangeWeeksLeft}");
        feedbackDump.AddValue($"incomePerDayNoBonus = {incomePerDayNoBonus}");
        feedbackDump.AddValue($"totalIncomePerDayForward = {totalIncomePerDayForward}");
        feedbackDump.AddValue($"totalIncomePerDayBackward = {totalIncomePerDayBackward}");
        feedbackDump.AddValue($"distance = {distance}");
        feedbackDump.AddValue($"scoreMin = {scoreMin}");
        feedbackDump.AddValue($"scoreMax = {scoreMax}");
        feedbackDump.AddValue($"poolCapacityForward = {poolCapacityForward}");
        feedbackDump.AddValue($"poolCapacityBackward = {poolCapacityBackward}");
        feedbackDump.AddValue($"poolForward = {poolForward}");
        feedbackDump.AddValue($"poolBackward = {poolBackward}");
        feedbackDump.AddValue($"lastUpdateForward = {lastUpdateForward}");
        feedbackDump.AddValue($"lastUpdateBackward = {lastUpdateBackward}");
    }

    /// <summary>
    /// Saves or loads the three tables in the fixed order poor, rich, cargo, with each Demand
    /// serialized inside its dictionary.
    /// </summary>
    internal static void SerializeStatic(Serializer serializer)
    {
        SerializeDemandArray(serializer, ref poorDemands);
        SerializeDemandArray(serializer, ref richDemands);
        SerializeDemandArray(serializer, ref cargoDemands);

        // For older data, from, to, rich and cargo are rebuilt from where each demand sits: the
        // row index, the dictionary key and which table holds it.
        if (serializer.Version < 38)
        {
            // Fill empty demand keys
            for (int city=0;city<poorDemands.Length; ++city)
            {
                foreach(var pair in poorDemands[city])
                {
                    pair.Value.from = city;
                    pair.Value.to = pair.Key;
                    pair.Value.rich = false;
                    pair.Value.cargo = false;
                }
            }
            for (int city=0;city<richDemands.Length; ++city)
            {
                foreach(var pair in richDemands[city])
                {
                    pair.Value.from = city;
                    pair.Value.to = pair.Key;
                    pair.Value.rich = true;
                    pair.Value.cargo = false;
                }
            }
            for (int city=0;city<cargoDemands.Length; ++city)
            {
                foreach(var pair in cargoDemands[city])
                {
                    pair.Value.from = city;
                    pair.Value.to = pair.Key;
                    pair.Value.rich = false;
                    pair.Value.cargo = true;
                }
            }
        }
    }

    /// <summary>
    /// An array of dictionaries keyed by destination index, where each entry writes its key and
    /// then its Demand object.
    /// </summary>
    private static void SerializeDemandArray(Serializer serializer, ref Dictionary<int, Demand>[] demands)
    {
        serializer.SerializeArray(ref demands, (ref Dictionary<int, Demand> demand) =>
            serializer.SerializeDictionary(ref demand, (ref int i, ref Demand d) => { serializer.Serialize(ref i); serializer.Serialize(ref d); }));
    }

    /// <summary>
    /// Writes one section per category, nested by origin city name and then destination city name.
    /// </summary>
    public static void DumpStatic(FeedbackDump feedbackDump)
    {
        feedbackDump.BeginSection("PoorDemands");
        DumpStaticDemandArray(feedbackDump, poorDemands);
        feedbackDump.EndSection();
        feedbackDump.BeginSection("RichDemands");
        DumpStaticDemandArray(feedbackDump, richDemands);
        feedbackDump.EndSection();
        feedbackDump.BeginSection("CargoDemands");
        DumpStaticDemandArray(feedbackDump, cargoDemands);
        feedbackDump.EndSection();
    }

    /// <summary>
    /// Station index i is also used as an index into Map.cities, so the rows must line up with the
    /// city list.
    /// </summary>
    private static void DumpStaticDemandArray(FeedbackDump feedbackDump, Dictionary<int, Demand>[] demands)
    {
        for (int i = 0; i < demands.Length; i++)
        {
            feedbackDump.BeginSection(Map.cities[i].name);
            foreach (var pair in demands[i])
            {
                feedbackDump.BeginSection(Map.cities[pair.Key].name);
                pair.Value.Dump(feedbackDump);
                feedbackDump.EndSection();
            }
            feedbackDump.EndSection();
        }
    }
}
