/*
 * Runs the game's random world events: a static registry of live GameEvent objects, spawners that
 * roll against configured event data each month or day, and subclasses that change stations,
 * vehicles, map graphs or the fuel price while they last. TickAll drives everything. Holidays and
 * Semester first schedule new monthly events, then every live event is ticked by month, week and
 * day and destroyed when its tick returns true, and finally each day-based type's spawner runs.
 * Events enter through AddEvent and leave through RemoveEvent or a true tick result, and both
 * paths raise the static create and destroy notifications. Types that must find their own
 * instances again keep a second static list, which Reset clears and SerializeStatic saves after
 * the main list in a fixed order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every world event. It holds the configured data that created the event and an active
/// flag, and defines the month, week and day hooks that TickAll calls. A hook returns true when the
/// event is finished, and TickAll then calls Destroy and drops the event from the registry.
/// Subclasses add their own saved state through the protected Serialize override and their own
/// debug output through Dump.
/// </summary>
public abstract class GameEvent : Serializer.SerializableObject
{
    /// <summary>
    /// Read-only view of the registry that AddEvent fills and TickAll and RemoveEvent prune;
    /// callers see live changes but cannot alter the list through it.
    /// </summary>
    public static IReadOnlyList<GameEvent> Events => events;

    /// <summary>
    /// Raised by AddEvent after the event is already in the registry, so a handler that reads
    /// Events finds it there.
    /// </summary>
    public static event System.Action<GameEvent> OnEventCreate;

    /// <summary>
    /// Raised from Destroy. A subclass decides whether its own cleanup runs before or after this
    /// call, so handlers may see a map or station that is already restored, or one that is not yet
    /// restored.
    /// </summary>
    public static event System.Action<GameEvent> OnEventDestroy;

    public BaseEventData Data => data;

    public bool IsActive => isActive;

    /// <summary>
    /// World position used to place the event; the subclasses without a location (Holidays,
    /// Semester, FuelPriceChange) return null.
    /// </summary>
    public abstract Vector2? Position
    {
        get;
    }

    /// <summary>
    /// Per-instance notification, raised only by SetActive, so it fires each time the active flag
    /// is set, even when the value does not change.
    /// </summary>
    public event System.Action OnEventChanged;

    /// <summary>
    /// Days until the next milestone: until the start while the event is pending and until the end
    /// once it is active. The vehicle events return null.
    /// </summary>
    public abstract int? DaysLeft
    {
        get;
    }

    /// <summary>
    /// Subclass part of saving and loading. The base writes data and isActive first, so an override
    /// can already read Data (for example its Rail flag) while loading.
    /// </summary>
    protected abstract void Serialize(Serializer serializer);

    public abstract void Dump(FeedbackDump feedbackDump);

    /// <summary>
    /// The only place isActive changes. Subclasses call it when they start or stop affecting the
    /// world, and it notifies instance listeners.
    /// </summary>
    protected void SetActive(bool b)
    {
        this.isActive = b;
        OnEventChanged?.Invoke();
    }

    /// <summary>
    /// Global list of live events. It is replaced wholesale by SerializeStatic on load, so it must
    /// not be cached elsewhere.
    /// </summary>
    static List<GameEvent> events = new List<GameEvent>();

    private BaseEventData data;
    private bool isActive;

    /// <summary>
    /// Clears all event state between sessions: the registry, each per-type list and every
    /// subscriber of the static create and destroy events. No Destroy hooks run, so world changes
    /// the events made are not undone here.
    /// </summary>
    internal static void Reset()
    {
        events.Clear();

        // Each per-type list that SerializeStatic saves is cleared here as well, so the two
        // methods have to be kept in step.
        GameEvent.Sport.sports.Clear();
        GameEvent.Concert.concerts.Clear();
        GameEvent.RoadClosure.roadClosures.Clear();
        GameEvent.RoadRepair.roadRepairs.Clear();
        GameEvent.Riot.riots.Clear();
        GameEvent.NaturalDisaster.naturalDisasters.Clear();
        GameEvent.Disease.diseases.Clear();
        GameEvent.FuelPriceChange.fuelPriceChangeEvents.Clear();
        GameEvent.ClosedAirport.closedAirports.Clear();
        GameEvent.Fire.fires.Clear();

        // Setting the static events to null detaches all handlers left over from a previous world.
        OnEventCreate = null;
        OnEventDestroy = null;
    }

    /// <summary>
    /// Used when loading: fields stay at their defaults until the Serializer calls Serialize on
    /// this object.
    /// </summary>
    public GameEvent(Serializer.LoadConstructor loadConstructor)
    {
    }

    /// <summary>
    /// Runtime constructor. Every subclass passes its own event-data type up, and later casts Data
    /// back to that type.
    /// </summary>
    internal GameEvent(BaseEventData data)
    {
        this.data = data;
    }

    /// <summary>
    /// Cleanup hook called exactly when an event leaves the registry, whether through TickAll or
    /// RemoveEvent. Overrides release their world changes and remove the instance from their
    /// per-type list.
    /// </summary>
    protected virtual void Destroy()
    {
        OnEventDestroy?.Invoke(this);
    }

    /// <summary>
    /// Called with the month value given to TickAll. Returning true makes TickAll destroy the event
    /// and remove it. The base never ends an event.
    /// </summary>
    protected virtual bool TickMonth(int month)
    {
        return false;
    }

    protected virtual bool TickWeek(int w)
    {
        return false;
    }

    protected virtual bool TickDay(int day)
    {
        return false;
    }

    /// <summary>
    /// Manual removal path. The event is taken out of the registry first and Destroy runs
    /// afterwards, which is the same order TickAll uses.
    /// </summary>
    public void RemoveEvent()
    {
        GameEvent.events.Remove(this);
        Destroy();
    }

    /// <summary>
    /// Explicit interface implementation, so the Serializer always goes through this method. It
    /// fixes the order as shared fields first, then the subclass fields, and a save and a load must
    /// follow the same order.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref this.data);
        serializer.Serialize(ref this.isActive);
        Serialize(serializer);
    }

    /// <summary>
    /// Single entry point for new events. Subclass constructors have already set themselves up and
    /// joined their per-type lists before this adds them to the registry and notifies listeners.
    /// </summary>
    internal static void AddEvent(GameEvent gameEvent)
    {
        events.Add(gameEvent);
        OnEventCreate?.Invoke(gameEvent);
    }

    /// <summary>
    /// Advances every event for one time step. A value of -1 for month, week or day means that kind
    /// of step did not happen on this call. Tutorial worlds skip the whole update, so no event is
    /// spawned or advanced there.
    /// </summary>
    internal static void TickAll(int month, int week, int day)
    {
        if (World.Instance.IsTutorial)
            return;

        if (month != -1)
        {
            // The monthly spawners run before the monthly tick pass, so a Holidays or Semester
            // event created now is already ticked by TickMonth on this same call.
            Holidays.TickMonthAll(month);
            Semester.TickMonthAll(month);
        }

        //tick all events
        if (month != -1)
            events.RemoveAll(e => { bool a = e.TickMonth(month); if (a) { e.Destroy(); } return a; });
        // Same pattern as the monthly pass: RemoveAll calls the hook on each event, runs Destroy
        // for those that return true and drops them. The passes run in month, week, day order, so
        // an event ended by its monthly hook is not ticked again by week or day.
        if (week != -1)
            events.RemoveAll(e => { bool a = e.TickWeek(week); if (a) { e.Destroy(); } return a; });
        if (day != -1)
            events.RemoveAll(e => { bool a = e.TickDay(day); if (a) { e.Destroy(); } return a; });
        // The daily spawners run after the daily tick pass, so an event they create gets its first
        // TickDay on the next day's call.
        if (day != -1)
        {
            Sport.TickDayAll(day);
            Concert.TickDayAll(day);
            VehicleCrash.TickDayAll(day);
            VehicleDamage.TickDayAll(day);
            Riot.TickDayAll(day);
            NaturalDisaster.TickDayAll(day);
            RoadClosure.TickDayAll(day);
            RoadRepair.TickDayAll(day);
            Disease.TickDayAll(day);
            FuelPriceChange.TickDayAll(day);
            ClosedAirport.TickDayAll(day);
            Fire.TickDayAll(day);
        }
    }

    /// <summary>
    /// Saves or loads the registry and every per-type list. On load the lists are replaced by new
    /// ones, and the order of these calls is part of the save format.
    /// </summary>
    internal static void SerializeStatic(Serializer serializer)
    {
        // The shared registry comes first; the per-type lists after it hold events that also
        // appear in the registry.
        serializer.Serialize(ref events);
        serializer.Serialize(ref GameEvent.Sport.sports);
        serializer.Serialize(ref GameEvent.Concert.concerts);
        serializer.Serialize(ref GameEvent.RoadClosure.roadClosures);
        serializer.Serialize(ref GameEvent.RoadRepair.roadRepairs);
        serializer.Serialize(ref GameEvent.Riot.riots);
        serializer.Serialize(ref GameEvent.NaturalDisaster.naturalDisasters);
        serializer.Serialize(ref GameEvent.Disease.diseases);
        serializer.Serialize(ref GameEvent.FuelPriceChange.fuelPriceChangeEvents);
        serializer.Serialize(ref GameEvent.ClosedAirport.closedAirports);
        serializer.Serialize(ref GameEvent.Fire.fires);
    }

    /// <summary>
    /// Event that changes travel demand at a set of stations. Each station gets its own
    /// StationModifier with randomly drawn people and cargo factors. Activate applies the
    /// modifiers, Deactivate withdraws them, and Destroy unregisters the event from each station.
    /// </summary>
    public abstract class DemandEvent : GameEvent
    {
        /// <summary>
        /// One entry per affected station, pairing the station with the modifier built for it.
        /// Activate, Deactivate and Destroy all walk this list.
        /// </summary>
        private List<(Station, StationModifier)> modifiers = new List<(Station station, StationModifier modifier)>();

        /// <summary>
        /// Scratch factors that the constructor fills once per station. After construction they
        /// hold the values drawn for the last station, and that is what People exposes.
        /// </summary>
        private StationModifier.Factors people;

        private StationModifier.Factors cargo;

        public StationModifier.Factors People => people;

        public StationModifier.Factors Cargo => cargo;

        public DemandEvent(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Registers the event with every station and builds one modifier per station. Factors are
        /// drawn again for each station, so two stations of the same event can get different
        /// multipliers within the configured ranges.
        /// </summary>
        protected DemandEvent(Station[] stations, DemandEventData data)
            : base(data)
        {
            foreach (Station station in stations)
            {
                // Registration happens now, before Activate, so a station holds the event during
                // any notification period before its modifier applies.
                station.AddEvent(this);
                // Float ranges from the data. For example, MinIncomingFactor 1.2 and
                // MaxIncomingFactor 1.5 give an incoming factor somewhere in that span for this
                // station.
                float personIn = UnityEngine.Random.Range(data.MinIncomingFactor, data.MaxIncomingFactor);
                float personOut = UnityEngine.Random.Range(data.MinOutgoingFactor, data.MaxOutgoingFactor);
                people.IncomingFactor = personIn;
                people.OutgoingFactor = personOut;
                people.DisableIncoming = data.DisableIncoming;
                people.DisableOutgoing = data.DisableOutgoing;
                people.CountryQuarantine = data.CountryQuarantine;

                float cargoIn = UnityEngine.Random.Range(data.CargoMinIncomingFactor, data.CargoMaxIncomingFactor);
                float cargoOut = UnityEngine.Random.Range(data.CargoMinOutgoingFactor, data.CargoMaxOutgoingFactor);
                cargo.IncomingFactor = cargoIn;
                cargo.OutgoingFactor = cargoOut;
                cargo.DisableIncoming = data.CargoDisableIncoming;
                cargo.DisableOutgoing = data.CargoDisableOutgoing;
                // The cargo factors take the same CountryQuarantine flag as people; only the
                // numeric factors and disable flags have separate cargo settings.
                cargo.CountryQuarantine = data.CountryQuarantine;

                // Built from the values just set for this station and kept with it, so Deactivate
                // can later remove this very modifier.
                StationModifier modifier = new StationModifier(people, cargo, data.MaxDistance);
                modifiers.Add((station, modifier));
            }
        }

        /// <summary>
        /// Applies every stored modifier to its station and marks the event active. Callers invoke
        /// it once, at the start moment of the subclass.
        /// </summary>
        protected void Activate()
        {
            foreach ((Station station, StationModifier modifier) in modifiers)
                station.AddModifier(modifier);

            SetActive(true);
        }

        /// <summary>
        /// Removes the modifiers that Activate added. Subclasses call it on their final tick, just
        /// before returning true.
        /// </summary>
        protected void Deactivate()
        {
            foreach ((Station station, StationModifier modifier) in modifiers)
                station.RemoveModifier(modifier);
        }

        /// <summary>
        /// Base notification first, then each station forgets the event. This covers stations whose
        /// modifiers were never applied, which happens when an event is removed while still
        /// pending.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();
            foreach ((Station station, StationModifier modifier) in modifiers)
                station.RemoveEvent(this);
        }

        /// <summary>
        /// Saves the station and modifier pairs followed by both factor sets. It runs after
        /// GameEvent's own fields, and subclasses call this first and then add their own fields.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.SerializeList(ref modifiers, (ref (Station, StationModifier) v) => { serializer.Serialize(ref v.Item1); serializer.Serialize(ref v.Item2); });
            people.Serialize(serializer);
            cargo.Serialize(serializer);
        }

        /// <summary>
        /// Writes the names of the affected stations under a "Cities" section.
        /// </summary>
        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.BeginSection("Cities");
            foreach ((Station station, StationModifier _) in modifiers)
                feedbackDump.AddValue(station.Name);
            feedbackDump.EndSection();
        }
    }

    /// <summary>
    /// Seasonal demand event tied to stations tagged for tourism or winter. It is scheduled a
    /// number of months ahead from configured calendar months and counts time in absolute month
    /// numbers from the month passed to TickMonthAll.
    /// </summary>
    public class Holidays : DemandEvent
    {
        private int startMonth;
        private int endMonth;

        public int StartMonth => startMonth;
        public int EndMonth => endMonth;

        public override Vector2? Position => null;

        /// <summary>
        /// A month is treated as 28 days. For example, a pending event with StartMonth 15 on day
        /// 400 reports 15*28 - 400 = 20 days left.
        /// </summary>
        public override int? DaysLeft => (IsActive ? EndMonth : StartMonth) * 28 - World.Instance.CurrentDay;

        public Holidays(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Turns the calendar span of the data into absolute months. With month 14 and NotifyMonths
        /// 1 the event starts at month 15, and a span from calendar month 4 to 6 ends at month 17.
        /// </summary>
        internal Holidays(Station[] stations, HolidaysEventData data, int month)
            : base(stations, data)
        {
            this.startMonth = month + data.NotifyMonths;
            // Handles a span that wraps past the year end. For example, StartMonth 11 and EndMonth
            // 2 give 2 - 11 + 12 = 3, so the event lasts three months.
            if (data.EndMonth >= data.StartMonth)
                this.endMonth = this.StartMonth + (data.EndMonth - data.StartMonth);
            else
                this.endMonth = this.StartMonth + (data.EndMonth - data.StartMonth + 12);
        }

        /// <summary>
        /// Activates on the start month and ends on the end month. If both were equal it would
        /// activate and end on the same call.
        /// </summary>
        protected override bool TickMonth(int m)
        {
            if (m == StartMonth)
                Activate();
            if (m == EndMonth)
            {
                Deactivate();
                return true;
            }

            return false;
        }

        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref startMonth);
            serializer.Serialize(ref endMonth);
        }
        /// <summary>
        /// Checks every holidays entry once per month and creates an event for an entry whose
        /// notification month, counted back from its start month, is the coming month.
        /// </summary>
        public static void TickMonthAll(int month)
        {
            // Calendar number 1 to 12 for the month after this tick. For example, month 14 gives
            // 14 % 12 + 1 = 3.
            int nextMonth = month % 12 + 1;
            HolidaysEventData[] datas = GameData.Data.Events.Holidays;
            if (datas != null && datas.Length > 0)
            {
                foreach (HolidaysEventData data in datas)
                {
                    // In career mode an entry stays off until the player has reached its unlock
                    // mission.
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    // On Easy and Normal an entry is held back during the first disabledMonths
                    // months of play; other difficulties skip this check.
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    // Steps back NotifyMonths from the start month and wraps into 1 to 12. For
                    // example, StartMonth 2 with NotifyMonths 3 gives -1, which wraps to 11.
                    int nextHolidaysStartMonth = data.StartMonth - data.NotifyMonths;
                    if (nextHolidaysStartMonth < 1)
                        nextHolidaysStartMonth += 12;
                    if (nextHolidaysStartMonth != nextMonth)
                        continue;

                    // An entry with tourismTag takes stations tagged Tourism; otherwise winterTag
                    // takes stations tagged Winter. The else-if adds a station that has both tags
                    // only once.
                    List<Station> stations = new List<Station>();
                    foreach (Station station in World.Instance.Stations)
                    {
                        if (data.tourismTag && station.HasTag(GameData.Data.Tags.Tourism))
                            stations.Add(station);
                        else if (data.winterTag && station.HasTag(GameData.Data.Tags.Winter))
                            stations.Add(station);
                    }

                    // No event is made when no station qualifies, so the entry waits until the
                    // same calendar month next year.
                    if (stations.Count > 0)
                        AddEvent(new Holidays(stations.ToArray(), data, month));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"startMonth = {startMonth}");
            feedbackDump.AddValue($"endMonth = {endMonth}");
        }
    }

    /// <summary>
    /// Demand event for stations tagged University. Its scheduling, month arithmetic and lifecycle
    /// match Holidays, but it reads the semester entries of the game data.
    /// </summary>
    public class Semester : DemandEvent
    {
        private int startMonth;
        private int endMonth;

        public int StartMonth => startMonth;
        public int EndMonth => endMonth;

        public override Vector2? Position => null;

        /// <summary>
        /// Uses the same 28-day month as Holidays: StartMonth 20 on day 550 gives 560 - 550 = 10
        /// days left.
        /// </summary>
        public override int? DaysLeft => (IsActive ? EndMonth : StartMonth) * 28 - World.Instance.CurrentDay;

        public Semester(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Same start and end arithmetic as Holidays: the start is this month plus NotifyMonths,
        /// and the length is the calendar span with year-end wrap.
        /// </summary>
        internal Semester(Station[] stations, SemesterEventData data, int month)
            : base(stations, data)
        {
            this.startMonth = month + data.NotifyMonths;
            if (data.EndMonth >= data.StartMonth)
                this.endMonth = this.StartMonth + (data.EndMonth - data.StartMonth);
            else
                this.endMonth = this.StartMonth + (data.EndMonth - data.StartMonth + 12);
        }

        /// <summary>
        /// Applies the modifiers at StartMonth and withdraws them and finishes at EndMonth.
        /// </summary>
        protected override bool TickMonth(int m)
        {
            if (m == StartMonth)
                Activate();
            if (m == EndMonth)
            {
                Deactivate();
                return true;
            }

            return false;
        }

        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref startMonth);
            serializer.Serialize(ref endMonth);
        }
        /// <summary>
        /// Monthly scheduler for semester entries, with the same career, difficulty and
        /// notification-month filters as the holidays scheduler.
        /// </summary>
        public static void TickMonthAll(int month)
        {
            int nextMonth = month % 12 + 1;
            SemesterEventData[] datas = GameData.Data.Events.Semester;
            if (datas != null && datas.Length > 0)
            {
                foreach (SemesterEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    // Calendar month in which the notice goes out, wrapped into 1 to 12, for
                    // example StartMonth 1 with NotifyMonths 2 gives 11.
                    int nextHolidaysStartMonth = data.StartMonth - data.NotifyMonths;
                    if (nextHolidaysStartMonth < 1)
                        nextHolidaysStartMonth += 12;
                    if (nextHolidaysStartMonth != nextMonth)
                        continue;

                    List<Station> stations = new List<Station>();
                    foreach (Station station in World.Instance.Stations)
                    {
                        // Only the University tag decides which stations qualify; all of them
                        // share one event.
                        if (station.HasTag(GameData.Data.Tags.University))
                            stations.Add(station);
                    }

                    // The event is created only when at least one university station exists.
                    if (stations.Count > 0)
                        AddEvent(new Semester(stations.ToArray(), data, month));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"startMonth = {startMonth}");
            feedbackDump.AddValue($"endMonth = {endMonth}");
        }
    }

    /// <summary>
    /// Demand event at one sport-tagged station. It is announced in advance, active for a random
    /// number of days and then removed. A station holds at most one Sport event at a time.
    /// </summary>
    public class Sport : DemandEvent
    {
        private int startDay;
        private int endDay;
        private Station station;

        public int StartDay => startDay;
        public int EndDay => endDay;
        public Station Station => station;

        /// <summary>
        /// Per-type list used by the spawner to skip stations that already host a sport event, and
        /// saved by SerializeStatic.
        /// </summary>
        internal static List<Sport> sports = new List<Sport>();

        public override Vector2? Position => this.Station.Position;

        /// <summary>
        /// Counts down to StartDay while pending and to EndDay while active. For example, StartDay
        /// 110 on day 104 gives 6.
        /// </summary>
        public override int? DaysLeft => (IsActive ? EndDay : StartDay) - World.Instance.CurrentDay;

        public Sport(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Draws the start and end days. The int overload of Random.Range excludes its maximum, so
        /// MinNotificationDays 3 and MaxNotificationDays 7 on day 100 give a start day from 103 to
        /// 106.
        /// </summary>
        internal Sport(Station station, SportEventData data, int day)
            : base(new Station[] { station }, data)
        {
            this.station = station;
            startDay = UnityEngine.Random.Range(data.MinNotificationDays, data.MaxNotificationDays) + day;
            // Duration is drawn the same way and added to the start, so the event lasts from
            // MinDurationDays to MaxDurationDays - 1 days.
            this.endDay = this.StartDay + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            sports.Add(this);
        }

        /// <summary>
        /// Exact-day matches against the absolute day number: modifiers go on at StartDay, come off
        /// at EndDay, and the event then finishes.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == StartDay)
                Activate();
            if (day == EndDay)
            {
                Deactivate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves the per-type list after the base cleanup, which frees the station for new sport
        /// events.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();
            sports.Remove(this);
        }

        /// <summary>
        /// Base demand data first, then the days and the station, and loading has to follow the
        /// same order.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref startDay);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref station);
        }

        /// <summary>
        /// Once per day, each sport entry that passes the unlock and difficulty filters rolls its
        /// daily chance and, on success, starts an event at a random free sport-tagged station.
        /// </summary>
        public static void TickDayAll(int day)
        {
            SportEventData[] datas = GameData.Data.Events.Sport;
            // Converts the day into the 28-day month count that the difficulty filter compares.
            // For example, day 60 is month 2.
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (SportEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    // A uniform roll in [0, 1] below ChancePerDay creates an event. With
                    // ChancePerDay 0.05 that is about one day in twenty.
                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    List<Station> allStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        if (s.HasTag(GameData.Data.Tags.Sport))
                            allStations.Add(s);
                    }
                    // Stations that already host a sport event are taken out of the candidates.
                    foreach (Sport tr in sports)
                        allStations.Remove(tr.Station);
                    if (allStations.Count <= 0)
                        continue;

                    // Picks one of the remaining stations uniformly at random.
                    AddEvent(new Sport(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"startDay = {startDay}");
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("station = " + station.Name);
        }
    }

    /// <summary>
    /// Demand event at one station of any kind, announced ahead of time. Its lifecycle matches
    /// Sport, but any station that has no concert may be chosen.
    /// </summary>
    public class Concert : DemandEvent
    {
        private int startDay;
        private int endDay;
        private Station station;

        public int StartDay => startDay;
        public int EndDay => endDay;
        public Station Station => station;

        /// <summary>
        /// Lets the spawner keep at most one concert per station at a time.
        /// </summary>
        internal static List<Concert> concerts = new List<Concert>();

        public override Vector2? Position => this.Station.Position;

        public override int? DaysLeft => (IsActive ? EndDay : StartDay) - World.Instance.CurrentDay;

        public Concert(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Start day lies between MinNotificationDays and MaxNotificationDays - 1 days ahead, and
        /// the end follows after a duration drawn the same way.
        /// </summary>
        internal Concert(Station station, ConcertEventData data, int day)
            : base(new Station[] { station }, data)
        {
            this.station = station;
            startDay = UnityEngine.Random.Range(data.MinNotificationDays, data.MaxNotificationDays) + day;
            this.endDay = this.StartDay + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            concerts.Add(this);
        }

        /// <summary>
        /// The modifiers go on at StartDay, come off at EndDay, and the event then finishes.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == StartDay)
                Activate();
            if (day == EndDay)
            {
                Deactivate();
                return true;
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            concerts.Remove(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref startDay);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref station);
        }

        /// <summary>
        /// Daily concert spawner. It applies the unlock, difficulty and chance filters for each
        /// entry, then starts a concert at a random station that has none.
        /// </summary>
        public static void TickDayAll(int day)
        {
            ConcertEventData[] datas = GameData.Data.Events.Concert;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (ConcertEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    List<Station> allStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        // Every station qualifies at first; no tag is required for a concert.
                        allStations.Add(s);
                    }
                    // Removes stations that already host a concert, so the constraint of one per
                    // station holds.
                    foreach (Concert tr in concerts)
                        allStations.Remove(tr.Station);
                    if (allStations.Count <= 0)
                        continue;

                    AddEvent(new Concert(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"startDay = {startDay}");
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("station = " + station.Name);
        }
    }

    /// <summary>
    /// Crash of one driving vehicle. It is active from creation and ends after the configured
    /// number of days. While it lasts it is shown on the vehicle, and its position follows the
    /// vehicle.
    /// </summary>
    public class VehicleCrash : GameEvent
    {
        private int endDay;
        private Vehicle vehicle;

        public Vehicle Vehicle => vehicle;

        /// <summary>
        /// Follows the vehicle, so the marker moves if the vehicle moves.
        /// </summary>
        public override Vector2? Position => this.Vehicle.Position;

        public override int? DaysLeft => null;

        public VehicleCrash(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Private: created only by this class's spawner, which already chose a qualifying vehicle.
        /// </summary>
        private VehicleCrash(VehicleCrashEventData data, Vehicle vehicle, int day)
            : base(data)
        {
            this.vehicle = vehicle;

            // Marked active before Crash and ShowEvent run, so anything they trigger already sees
            // the event as active.
            SetActive(true);
            // Fixed duration from the data. For example, on day 200 with DurationDays 5 the event
            // ends on the first daily tick with day >= 205.
            this.endDay = day + data.DurationDays;
            vehicle.Crash();
            vehicle.ShowEvent(this);
        }

        /// <summary>
        /// Uses &gt;= rather than equality, so the crash still ends on the first tick at or after
        /// endDay.
        /// </summary>
        protected override bool TickDay(int day)
        {
            return day >= endDay;
        }

        /// <summary>
        /// Removes the event marker from the vehicle after the base notification. Nothing else on
        /// the vehicle is restored here.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();
            this.Vehicle.HideEvent(this);
        }

        /// <summary>
        /// Only its own fields: the data and active flag are already written by GameEvent before
        /// this runs.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref vehicle);
        }

        /// <summary>
        /// Writes the end day and the vehicle type's name.
        /// </summary>
        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("vehicle = " + vehicle.VehicleType.name);
        }

        /// <summary>
        /// For each crash entry, rolls once per qualifying vehicle, so several vehicles can crash
        /// on the same day. A vehicle can also crash once for each entry that picks it.
        /// </summary>
        public static void TickDayAll(int day)
        {
            VehicleCrashEventData[] datas = GameData.Data.Events.VehicleCrash;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (VehicleCrashEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    // Only vehicles of the entry's travel type that are driving now, past their
                    // protection period and not affected by a strike for that travel type are
                    // rolled.
                    foreach (Vehicle vehicle in World.Instance.Vehicles)
                    {
                        if (vehicle.TravelType != data.TravelType)
                            continue;
                        if (!vehicle.Driving)
                            continue;
                        // Protection window after purchase. With BoughtDay 100 and
                        // ProtectionPeriodDays 30 the vehicle can first crash on day 131.
                        if (day <= vehicle.BoughtDay + data.ProtectionPeriodDays)
                            continue;
                        if (vehicle.Player.IsStrike(vehicle.TravelType))
                            continue;

                        // Share of health already lost. A health ratio of 0.4 gives a damage
                        // fraction of 0.6.
                        float damageFraction = 1.0f - vehicle.CurrentFullHP / vehicle.MaxFullHP;
                        // Base chance plus a share that grows with damage. With ChancePerDay 0.01,
                        // ChanceFromDamage 0.05 and a damage fraction of 0.6, the chance is 0.01 +
                        // 0.03 = 0.04.
                        float crashChance = data.ChancePerDay + damageFraction * data.ChanceFromDamage;
                        if (UnityEngine.Random.Range(0f, 1f) >= crashChance)
                            continue;

                        AddEvent(new VehicleCrash(data, vehicle, day));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Damage to one driving vehicle. Its effect is applied once in the constructor, and it ends on
    /// the first daily tick after the day it was created.
    /// </summary>
    public class VehicleDamage : GameEvent
    {
        private int endDay;
        private Vehicle vehicle;

        public Vehicle Vehicle => vehicle;

        /// <summary>
        /// Reported at the vehicle's current position.
        /// </summary>
        public override Vector2? Position => this.Vehicle.Position;

        public override int? DaysLeft => null;

        public VehicleDamage(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Private: only this class's spawner creates these, after choosing the vehicle.
        /// </summary>
        private VehicleDamage(VehicleDamageEventData data, Vehicle vehicle, int day)
            : base(data)
        {
            this.vehicle = vehicle;

            SetActive(true);
            // The end day is the creation day. The spawner runs after the day's tick pass, so the
            // next daily tick meets day >= endDay and removes the event.
            this.endDay = day;
            // Passes the vehicle's CurrentHP as the amount of damage.
            vehicle.Damage(vehicle.CurrentHP);
            vehicle.ShowEvent(this);
        }

        /// <summary>
        /// Same end test as VehicleCrash: any tick on or after endDay finishes the event.
        /// </summary>
        protected override bool TickDay(int day)
        {
            return day >= endDay;
        }

        /// <summary>
        /// Base notification first, then the marker is taken off the vehicle.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();
            this.Vehicle.HideEvent(this);
        }

        /// <summary>
        /// Only the end day and the vehicle are saved; the damage itself was applied once and is
        /// not replayed on load.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref vehicle);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("vehicle = " + vehicle.VehicleType.name);
        }

        /// <summary>
        /// Rolls each qualifying vehicle against every damage entry, with the same health-scaled
        /// chance as crashes.
        /// </summary>
        public static void TickDayAll(int day)
        {
            VehicleDamageEventData[] datas = GameData.Data.Events.VehicleDamage;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (VehicleDamageEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    // Unlike VehicleCrash there is no protection-period check, so newly bought
                    // vehicles can be damaged.
                    foreach (Vehicle vehicle in World.Instance.Vehicles)
                    {
                        if (vehicle.TravelType != data.TravelType)
                            continue;
                        if (!vehicle.Driving)
                            continue;
                        if (vehicle.Player.IsStrike(vehicle.TravelType))
                            continue;

                        float damageFraction = 1.0f - vehicle.CurrentFullHP / vehicle.MaxFullHP;
                        // Same formula as crashes: ChancePerDay plus the damage fraction times
                        // ChanceFromDamage.
                        float crashChance = data.ChancePerDay + damageFraction * data.ChanceFromDamage;
                        if (UnityEngine.Random.Range(0f, 1f) >= crashChance)
                            continue;

                        AddEvent(new VehicleDamage(data, vehicle, day));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blocks a single mid point of one way in the road or rail graph for a random number of days.
    /// The node is added to the graph's closedNodes set and removed again on Destroy. At most one
    /// closure exists per way.
    /// </summary>
    public class RoadClosure : GameEvent
    {
        private int endDay;
        private int wayIndex;
        private int nodeIndex;

        /// <summary>
        /// Per-type list that the spawners search so that a way never gets two closures at once.
        /// </summary>
        internal static List<RoadClosure> roadClosures = new List<RoadClosure>();

        public int WayIndex => wayIndex;
        public int NodeIndex => nodeIndex;

        /// <summary>
        /// Read from the creating data; the event data decides whether the closure is on the rail
        /// or the road graph.
        /// </summary>
        public bool Rail => (Data as RoadClosureEventData).Rail;

        /// <summary>
        /// Position of the closed node in whichever graph the data selects.
        /// </summary>
        public override Vector2? Position => Rail ? Map.rails.positions[nodeIndex] : Map.roads.positions[nodeIndex];

        public override int? DaysLeft => endDay - World.Instance.CurrentDay;

        public RoadClosure(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Adds the event to the per-type list, marks its node closed in the chosen graph, raises
        /// that graph's closure-added callback and draws the end day.
        /// </summary>
        private RoadClosure(int wayIndex, int nodeIndex, RoadClosureEventData data, int day, Vector2 position)
            : base(data)
        {
            roadClosures.Add(this);

            this.wayIndex = wayIndex;
            this.nodeIndex = nodeIndex;

            // Rail and road graphs keep separate closed-node sets and callbacks, so exactly one of
            // them is touched.
            if (data.Rail)
            {
                Map.rails.closedNodes.Add(nodeIndex);
                Map.rails.onClosureAdd?.Invoke();
            }
            else
            {
                Map.roads.closedNodes.Add(nodeIndex);
                Map.roads.onClosureAdd?.Invoke();
            }

            // Duration is drawn with the maximum excluded, for example 2 to 4 days when the data
            // gives 2 and 5.
            endDay = day + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            SetActive(true);
        }

        /// <summary>
        /// Ends on the first daily tick at or after endDay.
        /// </summary>
        protected override bool TickDay(int day)
        {
            return day >= endDay;
        }

        /// <summary>
        /// Undoes the map change before the base notification, so destroy listeners already see the
        /// node reopened.
        /// </summary>
        protected override void Destroy()
        {
            roadClosures.Remove(this);

            if ((Data as RoadClosureEventData).Rail)
            {
                Map.rails.closedNodes.Remove(NodeIndex);
                Map.rails.onClosureRemove?.Invoke();
            }
            else
            {
                Map.roads.closedNodes.Remove(NodeIndex);
                Map.roads.onClosureRemove?.Invoke();
            }

            base.Destroy();
        }

        /// <summary>
        /// Saves the end day, the way and the node.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref wayIndex);
            serializer.Serialize(ref nodeIndex);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue($"wayIndex = {wayIndex}");
            feedbackDump.AddValue($"nodeIndex = {nodeIndex}");
        }

        /// <summary>
        /// Daily spawner. After the filters and the chance roll it picks a random eligible way of
        /// the chosen graph and closes a random mid point on it.
        /// </summary>
        public static void TickDayAll(int day)
        {
            RoadClosureEventData[] datas = GameData.Data.Events.RoadClosure;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (RoadClosureEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    // The same MinLength also decides which ways are long enough to be closed.
                    float minLength = data.MinLength;
                    Map.Graph graph = data.Rail ? Map.rails : Map.roads;

                    List<int> wayIndices = new List<int>();
                    for (int i = 0; i < graph.ways.Length; i++)
                    {
                        // Ways shorter than the minimum are skipped.
                        if (graph.ways[i].length < minLength)
                            continue;

                        // Skips ways with no mid points, where firstMidPointIndex is past
                        // lastMidPointIndex, because the closed node is chosen among mid points
                        // only.
                        if (graph.ways[i].firstMidPointIndex > graph.ways[i].lastMidPointIndex)
                            continue;

                        bool sameWayFound = false;
                        // Linear scan of live closures; a way that already has one is left out.
                        foreach (RoadClosure closure in roadClosures)
                        {
                            if (closure.WayIndex == i)
                            {
                                sameWayFound = true;
                                break;
                            }
                        }

                        if (sameWayFound)
                            continue;

                        wayIndices.Add(i);
                    }

                    if (wayIndices.Count <= 0)
                        continue;

                    // All eligible ways have equal weight, whatever their length.
                    int wayIndex = wayIndices[UnityEngine.Random.Range(0, wayIndices.Count)];
                    Map.Way way = graph.ways[wayIndex];

                    // The + 1 makes the last mid point possible, because the int overload excludes
                    // its maximum. For mid points 40 to 43 this draws 40, 41, 42 or 43.
                    int closedNode = UnityEngine.Random.Range(way.firstMidPointIndex, way.lastMidPointIndex + 1);
                    Vector2 position = graph.positions[closedNode];

                    AddEvent(new RoadClosure(wayIndex, closedNode, data, day, position));
                }
            }
        }

        /// <summary>
        /// Closes a way on the route a given vehicle is driving. It returns false when the vehicle
        /// has no connection, is not a road or rail vehicle, or no way on its route qualifies, and
        /// true once a closure is added.
        /// </summary>
        public static bool AddRoadClosure(Vehicle vehicle, RoadClosureEventData eventData)
        {
            // A vehicle without an assigned connection has no route to close.
            Connection connection = vehicle.GetConnection;
            if (connection == null)
                return false;

            Map.Graph graph;
            // Only road and rail vehicles map to a graph; every other travel type returns false.
            switch (vehicle.VehicleType.TravelType)
            {
                case TravelType.Road:
                    graph = Map.roads;
                    break;
                case TravelType.Rail:
                    graph = Map.rails;
                    break;
                default:
                    return false;
            }

            float minLength = eventData.MinLength;
            List<int> wayIndices = new List<int>();
            // Collects candidate ways from every sub-route of the connection, so the closure can
            // land on any leg of the trip.
            foreach (Connection.Subconnection subconnection in connection.Subconnections)
            {
                List<int> pathList = subconnection.Route.Path;
                // Paths shorter than three nodes are skipped.
                if (pathList == null || pathList.Count < 3)
                    continue;

                // Walks consecutive node pairs (previous, node1) along the path and finds the
                // graph way that joins them.
                int previous = pathList[0];
                for (int i1 = 1; i1 < pathList.Count; i1++)
                {
                    int node1 = pathList[i1];
                    // Node indices beyond the graph's node array are skipped without moving
                    // previous forward, so the next pair is still measured from the last valid
                    // node.
                    if (node1 >= graph.nodes.Length)
                        continue;

                    int endNode = node1;
                    Map.Node node = graph.nodes[previous];
                    // Scans the neighbour range of the previous node for the edge that leads to
                    // the next path node; that edge's way index is the candidate.
                    for (int i = node.firstNeighbourIndex; i <= node.lastNeighbourIndex; i++)
                    {
                        if (graph.neighbours[i].nodeIndex != endNode)
                            continue;

                        int wayIndex = graph.neighbours[i].wayIndex;
                        // The same length, mid-point and one-closure-per-way filters as the daily
                        // spawner.
                        if (graph.ways[wayIndex].length < minLength)
                            continue;

                        if (graph.ways[wayIndex].firstMidPointIndex > graph.ways[wayIndex].lastMidPointIndex)
                            continue;

                        bool sameWayFound = false;
                        foreach (RoadClosure closure in roadClosures)
                        {
                            if (closure.WayIndex == wayIndex)
                            {
                                sameWayFound = true;
                                break;
                            }
                        }

                        if (sameWayFound)
                            continue;

                        // A way reached from several steps of the route is added once per step,
                        // which makes it more likely to be picked.
                        wayIndices.Add(wayIndex);
                    }

                    previous = endNode;
                }
            }

            // Picks and closes a mid point exactly as the daily spawner does, but dates the
            // closure from the current world day.
            if (wayIndices.Count > 0)
            {
                int wayIndex = wayIndices[UnityEngine.Random.Range(0, wayIndices.Count)];
                Map.Way way = graph.ways[wayIndex];

                int closedNode = UnityEngine.Random.Range(way.firstMidPointIndex, way.lastMidPointIndex + 1);
                Vector2 position = graph.positions[closedNode];

                AddEvent(new RoadClosure(wayIndex, closedNode, eventData, World.Instance.CurrentDay, position));
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Slows traffic on a stretch of one way instead of closing it. The stretch spans two or more
    /// mid points around a random node, grows outward until it reaches a drawn length, and is
    /// registered as a SlowSegment with a speed cap.
    /// </summary>
    public class RoadRepair : GameEvent
    {
        private int endDay;
        private Vector2 position;
        /// <summary>
        /// Holds the node range, way index and speed cap; it is also the object added to and
        /// removed from the graph's slowSegments list.
        /// </summary>
        private Map.SlowSegment slowSegment;

        /// <summary>
        /// Per-type list used to keep each way to at most one repair.
        /// </summary>
        internal static List<RoadRepair> roadRepairs = new List<RoadRepair>();

        public Map.SlowSegment SlowSegment => slowSegment;

        public override Vector2? Position => position;

        public override int? DaysLeft => endDay - World.Instance.CurrentDay;

        /// <summary>
        /// Read from Data; GameEvent loads Data before subclass fields, so this is already valid
        /// inside Serialize.
        /// </summary>
        public bool Rail => (Data as RoadRepairEventData).Rail;

        public RoadRepair(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Adds the event to the per-type list, places its marker at the middle node of the
        /// stretch, and registers the slow segment with the chosen graph.
        /// </summary>
        private RoadRepair(int wayIndex, int nodeIndex0, int nodeIndex1, RoadRepairEventData data, int day)
            : base(data)
        {
            roadRepairs.Add(this);

            // Integer midpoint of the node range. For nodes 10 and 13 the marker sits at node 11.
            int middlePointIndex = (nodeIndex1 + nodeIndex0) / 2;
            this.position = Rail ? Map.rails.positions[middlePointIndex] : Map.roads.positions[middlePointIndex];

            // The speed limit for the stretch comes from MaxSpeed in the data.
            slowSegment = new Map.SlowSegment(nodeIndex0, nodeIndex1, wayIndex, data.MaxSpeed);
            if (data.Rail)
            {
                Map.rails.slowSegments.Add(slowSegment);
                Map.rails.onSlowSegmentAdd?.Invoke(slowSegment);
            }
            else
            {
                Map.roads.slowSegments.Add(slowSegment);
                Map.roads.onSlowSegmentAdd?.Invoke(slowSegment);
            }
            // Duration drawn with the maximum excluded, then the event is marked active right
            // away.
            endDay = day + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            SetActive(true);
        }

        protected override bool TickDay(int day)
        {
            return day >= endDay;
        }

        /// <summary>
        /// Removes the segment from the graph and raises the removal callback before the base
        /// notification.
        /// </summary>
        protected override void Destroy()
        {
            roadRepairs.Remove(this);

            if ((Data as RoadRepairEventData).Rail)
            {
                Map.rails.slowSegments.Remove(slowSegment);
                Map.rails.onSlowSegmentRemove?.Invoke(slowSegment);
            }
            else
            {
                Map.roads.slowSegments.Remove(slowSegment);
                Map.roads.onSlowSegmentRemove?.Invoke(slowSegment);
            }
            base.Destroy();
        }

        /// <summary>
        /// Saves the end day, marker position and segment. On load the segment is put back into the
        /// graph's list here, because only the saved event holds it.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref position);
            slowSegment.Serialize(serializer);
            // The add-segment callback is not raised on load; only the list entry is restored.
            if (serializer.IsLoading)
            {
                if (Rail)
                    Map.rails.slowSegments.Add(slowSegment);
                else
                    Map.roads.slowSegments.Add(slowSegment);
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"endDay = {endDay}");
        }

        /// <summary>
        /// Daily spawner. It picks an eligible way without a repair, then grows a stretch of mid
        /// points around a random start node until it is at least a drawn length long or fills the
        /// way's mid-point range.
        /// </summary>
        public static void TickDayAll(int day)
        {
            RoadRepairEventData[] datas = GameData.Data.Events.RoadRepair;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (RoadRepairEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    float minLength = data.MinLength;
                    Map.Graph graph = data.Rail ? Map.rails : Map.roads;

                    List<int> wayIndices = new List<int>();
                    for (int i = 0; i < graph.ways.Length; i++)
                    {
                        if (graph.ways[i].length < minLength)
                            continue;

                        // Needs at least two mid points, since a stretch must span two different
                        // nodes.
                        if (graph.ways[i].firstMidPointIndex >= graph.ways[i].lastMidPointIndex)
                            continue;

                        bool sameWayFound = false;
                        // Compares against each existing segment's way index so that a way has at
                        // most one repair.
                        foreach (RoadRepair repair in roadRepairs)
                        {
                            if (repair.slowSegment.WayIndex == i)
                            {
                                sameWayFound = true;
                                break;
                            }
                        }

                        if (sameWayFound)
                            continue;

                        wayIndices.Add(i);
                    }

                    if (wayIndices.Count <= 0)
                        continue;

                    int wayIndex = wayIndices[UnityEngine.Random.Range(0, wayIndices.Count)];
                    Map.Way way = graph.ways[wayIndex];

                    // Random start node among the way's mid points, with the last one included by
                    // the + 1.
                    int closedNode0 = UnityEngine.Random.Range(way.firstMidPointIndex, way.lastMidPointIndex + 1);
                    int closedNode1 = closedNode0;
                    // Target length between MinLength and MaxLength. MinLength also filtered out
                    // ways that are too short.
                    float closureLength = UnityEngine.Random.Range(data.MinLength, data.MaxLength);
                    Vector2 position = graph.positions[closedNode0];

                    // Grows one node left, then one node right, adding each step's distance. With
                    // nodes 10 to 14 one unit apart, a start at 12 and a target of 2.5, it reaches
                    // 11 (1), 13 (2), then 10 (3) and stops, giving the range 10 to 13.
                    float length = 0f;
                    while (length < closureLength)
                    {
                        bool change = false;
                        if (closedNode0 > way.firstMidPointIndex)
                        {
                            length += (graph.positions[closedNode0] - graph.positions[closedNode0 - 1]).magnitude;
                            --closedNode0;
                            change = true;
                        }
                        // Checked between the two steps, so the stretch stops as soon as the left
                        // step alone reaches the target.
                        if (length >= closureLength)
                            break;
                        if (closedNode1 < way.lastMidPointIndex)
                        {
                            length += (graph.positions[closedNode1] - graph.positions[closedNode1 + 1]).magnitude;
                            ++closedNode1;
                            change = true;
                        }

                        // Both ends have reached the way's outermost mid points, so the stretch
                        // cannot grow further even if it is still short of the target.
                        if (!change)
                            break;
                    }

                    // Creates the event only when the range covers at least two nodes.
                    if (closedNode0 < closedNode1)
                        AddEvent(new RoadRepair(wayIndex, closedNode0, closedNode1, data, day));
                }
            }
        }
    }

    /// <summary>
    /// Demand event at a station chosen by capital status and city size. It applies its modifiers
    /// at once and lifts them after a random number of days. A station has at most one riot at a
    /// time.
    /// </summary>
    public class Riot : DemandEvent
    {
        private int endDay;
        private Station station;

        internal static List<Riot> riots = new List<Riot>();

        public int EndDay => endDay;
        public Station Station => station;

        public override Vector2? Position => this.Station.Position;

        public override int? DaysLeft => EndDay - World.Instance.CurrentDay;

        public Riot(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Activates in the constructor, so the riot has no notification period.
        /// </summary>
        private Riot(Station station, RiotEventData data, int day)
            : base(new Station[] { station }, data)
        {
            this.station = station;

            // The station modifiers apply on the creation day itself.
            Activate();
            this.endDay = day + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            riots.Add(this);
        }

        /// <summary>
        /// Withdraws the modifiers and finishes on the exact EndDay.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == EndDay)
            {
                Deactivate();
                return true;
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            riots.Remove(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref station);
        }

        /// <summary>
        /// Daily spawner for riots. It uses the usual unlock, difficulty and chance filters, then
        /// picks among stations matching the entry's capital flag and size that are not already
        /// rioting.
        /// </summary>
        public static void TickDayAll(int day)
        {
            RiotEventData[] datas = GameData.Data.Events.Riot;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (RiotEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    List<Station> allStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        // The capital tag must match the entry's Capital flag both ways: capital
                        // entries take only capitals, others take only non-capitals.
                        if (data.Capital != s.HasTag(GameData.Data.Tags.Capital))
                            continue;
                        // The city size must equal the entry's CitySize exactly.
                        if (data.CitySize != s.Size)
                            continue;

                        allStations.Add(s);
                    }
                    // Excludes stations that already have a riot.
                    foreach (Riot riot in riots)
                        allStations.Remove(riot.Station);
                    if (allStations.Count <= 0)
                        continue;

                    AddEvent(new Riot(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("station = " + station.Name);
        }
    }

    /// <summary>
    /// Area event around a random epicentre. Stations within a random radius get demand modifiers,
    /// and each of them also gains new poor and rich demand links to the nearest stations outside
    /// the radius. All of it is removed when the event ends.
    /// </summary>
    public class NaturalDisaster : DemandEvent
    {
        private int endDay;
        /// <summary>
        /// Stations inside the radius; these carry the demand modifiers.
        /// </summary>
        private Station[] insideStations;
        /// <summary>
        /// Stations outside the radius, kept as the pool of link targets. The constructor sorts
        /// this list in place, so its order after construction follows the last inside station
        /// processed.
        /// </summary>
        private List<Station> outsideStations;
        private Station epicentrum;
        /// <summary>
        /// Each created link as (from station index, to station index, poor demand, rich demand),
        /// used to remove the links when the event ends and for Dump.
        /// </summary>
        private List<(int, int, Demand, Demand)> demandList = new List<(int, int, Demand, Demand)>();

        internal static List<NaturalDisaster> naturalDisasters = new List<NaturalDisaster>();

        public int EndDay => endDay;
        public Station[] InsideStations => insideStations;
        public IReadOnlyList<Station> OutsideStations => outsideStations;
        public Station Epicentrum => epicentrum;

        public override Vector2? Position => Epicentrum.Position;

        public override int? DaysLeft => EndDay - World.Instance.CurrentDay;

        public NaturalDisaster(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// For each inside station, draws how many links to create and connects it to the nearest
        /// outside stations that have no demand link to it yet. Then it activates and draws a
        /// duration in whole weeks.
        /// </summary>
        private NaturalDisaster(Station[] insideStations, List<Station> outsideStations, Station epicentrum, NaturalDisasterEventData data, int day)
            : base(insideStations, data)
        {
            this.insideStations = insideStations;
            this.outsideStations = outsideStations;
            this.epicentrum = epicentrum;

            foreach (Station inside in insideStations)
            {
                // Int draw with the maximum excluded; a draw of zero or less gives that station no
                // new links.
                int demandCount = UnityEngine.Random.Range(data.MinNewDemandCount, data.MaxNewDemandCount);
                if (demandCount <= 0)
                    continue;

                Vector2 inP = inside.Position;
                // Orders the outside stations by squared distance to this inside station, so the
                // loop below takes the nearest first.
                outsideStations.Sort((s1, s2) => Vector2.SqrMagnitude(s1.Position - inP) < Vector2.SqrMagnitude(s2.Position - inP) ? -1 : 1);
                // Also bounded by the pool size, so a large count cannot run past the end of the
                // list.
                for (int i = 0; i < demandCount && i < outsideStations.Count; ++i)
                {
                    int station0 = inside.GlobalStationIndex;
                    int station1 = outsideStations[i].GlobalStationIndex;

                    if (Demand.PoorDemand(station0, station1) != null
                        || Demand.RichDemand(station0, station1) != null)
                    {
                        // A pair that already has poor or rich demand is skipped, and the count is
                        // raised so that one more station further out is tried. For example, a
                        // count of 2 with the nearest pair taken creates links to the second and
                        // third nearest.
                        demandCount++;
                        continue;
                    }

                    // Both a poor and a rich demand are created for the same pair, and the two are
                    // stored together.
                    Demand dPoor = Demand.NewDynamicDemandPoor(station0, station1, data.poorDemand);
                    Demand dRich = Demand.NewDynamicDemandRich(station0, station1, data.richDemand);
                    demandList.Add((station0, station1, dPoor, dRich));
                }
            }

            Activate();
            // Duration is counted in weeks and turned into days. For example, 3 weeks from day 50
            // ends on day 71.
            this.endDay = day + UnityEngine.Random.Range(data.MinDurationWeeks, data.MaxDurationWeeks) * 7;
            naturalDisasters.Add(this);
        }

        /// <summary>
        /// On EndDay, removes every link the event created and withdraws the modifiers before it
        /// finishes.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == EndDay)
            {
                // Links are removed by station pair, using the stored indices.
                foreach ((int station0, int station1, _, _) in demandList)
                {
                    Demand.RemovePoorDemand(station0, station1);
                    Demand.RemoveRichDemand(station0, station1);
                }

                Deactivate();
                return true;
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            naturalDisasters.Remove(this);
        }

        /// <summary>
        /// Saves the demand links, then the end day, the station sets and the epicentre, after the
        /// base demand fields.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.SerializeList(ref demandList, (ref (int, int, Demand, Demand) v) => { serializer.Serialize(ref v.Item1); serializer.Serialize(ref v.Item2); serializer.Serialize(ref v.Item3); serializer.Serialize(ref v.Item4); });
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref insideStations);
            serializer.Serialize(ref outsideStations);
            serializer.Serialize(ref epicentrum);
        }

        /// <summary>
        /// Daily spawner for disasters. It keeps stations of running disasters out of new ones:
        /// they can be neither an epicentre nor inside, and stations inside a running disaster are
        /// not link targets either.
        /// </summary>
        public static void TickDayAll(int day)
        {
            NaturalDisasterEventData[] datas = GameData.Data.Events.NaturalDisaster;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (NaturalDisasterEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    // allStations becomes the pool of possible epicentres and inside stations;
                    // allOutsideStations becomes the pool of link targets.
                    List<Station> allStations = new List<Station>();
                    List<Station> allOutsideStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        allStations.Add(s);
                        allOutsideStations.Add(s);
                    }
                    // Inside and outside stations of running disasters leave the first pool; only
                    // their inside stations leave the target pool.
                    foreach (NaturalDisaster ce in naturalDisasters)
                    {
                        foreach (Station insideStation in ce.InsideStations)
                        {
                            allStations.Remove(insideStation);
                            allOutsideStations.Remove(insideStation);
                        }
                        foreach (Station outsideStation in ce.OutsideStations)
                            allStations.Remove(outsideStation);
                    }
                    if (allStations.Count <= 0)
                        continue;

                    // Uniform choice among the stations that are still free.
                    Station epicentrum = allStations[UnityEngine.Random.Range(0, allStations.Count)];
                    float radius = UnityEngine.Random.Range(data.MinRadius, data.MaxRadius);
                    // Distances are compared squared so that no square root is needed. A radius of
                    // 3 becomes 9.
                    float sqrRadius = radius * radius;
                    List<Station> insideStations = new List<Station>(), outsideStations = new List<Station>();
                    foreach (Station s in allStations)
                    {
                        // The epicentre is at distance zero, so it is always among the inside
                        // stations and the array is never empty.
                        if (Vector2.SqrMagnitude(s.Position - epicentrum.Position) <= sqrRadius)
                            insideStations.Add(s);
                    }
                    foreach (Station s in allOutsideStations)
                    {
                        // Strictly outside the radius, so a station exactly on the edge counts as
                        // inside and never as a target.
                        if (Vector2.SqrMagnitude(s.Position - epicentrum.Position) > sqrRadius)
                            outsideStations.Add(s);
                    }

                    AddEvent(new NaturalDisaster(insideStations.ToArray(), outsideStations, epicentrum, data, day));
                }
            }
        }

        /// <summary>
        /// Writes the base station list, the end day and epicentre, both station sets, and every
        /// created link with its poor and rich demand details.
        /// </summary>
        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue($"epicentrum = {epicentrum}");

            feedbackDump.BeginSection("InsideStations");
            foreach (Station s in insideStations)
                feedbackDump.AddValue(s.Name);
            feedbackDump.EndSection();
            feedbackDump.BeginSection("OutsideStations");
            foreach (Station s in outsideStations)
                feedbackDump.AddValue(s.Name);
            feedbackDump.EndSection();

            feedbackDump.BeginSection("Demands");
            foreach ((int station0, int station1, Demand dPoor, Demand dRich) in demandList)
            {
                feedbackDump.BeginSection("Demand");
                // Link endpoints are global station indices, used here to look up city names in
                // the map.
                feedbackDump.AddValue("from = " + Map.cities[station0].name);
                feedbackDump.AddValue("to = " + Map.cities[station1].name);
                feedbackDump.BeginSection("PoorDemand");
                dPoor.Dump(feedbackDump);
                feedbackDump.EndSection();
                feedbackDump.BeginSection("RichDemand");
                dRich.Dump(feedbackDump);
                feedbackDump.EndSection();
                feedbackDump.EndSection();
            }

            feedbackDump.EndSection();
        }
    }

    /// <summary>
    /// Demand event at one station that may spread. Each day it can start a new Disease at a nearby
    /// station in the same country until its own end day. A station has at most one Disease at a
    /// time.
    /// </summary>
    public class Disease : DemandEvent
    {
        private int endDay;
        private Station station;
        /// <summary>
        /// Set on diseases created by spreading; it makes the first TickDay call do nothing, so a
        /// new infection neither ends nor spreads on that call.
        /// </summary>
        private bool skipFirstTick;

        /// <summary>
        /// Per-type list used to keep each station to one disease and to rule out infected stations
        /// as spread targets.
        /// </summary>
        internal static List<Disease> diseases = new List<Disease>();

        public int EndDay => endDay;
        public Station Station => station;
        /// <summary>
        /// Casts Data to the disease data that created the event; the spread settings are read from
        /// it.
        /// </summary>
        public DiseaseEventData DiseaseData => (DiseaseEventData)Data;

        public override Vector2? Position => this.Station.Position;

        public override int? DaysLeft => EndDay - World.Instance.CurrentDay;

        public Disease(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Activates at once and draws the end day. Spread-created diseases pass skipFirstTick
        /// true; the spawner passes false.
        /// </summary>
        private Disease(Station station, DiseaseEventData data, int day, bool skipFirstTick)
            : base(new Station[] { station }, data)
        {
            this.station = station;
            this.skipFirstTick = skipFirstTick;

            Activate();
            this.endDay = day + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            diseases.Add(this);
        }

        /// <summary>
        /// In order: skip the first tick if flagged, end once the end day is reached, otherwise
        /// roll the daily chance to spread. A disease never ends through the spread branch.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (skipFirstTick)
            {
                skipFirstTick = false;
                return false;
            }

            // Uses >= so the disease still ends on any tick at or after its end day.
            if (day >= EndDay)
            {
                Deactivate();
                return true;
            }

            DiseaseEventData data = DiseaseData;
            // Spreading is rolled once per day per disease, so more diseases mean more chances to
            // spread.
            if (UnityEngine.Random.Range(0f, 1f) < data.SpreadChancePerDay)
            {
                List<Station> allStations = new List<Station>();
                Vector2 pos = station.Position;
                // Squared maximum distance. With MaxSpreadDistance 4, stations whose squared
                // distance is below 16 qualify.
                float maxSqrRadius = data.MaxSpreadDistance * data.MaxSpreadDistance;
                Country country = station.Country;
                foreach (Station s in World.Instance.Stations)
                {
                    if (s.Country != country)
                        continue;
                    // The boundary is strict: a station exactly at MaxSpreadDistance is not
                    // infected.
                    if ((s.Position - pos).sqrMagnitude >= maxSqrRadius)
                        continue;

                    allStations.Add(s);
                }
                // Every station that already has a disease is excluded, including this one's own
                // station.
                foreach (Disease riot in diseases)
                    allStations.Remove(riot.Station);
                // The new disease uses the same data and the current day, so its duration is drawn
                // again from the same range.
                if (allStations.Count > 0)
                    AddEvent(new Disease(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day, true));
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            diseases.Remove(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref station);
            serializer.Serialize(ref skipFirstTick);
        }

        /// <summary>
        /// Daily spawner for new outbreaks. After the usual filters it infects a random station
        /// that has no disease yet.
        /// </summary>
        public static void TickDayAll(int day)
        {
            DiseaseEventData[] datas = GameData.Data.Events.Diseases;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (DiseaseEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    List<Station> allStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        allStations.Add(s);
                    }
                    foreach (Disease riot in diseases)
                        allStations.Remove(riot.Station);
                    if (allStations.Count <= 0)
                        continue;

                    // Outbreaks from the spawner tick normally from their first day, so
                    // skipFirstTick is false.
                    AddEvent(new Disease(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day, false));
                }
            }
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            base.Dump(feedbackDump);
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("station = " + station.Name);
            feedbackDump.AddValue($"skipFirstTick = {skipFirstTick}");
        }
    }

    /// <summary>
    /// Changes the global vehicle fuel price factor for a while. It is announced in advance, sets
    /// the factor at its start day and resets it to 1 at its end day. It has no map position.
    /// </summary>
    public class FuelPriceChange : GameEvent
    {
        private int startDay;
        private int endDay;
        /// <summary>
        /// Multiplier drawn once at creation and written to Vehicle.FuelPriceFactor while the event
        /// is active.
        /// </summary>
        private float fuelPriceFactor;

        internal static List<FuelPriceChange> fuelPriceChangeEvents = new List<FuelPriceChange>();

        public int StartDay => startDay;
        public int EndDay => endDay;
        public float FuelPriceFactor => fuelPriceFactor;

        public override Vector2? Position => null;

        public override int? DaysLeft => (IsActive ? EndDay : StartDay) - World.Instance.CurrentDay;

        public FuelPriceChange(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Draws the start day and duration with the maximum excluded, and draws the price factor
        /// from the data's range.
        /// </summary>
        internal FuelPriceChange(FuelPriceChangeEventData data, int day)
            : base(data)
        {
            startDay = UnityEngine.Random.Range(data.MinNotificationDays, data.MaxNotificationDays) + day;
            endDay = startDay + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            fuelPriceFactor = UnityEngine.Random.Range(data.MinChangeFactor, data.MaxChangeFactor);
            fuelPriceChangeEvents.Add(this);
        }

        /// <summary>
        /// On StartDay sets the global factor and marks the event active; on EndDay puts the factor
        /// back to 1, marks it inactive and finishes.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == StartDay)
            {
                Vehicle.FuelPriceFactor = fuelPriceFactor;
                SetActive(true);
            }
            if (day == EndDay)
            {
                // Resets to the neutral value 1 instead of any earlier value, so the end of any
                // fuel event restores the default price.
                Vehicle.FuelPriceFactor = 1f;
                SetActive(false);
                return true;
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            fuelPriceChangeEvents.Remove(this);
        }

        /// <summary>
        /// Saves the days and factor only. The global factor is not saved here, so it must be
        /// restored from elsewhere after a load.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref startDay);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref fuelPriceFactor);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"startDay = {startDay}");
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue($"fuelPriceFactor = {fuelPriceFactor}");
        }

        /// <summary>
        /// Daily spawner. Nothing is spawned while any fuel price event exists.
        /// </summary>
        public static void TickDayAll(int day)
        {
            // The count is checked once before the loop, so on the same day several entries can
            // each pass their chance roll and create an event.
            if (fuelPriceChangeEvents.Count > 0)
                return;
            FuelPriceChangeEventData[] datas = GameData.Data.Events.FuelPriceChanges;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (FuelPriceChangeEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    AddEvent(new FuelPriceChange(data, day));
                }
            }
        }
    }

    /// <summary>
    /// Closes the airport of one airport-tagged station for a number of days after an advance
    /// notice. The station's ClosedAirport flag is set at the start and cleared at the end, and a
    /// station has at most one such event.
    /// </summary>
    public class ClosedAirport : GameEvent
    {
        private int startDay;
        private int endDay;
        private Station station;

        internal static List<ClosedAirport> closedAirports = new List<ClosedAirport>();

        public int StartDay => startDay;
        public int EndDay => endDay;
        public Station Station => station;

        public override Vector2? Position => this.Station.Position;

        public override int? DaysLeft => (IsActive ? EndDay : StartDay) - World.Instance.CurrentDay;

        public ClosedAirport(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Registers the event with its station and the per-type list at creation, while the
        /// airport is still open during the notice period.
        /// </summary>
        internal ClosedAirport(Station station, ClosedAirportEventData data, int day)
            : base(data)
        {
            this.station = station;
            startDay = UnityEngine.Random.Range(data.MinNotificationDays, data.MaxNotificationDays) + day;
            this.endDay = this.StartDay + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            closedAirports.Add(this);
            station.AddEvent(this);
        }

        /// <summary>
        /// Sets the station flag at StartDay. At EndDay it clears the flag, unregisters from the
        /// station and finishes.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == StartDay)
            {
                this.Station.ClosedAirport = true;
                SetActive(true);
            }
            if (day == EndDay)
            {
                this.Station.ClosedAirport = false;
                // Unregistering happens here and not in Destroy, so it runs only when the event
                // reaches its end day.
                station.RemoveEvent(this);
                SetActive(false);
                return true;
            }

            return false;
        }

        protected override void Destroy()
        {
            base.Destroy();
            closedAirports.Remove(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref startDay);
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref station);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"startDay = {startDay}");
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue("station = " + station.Name);
        }

        /// <summary>
        /// Daily spawner for airport closures. It applies the usual filters and picks a random
        /// airport station that has no pending or active closure.
        /// </summary>
        public static void TickDayAll(int day)
        {
            ClosedAirportEventData[] datas = GameData.Data.Events.ClosedAirports;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (ClosedAirportEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    List<Station> allStations = new List<Station>();
                    foreach (Station s in World.Instance.Stations)
                    {
                        // Only stations with the Airport tag can have their airport closed.
                        if (s.HasTag(GameData.Data.Tags.Airport))
                            allStations.Add(s);
                    }
                    foreach (ClosedAirport tr in closedAirports)
                        allStations.Remove(tr.Station);
                    if (allStations.Count <= 0)
                        continue;

                    AddEvent(new ClosedAirport(allStations[UnityEngine.Random.Range(0, allStations.Count)], data, day));
                }
            }
        }
    }

    /// <summary>
    /// Closes every road and rail way that passes within a random radius of a point for a random
    /// number of days. The way indices go into each graph's closedWays set and are removed on
    /// Destroy.
    /// </summary>
    public class Fire : GameEvent
    {
        private int endDay;
        private Vector2 position;

        internal static List<Fire> fires = new List<Fire>();

        public int EndDay => endDay;

        /// <summary>
        /// Way indices in the road graph that this fire closes; Rails holds the same for the rail
        /// graph.
        /// </summary>
        public IReadOnlyList<int> Roads => roads;
        public IReadOnlyList<int> Rails => rails;

        public override Vector2? Position => position;

        public override int? DaysLeft => endDay - World.Instance.CurrentDay;

        List<int> roads = new List<int>(), rails = new List<int>();

        public Fire(Serializer.LoadConstructor loadConstructor)
            : base(loadConstructor)
        {
        }

        /// <summary>
        /// Sets the end day and the centre, collects the ways within a random radius in both
        /// graphs, marks the event active and closes each collected way.
        /// </summary>
        internal Fire(Vector2 position, FireEventData data, int day)
            : base(data)
        {
            this.endDay = day + UnityEngine.Random.Range(data.MinDurationDays, data.MaxDurationDays);
            // Must be set before AddWays, which measures distances from this field.
            this.position = position;
            fires.Add(this);
            // One radius is shared by the road and the rail search.
            float radius = UnityEngine.Random.Range(data.MinRadius, data.MaxRadius);
            AddWays(roads, Map.roads, radius);
            AddWays(rails, Map.rails, radius);

            SetActive(true);
            // The closure-added callback fires once for each closed way, so listeners may run
            // several times for one fire.
            foreach (int road in roads)
            {
                Map.roads.closedWays.Add(road);
                Map.roads.onClosureAdd?.Invoke();
            }
            foreach (int rail in rails)
            {
                Map.rails.closedWays.Add(rail);
                Map.rails.onClosureAdd?.Invoke();
            }
        }

        /// <summary>
        /// Adds way index i when the way's start node, end node or any of its mid points lies
        /// within the radius. The continue and break make sure each way is added once.
        /// </summary>
        void AddWays(List<int> list, Map.Graph graph, float radius)
        {
            float sqrRadius = radius * radius;
            for (int i = 0, c = graph.ways.Length; i < c; ++i)
            {
                // End nodes are tested first, so a way that touches the circle only at an end node
                // is still caught.
                Vector2 startPos = graph.positions[graph.ways[i].node0Index];
                if ((startPos - position).sqrMagnitude <= sqrRadius)
                {
                    list.Add(i);
                    continue;
                }
                Vector2 endPos = graph.positions[graph.ways[i].node1Index];
                if ((endPos - position).sqrMagnitude <= sqrRadius)
                {
                    list.Add(i);
                    continue;
                }
                    
                // Scans the mid points in order and stops at the first one inside the circle.
                for (int j = graph.ways[i].firstMidPointIndex, l = graph.ways[i].lastMidPointIndex; j <= l; ++j)
                {
                    Vector2 midPos = graph.positions[j];
                    if ((midPos - position).sqrMagnitude <= sqrRadius)
                    {
                        list.Add(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks itself inactive and finishes on the exact EndDay; the ways reopen in Destroy.
        /// </summary>
        protected override bool TickDay(int day)
        {
            if (day == EndDay)
            {
                SetActive(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reopens each way and raises the removal callback once per way, after the base
        /// notification.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();
            foreach (int road in roads)
            {
                Map.roads.closedWays.Remove(road);
                Map.roads.onClosureRemove?.Invoke();
            }
            foreach (int rail in rails)
            {
                Map.rails.closedWays.Remove(rail);
                Map.rails.onClosureRemove?.Invoke();
            }
            fires.Remove(this);
        }

        /// <summary>
        /// Saves the end day, centre and both way lists. The closedWays entries in the map are not
        /// re-added here.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref endDay);
            serializer.Serialize(ref position);
            serializer.SerializeList(ref roads, (ref int wayIndex) => serializer.Serialize(ref wayIndex));
            serializer.SerializeList(ref rails, (ref int wayIndex) => serializer.Serialize(ref wayIndex));
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue($"endDay = {endDay}");
            feedbackDump.AddValue($"position = ({position.x}, {position.y})");
            feedbackDump.BeginSection("Roads");
            foreach (int o in roads)
                feedbackDump.AddValue(o.ToString());
            feedbackDump.EndSection();
            feedbackDump.BeginSection("Rails");
            foreach (int o in rails)
                feedbackDump.AddValue(o.ToString());
            feedbackDump.EndSection();
        }

        /// <summary>
        /// Daily spawner for fires. After the filters and the chance roll it centres a fire on a
        /// node chosen uniformly from all road and rail positions together.
        /// </summary>
        public static void TickDayAll(int day)
        {
            FireEventData[] datas = GameData.Data.Events.Fires;
            int month = day / 28;
            if (datas != null && datas.Length > 0)
            {
                foreach (FireEventData data in datas)
                {
                    if (World.Instance.CareerMode && data.unlockMission > World.Instance.MissionIndex)
                        continue;
                    GameSettings.Difficulty difficulty = World.Instance.GameSettings.difficulty;
                    if ((difficulty == GameSettings.Difficulty.Easy || difficulty == GameSettings.Difficulty.Normal) && month < data.disabledMonths)
                        continue;

                    if (UnityEngine.Random.Range(0f, 1f) >= data.ChancePerDay)
                        continue;

                    // Counts positions in both graphs, not ways, so every node has the same chance
                    // to be the centre.
                    int totalWayCount = Map.roads.positions.Length + Map.rails.positions.Length;
                    if (totalWayCount <= 0)
                        continue;

                    // An index below the road count selects a road position; otherwise the rail
                    // position at index minus the road count. With 100 road and 50 rail positions,
                    // a draw of 120 gives rail position 20.
                    int wayIndex = UnityEngine.Random.Range(0, totalWayCount);
                    AddEvent(new Fire(wayIndex < Map.roads.positions.Length ? Map.roads.positions[wayIndex] : Map.rails.positions[wayIndex - Map.roads.positions.Length], data, day));
                }
            }
        }
    }
}
