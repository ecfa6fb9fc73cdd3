/*
 * Simulates one transport vehicle as a state machine. Nested State subclasses cover the initial,
 * depot, connection-run, transition-drive, broken (towed) and crashed phases, and each one decides
 * how commands such as GoToConnection, GoToDepot, Reroute and Crash behave and what a Tick does.
 * The Vehicle holds the shared data the states read and write directly: position, passenger groups
 * and counts, HP, fuel spent, balances and alternative route. It raises events so other code can
 * follow those changes. ConnectionState runs an inner Load, Transit, Unload and Waiting cycle that
 * moves passengers and books revenue and fuel, and Serializer persists all of this in a fixed
 * field order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CurrentState, InitializeState and ChangeState are not declared here and come from BaseVehicle.
/// Most public queries further down, such as CanSell, Driving or CurrentPosition, just forward to
/// the current state, so their answers change whenever the state changes.
/// </summary>
public class Vehicle : BaseVehicle
{
    /// <summary>
    /// A breakdown event bound to one vehicle. Its creation constructor marks it active and calls
    /// ShowEvent, and Destroy calls HideEvent, so the vehicle's OnEventShow and OnEventHide fire
    /// once each over the event's life. Its map position always follows the vehicle, and DaysLeft
    /// is null.
    /// </summary>
    public class BrokenVehicleEvent : GameEvent
    {
        private Vehicle vehicle;

        public Vehicle Vehicle => vehicle;
        public override Vector2? Position => Vehicle.Position;
        public override int? DaysLeft => null;

        /// <summary>
        /// The load constructor leaves vehicle unset; Serialize fills it in while a save is read.
        /// </summary>
        public BrokenVehicleEvent(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        internal BrokenVehicleEvent(BaseEventData data, Vehicle vehicle) : base(data)
        {
            // The event is activated before it is shown, so listeners reached through ShowEvent
            // already see an active event.
            SetActive(true);
            this.vehicle = vehicle;
            vehicle.ShowEvent(this);
        }

        protected override void Destroy()
        {
            base.Destroy();
            // HideEvent runs after the base teardown, so the vehicle's OnEventHide listeners see
            // the event already destroyed.
            Vehicle.HideEvent(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            // Only the vehicle reference is persisted by this override; the serialized vehicle
            // points the event back to its owner on load.
            serializer.Serialize(ref vehicle);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            // Writes the vehicle type's asset name into the diagnostic dump.
            feedbackDump.AddValue("vehicle = " + vehicle.vehicleType.name);
        }
    }

    /// <summary>
    /// A crash event bound to one vehicle, built like BrokenVehicleEvent: it is active and shown on
    /// creation and hidden again on Destroy. CrashedState creates it and removes it when that state
    /// is destroyed.
    /// </summary>
    public class CrashVehicleEvent : GameEvent
    {
        private Vehicle vehicle;

        public Vehicle Vehicle => vehicle;
        public override Vector2? Position => Vehicle.Position;
        public override int? DaysLeft => null;

        public CrashVehicleEvent(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        /// <summary>
        /// Activates the event, stores the vehicle and raises the vehicle's OnEventShow, in that
        /// order.
        /// </summary>
        internal CrashVehicleEvent(BaseEventData data, Vehicle vehicle) : base(data)
        {
            SetActive(true);
            this.vehicle = vehicle;
            vehicle.ShowEvent(this);
        }

        protected override void Destroy()
        {
            base.Destroy();
            Vehicle.HideEvent(this);
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref vehicle);
        }

        public override void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue("vehicle = " + vehicle.vehicleType.name);
        }
    }

    /// <summary>
    /// The placeholder state that both Vehicle constructors install through InitializeState before
    /// switching to the real first state. It refuses every command: GoToConnection returns false,
    /// GoToDepot returns (false, 0), the vehicle cannot be sold or change driver, and Tick-related
    /// hooks do nothing.
    /// </summary>
    public class InitState : State
    {
        public InitState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        internal InitState(Vehicle vehicle) : base(vehicle)
        {

        }

        public override bool CanSell => false;
        public override bool CanChangeDriver => false;
        public override bool Driving => false;
        public override bool IsLockedConnection => false;
        public override Route.Position CurrentPosition => null;

        public override bool GoToConnection(Connection connection, bool immediately)
        {
            return false;
        }

        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            return (false, 0f);
        }

        public override void ForceSwitchConnection(Connection connection)
        {

        }

        public override Depot GetDepot => null;

        public override void Reroute()
        {
        }

        public override void Crash()
        {
        }

        protected override void Serialize(Serializer serializer)
        {
        }
    }

    /// <summary>
    /// The vehicle is parked inside a depot: it is hidden, sits at the depot station's position,
    /// may be queued for repair, and can be sold or given a new driver.
    /// </summary>
    public class DepotState : State
    {
        private Depot depot;

        public DepotState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        /// <summary>
        /// The vehicle is added to the depot as soon as this state is constructed, before Enter
        /// runs; Destroy is the matching removal, so a DepotState created only as a pending
        /// NextState still counts at the depot until it is destroyed.
        /// </summary>
        internal DepotState(Vehicle vehicle, Depot depot) : base(vehicle)
        {
            this.depot = depot;

            depot.AddVehicle(Vehicle);
        }

        public override void Destroy()
        {
            base.Destroy();

            depot.RemoveVehicle(Vehicle);
        }

        /// <summary>
        /// Entering hides the vehicle, snaps its map position to the depot station, clears
        /// NextStation and resets the visual state to None.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            Vehicle.IsVisible = false;
            Vehicle.position = depot.Station.Position;
            Vehicle.NextStation = null;

            // Repair is queued only when current HP is below currentFullHP, the repair ceiling. A
            // vehicle at 80 HP with a ceiling of 95 is queued; at 95 of 95 it is not.
            if (Vehicle.CurrentHP < Vehicle.CurrentFullHP)
                depot.AddForRepair(Vehicle);

            Vehicle.currentVisualState = VisualState.None;
            Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
        }

        public override void Exit()
        {
            base.Exit();

            // A new wear factor is rolled between the type's DamageFactorMin and DamageFactorMax
            // each time the vehicle leaves a depot. Transit and TransitionState multiply HP loss
            // by it.
            Vehicle.damageFactor = UnityEngine.Random.Range(Vehicle.VehicleType.DamageFactorMin, Vehicle.VehicleType.DamageFactorMax);

            // The vehicle is removed from the repair queue on leaving, whether or not Enter queued
            // it.
            depot.RemoveFromRepair(Vehicle);
        }

        public override bool CanSell => true;
        public override bool CanChangeDriver => true;
        public override bool Driving => false;
        public override bool IsLockedConnection => false;
        public override Route.Position CurrentPosition => null;

        /// <summary>
        /// Departure starts from the depot's station. GoToConnectionHelper returns a
        /// ConnectionState when that station is an end of the connection, a TransitionState when a
        /// path leads to one, or null. The switch is always immediate, whatever the immediately
        /// flag says.
        /// </summary>
        public override bool GoToConnection(Connection connection, bool immediately)
        {
            NextState = null;
            State nextState = Vehicle.GoToConnectionHelper(connection, depot.Station);

            if (nextState != null)
            {
                Vehicle.CurrentState = nextState;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sending the vehicle to the depot it already stands in returns (false, 0). Any other
        /// depot gets a route from this depot's station, and the returned distance is the route
        /// length, or 0 when both depots share a station.
        /// </summary>
        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            NextState = null;

            if (depot != this.depot)
            {
                NextState = null;

                State nextState = Vehicle.GoToDepotHelper(depot, this.depot.Station, out float distance);
                if (nextState != null)
                {
                    Vehicle.CurrentState = nextState;
                    Vehicle.OnVehicleSentToRepair?.Invoke();
                    return (true, distance);
                }
            }

            return (false, 0f);
        }

        public override void ForceSwitchConnection(Connection connection)
        {

        }

        /// <summary>
        /// Only this state reports a depot, which the vehicle exposes as GetDepot.
        /// </summary>
        public override Depot GetDepot => depot;

        public override void Reroute()
        {
        }

        public override void Crash()
        {
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref depot);
        }
    }

    /// <summary>
    /// The vehicle is running a connection: it travels its subconnections in direction dir,
    /// stopping at each station to unload and load. It handles road closures, pending orders and
    /// automatic depot trips at the end of each run. Tick drives the private InternalState chain
    /// Load, Transit, Unload, then SelectNextState picks Load or Waiting again.
    /// </summary>
    public class ConnectionState : State
    {
        #region Serialized fields

        /// <summary>
        /// The current inner step. It is replaced, never mutated, whenever a step finishes.
        /// </summary>
        private InternalState internalState;
        private Connection connection;
        /// <summary>
        /// A snapshot of connection.Subconnections taken when the state is built. SelectNextState
        /// compares it by reference to the connection's current list to notice that the connection
        /// was changed during the run.
        /// </summary>
        private IReadOnlyList<Connection.Subconnection> subconnections;
        /// <summary>
        /// Index of the subconnection being travelled. It runs from 0 up to Count - 1 when dir is
        /// 1, and from Count - 1 down to 0 when dir is -1.
        /// </summary>
        private int currentSubconnectionIndex;
        /// <summary>
        /// Route position along the current subconnection, or along an alternative route after a
        /// reroute. Transit moves it by ref through Vehicle.Move.
        /// </summary>
        private Route.Position position;
        /// <summary>
        /// Travel direction, 1 or -1. It selects which end of each subconnection is the arrival
        /// station.
        /// </summary>
        private int dir;
        /// <summary>
        /// Accumulates each Unload's net money and is reported through OnEndTrip at the end of
        /// every run.
        /// </summary>
        private int tripMoney;
        /// <summary>
        /// Sum of occupancy times subconnection length for class 1, added by Unload.Finish.
        /// Dividing by connection.Length at run end gives a length-weighted average. Occupancy 0.5
        /// over 10 and 1.0 over 10 on a 20-long connection gives (5 + 10) / 20 = 0.75.
        /// </summary>
        private float tripOccupancy1;
        private float tripOccupancy2;
        /// <summary>
        /// The upper bound on total travelled distance under which CheckClosure accepts a new
        /// alternative route without being asked. It starts at -1, so no sum of non-negative
        /// distances fits until Reroute has set it.
        /// </summary>
        private float maxAcceptableDistance = -1f;
        /// <summary>
        /// A detour computed around a closure and waiting to be accepted by Reroute. It is null
        /// when there is none, or when Reroute(true) found none.
        /// </summary>
        private Route.Position alternativeRoutePosition;
        /// <summary>
        /// True once a detour has been taken. ClosureRemoved then looks for a shorter way back
        /// instead of just resuming.
        /// </summary>
        private bool usingAlternativeRoute;
        /// <summary>
        /// True while a closure blocks the path ahead; Transit does not move while it is set.
        /// </summary>
        private bool stopped;

        #endregion

        /// <summary>
        /// The station this run ends at. For dir 1 it is the last subconnection's To; for dir 0 or
        /// -1 it is the first subconnection's From.
        /// </summary>
        public Station EndStation
        {
            get
            {
                if (dir <= 0)
                    return subconnections[0].From;
                return subconnections[subconnections.Count - 1].To;
            }
        }

        public ConnectionState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        /// <summary>
        /// Takes the subconnection snapshot and starts at the first segment for dir 1 or the last
        /// for dir -1, with the position set to travel that segment in direction dir. The vehicle
        /// joins the connection's current-vehicle set here, not in Enter, and Destroy undoes it.
        /// </summary>
        internal ConnectionState(Vehicle vehicle, Connection connection, int dir) : base(vehicle)
        {
            this.connection = connection;
            this.dir = dir;

            subconnections = connection.Subconnections;
            currentSubconnectionIndex = dir > 0 ? 0 : subconnections.Count - 1;
            position = new Route.Position(subconnections[currentSubconnectionIndex].Route, dir);

            connection.AddCurrentVehicle(vehicle);
        }

        public override bool CanSell => true;
        public override Connection GetConnection => connection;
        /// <summary>
        /// Driving is true only while the inner step is Transit; the vehicle counts as stopped
        /// while loading, unloading or waiting.
        /// </summary>
        public override bool Driving => internalState is Transit;

        /// <summary>
        /// Load and Transit report the vehicle as locked to the connection, Unload and Waiting do
        /// not.
        /// </summary>
        public override bool IsLockedConnection => internalState.IsLockedConnection;

        public override Route.Position CurrentPosition => position;

        public override void Destroy()
        {
            connection.RemoveCurrentVehicle(Vehicle);

            base.Destroy();
        }

        /// <summary>
        /// Each entry starts with a fresh Load step and shows the vehicle. NextStation becomes the
        /// arrival end of the current segment, so with dir -1 it is that segment's From. Closures
        /// already ahead are checked before closure updates are registered, and the registration is
        /// undone in Exit.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            internalState = new Load(this);

            Vehicle.IsVisible = true;
            Connection.Subconnection subconnection = subconnections[currentSubconnectionIndex];
            Vehicle.NextStation = dir > 0 ? subconnection.To : subconnection.From;

            CheckClosure();

            RegisterClosureUpdate();
        }

        /// <summary>
        /// Leaving a connection resets the smile to Happy and drops all passengers without paying
        /// for them. It also clears the published alternative route, stops closure updates and
        /// books any unbilled fuel as a FuelRefill transaction.
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            Vehicle.smileState = SmileState.Happy;

            RemovePassengers();
            Vehicle.UpdateAlternativeRoute(null, false);

            UnregisterClosureUpdate();

            if (Vehicle.fuelMoneySpent > 0f)
            {
                // Fuel is billed as a negative amount rounded up: 12.3 fuel money with
                // FuelPriceFactor 1 becomes -13.
                Vehicle.Player.AddTransaction(-Mathf.CeilToInt(Vehicle.fuelMoneySpent * FuelPriceFactor), Player.TransactionType.FuelRefill, Vehicle.Position);
                Vehicle.fuelMoneySpent = 0f;
            }
        }

        /// <summary>
        /// Handles a command to run another connection. With immediately set, the vehicle reroutes
        /// from where it is and switches now. Otherwise the new state is only queued as NextState
        /// and takes over when the current run ends. Asking for the current connection cancels any
        /// queued order and reports success.
        /// </summary>
        public override bool GoToConnection(Connection connection, bool immediately)
        {
            if (connection != this.connection)
            {
                if (immediately)
                {
                    int fromIndex = connection.Stations[0].GlobalStationIndex;
                    int toIndex = connection.Stations[connection.Stations.Count - 1].GlobalStationIndex;
                    // The reroute targets the new connection's first and last stations. Its out
                    // dir is inverted below: 1 maps to -1 and any other value to 1.
                    Route.Position position = this.position.Reroute(fromIndex, toIndex, true, out int dir);

                    if (position != null)
                    {
                        NextState = null;
                        // The ConnectionState built here is held by the TransitionState as its
                        // NextState and becomes current when the transition arrives.
                        State nextState = new TransitionState(Vehicle, position, connection, dir == 1 ? -1 : 1);
                        Vehicle.CurrentState = nextState;
                        return true;
                    }
                }
                else
                {
                    NextState = null;
                    // The queued state starts from the far end of the current run: the last
                    // segment's To for dir 1, or the first segment's From otherwise.
                    Station from = dir > 0 ? subconnections[subconnections.Count - 1].To : subconnections[0].From;
                    State nextState = Vehicle.GoToConnectionHelper(connection, from);
                    NextState = nextState;
                    return nextState != null;
                }
            }
            else
            {
                // Re-issuing the current connection only clears a pending order, such as a queued
                // depot trip.
                NextState = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a depot order the same way as GoToConnection. An immediate order reroutes from
        /// the current position and returns the route length. A deferred order queues the helper's
        /// state from the end of the run and returns the helper's distance. OnVehicleSentToRepair
        /// fires only when a route was found.
        /// </summary>
        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            if (immediately)
            {
                int toIndex = depot.Station.GlobalStationIndex;
                Route.Position position = this.position.Reroute(toIndex, true);

                if (position != null)
                {
                    NextState = null;
                    State nextState = new TransitionState(Vehicle, position, depot);
                    Vehicle.CurrentState = nextState;
                    Vehicle.OnVehicleSentToRepair?.Invoke();
                    return (true, position.Length);
                }
            }
            else
            {
                NextState = null;
                Station from = dir > 0 ? subconnections[subconnections.Count - 1].To : subconnections[0].From;
                State nextState = Vehicle.GoToDepotHelper(depot, from, out float distance);
                NextState = nextState;

                if (nextState != null)
                {
                    Vehicle.OnVehicleSentToRepair?.Invoke();
                }
                return (nextState != null, distance);
            }

            return (false, 0f);
        }

        /// <summary>
        /// Moves only the connection's current-vehicle registration; the running position,
        /// subconnection snapshot and direction stay as they are.
        /// </summary>
        public override void ForceSwitchConnection(Connection connection)
        {
            this.connection.RemoveCurrentVehicle(Vehicle);

            this.connection = connection;

            connection.AddCurrentVehicle(Vehicle);
        }

        /// <summary>
        /// Only the visual state changes to Waiting; the inner step is untouched.
        /// </summary>
        public override void Wait()
        {
            Vehicle.currentVisualState = VisualState.Waiting;
            Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
        }

        /// <summary>
        /// Accepts the pending detour when the vehicle is stopped at a closure.
        /// maxAcceptableDistance becomes the distance travelled so far plus the detour length. With
        /// 30 travelled and a 20-long detour, later detours are taken automatically only while
        /// travelled plus detour stays within 50.
        /// </summary>
        public override void Reroute()
        {
            if (stopped && alternativeRoutePosition != null)
            {
                maxAcceptableDistance = position.TotalDistanceTraveled + alternativeRoutePosition.Length;
                position = alternativeRoutePosition;
                usingAlternativeRoute = true;
                alternativeRoutePosition = null;
                stopped = false;
                // The detour is published with stopped = false, so listeners see it as the active
                // path rather than a proposal.
                Vehicle.UpdateAlternativeRoute(position, false);

                Vehicle.currentVisualState = VisualState.AlternativeRoute;
                Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
            }
        }

        /// <summary>
        /// A crash cancels any pending order and switches straight to CrashedState.
        /// </summary>
        public override void Crash()
        {
            NextState = null;

            State nextState = new CrashedState(Vehicle);
            Vehicle.CurrentState = nextState;
        }

        /// <summary>
        /// One frame may run several inner steps. Each Tick returns true when it switched steps and
        /// may leave unused time in deltaTime for the next one. The loop ends when time runs out or
        /// a step returns false because it is waiting, blocked or handed control to another vehicle
        /// state.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            while (deltaTime > 0f && internalState.Tick(ref deltaTime))
            {
            }
        }

        protected override void ClosureAdded()
        {
            CheckClosure();
        }

        /// <summary>
        /// On a detour, a fresh reroute is taken only when it is more than 10 shorter than the
        /// distance left. With 50 left, a 38-long route is taken (48 &lt; 50) but a 41-long one is
        /// not. When not on a detour and stopped, the vehicle resumes if nothing blocks ahead;
        /// otherwise it refreshes the proposed detour.
        /// </summary>
        protected override void ClosureRemoved()
        {
            if (usingAlternativeRoute)
            {
                Route.Position route = position.Reroute(true);
                if (route != null)
                {
                    if (route.Length + 10f < position.DistanceLeft)
                    {
                        position = route;
                        alternativeRoutePosition = null;
                        stopped = false;

                        Vehicle.UpdateAlternativeRoute(route, false);
                        return;
                    }
                    else if (stopped && !position.HasClosureAhead())
                    {
                        alternativeRoutePosition = null;
                        stopped = false;

                        Vehicle.UpdateAlternativeRoute(position, false);
                        return;
                    }
                }
            }
            else if (stopped)
            {
                if (!position.HasClosureAhead())
                {
                    stopped = false;
                    alternativeRoutePosition = null;

                    Vehicle.UpdateAlternativeRoute(null, false);
                    return;
                }
                else
                {
                    Route.Position route = position.Reroute(true);
                    // The proposal is republished only when it appeared, vanished or changed
                    // shape, which avoids repeated OnAlternativeRouteChanged events for the same
                    // detour.
                    if (alternativeRoutePosition == null || route == null || route.IsDifferent(alternativeRoutePosition))
                    {
                        alternativeRoutePosition = route;
                        Vehicle.UpdateAlternativeRoute(alternativeRoutePosition, true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both passenger group lists and their counters together, so the counts keep
        /// matching the group sums.
        /// </summary>
        private void RemovePassengers()
        {
            Vehicle.passengers1.Clear();
            Vehicle.passenger1Count = 0;

            Vehicle.passengers2.Clear();
            Vehicle.passenger2Count = 0;

            Vehicle.OnPassengersChange?.Invoke();
        }

        /// <summary>
        /// On a closure ahead the vehicle stops and a detour is computed. It is republished only
        /// when new or different, and taken at once when the whole trip, travelled distance plus
        /// detour, still fits within maxAcceptableDistance. Without a detour (route null) the
        /// vehicle stays stopped with a null proposal.
        /// </summary>
        private void CheckClosure()
        {
            if (position.HasClosureAhead())
            {
                stopped = true;

                Route.Position route = position.Reroute(true);
                if (alternativeRoutePosition == null || route == null || route.IsDifferent(alternativeRoutePosition))
                {
                    alternativeRoutePosition = route;
                    Vehicle.UpdateAlternativeRoute(alternativeRoutePosition, true);

                    if (alternativeRoutePosition != null && position.TotalDistanceTraveled + alternativeRoutePosition.Length <= maxAcceptableDistance)
                    {
                        Reroute();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after each unload to choose what follows. Mid-run it advances one segment. At a
        /// run's end it reports the trip, then in order: activates a pending order, lets a manager
        /// send a worn vehicle to a depot, re-enters the connection if its subconnection list
        /// changed, or turns around. It returns true only when a new Load step was set, so Unload's
        /// Tick lets the inner loop continue.
        /// </summary>
        private bool SelectNextState()
        {
            // The run has ended when the index is on the last segment for dir 1, or on index 0 for
            // dir -1.
            bool subconnectionSelected = currentSubconnectionIndex == (dir > 0 ? subconnections.Count - 1 : 0);
            if (subconnectionSelected)
            {
                // Average occupancies are the summed length-weighted values divided by
                // connection.Length, and they are reset for the next run. tripMoney is passed as
                // it stands.
                Vehicle.OnEndTrip?.Invoke(Vehicle, tripMoney, tripOccupancy1 / connection.Length, tripOccupancy2 / connection.Length);

                tripOccupancy1 = 0f;
                tripOccupancy2 = 0f;

                if (HasNextState)
                {
                    ActivateNextState();
                    return false;
                }

                // Automatic repair trips apply only with a manager and a non-AI owner, when HP is
                // below RepairThreshold times MaxFullHP. With the default 0.3 and a max of 200,
                // that means HP below 60.
                if (Vehicle.Manager != null && !Vehicle.player.IsAi && Vehicle.CurrentHP < Vehicle.RepairThreshold * Vehicle.MaxFullHP)
                {
                    Station station = dir > 0 ? subconnections[currentSubconnectionIndex].To : subconnections[currentSubconnectionIndex].From;
                    Depot depot = FindClosestDepot(station);
                    // The closest depot of the same travel type is used only if it has a free
                    // parking spot; otherwise the vehicle keeps running the connection.
                    if (depot != null && depot.ParkingSpotAvailable)
                    {
                        State state = Vehicle.GoToDepotHelper(depot, station, out float distance);
                        if (state != null)
                        {
                            Vehicle.CurrentState = state;

                            // An overhaul is also ordered when automatic overhaul is on and the
                            // repair ceiling currentFullHP is below OverhaulThreshold times
                            // MaxFullHP, 0.5 by default.
                            if (Vehicle.AutomaticOverhaul && Vehicle.currentFullHP < Vehicle.OverhaulThreshold * Vehicle.MaxFullHP)
                            {
                                depot.Overhaul(Vehicle);
                            }

                            Vehicle.OnVehicleSentToDepotByManager?.Invoke(distance);
                            return false;
                        }
                    }
                }

                // A changed list reference means the connection was edited during the run. The
                // helper rebuilds the run from the station reached. If no state is returned, false
                // is still returned and the current internal step is left as it was.
                if (subconnectionSelected && subconnections != connection.Subconnections)
                {
                    Station station = dir > 0 ? subconnections[currentSubconnectionIndex].To : subconnections[currentSubconnectionIndex].From;

                    State state = Vehicle.GoToConnectionHelper(connection, station);
                    if (state != null)
                        Vehicle.CurrentState = state;

                    return false;
                }

                if (dir > 0)
                {
                    // A circular connection, whose last station is its first, starts over at
                    // segment 0 in the same direction instead of reversing.
                    if (connection.Stations[connection.Stations.Count - 1] == connection.Stations[0])
                    {
                        currentSubconnectionIndex = 0;
                        position = new Route.Position(subconnections[currentSubconnectionIndex].Route, 1);
                    }
                    else
                    {
                        // A linear connection reverses at its last station: the same last segment
                        // is travelled back with dir -1.
                        position = new Route.Position(subconnections[currentSubconnectionIndex].Route, -1);
                        dir = -1;
                    }
                }
                else
                {
                    // At the start of the line the vehicle turns around onto segment 0 with dir 1.
                    position = new Route.Position(subconnections[currentSubconnectionIndex].Route, 1);
                    dir = 1;
                }
            }
            else
            {
                // Mid-run the index steps by dir, so a vehicle on segment 1 with dir -1 moves to
                // segment 0.
                currentSubconnectionIndex += dir;
                position = new Route.Position(subconnections[currentSubconnectionIndex].Route, dir);
            }

            // Aircraft cannot start a segment whose departure or arrival airport is closed. They
            // switch to Waiting, which rechecks every tick.
            if (Vehicle.TravelType == TravelType.Air)
            {
                if (subconnections[currentSubconnectionIndex].From.ClosedAirport || subconnections[currentSubconnectionIndex].To.ClosedAirport)
                {
                    internalState = new Waiting(this);
                    return false;
                }
            }

            internalState = new Load(this);
            return true;
        }

        /// <summary>
        /// Chooses the owner's depot of the same travel type with the smallest city distance from
        /// the station. Negative distances, as returned by Map.CityDistance, are skipped; the
        /// result is null when none qualify.
        /// </summary>
        private Depot FindClosestDepot(Station station)
        {
            float minDistance = float.MaxValue;
            Depot depot = null;
            foreach (Depot d in Vehicle.Player.Depots)
            {
                if (d.TravelType == Vehicle.TravelType)
                {
                    float distance = Map.CityDistance(Vehicle.TravelType, station.GlobalStationIndex, d.Station.GlobalStationIndex);
                    if (distance >= 0f && distance < minDistance)
                    {
                        depot = d;
                        minDistance = distance;
                    }
                }
            }

            return depot;
        }

        /// <summary>
        /// The field order here defines the save format and must stay the same for writing and
        /// reading.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref internalState);
            serializer.Serialize(ref connection);
            serializer.Serialize(ref subconnections);
            serializer.Serialize(ref currentSubconnectionIndex);
            serializer.Serialize(ref position);
            serializer.Serialize(ref dir);
            serializer.Serialize(ref tripMoney);
            serializer.Serialize(ref tripOccupancy1);
            serializer.Serialize(ref tripOccupancy2);
            serializer.Serialize(ref maxAcceptableDistance);
            serializer.Serialize(ref alternativeRoutePosition);
            serializer.Serialize(ref usingAlternativeRoute);
            serializer.Serialize(ref stopped);

            // Closure updates are not saved, so an active state registers again after loading.
            if (serializer.IsLoading && IsActive)
            {
                RegisterClosureUpdate();
            }
        }

        /// <summary>
        /// Base for the inner steps of ConnectionState. Each step holds its owning state, reads and
        /// writes that state's private fields, and installs its successor by assigning
        /// State.internalState.
        /// </summary>
        private abstract class InternalState : Serializer.SerializableObject
        {
            public abstract bool IsLockedConnection { get; }

            private ConnectionState state;

            public abstract bool Tick(ref float deltaTime);
            protected abstract void Serialize(Serializer serializer);

            public ConnectionState State => state;

            protected InternalState(Serializer.LoadConstructor loadConstructor)
            {
            }

            protected InternalState(ConnectionState state)
            {
                this.state = state;
            }

            /// <summary>
            /// The owning state is written before the subclass's own fields, so every step's save
            /// data starts with the back-reference.
            /// </summary>
            void Serializer.SerializableObject.Serialize(Serializer serializer)
            {
                serializer.Serialize(ref state);
                Serialize(serializer);
            }
        }

        /// <summary>
        /// Unloads passengers at the arrival station over half a stop time and then books the leg's
        /// revenue. All counts and the elapsed time are saved, so an unload resumes mid-way after
        /// loading.
        /// </summary>
        private class Unload : InternalState
        {
            #region Serialized fields

            private float time;
            private Station currentStation;
            private int unloadedCount1;
            private int unloadedCount2;
            private int unloadCount1;
            private int unloadCount2;
            private int revenue1;
            private int revenue2;

            #endregion

            public Unload(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
            {
            }

            /// <summary>
            /// Clears any alternative route and fixes the arrival station by direction. It takes
            /// the unload counts and leg revenue from UnloadCount using the finished
            /// subconnection's length.
            /// </summary>
            public Unload(ConnectionState state) : base(state)
            {
                state.Vehicle.UpdateAlternativeRoute(null, false);

                Connection.Subconnection subconnection = state.subconnections[state.currentSubconnectionIndex];
                currentStation = state.dir > 0 ? subconnection.To : subconnection.From;

                (unloadCount1, unloadCount2, revenue1, revenue2) = state.Vehicle.UnloadCount(currentStation, subconnection.Length);
            }

            public override bool IsLockedConnection => false;

            /// <summary>
            /// Unloading is spread linearly over HalfStopTime. The running total due is floor(t
            /// times count), and only the difference from what is already out is removed. With 10
            /// to unload and a half time of 2, time 0.5 has taken 2 off and time 1.2 brings the
            /// total to 6.
            /// </summary>
            public override bool Tick(ref float deltaTime)
            {
                Vehicle vehicle = State.Vehicle;

                time += deltaTime;

                float t = Mathf.Clamp01(time / vehicle.HalfStopTime());
                int toUnload1 = (int)(t * unloadCount1) - unloadedCount1;
                UnloadPassengers(toUnload1, vehicle.passengers1, currentStation);
                vehicle.passenger1Count -= toUnload1;
                unloadedCount1 += toUnload1;

                int toUnload2 = (int)(t * unloadCount2) - unloadedCount2;
                UnloadPassengers(toUnload2, vehicle.passengers2, currentStation);
                vehicle.passenger2Count -= toUnload2;
                unloadedCount2 += toUnload2;

                vehicle.OnPassengersChange?.Invoke();

                // At t = 1 the leg is settled. The time beyond the half stop, such as 0.3 when
                // time is 2.3 and the half time is 2, is returned in deltaTime for the next step.
                if (t >= 1f)
                {
                    Finish();
                    deltaTime = time - vehicle.HalfStopTime();
                    return State.SelectNextState();
                }

                return false;
            }

            /// <summary>
            /// Removes cnt passengers bound for this station one at a time. Each pass scans the
            /// list from the end for the first matching group, takes one passenger from it and
            /// removes the group when it empties.
            /// </summary>
            private void UnloadPassengers(int cnt, List<Passenger> passengers, Station station)
            {
                while (cnt > 0)
                {
                    for (int i = passengers.Count - 1; i >= 0; i--)
                    {
                        if (station == passengers[i].destination)
                        {
                            // Only for global mode
                            if (World.Instance.GlobalMode)
                            {
                                // In global mode each passenger leaving also credits the station
                                // with ticketPrice times the city distance from origin to
                                // destination for the owning player.
                                float distance = Map.CityDistance(State.Vehicle.TravelType, passengers[i].origin.GlobalStationIndex, passengers[i].destination.GlobalStationIndex);
                                station.AddEarnedMoney(State.Vehicle.player, (long)(passengers[i].ticketPrice * distance));
                            }

                            --cnt;

                            // Passenger is a struct, so the decremented copy has to be written
                            // back into the list to keep the change.
                            Passenger p = passengers[i];
                            --p.count;

                            if (p.count > 0)
                            {
                                passengers[i] = p;
                                break;
                            }

                            passengers.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Settles the finished leg: net money is both ticket revenues minus the fuel bill.
            /// Revenue of 120 and 300 with 47.2 fuel money at factor 1 gives 420 - 48 = 372.
            /// </summary>
            private void Finish()
            {
                Vehicle vehicle = State.Vehicle;

                int fuelCost = Mathf.CeilToInt(vehicle.fuelMoneySpent * FuelPriceFactor);
                vehicle.fuelMoneySpent = 0f;

                int moneyEarned = revenue1 + revenue2 - fuelCost;

                // The last entry of balanceMonthly is the current month. The subsidiary balance
                // grows only while the vehicle belongs to a subsidiary.
                vehicle.balanceMonthly[vehicle.balanceMonthly.Count - 1] += moneyEarned;
                vehicle.balanceTotal += moneyEarned;
                if (vehicle.subsidiary != null)
                    vehicle.balanceSubsidiary += moneyEarned;

                // Three transactions are booked at the vehicle's position. Class 1 revenue is
                // FirstClassTickets, class 2 revenue is TicketsCargo or EconomyClassTickets by
                // vehicle type, and fuel is booked as negative.
                vehicle.Player.AddTransactions(new (long, Player.TransactionType)[]
                    {
                        (revenue1, Player.TransactionType.FirstClassTickets),
                        (revenue2, vehicle.vehicleType.Cargo ? Player.TransactionType.TicketsCargo : Player.TransactionType.EconomyClassTickets),
                        (-fuelCost, Player.TransactionType.FuelRefill)
                    }
                    , vehicle.Position);

                State.connection.AddStatistics(unloadCount1 + unloadCount2, moneyEarned);

                // Cargo vehicles count class 2 as transported cargo and never report class 1.
                // Passenger vehicles report class 2 as poor and class 1 as rich travellers.
                if (vehicle.vehicleType.Cargo)
                {
                    vehicle.Player.AddTransportedCargo(unloadCount2);
                }
                else
                {
                    vehicle.Player.AddTransportedPoor(unloadCount2);
                    vehicle.Player.AddTransportedRich(unloadCount1);
                }

                vehicle.OnMoneyEarned?.Invoke(moneyEarned);
                vehicle.OnBalanceTotalChanged?.Invoke(vehicle.balanceTotal);
                if (vehicle.subsidiary != null)
                    vehicle.OnBalanceSubsidiaryChanged?.Invoke(vehicle.balanceSubsidiary);

                State.tripMoney += moneyEarned;

                // Passenger counts were already reduced by this unload, so adding unloadCount
                // restores the load carried over the leg. Capacity 40, 10 left aboard and 10
                // unloaded on a 12-long leg adds 20 times 12 divided by 40 = 6. Zero capacity adds
                // 0.
                State.tripOccupancy1 += vehicle.Capacity1 > 0 ? (vehicle.Passenger1Count + unloadCount1) * State.subconnections[State.currentSubconnectionIndex].Length / vehicle.Capacity1 : 0f;
                State.tripOccupancy2 += vehicle.Capacity2 > 0 ? (vehicle.Passenger2Count + unloadCount2) * State.subconnections[State.currentSubconnectionIndex].Length / vehicle.Capacity2 : 0f;
            }

            protected override void Serialize(Serializer serializer)
            {
                serializer.Serialize(ref time);
                serializer.Serialize(ref currentStation);
                serializer.Serialize(ref unloadedCount1);
                serializer.Serialize(ref unloadedCount2);
                serializer.Serialize(ref unloadCount1);
                serializer.Serialize(ref unloadCount2);
                serializer.Serialize(ref revenue1);
                serializer.Serialize(ref revenue2);
            }
        }

        /// <summary>
        /// Holds an aircraft while an airport of the current segment is closed. A pending order
        /// takes priority over waiting.
        /// </summary>
        private class Waiting : InternalState
        {
            public Waiting(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
            {
            }

            public Waiting(ConnectionState state) : base(state)
            {
            }

            public override bool IsLockedConnection => false;

            public override bool Tick(ref float deltaTime)
            {
                // A queued order ends the wait at once; false tells the inner loop to stop.
                if (State.HasNextState)
                {
                    State.ActivateNextState();
                    return false;
                }

                int currentSubconnectionIndex = State.currentSubconnectionIndex;
                IReadOnlyList<Connection.Subconnection> subconnections = State.subconnections;

                if (State.Vehicle.TravelType == TravelType.Air)
                {
                    if (subconnections[currentSubconnectionIndex].From.ClosedAirport || subconnections[currentSubconnectionIndex].To.ClosedAirport)
                    {
                        return false;
                    }
                }

                // Once both airports are open, loading starts and true lets the same Tick continue
                // into Load.
                State.internalState = new Load(State);
                return true;
            }

            protected override void Serialize(Serializer serializer)
            {
            }
        }

        /// <summary>
        /// Loads passengers at the current station in two phases. First it waits until Vehicle.Load
        /// succeeds in filling the staging lists; then it moves the staged passengers aboard
        /// gradually over HalfStopTime and passes on to Transit.
        /// </summary>
        private class Load : InternalState
        {
            #region Serialized fields

            private float time;
            private int loadCount1;
            private int loadCount2;
            private int loadedCount1;
            private int loadedCount2;
            /// <summary>
            /// True until a load has been booked. While it is true, each tick retries Vehicle.Load.
            /// </summary>
            private bool waiting = true;
            /// <summary>
            /// Staged groups already taken from demand but not yet aboard. They are saved, so a
            /// half-finished load continues after loading.
            /// </summary>
            private List<Passenger> passengers1 = new List<Passenger>();
            private List<Passenger> passengers2 = new List<Passenger>();

            #endregion

            public Load(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
            {
            }

            /// <summary>
            /// Loading starts in the WaitingForPeople visual state, which is cleared once a load
            /// succeeds.
            /// </summary>
            public Load(ConnectionState state) : base(state)
            {
                state.Vehicle.currentVisualState = VisualState.WaitingForPeople;
                state.Vehicle.OnVisualStateChanged?.Invoke(state.Vehicle.currentVisualState);
            }

            public override bool IsLockedConnection => true;

            public override bool Tick(ref float deltaTime)
            {
                Vehicle vehicle = State.Vehicle;

                if (waiting)
                {
                    // During a strike for this travel type no loading is attempted; the vehicle
                    // waits at the station.
                    if (vehicle.Player.IsStrike(vehicle.TravelType))
                    {
                        return false;
                    }

                    IReadOnlyList<Connection.Subconnection> subconnections = State.subconnections;
                    // The last argument tells Vehicle.Load whether the line is circular: the first
                    // segment's From equals the last segment's To. A false result reverts
                    // everything taken, and the vehicle tries again next tick.
                    if (!State.Vehicle.Load(passengers1, passengers2, State.dir, subconnections, State.currentSubconnectionIndex, vehicle.PricePerKm1, vehicle.PricePerKm2, subconnections[0].From == subconnections[subconnections.Count - 1].To))
                    {
                        return false;
                    }

                    // The totals to move aboard are summed once from the staged groups.
                    foreach (Passenger p in passengers1)
                        loadCount1 += p.count;
                    foreach (Passenger p in passengers2)
                        loadCount2 += p.count;

                    waiting = false;

                    State.Vehicle.currentVisualState = VisualState.None;
                    State.Vehicle.OnVisualStateChanged?.Invoke(State.Vehicle.currentVisualState);
                }

                time += deltaTime;

                // Boarding uses the same floor(t times count) schedule as unloading. With 7 staged
                // and a half time of 1, time 0.5 has 3 aboard and time 1 has all 7.
                float t = Mathf.Clamp01(time / vehicle.HalfStopTime());
                int toLoad1 = (int)(t * loadCount1) - loadedCount1;
                LoadPassengers(toLoad1, vehicle.passengers1, passengers1);
                vehicle.passenger1Count += toLoad1;
                loadedCount1 += toLoad1;

                int toLoad2 = (int)(t * loadCount2) - loadedCount2;
                LoadPassengers(toLoad2, vehicle.passengers2, passengers2);
                vehicle.passenger2Count += toLoad2;
                loadedCount2 += toLoad2;

                vehicle.OnPassengersChange?.Invoke();

                // At t = 1 the unused part of the frame is handed to Transit through deltaTime.
                if (t >= 1f)
                {
                    deltaTime = time - vehicle.HalfStopTime();
                    State.internalState = new Transit(State);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Moves up to cnt passengers from the front of the staging list into the vehicle list.
            /// A group with the same origin and destination is merged into an existing group,
            /// keeping that group's ticketPrice. Otherwise a new group with the moved count is
            /// added. The loop stops early if staging runs out.
            /// </summary>
            private void LoadPassengers(int cnt, List<Passenger> dstPassengers, List<Passenger> srcPassengers)
            {
                while (cnt > 0)
                {
                    if (srcPassengers.Count == 0)
                        break;

                    Passenger passenger = srcPassengers[0];
                    // Partial groups are split: moving 3 from a staged group of 5 puts 3 aboard
                    // and leaves 2 staged at the front.
                    int pcnt = Mathf.Min(passenger.count, cnt);

                    bool found = false;
                    for (int i = 0; i < dstPassengers.Count; ++i)
                    {
                        Passenger tmp = dstPassengers[i];
                        if (tmp.origin == passenger.origin && tmp.destination == passenger.destination)
                        {
                            tmp.count += pcnt;
                            dstPassengers[i] = tmp;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        Passenger tmp = passenger;
                        tmp.count = pcnt;
                        dstPassengers.Add(tmp);
                    }

                    passenger.count -= pcnt;
                    if (passenger.count > 0)
                    {
                        srcPassengers[0] = passenger;
                    }
                    else
                    {
                        srcPassengers.RemoveAt(0);
                    }

                    cnt -= pcnt;
                }
            }

            protected override void Serialize(Serializer serializer)
            {
                serializer.Serialize(ref time);
                serializer.Serialize(ref loadCount1);
                serializer.Serialize(ref loadCount2);
                serializer.Serialize(ref loadedCount1);
                serializer.Serialize(ref loadedCount2);
                serializer.Serialize(ref waiting);
                SerializePassengers(serializer, ref passengers1);
                SerializePassengers(serializer, ref passengers2);
            }
        }

        /// <summary>
        /// Drives the current segment until arrival, applying wear, then hands over to Unload. It
        /// stays put while a closure blocks the route or, for non-air vehicles, during a strike.
        /// </summary>
        private class Transit : InternalState
        {
            public Transit(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
            {
            }

            /// <summary>
            /// Clears the visual state and checks for closures at once, so a closure found when the
            /// leg starts stops the vehicle before its first move.
            /// </summary>
            public Transit(ConnectionState state) : base(state)
            {
                state.Vehicle.currentVisualState = VisualState.None;
                state.Vehicle.OnVisualStateChanged?.Invoke(state.Vehicle.currentVisualState);
                state.CheckClosure();
            }

            public override bool IsLockedConnection => true;

            public override bool Tick(ref float deltaTime)
            {
                Vehicle vehicle = State.Vehicle;

                if (State.stopped || (vehicle.Player.IsStrike(vehicle.TravelType) && vehicle.TravelType != TravelType.Air))  //na aeroplany nema strajk vliv
                {
                    return false;
                }

                // Move uses the vehicle's Speed unless the route sets a limit. It advances the
                // shared position by ref and leaves unused time in deltaTime.
                bool moved = vehicle.Move(ref State.position, vehicle.Speed, 1f,
                    ref deltaTime, out float distanceTraveled);

                // HP falls by distance times VehicleDamagePerKm times both random wear factors.
                // The repair ceiling falls at the irreparable rate and is clamped at MaxFullHP
                // times MinHpFactor. With 200 max and a factor of 0.25 it never falls below 50.
                vehicle.currentHP -= distanceTraveled * GameData.Data.VehicleDamagePerKm * vehicle.damageFactor * vehicle.vehicleDamageFactor;
                vehicle.currentFullHP -= distanceTraveled * GameData.Data.VehicleIrreparableDamagePerKm;
                if (vehicle.currentFullHP < vehicle.MaxFullHP * GameData.Data.MinHpFactor)
                    vehicle.currentFullHP = vehicle.MaxFullHP * GameData.Data.MinHpFactor;
                vehicle.UpdatePrice();

                // When HP drops under the type's MinHP, pending orders are dropped; aircraft
                // crash, other vehicles break down where they are.
                if (vehicle.currentHP < vehicle.VehicleType.MinHP)
                {
                    State.NextState = null;
                    if (vehicle.TravelType == TravelType.Air)
                    {
                        vehicle.CurrentState = new CrashedState(vehicle);
                    }
                    else
                    {
                        vehicle.CurrentState = new BrokenState(vehicle, State.position);
                    }
                    return false;
                }

                // Arrival at the end of the segment starts unloading, and true lets the remaining
                // time flow into Unload.
                if (moved)
                {
                    State.internalState = new Unload(State);
                    return true;
                }

                return false;
            }

            protected override void Serialize(Serializer serializer)
            {
            }
        }
    }

    /// <summary>
    /// Drives the vehicle along a route that is not part of a connection run, either to a
    /// connection's starting station or to a depot, and activates the prepared NextState on
    /// arrival. It handles closures like ConnectionState but never reroutes without being asked.
    /// </summary>
    public class TransitionState : State
    {
        #region Serialized fields

        /// <summary>
        /// Position on the transition route. It is replaced by reroutes and by an accepted detour.
        /// </summary>
        private Route.Position position;
        private Route.Position alternativeRoutePosition;
        private bool stopped;
        /// <summary>
        /// Set by the depot constructors. Orders given later are reflected through NextState
        /// instead, which ToDepot also checks.
        /// </summary>
        private bool toDepot;

        #endregion

        public bool ToDepot => toDepot || NextState is DepotState;

        public TransitionState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        /// <summary>
        /// Route-based constructors start a new position at the start of the route in direction 1.
        /// Position-based ones reuse a position that was already rerouted from where the vehicle
        /// stands.
        /// </summary>
        internal TransitionState(Vehicle vehicle, Route route, Connection connection, int dir) : base(vehicle)
        {
            position = new Route.Position(route, 1);
            NextState = new ConnectionState(vehicle, connection, dir);
            stopped = false;
            toDepot = false;
        }

        internal TransitionState(Vehicle vehicle, Route.Position position, Connection connection, int dir) : base(vehicle)
        {
            this.position = position;
            NextState = new ConnectionState(vehicle, connection, dir);
            stopped = false;
            toDepot = false;
        }

        internal TransitionState(Vehicle vehicle, Route route, Depot depot) : base(vehicle)
        {
            position = new Route.Position(route, 1);
            NextState = new DepotState(vehicle, depot);
            stopped = false;
            toDepot = true;
        }

        internal TransitionState(Vehicle vehicle, Route.Position position, Depot depot) : base(vehicle)
        {
            this.position = position;
            NextState = new DepotState(vehicle, depot);
            stopped = false;
            toDepot = true;
        }

        public override bool CanSell => true;
        public override bool Driving => true;
        public override bool IsLockedConnection => false;
        public override Route.Position CurrentPosition => position;

        /// <summary>
        /// Retargets the drive to another connection from wherever the vehicle is. Rerouting is
        /// done with false as the third argument, where ConnectionState uses true. As there, an out
        /// dir of 1 becomes a run with dir -1. If no route exists, nothing changes and false is
        /// returned.
        /// </summary>
        public override bool GoToConnection(Connection connection, bool immediately)
        {
            int fromIndex = connection.Stations[0].GlobalStationIndex;
            int toIndex = connection.Stations[connection.Stations.Count - 1].GlobalStationIndex;
            Route.Position position = this.position.Reroute(fromIndex, toIndex, false, out int dir);
            if (position != null)
            {
                this.position = position;

                NextState = null;
                NextState = new ConnectionState(Vehicle, connection, dir == 1 ? -1 : 1);

                Vehicle.currentVisualState = VisualState.TransitionOnConnection;
                Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);

                // The new route may cross a known closure, so it is checked at once.
                CheckClosure();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Retargets the drive to a depot from the current position. It returns the new route's
        /// length, or (false, 0) when no route exists and the current target stays.
        /// </summary>
        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            Route.Position position = this.position.Reroute(depot.Station.GlobalStationIndex, false);
            if (position != null)
            {
                this.position = position;

                NextState = null;
                NextState = new DepotState(Vehicle, depot);

                Vehicle.currentVisualState = VisualState.TransitionToDepot;
                Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);

                CheckClosure();

                Vehicle.OnVehicleSentToRepair?.Invoke();

                return (true, position.Length);
            }

            return (false, 0f);
        }

        /// <summary>
        /// The connection change is forwarded to the pending state, which is the ConnectionState
        /// that will run once the transition arrives.
        /// </summary>
        public override void ForceSwitchConnection(Connection connection)
        {
            NextState.ForceSwitchConnection(connection);
        }

        /// <summary>
        /// Takes the pending detour while stopped. maxAcceptableDistance is not kept here.
        /// </summary>
        public override void Reroute()
        {
            if (stopped && alternativeRoutePosition != null)
            {
                position = alternativeRoutePosition;
                alternativeRoutePosition = null;
                stopped = false;
                Vehicle.UpdateAlternativeRoute(position, false);
            }
        }

        public override void Crash()
        {
            NextState = null;

            State nextState = new CrashedState(Vehicle);
            Vehicle.CurrentState = nextState;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Shows the vehicle and clears NextStation, since no connection station is targeted. When
        /// no closure stops it, the route is published as the active path. The visual state tells a
        /// depot trip from a trip to a connection.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            Vehicle.IsVisible = true;
            Vehicle.NextStation = null;

            CheckClosure();
            if (!stopped)
            {
                Vehicle.UpdateAlternativeRoute(position, false);
            }

            RegisterClosureUpdate();

            if (toDepot)
                Vehicle.currentVisualState = VisualState.TransitionToDepot;
            else
                Vehicle.currentVisualState = VisualState.TransitionOnConnection;

            Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
        }

        /// <summary>
        /// Leaving clears the published route, stops closure updates and bills remaining fuel as a
        /// FuelRefill transaction.
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            Vehicle.UpdateAlternativeRoute(null, false);
            UnregisterClosureUpdate();

            if (Vehicle.fuelMoneySpent > 0f)
            {
                Vehicle.Player.AddTransaction(-Mathf.CeilToInt(Vehicle.fuelMoneySpent * FuelPriceFactor), Player.TransactionType.FuelRefill, Vehicle.Position);
                Vehicle.fuelMoneySpent = 0f;
            }
        }

        /// <summary>
        /// Moves only when not stopped, and only outside a strike unless the vehicle flies. Wear is
        /// applied as in Transit.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (!stopped && (!Vehicle.Player.IsStrike(Vehicle.TravelType) || Vehicle.TravelType == TravelType.Air))
            {
                float speed = Vehicle.Speed;

                bool moved = Vehicle.Move(ref position, speed, 1f,
                    ref deltaTime, out float distanceTraveled);

                Vehicle.currentHP -= distanceTraveled * GameData.Data.VehicleDamagePerKm * Vehicle.damageFactor * Vehicle.vehicleDamageFactor;
                Vehicle.currentFullHP -= distanceTraveled * GameData.Data.VehicleIrreparableDamagePerKm;
                if (Vehicle.currentFullHP < Vehicle.MaxFullHP * GameData.Data.MinHpFactor)
                    Vehicle.currentFullHP = Vehicle.MaxFullHP * GameData.Data.MinHpFactor;
                Vehicle.UpdatePrice();

                // Arrival is checked before HP, so a vehicle that reaches the end in the same
                // frame its HP drops still completes the transition.
                if (moved)
                {
                    ActivateNextState();
                    return;
                }

                if (Vehicle.CurrentHP < Vehicle.VehicleType.MinHP)
                {
                    NextState = null;
                    if (Vehicle.TravelType == TravelType.Air)
                    {
                        Vehicle.CurrentState = new CrashedState(Vehicle);
                    }
                    else
                    {
                        Vehicle.CurrentState = new BrokenState(Vehicle, position);
                    }
                }
            }
        }

        protected override void ClosureAdded()
        {
            CheckClosure();
        }

        /// <summary>
        /// A fresh reroute is taken when it is more than 10 shorter than the distance left;
        /// otherwise a stopped vehicle resumes its current path if nothing blocks ahead.
        /// </summary>
        protected override void ClosureRemoved()
        {
            base.ClosureRemoved();

            Route.Position route = position.Reroute(true);
            if (route != null)
            {
                if (route.Length + 10f < position.DistanceLeft)
                {
                    position = route;
                    alternativeRoutePosition = null;
                    stopped = false;

                    Vehicle.UpdateAlternativeRoute(route, false);
                    return;
                }
                else if (stopped && !position.HasClosureAhead())
                {
                    alternativeRoutePosition = null;
                    stopped = false;

                    Vehicle.UpdateAlternativeRoute(position, false);
                    return;
                }
            }
        }

        /// <summary>
        /// On a closure ahead the vehicle stops, and a detour is published as a proposal only when
        /// new or different. It waits for Reroute to accept the detour.
        /// </summary>
        private void CheckClosure()
        {
            if (position.HasClosureAhead())
            {
                stopped = true;

                Route.Position route = position.Reroute(true);
                if (alternativeRoutePosition == null || route == null || route.IsDifferent(alternativeRoutePosition))
                {
                    alternativeRoutePosition = route;
                    Vehicle.UpdateAlternativeRoute(alternativeRoutePosition, true);
                }
            }
        }

        /// <summary>
        /// toDepot is not written here; after loading, ToDepot still reads true through a pending
        /// DepotState.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref position);
            serializer.Serialize(ref alternativeRoutePosition);
            serializer.Serialize(ref stopped);

            if (serializer.IsLoading && IsActive)
            {
                RegisterClosureUpdate();
            }
        }
    }

    /// <summary>
    /// A vehicle that broke down on the road. It stays where it stopped until a depot is chosen,
    /// then is towed there at TowSpeed. It can be sold or given a new driver, cannot take a
    /// connection and ignores crashes. A breakdown event is shown from creation until a tow starts
    /// or the state is destroyed.
    /// </summary>
    public class BrokenState : State
    {
        private Route.Position position;
        private Route.Position alternativeRoutePosition;
        private bool stopped;
        /// <summary>
        /// False until GoToDepot finds a route from the breakdown spot. Tick does nothing but look
        /// for a depot until then.
        /// </summary>
        private bool pathValid;
        private BrokenVehicleEvent brokenEvent;

        public bool PathValid => pathValid;

        public BrokenState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        /// <summary>
        /// The breakdown event is created and registered as soon as the state exists, with the
        /// vehicle's position frozen where it broke down.
        /// </summary>
        internal BrokenState(Vehicle vehicle, Route.Position position) : base(vehicle)
        {
            this.position = position;
            this.pathValid = false;
            this.stopped = false;
            this.brokenEvent = new BrokenVehicleEvent(GameData.Data.Vehicles.VehicleBrokenData, vehicle);
            GameEvent.AddEvent(brokenEvent);
        }

        public override bool CanSell => true;
        public override bool CanChangeDriver => true;
        public override bool Driving => false;
        public override bool IsLockedConnection => false;
        public override Route.Position CurrentPosition => position;

        public override bool GoToConnection(Connection connection, bool immediately)
        {
            return false;
        }

        /// <summary>
        /// Plans a tow from the breakdown spot to the depot. On success the breakdown event is
        /// removed, the depot becomes the pending state, and the vehicle shows as Towed. An
        /// overhaul is ordered for managed vehicles under the overhaul threshold. Returns the tow
        /// length, or (false, 0) when no route exists.
        /// </summary>
        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            Route.Position position = this.position.Reroute(depot.Station.GlobalStationIndex, false);
            if (position != null)
            {
                if (brokenEvent != null)
                {
                    brokenEvent.RemoveEvent();
                    brokenEvent = null;
                }

                NextState = null;
                NextState = new DepotState(Vehicle, depot);

                this.position = position;
                pathValid = true;

                // The overhaul condition is the one SelectNextState uses, except that no AI check
                // is made here.
                if (Vehicle.manager != null && Vehicle.AutomaticOverhaul && Vehicle.currentFullHP < Vehicle.OverhaulThreshold * Vehicle.MaxFullHP)
                {
                    depot.Overhaul(Vehicle);
                }

                Vehicle.currentVisualState = VisualState.Towed;
                Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);

                Vehicle.OnVehicleSentToRepair?.Invoke();

                CheckClosure();

                return (true, position.Length);
            }

            return (false, 0f);
        }

        public override void ForceSwitchConnection(Connection connection)
        {

        }

        public override void Reroute()
        {
            if (stopped && alternativeRoutePosition != null)
            {
                position = alternativeRoutePosition;
                alternativeRoutePosition = null;
                stopped = false;
                Vehicle.UpdateAlternativeRoute(position, false);
            }
        }

        public override void Crash()
        {

        }

        /// <summary>
        /// Once a tow route exists the vehicle moves at TowSpeed with TowCostFactorPerKm as the
        /// consumption factor, and arrival activates the depot state. Without a route, a manager of
        /// a non-AI owner keeps trying each tick to send it to the nearest depot with a free
        /// parking spot.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (pathValid)
            {
                if (!stopped && Vehicle.Move(ref position, GameData.Data.TowSpeed, GameData.Data.TowCostFactorPerKm, ref deltaTime, out _))
                {
                    ActivateNextState();
                    return;
                }
            }
            else if (Vehicle.Manager != null && !Vehicle.player.IsAi)
            {
                Depot depot = FindClosestDepot();
                if (depot != null && depot.ParkingSpotAvailable)
                {
                    GoToDepot(depot, true);
                }
            }
        }

        public override void Enter()
        {
            base.Enter();

            // A broken vehicle has no next station. Closure updates are registered even before a
            // tow route exists; CheckClosure ignores them until pathValid is set.
            Vehicle.NextStation = null;

            RegisterClosureUpdate();

            Vehicle.currentVisualState = VisualState.Broken;
            Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
        }

        /// <summary>
        /// Towing costs accumulate in fuelMoneySpent like fuel, but are booked as a TowVehicle
        /// transaction on leaving.
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            Vehicle.UpdateAlternativeRoute(null, false);
            UnregisterClosureUpdate();

            if (Vehicle.fuelMoneySpent > 0f)
            {
                Vehicle.Player.AddTransaction(-Mathf.CeilToInt(Vehicle.fuelMoneySpent * FuelPriceFactor), Player.TransactionType.TowVehicle, Vehicle.Position);
                Vehicle.fuelMoneySpent = 0f;
            }
        }

        /// <summary>
        /// Closure updates are unregistered again here and the breakdown event is removed if no tow
        /// had removed it, so destroying the vehicle while broken leaves no event behind.
        /// </summary>
        public override void Destroy()
        {
            UnregisterClosureUpdate();

            base.Destroy();

            if (brokenEvent != null)
            {
                brokenEvent.RemoveEvent();
                brokenEvent = null;
            }
        }

        protected override void ClosureAdded()
        {
            CheckClosure();
        }

        /// <summary>
        /// Rerouting after a closure is lifted applies only while towing, with the same 10-shorter
        /// rule as the other states.
        /// </summary>
        protected override void ClosureRemoved()
        {
            base.ClosureRemoved();

            if (pathValid)
            {
                Route.Position route = position.Reroute(true);
                if (route != null)
                {
                    if (route.Length + 10f < position.DistanceLeft)
                    {
                        position = route;
                        alternativeRoutePosition = null;
                        stopped = false;

                        Vehicle.UpdateAlternativeRoute(route, false);
                        return;
                    }
                    else if (stopped && !position.HasClosureAhead())
                    {
                        alternativeRoutePosition = null;
                        stopped = false;

                        Vehicle.UpdateAlternativeRoute(position, false);
                    }
                }
            }
        }

        /// <summary>
        /// A closure only stops the vehicle once a tow is under way.
        /// </summary>
        private void CheckClosure()
        {
            if (pathValid && position.HasClosureAhead())
            {
                stopped = true;

                Route.Position route = position.Reroute(true);
                if (alternativeRoutePosition == null || route == null || route.IsDifferent(alternativeRoutePosition))
                {
                    alternativeRoutePosition = route;
                    Vehicle.UpdateAlternativeRoute(alternativeRoutePosition, true);
                }
            }
        }

        /// <summary>
        /// Measures each same-type depot by the length of a route from the breakdown spot rather
        /// than by city distance, skips depots with no route, and returns the shortest or null.
        /// </summary>
        private Depot FindClosestDepot()
        {
            float minDistance = float.MaxValue;
            Depot depot = null;
            foreach (Depot d in Vehicle.Player.Depots)
            {
                if (d.TravelType == Vehicle.TravelType)
                {
                    Route.Position pos = position.Reroute(d.Station.GlobalStationIndex, false);
                    if (pos != null)
                    {
                        float distance = pos.Length;
                        if (distance < minDistance)
                        {
                            depot = d;
                            minDistance = distance;
                        }
                    }
                }
            }

            return depot;
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref position);
            serializer.Serialize(ref alternativeRoutePosition);
            serializer.Serialize(ref stopped);
            serializer.Serialize(ref pathValid);
            serializer.Serialize(ref brokenEvent);

            if (serializer.IsLoading && IsActive)
            {
                RegisterClosureUpdate();
            }
        }
    }

    /// <summary>
    /// A crashed vehicle. It shows a crash event, refuses all commands, and after a countdown is
    /// marked for deletion while its scrap value is paid to the owner as a vehicle sale.
    /// </summary>
    public class CrashedState : State
    {
        #region Serialized fields

        private CrashVehicleEvent crashEvent;
        private long money;
        /// <summary>
        /// Countdown from 60, reduced by each Tick's deltaTime.
        /// </summary>
        private float timeLeft = 60f;
        public long Money => money;

        #endregion

        public CrashedState(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
        {
        }

        internal CrashedState(Vehicle vehicle) : base(vehicle)
        {
            // Scrap money is fixed at the crash from the current price times ScrapMoneyFactor, so
            // later price changes do not affect it.
            money = (long)(Vehicle.CurrentPrice * GameData.Data.ScrapMoneyFactor);

            crashEvent = new CrashVehicleEvent(GameData.Data.Vehicles.VehicleCrashData, vehicle);
            GameEvent.AddEvent(crashEvent);
        }

        public override bool CanSell => false;
        public override bool Driving => false;
        public override bool IsLockedConnection => false;
        public override Route.Position CurrentPosition => null;

        public override void Crash()
        {

        }

        public override bool GoToConnection(Connection connection, bool immediately)
        {
            return false;
        }

        public override (bool, float) GoToDepot(Depot depot, bool immediately)
        {
            return (false, 0f);
        }

        public override void ForceSwitchConnection(Connection connection)
        {

        }

        public override void Enter()
        {
            base.Enter();
            Vehicle.currentVisualState = VisualState.Crashed;
            Vehicle.OnVisualStateChanged?.Invoke(Vehicle.currentVisualState);
        }

        public override void Reroute()
        {
        }

        /// <summary>
        /// When the countdown ends, toDelete is set and the scrap money is booked at the vehicle's
        /// position.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            timeLeft -= deltaTime;
            if (timeLeft <= 0f)
            {
                Vehicle.toDelete = true;
                Vehicle.player.AddTransaction(money, Player.TransactionType.VehicleSales, Vehicle.position);
            }
        }

        /// <summary>
        /// The crash event is removed when the state is torn down.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            crashEvent.RemoveEvent();
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref crashEvent);
            serializer.Serialize(ref timeLeft);
            serializer.Serialize(ref money);
        }
    }

    /// <summary>
    /// A group of passengers or cargo units sharing origin, destination and ticket price. count is
    /// how many are in the group.
    /// </summary>
    public struct Passenger
    {
        public Station origin;
        public Station destination;
        public int count;
        /// <summary>
        /// Price per unit of distance. UnloadCount multiplies it by the leg length and the count,
        /// and global mode by the origin-to-destination city distance.
        /// </summary>
        public float ticketPrice;

        public void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref origin);
            serializer.Serialize(ref destination);
            serializer.Serialize(ref count);
            serializer.Serialize(ref ticketPrice);
        }

        public void Dump(FeedbackDump feedbackDump)
        {
            feedbackDump.AddValue("origin = " + origin.Name);
            feedbackDump.AddValue("destination = " + destination.Name);
            feedbackDump.AddValue($"count = {count}");
            feedbackDump.AddValue($"ticketPrice = {ticketPrice}");
        }
    }

    /// <summary>
    /// Driver portrait choices, rolled randomly in the constructors and saved with the vehicle.
    /// </summary>
    public struct Face
    {
        public bool Woman;
        public int Hair;
        public int Eyes;
        public int Mouth;

        public void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref Woman);
            serializer.Serialize(ref Hair);
            serializer.Serialize(ref Eyes);
            serializer.Serialize(ref Mouth);
        }
    }

    /// <summary>
    /// The vehicle's mood after its last successful load. It is Angry when the load ratio is below
    /// HappyVehicleThreshold or when demand reported a reset, NoDemand when nothing was loaded
    /// without a reset, and Happy otherwise. Leaving a connection resets it to Happy.
    /// </summary>
    public enum SmileState
    {
        Happy,
        Angry,
        NoDemand
    }

    /// <summary>
    /// Shared multiplier applied whenever fuel money is billed; it is saved separately through
    /// SerializeStatic.
    /// </summary>
    internal static float FuelPriceFactor = 1f;

    /// <summary>
    /// One rating left by passengers or cargo after a load. It records whether the rating is
    /// positive, which class gave it, whether it rates tickets, speed or comfort, and the trip's
    /// stations.
    /// </summary>
    public struct Feedback
    {
        public enum ItemType
        {
            Tickets,
            Comfort,
            Speed
        }

        public enum PassengerType
        {
            Poor,
            Rich,
            Cargo
        }

        public bool positive;
        public PassengerType passengerType;
        public ItemType itemType;
        public Station from;
        public Station to;
    }

    /// <summary>
    /// What the vehicle is shown doing. Each state sets it and raises OnVisualStateChanged.
    /// </summary>
    public enum VisualState
    {
        None,
        Waiting,
        AlternativeRoute,
        WaitingForPeople,
        TransitionToDepot,
        TransitionOnConnection,
        Broken,
        Towed,
        Crashed
    }

    private Player player;
    private Subsidiary subsidiary;
    private VehicleType vehicleType;
    private Manager manager;
    /// <summary>
    /// Fraction of MaxFullHP below which a managed vehicle is sent for repair at the end of a run.
    /// </summary>
    private float repairThreshold = 0.3f;
    /// <summary>
    /// Fraction of MaxFullHP below which the repair ceiling must fall before an automatic overhaul
    /// is ordered.
    /// </summary>
    private float overhaulThreshold = 0.5f;
    private bool automaticOverhaul = true;
    /// <summary>
    /// One entry per month with the current month last; it starts with a single 0 and TickMonth
    /// appends more.
    /// </summary>
    private List<long> balanceMonthly = new List<long>();
    private long balanceTotal;
    private long balanceSubsidiary;
    private Vector2 position;
    private int currentPrice;
    private bool[] upgrades;
    /// <summary>
    /// Fuel or towing money spent since the last bill. Move adds to it, and Unload.Finish or a
    /// state's Exit bill and reset it.
    /// </summary>
    private float fuelMoneySpent;
    /// <summary>
    /// passengers1 holds first-class groups and passengers2 economy or cargo groups. The count
    /// fields below must equal the sums of the groups' counts; Load and Unload update both
    /// together.
    /// </summary>
    private List<Passenger> passengers1 = new List<Passenger>();
    private List<Passenger> passengers2 = new List<Passenger>();
    private int passenger1Count;
    private int passenger2Count;
    /// <summary>
    /// Scores from the most recent successful load, per class.
    /// </summary>
    private float feedbackPrice1;
    private float feedbackPrice2;
    private float feedbackSpeed1;
    private float feedbackSpeed2;
    private float feedbackComfort1;
    private float feedbackComfort2;
    private int capacity1;
    private int capacity2;
    private int speed;
    private float comfort1;
    private float comfort2;
    private float fuelConsumption;
    /// <summary>
    /// The HP ceiling with upgrades. currentFullHP is the repair ceiling that wears down, and
    /// currentHP is the present health that breakdowns check against MinHP.
    /// </summary>
    private float maxFullHP;
    private float currentFullHP;
    private float currentHP;
    /// <summary>
    /// Random wear multipliers. damageFactor is rerolled on each depot exit, vehicleDamageFactor
    /// only once at purchase.
    /// </summary>
    private float damageFactor;
    private float vehicleDamageFactor;
    /// <summary>
    /// Set when a crash countdown ends.
    /// </summary>
    private bool toDelete;
    private int boughtDay;
    private List<Feedback> feedbacks = new List<Feedback>();
    private Face face;
    /// <summary>
    /// Timed actions against this vehicle: the acting player, the seconds left, and the action.
    /// Tick counts them down and executes them.
    /// </summary>
    private List<(Player, float, BaseDirtyAction)> dirtyActions = new List<(Player, float, BaseDirtyAction)>();
    private Station nextStation;
    /// <summary>
    /// Vehicle-level copy of the active state's closure status, written only through
    /// UpdateAlternativeRoute so listeners stay informed.
    /// </summary>
    private bool stopped;
    private Route.Position alternativeRoutePosition;
    private bool isVisible;
    private SmileState smileState;
    /// <summary>
    /// The connection this vehicle is assigned to, kept separately from the connection a
    /// ConnectionState is currently running.
    /// </summary>
    private Connection currentConnection;
    private float totalDistanceTraveled;
    private float pricePerKm1;
    private float pricePerKm2;
    private VisualState currentVisualState;
    private string name;

    public Player Player => player;
    public Subsidiary Subsidiary => subsidiary;
    public VehicleType VehicleType => vehicleType;

    /// <summary>
    /// Setting a manager raises OnManagerChanged. A non-null manager enables automatic depot trips
    /// for non-AI owners.
    /// </summary>
    public Manager Manager
    {
        get { return manager; }
        internal set
        {
            manager = value;
            OnManagerChanged?.Invoke(manager);
        }
    }

    public float RepairThreshold
    {
        get { return repairThreshold; }
        internal set { repairThreshold = value; }
    }

    public float OverhaulThreshold
    {
        get { return overhaulThreshold; }
        internal set { overhaulThreshold = value; }
    }

    public bool AutomaticOverhaul
    {
        get { return automaticOverhaul; }
        internal set { automaticOverhaul = value; }
    }

    public long BalanceLastMonth
    {
        get
        {
            // NOTE: workaround if AI sell company sold vehicle on first day
            if (balanceMonthly.Count < 2)
                return 0L;
            // The last entry is the month in progress, so the one before it is the last complete
            // month.
            return balanceMonthly[balanceMonthly.Count - 2];
        }
    }

    public long BalanceTotal => balanceTotal;
    public long BalanceSubsidiary => balanceSubsidiary;
    public Vector2 Position => position;
    public int CurrentPrice => currentPrice;
    public IReadOnlyList<Passenger> Passengers1 => passengers1;
    public IReadOnlyList<Passenger> Passengers2 => passengers2;
    public int Passenger1Count => passenger1Count;
    public int Passenger2Count => passenger2Count;
    public float FeedbackPrice1 => feedbackPrice1;
    public float FeedbackPrice2 => feedbackPrice2;
    public float FeedbackSpeed1 => feedbackSpeed1;
    public float FeedbackSpeed2 => feedbackSpeed2;
    public float FeedbackComfort1 => feedbackComfort1;
    public float FeedbackComfort2 => feedbackComfort2;
    public int Capacity1 => capacity1;
    public int Capacity2 => capacity2;
    public int Speed => speed;
    public float Comfort1 => comfort1;
    public float Comfort2 => comfort2;
    public float FuelConsumption => fuelConsumption;
    public float MaxFullHP => maxFullHP;

    /// <summary>
    /// Changing the repair ceiling also recomputes the resale price, which depends on it.
    /// </summary>
    public float CurrentFullHP
    {
        get { return currentFullHP; }
        internal set
        {
            currentFullHP = value;
            UpdatePrice();
        }
    }

    public float CurrentHP
    {
        get { return currentHP; }
        internal set { currentHP = value; }
    }

    public bool ToDelete => toDelete;
    public int BoughtDay => boughtDay;
    public IReadOnlyList<Feedback> Feedbacks => feedbacks;
    public Face DriverFace => face;
    public IReadOnlyList<(Player player, float time, BaseDirtyAction dirtyAction)> DirtyActions => dirtyActions;

    /// <summary>
    /// The change event fires only when the station actually differs.
    /// </summary>
    public Station NextStation
    {
        get { return nextStation; }
        private set
        {
            if (value != nextStation)
            {
                nextStation = value;
                OnNextStationChanged?.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Null unless the vehicle is running a connection.
    /// </summary>
    public Station EndStation => (CurrentState as ConnectionState)?.EndStation;

    /// <summary>
    /// The change event fires only when visibility actually differs.
    /// </summary>
    public bool IsVisible
    {
        get { return isVisible; }
        private set
        {
            if (value != isVisible)
            {
                isVisible = value;
                OnVisibilityChanged?.Invoke(value);
            }
        }
    }

    public SmileState GetSmileState => smileState;
    public TravelType TravelType => vehicleType.TravelType;
    public bool CanSell => CurrentState.CanSell;
    public bool CanChangeDriver => CurrentState.CanChangeDriver;
    public Connection GetConnection => CurrentState.GetConnection;
    public Depot GetDepot => CurrentState.GetDepot;
    public bool Driving => CurrentState.Driving;
    public bool IsLockedOnConnection => CurrentState.IsLockedConnection;
    public Route.Position CurrentPosition => CurrentState.CurrentPosition;
    public bool IsBroken => CurrentState is BrokenState;
    public bool IsCrashed => CurrentState is CrashedState;
    public bool IsStopped => stopped;
    public Route.Position AlternativeRoutePosition => alternativeRoutePosition;

    public int UpgradeCount => VehicleType.upgrades.Length;
    public Connection CurrentConnection => currentConnection;
    public float TotalDistanceTraveled => totalDistanceTraveled;
    public VisualState CurrentVisualState => currentVisualState;
    public string Name => name;
    public float PricePerKm1
    {
        get{ return pricePerKm1; }
        internal set
        {
            pricePerKm1 = value;
            OnPricePerKm1Changed?.Invoke(value);
        }
    }
    public float PricePerKm2
    {
        get { return pricePerKm2; }
        internal set
        {
            pricePerKm2 = value;
            OnPricePerKm2Changed?.Invoke(value);
        }
    }

    public event Action<int, bool> OnUpgradedChanged;
    public event Action OnPassengersChange;

    public event Action<GameEvent> OnEventShow;
    public event Action<GameEvent> OnEventHide;

    public event Action<Route.Position, bool> OnAlternativeRouteChanged;
    public event Action<int> OnMoneyEarned;

    public event Action OnVehicleSentToRepair;
    /// <summary>
    /// Arguments are the vehicle, the money earned on the run, and the class 1 and class 2 average
    /// occupancy over the connection length.
    /// </summary>
    public event Action<Vehicle, int, float, float> OnEndTrip;
    public event Action<Player, ScriptableObject> OnDirtyActionAdded;
    public event Action<Player, ScriptableObject> OnDirtyActionRemoved;
    public event Action<Player, Sprite, string, bool, Vector2?> OnDirtyActionExecuted;
    public event Action<Manager> OnManagerChanged;
    public event Action<Station> OnNextStationChanged;
    public event Action<bool> OnVisibilityChanged;
    public event Action<Connection> OnCurrentConnectionChanged;
    public event Action<int> OnCurrentPriceChanged;
    public event Action<long> OnLastMonthBalanceChanged;
    public event Action<long> OnBalanceTotalChanged;
    public event Action<long> OnBalanceSubsidiaryChanged;
    public event Action<VisualState> OnVisualStateChanged;
    public event Action OnOldestFeedbackRemoved;
    public event Action<Feedback> OnFeedbackAdded;
    public event Action<float> OnPricePerKm1Changed;
    public event Action<float> OnPricePerKm2Changed;
    public event Action<Subsidiary> OnSubsidiaryChanged;
    public event Action<string> OnNameChanged;
    /// <summary>
    /// Carries the distance to the depot the manager sent the vehicle to.
    /// </summary>
    public event Action<float> OnVehicleSentToDepotByManager;

    /// <summary>
    /// Used by Serializer when loading; all fields come from Serialize.
    /// </summary>
    public Vehicle(Serializer.LoadConstructor loadConstructor) : base(loadConstructor)
    {
    }

    /// <summary>
    /// Creates a vehicle bought into a depot. It copies the type's base stats, starts at full
    /// health, rolls the driver face and both wear factors, and sets default prices for tutorial or
    /// normal play. It then names it, prices it, and moves from InitState into a DepotState.
    /// </summary>
    internal Vehicle(VehicleType vehicleType, Player player, Depot depot, int boughtDay)
    {
        this.boughtDay = boughtDay;

        face = new Face
        {
            Woman = (UnityEngine.Random.Range(0, 2) == 0),  // NOTE: bad context, UnityEngine is used to keep synchronization
            Hair = UnityEngine.Random.Range(0, 1048576),
            Eyes = UnityEngine.Random.Range(0, 1048576),
            Mouth = UnityEngine.Random.Range(0, 1048576)
        };

        this.vehicleType = vehicleType;
        this.player = player;

        capacity1 = vehicleType.Capacity1;
        capacity2 = vehicleType.Capacity2;
        speed = vehicleType.Speed;
        comfort1 = vehicleType.Comfort1;
        comfort2 = vehicleType.Comfort2;
        fuelConsumption = vehicleType.FuelConsumption;
        maxFullHP = vehicleType.HP;
        // A new vehicle starts with its repair ceiling and its health both at the type's full HP.
        currentFullHP = MaxFullHP;
        currentHP = CurrentFullHP;
        vehicleDamageFactor = UnityEngine.Random.Range(vehicleType.VehicleDamageFactorMin, vehicleType.VehicleDamageFactorMax);
        damageFactor = UnityEngine.Random.Range(vehicleType.DamageFactorMin, vehicleType.DamageFactorMax);

        // The first month's balance entry is created here, so BalanceLastMonth returns 0 until
        // TickMonth has run once.
        balanceMonthly.Add(0);
        upgrades = new bool[vehicleType.upgrades.Length];

        // PricePerKm2 takes the cargo or poor default depending on the type, and PricePerKm1
        // always takes the rich default. Both setters raise their change events.
        DemandData dd = GameData.Data.Demand;
        if (World.Instance.IsTutorial)
        {
            PricePerKm2 = vehicleType.Cargo ? dd.Cargo.TutorialDefaultPricePerKm : dd.Poor.TutorialDefaultPricePerKm;
            PricePerKm1 = dd.Rich.TutorialDefaultPricePerKm;
        }
        else
        {
            PricePerKm2 = vehicleType.Cargo ? dd.Cargo.DefaultPricePerKm : dd.Poor.DefaultPricePerKm;
            PricePerKm1 = dd.Rich.DefaultPricePerKm;
        }

        GenerateName();
        UpdatePrice();

        // A placeholder state is installed first so that ChangeState has a current state to leave
        // when the DepotState is entered.
        InitializeState(new InitState(this));

        State state = new DepotState(this, depot);
        ChangeState(ref state);
    }

    /// <summary>
    /// Creates a vehicle placed straight onto a connection. It sets up everything like the depot
    /// constructor, stands at the connection's first station, registers with the connection and
    /// starts a run with dir 1.
    /// </summary>
    internal Vehicle(VehicleType vehicleType, Player player, Connection connection, int boughtDay)
    {
        this.boughtDay = boughtDay;
        currentConnection = connection;

        face = new Face
        {
            Woman = (UnityEngine.Random.Range(0, 2) == 0),  // NOTE: bad context, UnityEngine is used to keep synchronization
            Hair = UnityEngine.Random.Range(0, 1048576),
            Eyes = UnityEngine.Random.Range(0, 1048576),
            Mouth = UnityEngine.Random.Range(0, 1048576)
        };

        this.vehicleType = vehicleType;
        this.player = player;

        capacity1 = vehicleType.Capacity1;
        capacity2 = vehicleType.Capacity2;
        speed = vehicleType.Speed;
        comfort1 = vehicleType.Comfort1;
        comfort2 = vehicleType.Comfort2;
        fuelConsumption = vehicleType.FuelConsumption;
        maxFullHP = vehicleType.HP;
        currentFullHP = MaxFullHP;
        currentHP = CurrentFullHP;
        vehicleDamageFactor = UnityEngine.Random.Range(vehicleType.VehicleDamageFactorMin, vehicleType.VehicleDamageFactorMax);
        damageFactor = UnityEngine.Random.Range(vehicleType.DamageFactorMin, vehicleType.DamageFactorMax);

        position = connection.Stations[0].Position;

        balanceMonthly.Add(0);
        upgrades = new bool[vehicleType.upgrades.Length];

        DemandData dd = GameData.Data.Demand;
        if (World.Instance.IsTutorial)
        {
            PricePerKm2 = vehicleType.Cargo ? dd.Cargo.TutorialDefaultPricePerKm : dd.Poor.TutorialDefaultPricePerKm;
            PricePerKm1 = dd.Rich.TutorialDefaultPricePerKm;
        }
        else
        {
            PricePerKm2 = vehicleType.Cargo ? dd.Cargo.DefaultPricePerKm : dd.Poor.DefaultPricePerKm;
            PricePerKm1 = dd.Rich.DefaultPricePerKm;
        }

        GenerateName();
        UpdatePrice();

        InitializeState(new InitState(this));

        currentConnection.AddVehicle(this);
        State state = new ConnectionState(this, connection, 1);
        ChangeState(ref state);
    }

    public State GetState => CurrentState;

    /// <summary>
    /// Only the owner reference changes; nothing is moved between player lists here and no event is
    /// raised.
    /// </summary>
    internal void SetPlayer(Player player)
    {
        this.player = player;
    }

    /// <summary>
    /// Joining or leaving a subsidiary resets the subsidiary balance to 0 and raises both change
    /// events.
    /// </summary>
    internal void SetSubsidiary(Subsidiary subsidiary)
    {
        this.subsidiary = subsidiary;
        balanceSubsidiary = 0;
        OnSubsidiaryChanged?.Invoke(subsidiary);
        OnBalanceSubsidiaryChanged?.Invoke(balanceSubsidiary);
    }

    /// <summary>
    /// Numbers the vehicle by counting the owner's vehicles of the same type and adding one, padded
    /// to three digits. With two of that type already listed, the name ends in -003.
    /// </summary>
    private void GenerateName()
    {
        int cnt = 1;
        foreach (Vehicle v in player.Vehicles)
        {
            if (v.vehicleType == vehicleType)
                ++cnt;
        }

        SetName($"{vehicleType.DisplayName}-{cnt:000}");
    }

    internal void SetName(string name)
    {
        this.name = name;
        OnNameChanged?.Invoke(name);
    }

    /// <summary>
    /// Leaves the assigned connection, if any, and raises OnCurrentConnectionChanged with null.
    /// </summary>
    internal void ResetCurrentConnection()
    {
        if (currentConnection != null)
        {
            currentConnection.RemoveVehicle(this);
            currentConnection = null;
            OnCurrentConnectionChanged?.Invoke(currentConnection);
        }
    }

    internal void ShowEvent(GameEvent e)
    {
        OnEventShow?.Invoke(e);
    }

    internal void HideEvent(GameEvent e)
    {
        OnEventHide?.Invoke(e);
    }

    /// <summary>
    /// Keeps at most five feedbacks by dropping the oldest first. It then rolls which aspect is
    /// rated. Passengers roll 0 to 3 and cargo 0 to 2, so roll 0 adds nothing and cargo never rates
    /// comfort. A feedback is positive when a uniform roll is at most the given score, so a score
    /// of 0.8 is positive about 80 percent of the time.
    /// </summary>
    private void AddRandomFeedback(Feedback.PassengerType passengerType, float price, float speed, float comfort, Station from, Station to)
    {
        if (feedbacks.Count >= 5)
        {
            feedbacks.RemoveAt(0);
            OnOldestFeedbackRemoved?.Invoke();
        }

        int cnt;
        switch (passengerType)
        {
        case Feedback.PassengerType.Poor:
        case Feedback.PassengerType.Rich:
            cnt = 4;
            break;
        case Feedback.PassengerType.Cargo:
            cnt = 3;
            break;
        default:
            return;
        }

        switch (UnityEngine.Random.Range(0, cnt))
        {
            case 1:
                {
                    Feedback feedback;
                    feedback.itemType = Feedback.ItemType.Tickets;
                    feedback.positive = UnityEngine.Random.Range(0f, 1f) <= price;
                    feedback.passengerType = passengerType;
                    feedback.from = from;
                    feedback.to = to;
                    feedbacks.Add(feedback);
                    OnFeedbackAdded?.Invoke(feedback);
                }
                break;
            case 2:
                {
                    Feedback feedback;
                    feedback.itemType = Feedback.ItemType.Speed;
                    feedback.positive = UnityEngine.Random.Range(0f, 1f) <= speed;
                    feedback.passengerType = passengerType;
                    feedback.from = from;
                    feedback.to = to;
                    feedbacks.Add(feedback);
                    OnFeedbackAdded?.Invoke(feedback);
                }
                break;
            case 3:
                {
                    Feedback feedback;
                    feedback.itemType = Feedback.ItemType.Comfort;
                    feedback.positive = UnityEngine.Random.Range(0f, 1f) <= comfort;
                    feedback.passengerType = passengerType;
                    feedback.from = from;
                    feedback.to = to;
                    feedbacks.Add(feedback);
                    OnFeedbackAdded?.Invoke(feedback);
                }
                break;
        }
    }

    /// <summary>
    /// Asks the current state to take the connection. Only on success is the vehicle moved from its
    /// old assigned connection to the new one, which raises OnCurrentConnectionChanged.
    /// </summary>
    internal bool GoToConnection(Connection connection, bool immediately)
    {
        bool res = CurrentState.GoToConnection(connection, immediately);
        if (res)
        {
            if (currentConnection != null)
            {
                currentConnection.RemoveVehicle(this);
            }
            currentConnection = connection;
            currentConnection.AddVehicle(this);
            OnCurrentConnectionChanged?.Invoke(currentConnection);
        }
        return res;
    }

    internal (bool, float) GoToDepot(Depot depot, bool immediately)
    {
        return CurrentState.GoToDepot(depot, immediately);
    }

    /// <summary>
    /// Registers with the new connection before the state switches and leaves the old one
    /// afterwards. This happens regardless of the state, so even states that ignore the switch
    /// change the assignment.
    /// </summary>
    internal void ForceSwitchConnection(Connection connection)
    {
        connection.AddVehicle(this);
        CurrentState.ForceSwitchConnection(connection);
        if (currentConnection != null)
        {
            currentConnection.RemoveVehicle(this);
        }
        currentConnection = connection;
        OnCurrentConnectionChanged?.Invoke(currentConnection);
    }

    internal void Wait()
    {
        CurrentState.Wait();
    }

    internal void Reroute()
    {
        CurrentState.Reroute();
    }

    internal void Crash()
    {
        CurrentState.Crash();
    }

    /// <summary>
    /// Damage lowers HP and clamps it at 0, then refreshes the price.
    /// </summary>
    internal void Damage(float damage)
    {
        currentHP -= damage;
        if (currentHP < 0f)
            currentHP = 0f;

        UpdatePrice();
    }

    /// <summary>
    /// Leaves the assigned connection, then exits and destroys the current state so it can release
    /// its own registrations, events and bills.
    /// </summary>
    internal void Destroy()
    {
        if (currentConnection != null)
        {
            currentConnection.RemoveVehicle(this);
        }

        CurrentState.Exit();
        CurrentState.Destroy();
    }

    /// <summary>
    /// The single place where the vehicle-level detour and stopped flag are set, so
    /// OnAlternativeRouteChanged fires for every change.
    /// </summary>
    private void UpdateAlternativeRoute(Route.Position alternativeRoutePosition, bool stopped)
    {
        this.alternativeRoutePosition = alternativeRoutePosition;
        this.stopped = stopped;

        OnAlternativeRouteChanged?.Invoke(alternativeRoutePosition, stopped);
    }

    public VehicleUpgrade GetUpgrade(int index)
    {
        return VehicleType.upgrades[index];
    }

    /// <summary>
    /// Recomputes all stats from the type's base values plus every active upgrade, so toggling in
    /// any order gives the same totals. The change in max HP is added to both the ceiling and
    /// current HP. Turning on a +20 HP upgrade on a 100 HP type raises both by 20, and turning it
    /// off lowers both by 20.
    /// </summary>
    internal void SetUpgradeActive(int index, bool active)
    {
        upgrades[index] = active;

        capacity1 = VehicleType.Capacity1;
        capacity2 = VehicleType.Capacity2;
        speed = VehicleType.Speed;
        comfort1 = VehicleType.Comfort1;
        comfort2 = VehicleType.Comfort2;
        fuelConsumption = VehicleType.FuelConsumption;
        float tmpMaxHp = maxFullHP;
        maxFullHP = VehicleType.HP;
        for (int i = 0; i < upgrades.Length; ++i)
        {
            if (upgrades[i])
            {
                VehicleUpgrade u = VehicleType.upgrades[i];
                capacity1 += u.Capacity1;
                capacity2 += u.Capacity2;
                speed += u.Speed;
                comfort1 += u.Comfort1;
                comfort2 += u.Comfort2;
                fuelConsumption += u.FuelConsumption;
                maxFullHP += u.HP;
            }
        }

        currentFullHP += MaxFullHP - tmpMaxHp;
        currentHP += MaxFullHP - tmpMaxHp;

        UpdatePrice();

        OnUpgradedChanged?.Invoke(index, active);
    }

    /// <summary>
    /// The action is queued with its countdown and executed later by Tick.
    /// </summary>
    internal void AddDirtyAction(Player player, float timeLeft, BaseDirtyAction dirtyAction)
    {
        dirtyActions.Add((player, timeLeft, dirtyAction));
        OnDirtyActionAdded?.Invoke(player, dirtyAction);
    }

    public bool IsUpgradeActive(int index)
    {
        return upgrades[index];
    }

    /// <summary>
    /// Ticks the state first and then counts down queued actions. The loop runs backwards so
    /// removing an entry does not skip the next one.
    /// </summary>
    internal void Tick(float deltaTime)
    {
        CurrentState.Tick(deltaTime);

        for (int i = dirtyActions.Count - 1; i >= 0; --i)
        {
            // The tuple is a value copy, so an updated timer must be written back into the list.
            var t = dirtyActions[i];
            t.Item2 -= deltaTime;
            if (t.Item2 <= 0f)
            {
                ExecDirtyAction(t.Item1, t.Item3);

                dirtyActions.RemoveAt(i);
                OnDirtyActionRemoved?.Invoke(t.Item1, t.Item3);
            }
            else
            {
                dirtyActions[i] = t;
            }
        }
    }

    /// <summary>
    /// Opens a new month and reports the one that just closed.
    /// </summary>
    internal void TickMonth()
    {
        balanceMonthly.Add(0);
        OnLastMonthBalanceChanged?.Invoke(balanceMonthly[balanceMonthly.Count - 2]);
    }

    /// <summary>
    /// Runs a queued action for the acting player, the parameter that shadows the owner field.
    /// Damage and crash chances scale with the owner's fleet size, clamped to the action's bounds:
    /// 8 vehicles at 0.05 each gives 0.4, clamped to a max of 0.3. Each outcome raises
    /// OnDirtyActionExecuted, and success is also credited to the acting player.
    /// </summary>
    private void ExecDirtyAction(Player player, ScriptableObject dirtyAction)
    {
        if (dirtyAction is DamageVehicle)
        {
            DamageVehicle dv = dirtyAction as DamageVehicle;
            float chance = Mathf.Clamp(Player.Vehicles.Count * dv.VehicleCountChanceFactor, dv.MinChance, dv.MaxChance);
            if (UnityEngine.Random.Range(0f, 1f) <= chance)
            {
                // A successful damage action removes all current HP at once, leaving 0.
                Damage(CurrentHP);
                player.AddSuccessfullyExecutedDirtyAction();
                OnDirtyActionExecuted?.Invoke(player, dv.Icon, dv.SuccessText, true, Position);
            }
            else
            {
                OnDirtyActionExecuted?.Invoke(player, dv.Icon, dv.FailureText, false, Position);
            }
        }
        else if (dirtyAction is CrashVehicle)
        {
            CrashVehicle cv = dirtyAction as CrashVehicle;
            float chance = Mathf.Clamp(Player.Vehicles.Count * cv.VehicleCountChanceFactor, cv.MinChance, cv.MaxChance);
            // A crash succeeds only while the vehicle is driving a connection or a transition;
            // otherwise it counts as a failure even when the roll succeeds.
            if (UnityEngine.Random.Range(0f, 1f) <= chance && (CurrentState is ConnectionState || CurrentState is TransitionState))
            {
                Crash();
                player.AddSuccessfullyExecutedDirtyAction();
                OnDirtyActionExecuted?.Invoke(player, cv.Icon, cv.SuccessText, true, Position);
            }
            else
            {
                OnDirtyActionExecuted?.Invoke(player, cv.Icon, cv.FailureText, false, Position);
            }
        }
        else if (dirtyAction is CloseRoad)
        {
            CloseRoad cr = dirtyAction as CloseRoad;
            if (UnityEngine.Random.Range(0f, 1f) <= cr.Chance)
            {
                // A road closure counts as a success only when the closure could actually be
                // placed for this vehicle.
                if (GameEvent.RoadClosure.AddRoadClosure(this, cr.eventData))
                {
                    player.AddSuccessfullyExecutedDirtyAction();
                    OnDirtyActionExecuted?.Invoke(player, cr.Icon, cr.SuccessText, true, Position);
                }
                else
                {
                    OnDirtyActionExecuted?.Invoke(player, cr.Icon, cr.FailureText, false, Position);
                }
            }
            else
            {
                OnDirtyActionExecuted?.Invoke(player, cr.Icon, cr.FailureText, false, Position);
            }
        }
    }

    /// <summary>
    /// Advances a route position and the vehicle's map position by at most deltaTime times speed. A
    /// route speed limit of 0 or more replaces the given speed. The total distance and fuel money
    /// are updated, and the leftover time is returned in deltaTime.
    /// </summary>
    private bool Move(ref Route.Position position, float speed, float consumptionFactor, ref float deltaTime, out float distanceTraveled)
    {
        int maxSpeed = position.LimitedSpeed;
        if (maxSpeed >= 0)
            speed = maxSpeed;

        // always normalize speed at start
        speed *= GameData.Data.GameMovingSpeedPerRealSec;

        float distanceLimit = deltaTime * speed;
        bool moved = position.Move(distanceLimit, out distanceTraveled, out Vector2 movedPosition);
        totalDistanceTraveled += distanceTraveled;
        this.position = movedPosition;

        // Leftover time is the unused share of the frame. With deltaTime 1, a limit of 10 and 4
        // travelled, 0.6 remains for the next step.
        deltaTime = deltaTime * (1f - distanceTraveled / distanceLimit);

        // Fuel money is distance times fuel consumption times the given factor times the
        // difficulty factor. Tows pass TowCostFactorPerKm as that factor.
        fuelMoneySpent += distanceTraveled * FuelConsumption * consumptionFactor * FuelConsumptioDifficultyFactor();

        return moved;
    }

    /// <summary>
    /// Returns the state that starts a connection from a given station. It is a direct run when the
    /// station is either end, or a transition to the nearer end otherwise. When a path to the first
    /// station exists, the shorter of the two candidates wins, with equal lengths going to the last
    /// station; otherwise it returns null.
    /// </summary>
    private State GoToConnectionHelper(Connection connection, Station srcStation)
    {
        Station firstStation = connection.Stations[0];
        Station lastStation = connection.Stations[connection.Stations.Count - 1];

        if (firstStation == srcStation)
        {
            return new ConnectionState(this, connection, 1);
        }
        else if (lastStation == srcStation)
        {
            return new ConnectionState(this, connection, -1);
        }
        else
        {
            Route routeFirstStation = Map.FindPathCity(TravelType, srcStation.GlobalStationIndex, firstStation.GlobalStationIndex, true);
            Route routeLastStation = Map.FindPathCity(TravelType, srcStation.GlobalStationIndex, lastStation.GlobalStationIndex, true);

            if (routeFirstStation != null)
            {
                if (routeLastStation == null || routeFirstStation.Length < routeLastStation.Length)
                {
                    return new TransitionState(this, routeFirstStation, connection, 1);
                }
                else
                {
                    return new TransitionState(this, routeLastStation, connection, -1);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a DepotState at once when already at the depot's station, with distance 0. Otherwise
    /// it returns a transition along the found path with its length, or null with distance 0 when
    /// no path exists.
    /// </summary>
    private State GoToDepotHelper(Depot depot, Station srcStation, out float distance)
    {
        distance = 0f;

        if (depot.Station == srcStation)
        {
            return new DepotState(this, depot);
        }
        else
        {
            Route route = Map.FindPathCity(TravelType, srcStation.GlobalStationIndex, depot.Station.GlobalStationIndex, true);
            if (route != null)
            {
                distance = route.Length;
                return new TransitionState(this, route, depot);
            }
        }

        return null;
    }

    /// <summary>
    /// Every group aboard pays for the leg just finished, ticketPrice times length times count.
    /// Only groups bound for this station count as unloading. On a 40-long leg, 5 passengers at 0.2
    /// bound here and 3 at 0.3 bound elsewhere give revenue 40 + 36 = 76 and count 5. Revenues are
    /// truncated to int.
    /// </summary>
    private (int, int, int, int) UnloadCount(Station station, float length)
    {
        int count1 = 0;
        int count2 = 0;

        float revenue1 = 0f;
        float revenue2 = 0f;

        for (int i = passengers1.Count - 1; i >= 0; --i)
        {
            revenue1 += passengers1[i].ticketPrice * length * passengers1[i].count;

            if (station == passengers1[i].destination)
            {
                count1 += passengers1[i].count;
            }
        }
        for (int i = passengers2.Count - 1; i >= 0; --i)
        {
            revenue2 += passengers2[i].ticketPrice * length * passengers2[i].count;

            if (station == passengers2[i].destination)
            {
                count2 += passengers2[i].count;
            }
        }

        return (count1, count2, (int)revenue1, (int)revenue2);
    }

    /// <summary>
    /// Fills the staging lists with passengers from demand for each station ahead. It returns true
    /// with feedback and mood updated, or false with everything taken reverted. A full vehicle
    /// returns true at once without touching mood or feedback.
    /// </summary>
    private bool Load(List<Passenger> passengers1, List<Passenger> passengers2, int currentDir, IReadOnlyList<Connection.Subconnection> subconnections, int currentSubconnectionIndex, float pricePerKm1, float pricePerKm2, bool round)
    {
        // y and c are the free seats in class 1 and class 2; the Take calls lower them by ref as
        // they place passengers.
        int y = Capacity1 - Passenger1Count;
        int c = Capacity2 - Passenger2Count;
        if (y == 0 && c == 0)
            return true;

        Connection.Subconnection first = subconnections[currentSubconnectionIndex];
        // Loading happens at the departure end of the current segment, which is From for dir 1 and
        // To for dir -1.
        Station station = currentDir > 0 ? first.From : first.To;
        float price1 = 0f;
        float price2 = 0f;

        int i = currentSubconnectionIndex;

        List<(float price1, float price2, Station dst)> trip = new List<(float, float, Station)>();

        // Builds the cumulative ticket price to each station ahead, rounding each segment's price
        // up. At 0.5 per unit over segments of 10.3 and 20, the prices are ceil(5.15) = 6, then 6
        // + 10 = 16.
        while (true)
        {
            Connection.Subconnection c1 = subconnections[i];
            Station dst = currentDir > 0 ? c1.To : c1.From;

            //two purposes: take more money; simulate non linear ticket price
            price1 += Mathf.CeilToInt(pricePerKm1 * c1.Length);
            price2 += Mathf.CeilToInt(pricePerKm2 * c1.Length);
            trip.Add((price1, price2, dst));

            if (currentDir > 0)
            {
                ++i;
                i %= subconnections.Count;

                // Forward runs wrap around. A linear line stops after the last segment; a circular
                // one stops when back at the starting segment. From segment 1 of 3, linear covers
                // segments 1 and 2, circular covers 1, 2 and 0.
                if ((!round && i == 0) || (round && i == currentSubconnectionIndex))
                    break;
            }
            else
            {
                // Backward runs stop after segment 0 and never wrap.
                --i;
                if (i < 0)
                    break;
            }
        }

        // Undo actions returned by demand, run only when the whole load is rejected.
        List<Demand.Revert> reverts = new List<Demand.Revert>();

        int passengersCount1 = passengers1.Count;
        int passengersCount2 = passengers2.Count;
        float aux1 = 0f;
        float aux2 = 0f;
        float aux3 = 0f;
        float aux4 = 0f;
        float aux5 = 0f;
        float aux6 = 0f;
        bool take = false;
        bool reset = false;
        // Destinations are offered from the farthest back to the nearest. Each class's feedback
        // and aux scores come from the last Take call made for it.
        for (int ii = trip.Count - 1; ii >= 0; ii--)
        {
            (price1, price2, Station dst) = trip[ii];

            if (vehicleType.Cargo)
            {
                if (c > 0)
                {
                    (bool, float, float, Demand.Revert, int) t = Demand.TakeCargo(passengers2, station, dst, this, price2, ref c);

                    // A false first result marks the load as rejected. Cargo vehicles fill only
                    // class 2.
                    if (!t.Item1)
                        take = true;

                    if (t.Item4 != null)
                        reverts.Add(t.Item4);

                    aux2 = t.Item2;
                    aux4 = t.Item3;
                    AddRandomFeedback(Feedback.PassengerType.Cargo, t.Item2, t.Item3, 0f, station, dst);

                    // A non-negative last result sets reset, which makes an empty load count as
                    // Angry rather than NoDemand.
                    if (t.Item5 >= 0)
                        reset = true;
                }
            }
            else
            {
                if (y > 0)
                {
                    (bool, float, float, float, Demand.Revert, int) t = Demand.TakeRichPeople(passengers1, station, dst, this, price1, ref y);

                    if (!t.Item1)
                        take = true;

                    if (t.Item5 != null)
                        reverts.Add(t.Item5);

                    aux1 = t.Item2;
                    aux3 = t.Item4;
                    aux5 = t.Item3;
                    AddRandomFeedback(Feedback.PassengerType.Rich, t.Item2, t.Item4, t.Item3, station, dst);

                    if (t.Item6 >= 0)
                        reset = true;
                }

                if (c > 0)
                {
                    (bool, float, float, float, Demand.Revert, int) t = Demand.TakePoorPeople(passengers2, station, dst, this, price2, ref c);

                    if (!t.Item1)
                        take = true;

                    if (t.Item5 != null)
                        reverts.Add(t.Item5);

                    aux2 = t.Item2;
                    aux4 = t.Item4;
                    aux6 = t.Item3;
                    AddRandomFeedback(Feedback.PassengerType.Poor, t.Item2, t.Item4, t.Item3, station, dst);

                    if (t.Item6 >= 0)
                        reset = true;
                }
            }

            // Filling every free seat clears any rejection and stops offering nearer destinations.
            if (y == 0 && c == 0)
            {
                take = false;
                break; //all loaded
            }
        }

        // A rejected load removes every group added in this call and runs the demand undo actions.
        // The vehicle retries on a later tick.
        if (take)
        {
            // revert entire load
            if (passengers1.Count - passengersCount1 != 0)
                passengers1.RemoveRange(passengersCount1, passengers1.Count - passengersCount1);
            if (passengers2.Count - passengersCount2 != 0)
                passengers2.RemoveRange(passengersCount2, passengers2.Count - passengersCount2);

            foreach (Demand.Revert e in reverts)
            {
                e.Invoke();
            }

            return false;
        }

        feedbackPrice1 = aux1;
        feedbackPrice2 = aux2;
        feedbackSpeed1 = aux3;
        feedbackSpeed2 = aux4;
        feedbackComfort1 = aux5;
        feedbackComfort2 = aux6;

        // The seats filled by this call, which exclude passengers already aboard.
        int load1 = Capacity1 - y;
        int load2 = Capacity2 - c;
        if (load1 + load2 > 0)
        {
            float ratio;
            if (Capacity1 > 0)
            {
                if (Capacity2 > 0)
                {
                    // With both classes, the mood ratio weights seats by price. Capacities 10 and
                    // 40 at prices 2 and 1 with loads 5 and 20 give (10 + 20) / (20 + 40) = 0.5.
                    ratio = (pricePerKm1 * load1 + pricePerKm2 * load2) / (pricePerKm1 * Capacity1 + pricePerKm2 * Capacity2);
                }
                else
                {
                    ratio = (float)load1 / Capacity1;
                }
            }
            else
            {
                ratio = (float)load2 / Capacity2;
            }

            smileState = ratio < GameData.Data.HappyVehicleThreshold ? SmileState.Angry : SmileState.Happy;
        }
        else
        {
            // Nothing loaded: Angry if any demand call reported a reset, otherwise NoDemand.
            smileState = reset ? SmileState.Angry : SmileState.NoDemand;
        }

        return true;
    }

    /// <summary>
    /// The full stop time for the vehicle's travel type and cargo kind; other travel types get 0.
    /// </summary>
    private float StopTime()
    {
        switch (TravelType)
        {
            case TravelType.Road:
                return vehicleType.Cargo ? GameData.Data.CargoTruckStopTimeRealSecs : GameData.Data.BusStopTimeRealSecs;
            case TravelType.Rail:
                return vehicleType.Cargo ? GameData.Data.CargoTrainStopTimeRealSecs : GameData.Data.TrainStopTimeRealSecs;
            case TravelType.Air:
                return vehicleType.Cargo ? GameData.Data.CargoPlaneStopTimeRealSecs : GameData.Data.PlaneStopTimeRealSecs;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Unloading and loading each take half of the stop time.
    /// </summary>
    private float HalfStopTime()
    {
        return StopTime() * 0.5f;
    }

    /// <summary>
    /// Fuel multiplier by difficulty, with separate values for AI and human owners; any other
    /// difficulty gives 1.
    /// </summary>
    private float FuelConsumptioDifficultyFactor()
    {
        switch (World.Instance.GameSettings.difficulty)
        {
            case GameSettings.Difficulty.Easy:
                return Player.IsAi ? GameData.Data.easyFuelPriceAi : GameData.Data.easyFuelPricePlayer;
            case GameSettings.Difficulty.Normal:
                return Player.IsAi ? GameData.Data.normalFuelPriceAi : GameData.Data.normalFuelPricePlayer;
            case GameSettings.Difficulty.Hard:
                return Player.IsAi ? GameData.Data.hardFuelPriceAi : GameData.Data.hardFuelPricePlayer;
            case GameSettings.Difficulty.Expert:
                return Player.IsAi ? GameData.Data.expertFuelPriceAi : GameData.Data.expertFuelPricePlayer;
        }

        return 1f;
    }

    /// <summary>
    /// The resale price uses the repair-ceiling share rounded to tenths, times the type price and
    /// selling factor, plus each active upgrade's price times its own factor. OnCurrentPriceChanged
    /// fires only on change.
    /// </summary>
    private void UpdatePrice()
    {
        // 73 of 100 gives 7.3 + 0.5 = 7.8, truncated to 7, so 0.7 of the base. With price 1000 and
        // factor 0.5 that is 350.
        int newPrice = (int)((int)(currentFullHP / maxFullHP * 10f + 0.5f) * 0.1f * (VehicleType.Price * GameData.Data.VehicleSellingPriceFactor));
        for (int i = 0; i < upgrades.Length; ++i)
        {
            if (upgrades[i])
            {
                newPrice += (int)(VehicleType.upgrades[i].Price * GameData.Data.VehicleUpgradeSellingPriceFactor);
            }
        }

        if (newPrice != currentPrice)
        {
            currentPrice = newPrice;
            OnCurrentPriceChanged?.Invoke(newPrice);
        }
    }

    /// <summary>
    /// Field order fixes the save layout. Fields guarded by serializer.Version are read or written
    /// only when the save's version is at least that number, and otherwise keep their defaults.
    /// </summary>
    protected override void Serialize(Serializer serializer)
    {
        serializer.Serialize(ref player);

        if (serializer.Version >= 32)
            serializer.Serialize(ref subsidiary);

        serializer.Serialize(ref vehicleType);
        serializer.Serialize(ref manager);

        serializer.Serialize(ref repairThreshold);
        serializer.Serialize(ref overhaulThreshold);
        serializer.Serialize(ref automaticOverhaul);

        // Lists and arrays are saved element by element through the given callbacks.
        serializer.SerializeList(ref balanceMonthly, (ref long value) => serializer.Serialize(ref value));
        serializer.Serialize(ref balanceTotal);

        if (serializer.Version >= 36)
            serializer.Serialize(ref balanceSubsidiary);

        serializer.Serialize(ref position);
        serializer.Serialize(ref currentPrice);
        serializer.SerializeArray(ref upgrades, (ref bool b) => serializer.Serialize(ref b));
        serializer.Serialize(ref fuelMoneySpent);
        SerializePassengers(serializer, ref passengers1);
        SerializePassengers(serializer, ref passengers2);
        serializer.Serialize(ref passenger1Count);
        serializer.Serialize(ref passenger2Count);
        serializer.Serialize(ref capacity1);
        serializer.Serialize(ref capacity2);
        serializer.Serialize(ref speed);
        serializer.Serialize(ref comfort1);
        serializer.Serialize(ref comfort2);
        serializer.Serialize(ref fuelConsumption);
        serializer.Serialize(ref maxFullHP);
        serializer.Serialize(ref currentFullHP);
        serializer.Serialize(ref currentHP);
        serializer.Serialize(ref damageFactor);
        serializer.Serialize(ref vehicleDamageFactor);
        serializer.Serialize(ref toDelete);

        serializer.Serialize(ref boughtDay);

        serializer.SerializeList(ref feedbacks, (ref Feedback v) =>
        {
            serializer.Serialize(ref v.positive);
            serializer.Serialize(ref v.passengerType);
            serializer.Serialize(ref v.itemType);
            serializer.Serialize(ref v.from);
            serializer.Serialize(ref v.to);
        });

        face.Serialize(serializer);

        serializer.SerializeList(ref dirtyActions, (ref (Player, float, BaseDirtyAction) v) =>
        {
            serializer.Serialize(ref v.Item1);
            serializer.Serialize(ref v.Item2);
            serializer.Serialize(ref v.Item3);
        });

        serializer.Serialize(ref nextStation);
        serializer.Serialize(ref stopped);
        serializer.Serialize(ref alternativeRoutePosition);
        serializer.Serialize(ref isVisible);
        serializer.Serialize(ref smileState);
        serializer.Serialize(ref currentConnection);

        serializer.Serialize(ref totalDistanceTraveled);

        serializer.Serialize(ref pricePerKm1);

        serializer.Serialize(ref pricePerKm2);

        serializer.Serialize(ref currentVisualState);

        // name is saved only from version 35 on; saves below that leave it unset, since the load
        // constructor never generates one.
        if (serializer.Version >= 35)
        {
            serializer.Serialize(ref name);
        }
    }

    /// <summary>
    /// Saves a passenger list through each group's own Serialize.
    /// </summary>
    private static void SerializePassengers(Serializer serializer, ref List<Passenger> passengers)
    {
        serializer.SerializeList(ref passengers, (ref Passenger passenger) =>
        {
            passenger.Serialize(serializer);
        });
    }

    /// <summary>
    /// Saves the shared fuel price multiplier, which belongs to no single vehicle.
    /// </summary>
    internal static void SerializeStatic(Serializer serializer)
    {
        serializer.Serialize(ref FuelPriceFactor);
    }

    /// <summary>
    /// Writes the vehicle's fields, upgrades, monthly balances, passenger groups, feedbacks and
    /// queued actions into the diagnostic dump, each list in its own section.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue("player = " + player.Name);
        feedbackDump.AddValue("subsidiary = " + (subsidiary != null ? "yes" : "no"));
        feedbackDump.AddValue("vehicleType = " + vehicleType.name);
        feedbackDump.AddValue($"manager = {manager != null}");
        feedbackDump.AddValue($"repairThreshold = {repairThreshold}");
        feedbackDump.AddValue($"overhaulThreshold = {overhaulThreshold}");
        feedbackDump.AddValue($"automaticOverhaul = {automaticOverhaul}");
        feedbackDump.AddValue($"balanceTotal = {balanceTotal}");
        feedbackDump.AddValue($"balanceSubsidiary = {balanceSubsidiary}");
        feedbackDump.AddValue($"position = ({position.x}, {position.y})");
        feedbackDump.AddValue($"currentPrice = {currentPrice}");
        feedbackDump.AddValue($"fuelMoneySpent = {fuelMoneySpent}");
        feedbackDump.AddValue($"passenger1Count = {passenger1Count}");
        feedbackDump.AddValue($"passenger2Count = {passenger2Count}");
        feedbackDump.AddValue($"capacity1 = {capacity1}");
        feedbackDump.AddValue($"capacity2 = {capacity2}");
        feedbackDump.AddValue($"speed = {speed}");
        feedbackDump.AddValue($"comfort1 = {comfort1}");
        feedbackDump.AddValue($"comfort2 = {comfort2}");
        feedbackDump.AddValue($"fuelConsumption = {fuelConsumption}");
        feedbackDump.AddValue($"maxFullHP = {maxFullHP}");
        feedbackDump.AddValue($"currentFullHP = {currentFullHP}");
        feedbackDump.AddValue($"currentHP = {currentHP}");
        feedbackDump.AddValue($"damageFactor = {damageFactor}");
        feedbackDump.AddValue($"vehicleDamageFactor = {vehicleDamageFactor}");
        feedbackDump.AddValue($"toDelete = {toDelete}");
        feedbackDump.AddValue($"boughtDay = {boughtDay}");
        feedbackDump.AddValue("nextStation = " + (nextStation != null ? nextStation.Name : "None"));
        feedbackDump.AddValue($"stopped = {stopped}");
        feedbackDump.AddValue($"alternativeRoutePosition = {alternativeRoutePosition != null}");
        feedbackDump.AddValue($"isVisible = {isVisible}");
        feedbackDump.AddValue("smileState = " + smileState.ToString());
        feedbackDump.AddValue("currentConnection = " + (currentConnection != null ? currentConnection.Name : "None"));
        feedbackDump.AddValue($"totalDistanceTraveled = {totalDistanceTraveled}");
        feedbackDump.AddValue($"pricePerKm1 = {pricePerKm1}");
        feedbackDump.AddValue($"pricePerKm2 = {pricePerKm2}");
        feedbackDump.AddValue($"currentVisualState = {currentVisualState}");

        feedbackDump.BeginSection("Upgrades");
        for (int i = 0; i < upgrades.Length; ++i)
        {
            feedbackDump.AddValue($"{VehicleType.upgrades[i].name} = {upgrades[i]}");
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("BalanceMonthly");
        foreach (long v in balanceMonthly)
        {
            feedbackDump.AddValue(v.ToString("N0"));
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Passengers1");
        foreach (Passenger passenger in passengers1)
        {
            feedbackDump.BeginSection("Group");
            passenger.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Passengers2");
        foreach (Passenger passenger in passengers2)
        {
            feedbackDump.BeginSection("Group");
            passenger.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Feedbacks");
        foreach (Feedback feedback in feedbacks)
        {
            feedbackDump.BeginSection("Feedback");
            feedbackDump.AddValue($"positive = {feedback.positive}");
            feedbackDump.AddValue($"passengerType = {feedback.passengerType}");
            feedbackDump.AddValue($"itemType = {feedback.itemType}");
            feedbackDump.AddValue($"from = {feedback.from}");
            feedbackDump.AddValue($"to = {feedback.to}");
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Dirty Actions");
        foreach (var v in dirtyActions)
        {
            feedbackDump.BeginSection("Dirty Action");
            feedbackDump.AddValue("player = " + v.Item1.Name);
            feedbackDump.AddValue($"timeLeft = {v.Item2}");
            feedbackDump.AddValue("dirtyAction = " + v.Item3.name);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();
    }
}
