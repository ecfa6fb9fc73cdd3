/*
 * Tracks one company's driver pay and strike state, alongside shared salary demands for bus
 * drivers, train drivers and pilots. Setup sets the three static demands to each type's minimum,
 * and TickMonth may shift each one by a random step within its configured bounds. A nested
 * DriverStrike game event holds the strike state, and destroying it clears its owner's Strike
 * field, so IsStrike turns false. Instance values and static demands are saved through separate
 * serializer methods.
 */
using System;
using UnityEngine;
using static Serializer;

/// <summary>
/// This is a class that represents drivers. It holds the global salary demand for each travel type, the player's
/// salary for these drivers and a possible driver strike.
/// </summary>
public class Drivers : SerializableObject
{
    public int GetCurrentSalary => CurrentSalary;
    public bool IsStrike => Strike != null;

    /// <summary>
    /// These are static, so every instance shares them; within this class, only Setup, TickMonth
    /// and SerializeStatic write them.
    /// </summary>
    internal static int CurrentBusDriverSalaryDemand;
    internal static int CurrentTrainDriverSalaryDemand;
    internal static int CurrentPilotSalaryDemand;

    internal int NextSalary;
    internal int CurrentSalary;
    internal DriverStrike Strike;
    internal bool StrikePaidOff;

    /// <summary>
    /// This is a game event that represents a driver's strike. It ends on its end day.
    /// </summary>
    public class DriverStrike : GameEvent
    {
        public Player Player => player;
        public int EndDay => endDay;
        public TravelType TravelType => travelType;

        public override Vector2? Position => null;
        public override int? DaysLeft => null;

        Drivers drivers;
        Player player;
        int endDay;
        TravelType travelType;

        public DriverStrike(LoadConstructor loadConstructor) : base(loadConstructor) { }

        internal DriverStrike(BaseEventData data, int endDay, Drivers drivers, Player player, TravelType travelType) : base(data) 
        {
            this.drivers = drivers;
            this.player = player;
            this.endDay = endDay;
            this.travelType = travelType;
        }

        protected override bool TickDay(int day)
        {
            // Returns true once the current day reaches or passes endDay: with endDay 30, day 29
            // gives false and day 30 gives true.
            return EndDay <= day;
        }

        protected override void Destroy()
        {
            base.Destroy();
            // Clearing the back-reference makes IsStrike on the owning Drivers report false after
            // the event ends.
            drivers.Strike = null;
        }

        protected override void Serialize(Serializer serializer)
        {
            // The serializer reads and writes in call order, so this sequence must stay the same
            // for saving and loading.
            serializer.Serialize(ref drivers);
            serializer.Serialize(ref player);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref travelType);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue("player = " + player.Name);
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue($"travelType = {travelType}");
        }
    }

    public Drivers(LoadConstructor loadConstructor)
    {
    }

    internal Drivers()
    {
    }

    internal static void Setup()
    {
        CurrentBusDriverSalaryDemand = GameData.Data.BusDrivers.MinSalaryDemand;
        CurrentTrainDriverSalaryDemand = GameData.Data.TrainDrivers.MinSalaryDemand;
        CurrentPilotSalaryDemand = GameData.Data.Pilots.MinSalaryDemand;
    }

    private static void GenerateSalaryDemand(ref int currentDemand, DriversData data)
    {
        // The month index is CurrentDay / 28 with integer division, and the demand changes only
        // when that index is a multiple of the period. With period 3, day 84 (month 3) changes and
        // day 112 (month 4) does not. A period of 0 or less is treated as 1, so every call changes
        // the demand.
        if ((World.Instance.CurrentDay / 28) % Mathf.Max(1, data.ChangePeriodMonths) == 0)
        {
            // The integer Range excludes its upper bound, so with MaxSalaryDemandChange 5 the step
            // is between -5 and 4.
            int randomChange = UnityEngine.Random.Range(-data.MaxSalaryDemandChange, data.MaxSalaryDemandChange);
            // The floor sits NeutralMoodRange above the minimum that Setup assigns, and the
            // ceiling is one below MaxSalaryDemand.
            currentDemand = Mathf.Clamp(currentDemand + randomChange, data.MinSalaryDemand + data.NeutralMoodRange, data.MaxSalaryDemand - 1);
        }
    }

    /// <summary>
    /// Will sometimes update the DriverSalaryDemand variables for each travel type.
    /// </summary>
    internal static void TickMonth()
    {
        GenerateSalaryDemand(ref CurrentBusDriverSalaryDemand, GameData.Data.BusDrivers);
        GenerateSalaryDemand(ref CurrentTrainDriverSalaryDemand, GameData.Data.TrainDrivers);
        GenerateSalaryDemand(ref CurrentPilotSalaryDemand, GameData.Data.Pilots);
    }

    void SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref NextSalary);
        serializer.Serialize(ref CurrentSalary);
        serializer.Serialize(ref Strike);
        serializer.Serialize(ref StrikePaidOff);
    }

    /// <summary>
    /// Static demands are not part of instance serialization; this method saves and loads them, in
    /// a fixed order.
    /// </summary>
    internal static void SerializeStatic(Serializer serializer)
    {
        serializer.Serialize(ref CurrentBusDriverSalaryDemand);
        serializer.Serialize(ref CurrentTrainDriverSalaryDemand);
        serializer.Serialize(ref CurrentPilotSalaryDemand);
    }
}
