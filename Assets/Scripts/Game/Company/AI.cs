/*
 * Runs a computer-controlled company. Tick starts ExecuteAction at random intervals, and each
 * action walks a fixed priority chain: driver salaries and strikes, manager assignment, depot
 * repairs and construction, a first depot, selling an idle depot, refreshing demands, country
 * licences and finally buying or moving a vehicle. The chain usually ends at the first step that
 * reports it acted. Station pairs worth serving are kept as ConnectionItem records in connections,
 * and those still lacking vehicles are also kept in connectionsSelectVehicle. Player events keep
 * vehicles, depots and depotUsage in step with the world, and each owned vehicle's trip-end event
 * feeds CheckPrice, which tunes ticket prices and queues poorly filled vehicles for reassignment.
 * Serialize saves all of this state with version gates and re-attaches the event handlers when
 * loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Serializer;
using System.Linq;

/// <summary>
/// AI state is kept per player, and every decision is made from the lists below, so any new field
/// that must outlive a save has to be added to Serialize as well.
/// </summary>
public class AI : SerializableObject
{
	/// <summary>
	/// Planning record for one station pair. It holds the pair's lazily created connection per
	/// travel type and at most one vehicle each for poor passengers, rich passengers and cargo. It
	/// also records whether demand details were bought, the price ceilings CheckPrice works against
	/// and flags that stop SelectVehicle from trying a travel type or the whole pair again.
	/// </summary>
	private class ConnectionItem : SerializableObject
	{
		public Station from;
		public Station to;
		/// <summary>
		/// These start null and are created by SelectVehicle the first time a vehicle of that
		/// travel type is placed on the pair, then reused for every later vehicle of that type.
		/// </summary>
		public Connection connectionRoad;
		public Connection connectionRail;
		public Connection connectionAir;

		/// <summary>
		/// One slot per load class, null while free. A single vehicle may sit in both passenger
		/// slots at once. RemoveVehicle and the reassignment path in SelectVehicle clear a slot
		/// when its vehicle leaves.
		/// </summary>
		public Vehicle vehiclePoor;
		public Vehicle vehicleRich;
		public Vehicle vehicleCargo;

		/// <summary>
		/// These are set when a vehicle is placed. Once each class has one, or has no demand at
		/// all, the item is dropped from connectionsSelectVehicle.
		/// </summary>
		public VehicleType optimalVehicleTypePoor;
		public VehicleType optimalVehicleTypeRich;
		public VehicleType optimalVehicleTypeCargo;

		/// <summary>
		/// Set after the matching demand detail purchase succeeds. CheckPrice sets a flag back to
		/// false when that class's vehicle is queued for reassignment, so the detail must be bought
		/// again before the slot is refilled.
		/// </summary>
		public bool demandDetailPoor;
		public bool demandDetailRich;
		public bool demandDetailCargo;

		/// <summary>
		/// Per-km prices stored at placement. CheckPrice never raises a vehicle's price above these
		/// and never lowers it below them minus 0.08.
		/// </summary>
		public float idealPricePoor;
		public float idealPriceRich;
		public float idealPriceCargo;

		/// <summary>
		/// CheckVehicles sets a flag when one of this item's vehicles could reach no depot and no
		/// closer depot could be built, and it then sells the vehicle. SelectVehicle afterwards
		/// skips every vehicle type of that travel type for this pair.
		/// </summary>
		public bool roadDepotBlocked;
		public bool railDepotBlocked;
		public bool hangarBlocked;

		/// <summary>
		/// CheckPrice sets this in global mode when every station on the vehicle's connection has a
		/// best player. SelectVehicle then stops scoring vehicle types for the pair.
		/// </summary>
		public bool captured;

		/// <summary>
		/// Copies of the candidate's value and netIncome at placement. When the vehicle cap is
		/// reached, SelectVehicle compares the net incomes to pick the weakest vehicle to sell.
		/// </summary>
		public float vehiclePoorValue;
		public float vehiclePoorNetIncome;
		public float vehicleRichValue;
		public float vehicleRichNetIncome;
		public float vehicleCargoValue;
		public float vehicleCargoNetIncome;

		/// <summary>
		/// The load constructor leaves every field at its default, and Serialize fills them in
		/// afterwards.
		/// </summary>
		public ConnectionItem(LoadConstructor loadConstructor)
		{
		}

		internal ConnectionItem()
		{
		}

		/// <summary>
		/// The field order must match the save layout exactly. The blocked flags came in with
		/// version 25, the values and net incomes with 26 and captured with 27. Older saves leave
		/// those fields at false or zero.
		/// </summary>
		void SerializableObject.Serialize(Serializer serializer)
		{
			serializer.Serialize(ref from);
			serializer.Serialize(ref to);
			serializer.Serialize(ref connectionRoad);
			serializer.Serialize(ref connectionRail);
			serializer.Serialize(ref connectionAir);

			serializer.Serialize(ref vehiclePoor);
			serializer.Serialize(ref vehicleRich);
			serializer.Serialize(ref vehicleCargo);

			serializer.Serialize(ref optimalVehicleTypePoor);
			serializer.Serialize(ref optimalVehicleTypeRich);
			serializer.Serialize(ref optimalVehicleTypeCargo);

			serializer.Serialize(ref demandDetailPoor);
			serializer.Serialize(ref demandDetailRich);
			serializer.Serialize(ref demandDetailCargo);

			serializer.Serialize(ref idealPricePoor);
			serializer.Serialize(ref idealPriceRich);
			serializer.Serialize(ref idealPriceCargo);

			if (serializer.Version >= 25)
			{
				serializer.Serialize(ref roadDepotBlocked);
				serializer.Serialize(ref railDepotBlocked);
				serializer.Serialize(ref hangarBlocked);
			}

			if (serializer.Version >= 26)
			{
				serializer.Serialize(ref vehiclePoorValue);
				serializer.Serialize(ref vehiclePoorNetIncome);
				serializer.Serialize(ref vehicleRichValue);
				serializer.Serialize(ref vehicleRichNetIncome);
				serializer.Serialize(ref vehicleCargoValue);
				serializer.Serialize(ref vehicleCargoNetIncome);
			}

			if (serializer.Version >= 27)
			{
				serializer.Serialize(ref captured);
			}
		}
	}

	/// <summary>
	/// One scored option per ConnectionItem, built in SelectVehicle. value is purchase cost over
	/// modelled profit per HP cycle, so lower is better. netIncome is that profit figure. The
	/// demand fields let the purchase step decide whether every class of the pair is now covered.
	/// </summary>
	private struct BuyVehicleCandidate
	{
		public float value;
		public float netIncome;
		public VehicleType affordableOptimalVehicleType;
		public ConnectionItem item;
		public float affordableOptimalTicketPricePoor;
		public float affordableOptimalTicketPriceRich;
		public float affordableOptimalTicketPriceCargo;
		public VehicleType optimalVehicleType;
		public Demand demandPoorForward;
		public Demand demandPoorBackward;
		public Demand demandRichForward;
		public Demand demandRichBackward;
		public Demand demandCargoForward;
		public Demand demandCargoBackward;
	}



	private Player player;
	/// <summary>
	/// Refreshed by UpdateNetIncome from the player's stats event. It widens the budget
	/// SelectVehicle checks vehicle prices against.
	/// </summary>
	private long netIncomeLastMonth;
	/// <summary>
	/// Counts back-to-back actions spent in CheckVehicles. Once it reaches the fleet-size limit in
	/// ExecuteAction, the next action tries to hand a vehicle to a manager first.
	/// </summary>
	private int consecutiveRepairs;
	/// <summary>
	/// SelectVehicle raises this when the fleet has five or more vehicles and no demand detail was
	/// refused. ExecuteAction consumes it on the following action.
	/// </summary>
	private bool buyCountryLicence;
	/// <summary>
	/// This is latched true the first time the player cannot buy another vehicle, and nothing here
	/// sets it back to false. From then on, candidates are ranked by net income instead of value.
	/// </summary>
	private bool vehicleLimit;
	/// <summary>
	/// An absolute game time compared against the time passed to Tick.
	/// </summary>
	private float timeToNextAction;
	/// <summary>
	/// Idle-day limits per travel type, filled by GenerateDepotTimes. SellDepot only sells a depot
	/// that has been unused for longer than these.
	/// </summary>
	private int roadVehicleMaxDays;
	private int railVehicleMaxDays;
	private int airVehicleMaxDays;

	public Player Player
	{
		get { return player; }
	}

	/// <summary>
	/// Cleared by Disable. While false, Tick does nothing.
	/// </summary>
	bool enabled = true;
	/// <summary>
	/// Holds (from, to, score) pairs gathered by FindDemands during one refresh.
	/// UpdateNewDemandList turns them into ConnectionItems and empties the list again.
	/// </summary>
	List<(Station, Station, int)> newDemands = new List<(Station, Station, int)>();
	/// <summary>
	/// Countries of demand destinations that are still locked. The same country can appear several
	/// times.
	/// </summary>
	List<Country> countriesToUnlock = new List<Country>();
	List<Depot> depots = new List<Depot>();
	/// <summary>
	/// Maps each depot to the last day it was added or a vehicle left it. SellDepot measures idle
	/// time from this day.
	/// </summary>
	Dictionary<Depot, int> depotUsage = new Dictionary<Depot, int>();
	List<Vehicle> vehicles = new List<Vehicle>();
	/// <summary>
	/// The subset of connections that SelectVehicle still scores, meaning items with at least one
	/// class left unserved or put back after a vehicle left.
	/// </summary>
	List<ConnectionItem> connectionsSelectVehicle = new List<ConnectionItem>();
	List<ConnectionItem> connections = new List<ConnectionItem>();
	/// <summary>
	/// Pairs each vehicle with the number of trips on which CheckPrice pushed its price low enough
	/// to count against it.
	/// </summary>
	List<(Vehicle, int)> reassignCandidates = new List<(Vehicle, int)>();
	/// <summary>
	/// Vehicles cleared to move to another pair, each with the item it currently serves.
	/// SelectVehicle reuses one of them before buying a new vehicle.
	/// </summary>
	List<(Vehicle, ConnectionItem)> reassignVehicles = new List<(Vehicle, ConnectionItem)>();
	bool newDemandsDirty = true;

	/// <summary>
	/// Candidate values of purchased vehicles, kept sorted ascending. SelectVehicle compares new
	/// candidates against the median entry.
	/// </summary>
	List<float> vehicleValues = new List<float>();
	/// <summary>
	/// Once SelectVehicle has gathered this many candidates it stops spending on demand details.
	/// The limit grows by one after each placement and each failed attempt to free a slot at the
	/// vehicle cap.
	/// </summary>
	int maxCandidateCount = 3;

	/// <summary>
	/// Only the depot time limits are rebuilt here. The player, the lists and the event
	/// subscriptions come from Serialize, which runs while loading.
	/// </summary>
	public AI(LoadConstructor loadConstructor)
	{
		GenerateDepotTimes();
	}
	
	/// <summary>
	/// Entry point for a new company. The first action is scheduled one random interval from time
	/// zero, and the handlers keep vehicles, depots and depotUsage in sync with the player.
	/// </summary>
	internal AI(Player player)
	{
		this.player = player;

		GenerateDepotTimes();
		timeToNextAction = GenerateTimeToNextAction();

		player.OnStatsChanged += UpdateNetIncome;
		player.OnVehicleRemoved += RemoveVehicle;
		player.OnDepotAdded += AddDepot;
		player.OnDepotRemoved += RemoveDepot;
	}

	/// <summary>
	/// For each vehicle type, estimates the game days a full HP bar lasts: HP divided by damage per
	/// km gives km, dividing by km per real second gives seconds, and dividing by seconds per game
	/// day gives days, rounded up. The longest time per travel type, plus 40, 60 or 80 days of
	/// margin, becomes the idle limit for depots. The stored value already includes the margin when
	/// the next type is compared. For example, road types lasting 100 and then 120 days leave the
	/// limit at 140, because 120 is not more than 140.
	/// </summary>
	void GenerateDepotTimes()
	{
		roadVehicleMaxDays = 0;
		railVehicleMaxDays = 0;
		airVehicleMaxDays = 0;
		foreach (var vehicleType in GameData.Data.Vehicles.Vehicles)
		{
			float kmPerSec = vehicleType.Speed * GameData.Data.GameMovingSpeedPerRealSec;
			int days = Mathf.CeilToInt(vehicleType.HP / GameData.Data.VehicleDamagePerKm / kmPerSec / GameData.Data.RealSecsPerGameDay);
			
			switch (vehicleType.TravelType)
			{
				case TravelType.Road:
					if (days > roadVehicleMaxDays)
						roadVehicleMaxDays = days + 40;
					break;
				case TravelType.Rail:
					if (days > railVehicleMaxDays)
						railVehicleMaxDays = days + 60;
					break;
				case TravelType.Air:
					if (days > airVehicleMaxDays)
						airVehicleMaxDays = days + 80;
					break;
			}
		}
	}

	/// <summary>
	/// timeToNextAction grows by one interval per action rather than being reset from time. If time
	/// jumps far ahead, each following Tick runs an action until the schedule catches up.
	/// </summary>
	public void Tick(float time)
	{
		if (time >= timeToNextAction && enabled)
		{
			timeToNextAction += GenerateTimeToNextAction();
			ExecuteAction(time);
		}
	}

	/// <summary>
	/// Expert shares the Hard range, and any difficulty not listed falls back to the Normal range.
	/// </summary>
	float GenerateTimeToNextAction()
	{
		switch (World.Instance.GameSettings.difficulty)
		{
			case GameSettings.Difficulty.Easy:
				return UnityEngine.Random.Range(GameData.Data.aiActionTimeEasyMin, GameData.Data.aiActionTimeEasyMax);
			default:
			case GameSettings.Difficulty.Normal:
				return UnityEngine.Random.Range(GameData.Data.aiActionTimeNormalMin, GameData.Data.aiActionTimeNormalMax);
			case GameSettings.Difficulty.Hard:
			case GameSettings.Difficulty.Expert:
				return UnityEngine.Random.Range(GameData.Data.aiActionTimeHardMin, GameData.Data.aiActionTimeHardMax);
		}
	}

	/// <summary>
	/// Runs the priority chain for one action. Each step that returns true ends the action, so
	/// later steps wait for a following action.
	/// </summary>
	void ExecuteAction(float time)
	{
		if (CheckDriversSalaries())
			return;

		if (!vehicleLimit && !player.CanBuyAdditionalVehicle)
			vehicleLimit = true;

		// The more vehicles there are, the fewer repair-only actions in a row are allowed before
		// manager assignment is tried. For example, 50 vehicles give a limit of 5, and 140 or more
		// give 0, so every action tries a manager first.
		int repairLimit;
		if (vehicles.Count < 40)
			repairLimit = 6;
		else if (vehicles.Count < 60)
			repairLimit = 5;
		else if (vehicles.Count < 80)
			repairLimit = 4;
		else if (vehicles.Count < 100)
			repairLimit = 3;
		else if (vehicles.Count < 120)
			repairLimit = 2;
		else if (vehicles.Count < 140)
			repairLimit = 1;
		else
			repairLimit = 0;

		// A successful assignment ends the action and resets the count. If no vehicle could be
		// assigned, the action goes on to the repair checks.
		if (consecutiveRepairs >= repairLimit)
		{
			if (AssignVehicleToManager())
			{
				consecutiveRepairs = 0;
				return;
			}
		}

		// The checks short-circuit, so air vehicles are handled first and rail or road vehicles
		// wait until a later action when an earlier type acted.
		if (CheckVehicles(TravelType.Air) || CheckVehicles(TravelType.Rail) || CheckVehicles(TravelType.Road))
		{
			consecutiveRepairs++;
			return;
		}
		// The streak only resets here, once an action finds no repair work at all.
		consecutiveRepairs = 0;


		// A fleet without any depot gets one bought near its first vehicle before anything else is
		// tried.
		if (depots.Count == 0 && vehicles.Count > 0)
		{
			BuyFirstDepot();
			return;
		}

		if (SellDepot())
			return;

		// The flag starts true and is set again after a country licence is bought, so station
		// pairs are rescanned only when new stations may have become reachable.
		if (newDemandsDirty)
		{
			newDemandsDirty = false;
			UpdateNewDemandList();
		}

		// The flag comes from the previous SelectVehicle call and is cleared before use, so a
		// licence is attempted at most once for each time it is raised.
		if (buyCountryLicence)
		{
			buyCountryLicence = false;
			if (UnlockCountry())
				return;
		}

		// SelectVehicle clears this when it gathered enough candidates or met a candidate at or
		// below the median value. If it is still true after nothing was placed, spare budget is
		// spent on a new country.
		bool spendingAllowed = true;
		if (SelectVehicle(ref spendingAllowed))
			return;

		if (spendingAllowed)
		{
			buyCountryLicence = false;
			UnlockCountry();
		}
	}

	/// <summary>
	/// Sets each driver group's next salary to the current demand plus half the neutral mood range.
	/// For example, a demand of 1000 with a range of 200 gives 1100. Only one group is changed per
	/// call, and rail and air are checked only once unlocked. Ongoing strikes are then ended one
	/// per call.
	/// </summary>
	bool CheckDriversSalaries()
	{
		int optimalSalary = Drivers.CurrentBusDriverSalaryDemand + GameData.Data.BusDrivers.NeutralMoodRange / 2;
		if (Player.BusDrivers.NextSalary != optimalSalary)
		{
			World.Instance.SetDriversSalaries(optimalSalary, Player, TravelType.Road);
			return true;
		}

		if (Player.UnlockedRails)
		{
			optimalSalary = Drivers.CurrentTrainDriverSalaryDemand + GameData.Data.TrainDrivers.NeutralMoodRange / 2;
			if (Player.TrainDrivers.NextSalary != optimalSalary)
			{
				World.Instance.SetDriversSalaries(optimalSalary, Player, TravelType.Rail);
				return true;
			}
		}

		if (Player.UnlockedAir)
		{
			optimalSalary = Drivers.CurrentPilotSalaryDemand + GameData.Data.Pilots.NeutralMoodRange / 2;
			if (Player.Pilots.NextSalary != optimalSalary)
			{
				World.Instance.SetDriversSalaries(optimalSalary, Player, TravelType.Air);
				return true;
			}
		}

		if (player.IsStrike(TravelType.Road) && World.Instance.EndStrike(player, TravelType.Road))
			return true;
		if (player.IsStrike(TravelType.Rail) && World.Instance.EndStrike(player, TravelType.Rail))
			return true;
		if (player.IsStrike(TravelType.Air) && World.Instance.EndStrike(player, TravelType.Air))
			return true;

		return false;
	}

	/// <summary>
	/// Picks an unmanaged, non-crashed vehicle whose type has the lowest HP, breaking ties by the
	/// lowest current HP. It buys a manager office for that travel type when none exists and
	/// returns false if that purchase fails. Automatic overhaul is turned on with thresholds of 0.3
	/// and 0.6, the same ratios CheckVehicles uses for repair and overhaul.
	/// </summary>
	bool AssignVehicleToManager()
	{
		// int.MaxValue stored as float acts as an upper sentinel that any real HP value beats.
		const float maxFullHP = int.MaxValue;
		const float maxCurrentHP = int.MaxValue;
		float minFullHP = maxFullHP;
		float minCurrentHP = maxCurrentHP;
		Vehicle vehicle = null;
		foreach (var v in vehicles)
		{
			if (v.IsCrashed)
				continue;

			if (v.Manager != null)
				continue;

			if (v.VehicleType.HP < minFullHP)
			{
				minFullHP = v.VehicleType.HP;
				minCurrentHP = v.CurrentHP;
				vehicle = v;
			}
			else if (v.VehicleType.HP == minFullHP && v.CurrentHP < minCurrentHP)
			{
				minCurrentHP = v.CurrentHP;
				vehicle = v;
			}
		}
		
		if (vehicle != null)
		{
			var manager = player.GetManager(vehicle.TravelType);
			if (manager == null)
			{
				if (!World.Instance.BuyManagerOffice(player, vehicle.TravelType))
					return false;
				manager = player.GetManager(vehicle.TravelType);
			}

			World.Instance.AssignVehicleToManager(manager, vehicle);
			World.Instance.SetVehicleAutomaticOverhaul(vehicle, true);
			World.Instance.SetVehicleRepairThreshold(vehicle, 0.3f);
			World.Instance.SetVehicleOverhaulThreshold(vehicle, 0.6f);
			return true;
		}

		return false;
	}

	/// <summary>
	/// maxDepotDistance is the search radius for depots a damaged vehicle may use. Beyond
	/// maxRecommendedDepotDistance, CheckVehicles tries to build a closer depot. Unknown travel
	/// types get the road values.
	/// </summary>
	void MaxAndRecommendedDepotDistance(out float maxDepotDistance, out float maxRecommendedDepotDistance, TravelType travelType)
	{
		switch (travelType)
		{
			case TravelType.Road: 
			default:
				maxDepotDistance = 4000f;
				maxRecommendedDepotDistance = 2500f;
				break;
			case TravelType.Rail:
				maxDepotDistance = 6000f;
				maxRecommendedDepotDistance = 3500f;
				break;
			case TravelType.Air:
				maxDepotDistance = 12000f;
				maxRecommendedDepotDistance = 5000f;
				break;
		}
	}

	/// <summary>
	/// For each vehicle of one travel type, it sends damaged vehicles to the nearest depot with
	/// room, upgrading or building depots when needed, and sends repaired vehicles back to their
	/// connection. Vehicles whose nearest depot is full and cannot be upgraded are tallied per
	/// depot. A depot with four or more such vehicles gets a new depot built nearby. Returns true
	/// as soon as an action counts as done.
	/// </summary>
	bool CheckVehicles(TravelType travelType)
	{
		// Each entry pairs a full, non-upgradeable depot with the vehicles for which it was the
		// nearest depot.
		var vehiclesToUpgradeFacility = new List<(Depot, List<Vehicle>)>();
		
		foreach (var vehicle in vehicles)
		{
			if (vehicle.IsCrashed)
				continue;
			
			if (vehicle.TravelType != travelType)
				continue;

			MaxAndRecommendedDepotDistance(out var maxDepotDistance, out var maxRecommendedDepotDistance, vehicle.TravelType);
			
			// A vehicle needs a depot below 30% of its maximum full HP or when broken. For
			// example, 25 out of 100 gives 0.25, which qualifies.
			if (vehicle.CurrentHP / vehicle.MaxFullHP < 0.3f || vehicle.IsBroken)
			{
				var state = vehicle.GetState;
				// Vehicles already transitioning toward a depot are left alone, so they are not
				// sent twice.
				if (state is Vehicle.BrokenState ||
				    state is Vehicle.ConnectionState ||
				    state is Vehicle.TransitionState tsTo && !tsTo.ToDepot)
				{
					// When the vehicle has an end station, city distance from there is used.
					// Otherwise the rerouted path length from its position is used, and an
					// unroutable depot gets float.MaxValue and falls outside the radius.
					var distances = new List<(Depot, float)>();
					var end = vehicle.EndStation;
					var position = vehicle.CurrentPosition;
					if (end != null)
					{
						foreach (var depot in depots)
						{
							if (depot.TravelType != vehicle.TravelType)
								continue;
							
							float distance = Map.CityDistance(vehicle.TravelType, end.GlobalStationIndex, depot.Station.GlobalStationIndex);
							if (distance >= 0 && distance < maxDepotDistance)
								distances.Add((depot, distance));
						}
					}
					else if (position != null)
					{
						foreach (var depot in depots)
						{
							if (depot.TravelType != vehicle.TravelType)
								continue;

							float distance = position.Reroute(depot.Station.GlobalStationIndex, false)?.Length ?? float.MaxValue;
							if (distance < maxDepotDistance)
								distances.Add((depot, distance));
						}
					}

					// Sorted nearest first, so index 0 is the closest reachable depot.
					distances.Sort((a, b) => a.Item2 < b.Item2 ? -1 : a.Item2 > b.Item2 ? 1 : 0);

					// A new depot is considered when none is in range or the closest one lies at
					// or beyond the recommended distance.
					if (distances.Count == 0 || distances[0].Item2 >= maxRecommendedDepotDistance)
					{
						// DEPOT CONSTRUCTION
						int cost = Depot.CalcBuyingCost(vehicle.TravelType);
						// The budget counts the largest possible loan when loans are allowed, so a
						// depot may be bought partly on credit.
						if (cost <= player.Money + (LoansUnlocked() ? player.MaxLoanAmount() : 0))
						{
							// A new site has to beat the current nearest depot, or the search
							// radius when there is none, so a new depot always ends up closer than
							// any existing one.
							float bestDistance = distances.Count > 0 ? distances[0].Item2 : maxDepotDistance;
							Station bestStation = null;
							
							foreach (var country in player.UnlockedCountries)
							{
								foreach (var station in country.Stations)
								{
									switch (vehicle.TravelType)
									{
										case TravelType.Road:
											if (station.RoadDepot != null) 
												continue;
											if (!station.HasRoads) 
												continue;
											break;
										case TravelType.Rail:
											if (station.RailDepot != null) 
												continue;
											if (!station.HasRails) 
												continue;
											break;
										case TravelType.Air:
											if (station.Hangar != null) 
												continue;
											if (!station.HasAirport) 
												continue;
											break;
									}

									float distance = float.MaxValue;
									if (end != null)
									{
										distance = Map.CityDistance(vehicle.TravelType, end.GlobalStationIndex, station.GlobalStationIndex);
									}
									else if (position != null)
									{
										distance = position.Reroute(station.GlobalStationIndex, false)?.Length ?? float.MaxValue;
									}

									if (distance >= 0 && distance < bestDistance)
									{
										bestDistance = distance;
										bestStation = station;
									}
								}
							}

							if (bestStation != null)
							{
								// Borrows 110% of the shortfall. For example, a cost of 10000 with
								// 4000 in cash borrows 6600.
								if (cost > player.Money)
								{
									long loanAmount = (long)((cost - player.Money) * 1.1);
									World.Instance.TakeLoan(loanAmount, GameData.Data.Loan.MaxMonths, player);
								}
								
								var newDepot = World.Instance.BuyDepot(vehicle.TravelType, bestStation, Player);
								if (newDepot != null)
								{
									depots.Add(newDepot);
									// Inserting the new depot at the front makes the loop below
									// try it before the older, farther depots.
									distances.Insert(0, (newDepot, bestDistance));
								}
							}
							else if (distances.Count == 0)
							{
								// No depot is reachable and no closer site exists, so the travel
								// type is blocked for the vehicle's pair and the vehicle is sold.
								// This path is only reached when a depot was affordable.
								foreach (var connection in connections)
								{
									if (vehicle == connection.vehiclePoor ||
									    vehicle == connection.vehicleRich ||
									    vehicle == connection.vehicleCargo)
									{
										
										switch (vehicle.TravelType)
										{
											case TravelType.Road:
												connection.roadDepotBlocked = true;
												break;
											case TravelType.Rail:
												connection.railDepotBlocked = true;
												break;
											case TravelType.Air:
												connection.hangarBlocked = true;
												break;
										}
										break;
									}
								}

								World.Instance.SellVehicle(vehicle);
								return true;
							}
						}
					}

					// This becomes the index in vehiclesToUpgradeFacility of the entry that
					// received this vehicle, so the vehicle can be taken out again if it finds a
					// place within the recommended distance.
					int closestDepotToUpgradeIndex = -1;
					
					for (int i = 0; i < distances.Count; i++)
					{
						var (depot, distance) = distances[i];
						// A full depot gets a capacity upgrade if one is available, otherwise a
						// maintenance upgrade, each borrowing 110% of the whole cost when cash is
						// short. Only the nearest depot counts toward a new facility.
						if (!depot.ParkingSpotAvailable)
						{
							if (depot.CapacityUpgradeAvailable)
							{
								int cost = depot.Data.CapacityUpgradeCost;
								if (cost > player.Money)
								{
									World.Instance.TakeLoan((long)(cost*1.1), GameData.Data.Loan.MaxMonths, player);
								}
								World.Instance.UpgradeDepotCapacity(depot);
							} 
							else if (depot.MaintenanceUpgradeAvailable)
							{
								int cost = depot.Data.MaintenanceUpgradeCost;
								if (cost > player.Money)
								{
									World.Instance.TakeLoan((long)(cost*1.1), GameData.Data.Loan.MaxMonths, player);
								}
								World.Instance.UpgradeDepotMaintenance(depot);
							}
							else
							{
								if (i == 0)
								{
									bool found = false;
									for (int j = 0; j < vehiclesToUpgradeFacility.Count; j++)
									{
										var (d, v) = vehiclesToUpgradeFacility[j];
										if (d == depot)
										{
											v.Add(vehicle);
											vehiclesToUpgradeFacility[j] = (d, v);
											closestDepotToUpgradeIndex = j;
											found = true;
											break;
										}
									}
									if (!found)
									{
										closestDepotToUpgradeIndex = vehiclesToUpgradeFacility.Count;
										vehiclesToUpgradeFacility.Add((depot, new List<Vehicle> { vehicle }));
									}
								}
							}
						}

						// This is checked again because an upgrade above may have just freed a
						// parking spot.
						if (depot.ParkingSpotAvailable)
						{
							var (result, message) = World.Instance.SendVehicleToDepot(vehicle, depot, false);
							if (result)
							{
								if (closestDepotToUpgradeIndex != -1)
								{
									// Finding room close enough means this vehicle no longer
									// argues for a new depot near the full one.
									if (distance < maxRecommendedDepotDistance)
									{
										vehiclesToUpgradeFacility[closestDepotToUpgradeIndex].Item2.Remove(vehicle);
									}
								}

								// The overhaul is queued when full HP has fallen to 60% or less of
								// maximum. For example, 55 out of 100 qualifies.
								if (vehicle.CurrentFullHP / vehicle.MaxFullHP <= 0.6f)
								{
									World.Instance.Overhaul(depot, vehicle);
								}

								// Sending an unmanaged vehicle ends the action. For a managed
								// vehicle, the loop moves on to the next vehicle.
								if (vehicle.Manager == null)
									return true;
								break;
							}
						}
					}
				}
			}

			// A vehicle back at full current HP that is parked in a depot and not queued for
			// overhaul is ready to leave.
			if (vehicle.CurrentHP == vehicle.CurrentFullHP)
			{
				var depot = vehicle.GetDepot;
				if (depot != null)
				{
					foreach (var v in depot.Vehicles)
					{
						if (v == vehicle)
						{
							if (vehicle.CurrentHP != vehicle.CurrentFullHP)
								break;

							bool inOverhaul = false;
							foreach (var vv in depot.OverhaulList)
							{
								if (vv == vehicle)
								{
									inOverhaul = true;
									break;
								}
							}
							if (inOverhaul)
								break;

							// EXIT FROM DEPOT
							depotUsage[depot] = World.Instance.CurrentDay;
							// The usage day stamped just before this restarts the depot's idle
							// clock in SellDepot. The vehicle goes back to the connection it was
							// serving.
							World.Instance.SendVehicleToConnection(vehicle, vehicle.CurrentConnection, false);
							if (vehicle.Manager != null)
								break;
							return true;
						}
					}
				}
			}
		}

		// FACILITIES UPGRADES
		foreach (var (depot, listOfVehicles) in vehiclesToUpgradeFacility)
		{
			if (listOfVehicles.Count < 4)
				continue;
				
			int cost = Depot.CalcBuyingCost(depot.TravelType);
			if (cost <= player.Money + (LoansUnlocked() ? player.MaxLoanAmount() : 0))
			{
				MaxAndRecommendedDepotDistance(out var maxDepotDistance, out var maxRecommendedDepotDistance, depot.TravelType);

				float bestDistance = maxDepotDistance;
				Station bestStation = null;

				foreach (var vehicle in listOfVehicles)
				{
					var end = vehicle.EndStation;
					var position = vehicle.CurrentPosition;

					foreach (var country in player.UnlockedCountries)
					{
						foreach (var station in country.Stations)
						{
							switch (vehicle.TravelType)
							{
								case TravelType.Road:
									if (station.RoadDepot != null) 
										continue;
									if (!station.HasRoads) 
										continue;
									break;
								case TravelType.Rail:
									if (station.RailDepot != null) 
										continue;
									if (!station.HasRails) 
										continue;
									break;
								case TravelType.Air:
									if (station.Hangar != null) 
										continue;
									if (!station.HasAirport) 
										continue;
									break;
							}

							float distance = float.MaxValue;
							if (end != null)
							{
								distance = Map.CityDistance(vehicle.TravelType, end.GlobalStationIndex, station.GlobalStationIndex);
							}
							else if (position != null)
							{
								distance = position.Reroute(station.GlobalStationIndex, false)?.Length ?? float.MaxValue;
							}

							if (distance >= 0 && distance < bestDistance)
							{
								bestDistance = distance;
								bestStation = station;
							}
						}
					}
				}

				if (bestStation != null)
				{
					if (cost > player.Money)
					{
						long loanAmount = (long)((cost - player.Money) * 1.1);
						World.Instance.TakeLoan(loanAmount, GameData.Data.Loan.MaxMonths, player);
					}

					var newDepot = World.Instance.BuyDepot(depot.TravelType, bestStation, Player);
					if (newDepot != null)
					{
						depots.Add(newDepot);
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// The caller guarantees at least one vehicle. The reference station is that vehicle's end
	/// station, or else whichever of its connection's first two stations the reroute picks, or else
	/// the first station. The depot goes on the nearest free station with the right facility, with
	/// no radius limit, and nothing happens if none is found or the cost is out of reach.
	/// </summary>
	void BuyFirstDepot()
	{
		var vehicle = vehicles[0];
		var end = vehicle.EndStation;
		if (end == null)
		{
			var position = vehicle.CurrentPosition;
			if (position != null)
			{
				position.Reroute(vehicle.CurrentConnection.Stations[0].GlobalStationIndex, vehicle.CurrentConnection.Stations[1].GlobalStationIndex, false, out var index);
				end = vehicle.CurrentConnection.Stations[index];
			}
			else
				end = vehicle.CurrentConnection.Stations[0];
		}
		
		int cost = Depot.CalcBuyingCost(vehicle.TravelType);
		if (cost <= player.Money + (LoansUnlocked() ? player.MaxLoanAmount() : 0))
		{
			float bestDistance = float.MaxValue;
			Station bestStation = null;
							
			foreach (var country in player.UnlockedCountries)
			{
				foreach (var station in country.Stations)
				{
					switch (vehicle.TravelType)
					{
						case TravelType.Road:
							if (station.RoadDepot != null) 
								continue;
							if (!station.HasRoads) 
								continue;
							break;
						case TravelType.Rail:
							if (station.RailDepot != null) 
								continue;
							if (!station.HasRails) 
								continue;
							break;
						case TravelType.Air:
							if (station.Hangar != null) 
								continue;
							if (!station.HasAirport) 
								continue;
							break;
					}

					float distance = Map.CityDistance(vehicle.TravelType, end.GlobalStationIndex, station.GlobalStationIndex);
					if (distance >= 0 && distance < bestDistance)
					{
						bestDistance = distance;
						bestStation = station;
					}
				}
			}

			if (bestStation == null)
				return;
											
			if (cost > player.Money)
			{
				long loanAmount = (long)((cost - player.Money) * 1.1);
				World.Instance.TakeLoan(loanAmount, GameData.Data.Loan.MaxMonths, player);
			}
			
			var newDepot = World.Instance.BuyDepot(vehicle.TravelType, bestStation, Player);
			if (newDepot != null)
			{
				depots.Add(newDepot);
			}
		}
	}

	/// <summary>
	/// Sells at most one depot per call: one that has sat unused past its travel type's limit and
	/// holds no vehicles. For example, with a road limit of 140 days and last use on day 100, the
	/// depot can be sold from day 240 on.
	/// </summary>
	bool SellDepot()
	{
		int day = World.Instance.CurrentDay;
		foreach (var (depot, usage) in depotUsage)
		{
			switch (depot.TravelType)
			{
				case TravelType.Road:
					if (usage + roadVehicleMaxDays > day)
						continue;
					break;
				case TravelType.Rail:
					if (usage + railVehicleMaxDays > day)
						continue;
					break;
				case TravelType.Air:
					if (usage + airVehicleMaxDays > day)
						continue;
					break;
			}

			if (depot.Vehicles.Count == 0)
			{
				World.Instance.SellDepot(depot);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// First scores every pair still awaiting vehicles, buying demand details where needed, and
	/// keeps the lowest-value affordable vehicle type per pair as a candidate. It then walks the
	/// ranked candidates, buying a licence, reusing a queued vehicle or buying a new one. The first
	/// placement or licence ends the call with true. spendingAllowed is cleared once enough
	/// candidates exist or a candidate is at or below the median value.
	/// </summary>
	bool SelectVehicle(ref bool spendingAllowed)
	{
		// Set provisionally for fleets of five or more. Any refused or unaffordable demand detail
		// below clears it again.
		buyCountryLicence = vehicles.Count >= 5;
		
		long buyingCostLimit = long.MaxValue;
		
		// Early on, with five or fewer vehicles and under 200000 money, demand details above 12000
		// are not bought.
		if (vehicles.Count <= 5 && player.Money < 200000)
			buyingCostLimit = 12000;
		
		var list = new List<BuyVehicleCandidate>();

		for (int i = 0; i < connectionsSelectVehicle.Count; i++)
		{
			var item = connectionsSelectVehicle[i];
			// Pairs where both ends already have a best player are skipped entirely.
			if (item.from.BestPlayer == null || item.to.BestPlayer == null)
			{
				// poorTest and cargo act as 0 or 1 multipliers on load. Any poor or rich demand
				// with an empty pool in either direction zeroes all passenger load, and an empty
				// cargo pool zeroes cargo.
				int poorTest = 1;
				int cargo = 1;

				var demandPoorForward = Demand.DemandPoor(item.from, item.to);
				if (demandPoorForward != null)
				{
					if (demandPoorForward.poolCapacityForward == 0 || demandPoorForward.poolCapacityBackward == 0)
						poorTest = 0;
				}

				var demandPoorBackward = Demand.DemandPoor(item.to, item.from);
				if (demandPoorBackward != null)
				{
					if (demandPoorBackward.poolCapacityForward == 0 || demandPoorBackward.poolCapacityBackward == 0)
						poorTest = 0;
				}

				var demandRichForward = Demand.DemandRich(item.from, item.to);
				if (demandRichForward != null)
				{
					if (demandRichForward.poolCapacityForward == 0 || demandRichForward.poolCapacityBackward == 0)
						poorTest = 0;
				}

				var demandRichBackward = Demand.DemandRich(item.to, item.from);
				if (demandRichBackward != null)
				{
					if (demandRichBackward.poolCapacityForward == 0 || demandRichBackward.poolCapacityBackward == 0)
						poorTest = 0;
				}

				var demandCargoForward = Demand.DemandCargo(item.from, item.to);
				if (demandCargoForward != null)
				{
					if (demandCargoForward.poolCapacityForward == 0 || demandCargoForward.poolCapacityBackward == 0)
						cargo = 0;
				}

				var demandCargoBackward = Demand.DemandCargo(item.to, item.from);
				if (demandCargoBackward != null)
				{
					if (demandCargoBackward.poolCapacityForward == 0 || demandCargoBackward.poolCapacityBackward == 0)
						cargo = 0;
				}

				if (poorTest != 0 || cargo != 0)
				{
					if (poorTest != 0)
					{
						if (!item.demandDetailPoor)
						{
							if (demandPoorForward != null || demandPoorBackward != null)
							{
								// A detail is bought only while spending is allowed, its price is
								// within the limit and the purchase succeeds. Otherwise the pair
								// is skipped for this call. The last argument is 0, 1 and 2 for
								// the poor, rich and cargo calls.
								if (spendingAllowed && World.Instance.DemandDetailPrice(item.from, item.to, demandPoorForward, demandPoorBackward, 0) <= buyingCostLimit && World.Instance.BuyDemandDetailPoor(item.from, item.to, player, item.from.Position))
								{
									// PASSENGER COST 
									item.demandDetailPoor = true;
								}
								else
								{
									buyCountryLicence = false;
									continue;
								}
							}
						}

						if (!item.demandDetailRich)
						{
							if (demandRichForward != null || demandRichBackward != null)
							{
								if (spendingAllowed && World.Instance.DemandDetailPrice(item.from, item.to, demandRichForward, demandRichBackward, 1) <= buyingCostLimit && World.Instance.BuyDemandDetailRich(item.from, item.to, player, item.from.Position))
								{
									// RICH PASSENGER COST 
									item.demandDetailRich = true;
								}
								else
								{
									buyCountryLicence = false;
									continue;
								}
							}
						}
					}

					if (cargo != 0 && !item.demandDetailCargo)
					{
						if (demandCargoForward != null || demandCargoBackward != null)
						{
							if (spendingAllowed && World.Instance.DemandDetailPrice(item.from, item.to, demandCargoForward, demandCargoBackward, 2) <= buyingCostLimit && World.Instance.BuyDemandDetailCargo(item.from, item.to, player, item.from.Position))
							{
								// CARGO COST 
								item.demandDetailCargo = true;
							}
							else
							{
								// DETAILS NOT AVAILABLE

								buyCountryLicence = false;
								continue;
							}
						}
					}
				
					// -1 marks a travel type the two stations cannot share, and a non-positive
					// city distance is treated the same way below.
					float roadDistance = -1;
					float railDistance = -1;
					float airDistance = -1;
					if (item.from.HasRoads && item.to.HasRoads)
					{
						roadDistance = Map.CityDistance(TravelType.Road, item.from.GlobalStationIndex, item.to.GlobalStationIndex);
					}
					if (item.from.HasRails && item.to.HasRails)
					{
						railDistance = Map.CityDistance(TravelType.Rail, item.from.GlobalStationIndex, item.to.GlobalStationIndex);
					}
					if (item.from.HasAirport && item.to.HasAirport)
					{
						airDistance = Map.CityDistance(TravelType.Air, item.from.GlobalStationIndex, item.to.GlobalStationIndex);
					}

					VehicleType optimalVehicleType = null;
					float optimalValue = float.MaxValue;
					VehicleType affordableOptimalVehicleType = null;
					float affordableOptimalValue = float.MaxValue;
					float affordableOptimalTicketMoney = 0;
					float affordableOptimalTicketPricePoor = 0;
					float affordableOptimalTicketPriceRich = 0;
					float affordableOptimalTicketPriceCargo = 0;

					foreach (var vehicleType in GameData.Data.Vehicles.Vehicles)
					{
						// In career mode, types unlocked by later missions are skipped. Tutorial
						// bus types are used only in mission 0 of career mode, and they are the
						// only ones used there.
						if (World.Instance.CareerMode && World.Instance.MissionIndex < vehicleType.unlockMission)
							continue;

						if (vehicleType.TutorialBus != (World.Instance.CareerMode && World.Instance.MissionIndex == 0))
							continue;

						float distance;
						switch (vehicleType.TravelType)
						{
							case TravelType.Road:
								if (roadDistance <= 0)
									continue;
								distance = roadDistance;
								if (item.roadDepotBlocked)
									continue;
								break;
							case TravelType.Rail:
								if (railDistance <= 0)
									continue;
								distance = railDistance;
								if (item.railDepotBlocked)
									continue;
								break;
							case TravelType.Air:
								if (airDistance <= 0)
									continue;
								distance = airDistance;
								if (item.hangarBlocked)
									continue;
								break;

							default:
								continue;
						}

						// A captured pair stops the scoring at the first usable type, so it never
						// yields a candidate.
						if (item.captured)
							break;

						(float optimalTicketPricePoor, int optimalPassengers2Count) = Demand.CalcIdealTicketPricePoorPeople(item.from, item.to, vehicleType);
						(float optimalTicketPriceRich, int optimalPassengers1Count) = Demand.CalcIdealTicketPriceRichPeople(item.from, item.to, vehicleType);
						(float optimalTicketPriceCargo, int optimalCargoCount) = Demand.CalcIdealTicketPriceCargo(item.from, item.to, vehicleType);

						// Capacity2 carries poor passengers on passenger vehicles and cargo on
						// cargo vehicles, so each class is capped by the type's matching capacity
						// and by the ideal load.
						int passengers2Count = Mathf.Min(optimalPassengers2Count, vehicleType.Cargo ? 0 : vehicleType.Capacity2) * poorTest;
						int passengers1Count = Mathf.Min(optimalPassengers1Count, vehicleType.Capacity1) * poorTest;
						int cargoCount = Mathf.Min(optimalCargoCount, vehicleType.Cargo ? vehicleType.Capacity2 : 0) * cargo;

						// Classes whose slot is already filled add nothing to this vehicle's
						// income.
						if (item.vehiclePoor != null)
						{
							passengers2Count = 0;
						}

						if (item.vehicleRich != null)
						{
							passengers1Count = 0;
						}

						if (item.vehicleCargo != null)
						{
							cargoCount = 0;
						}

						DepotData depotData;
						ManagerData managerData;
						float driverSalary;
						float fullRepairSalary;
						switch (vehicleType.TravelType)
						{
							case TravelType.Road:
								depotData = GameData.Data.RoadDepot;
								managerData = GameData.Data.RoadManagerData;
								driverSalary = Drivers.CurrentBusDriverSalaryDemand;
								fullRepairSalary = managerData.Salary + managerData.FullRepairSalary;
								break;
							case TravelType.Rail:
								depotData = GameData.Data.RailDepot;
								managerData = GameData.Data.RailManagerData;
								driverSalary = Drivers.CurrentTrainDriverSalaryDemand;
								fullRepairSalary = managerData.Salary + managerData.FullRepairSalary;
								break;
							case TravelType.Air:
								depotData = GameData.Data.Hangar;
								managerData = GameData.Data.AirManagerData;
								driverSalary = Drivers.CurrentPilotSalaryDemand;
								fullRepairSalary = managerData.Salary + managerData.FullRepairSalary;
								break;
							default:
								continue;
						}

						// The cost model is built per type. It estimates the usable stretch of one
						// HP bar, the time spent repairing and overhauling and the driver, manager
						// and depot costs over that cycle. From these it derives a net figure per
						// cycle day, moneyPerHp.
						float kmPerDay = vehicleType.Speed * GameData.Data.GameMovingSpeedPerRealSec;
						float litrePerKm = vehicleType.FuelConsumption;
						float driverLitresPerDay = driverSalary / (28 * GameData.Data.RealSecsPerGameDay);
						float managerLitresPerDay = fullRepairSalary / (28 * GameData.Data.RealSecsPerGameDay);
						float usageDaysPerFullHP = vehicleType.HP * 0.7f / GameData.Data.VehicleDamagePerKm;
						// A fixed figure for this estimate, not taken from game data.
						float overhaulFullHP = 1000;
						float repairHpPerDay = depotData.BaseRepairHpPerDay / GameData.Data.RealSecsPerGameDay;
						float repairDaysPerFullHP = overhaulFullHP / kmPerDay;
						float totalRepairDaysPerFullHP = vehicleType.HP * 0.8f / repairHpPerDay;
						float repairDaysPerDay = usageDaysPerFullHP / kmPerDay;
						float overhaulHpPerDay = depotData.BaseOverhaulHpPerDay / GameData.Data.RealSecsPerGameDay;
						float overhauLDamageOnHp = GameData.Data.VehicleIrreparableDamagePerKm * (usageDaysPerFullHP + 2 * overhaulFullHP);
						float overhauLDaysALL = overhauLDamageOnHp / overhaulHpPerDay;
						totalRepairDaysPerFullHP += overhauLDaysALL;
						float depotUpkeepPerDay = depotData.BaseUpkeepCost * 0.5f / (28 * GameData.Data.RealSecsPerGameDay);

						float daysPerFullMaintenance = repairDaysPerDay + 2 * repairDaysPerFullHP + totalRepairDaysPerFullHP;

						// Per-km ticket income of the chosen loads minus fuel per km, scaled by
						// usageDaysPerFullHP.
						float ticketMoney = (optimalTicketPricePoor * passengers2Count + optimalTicketPriceRich * passengers1Count + optimalTicketPriceCargo * cargoCount - litrePerKm) * usageDaysPerFullHP;
						float maintenanceCost = litrePerKm * 2 * overhaulFullHP;
						float driversAndManagerLitresPerDay = (driverLitresPerDay + managerLitresPerDay) * daysPerFullMaintenance;
						float depotCosts = depotUpkeepPerDay * (repairDaysPerFullHP + totalRepairDaysPerFullHP);
						// Fuel for overhaul trips, crew pay and depot upkeep are subtracted, and
						// the result is spread over the whole maintenance cycle.
						float moneyPerHp = (ticketMoney - maintenanceCost - driversAndManagerLitresPerDay - depotCosts) / daysPerFullMaintenance;

						// Half of the depot's base cost is charged to the vehicle, weighted by the
						// share of the cycle it spends in repair.
						float price = depotData.BaseCost * 0.5f * (repairDaysPerFullHP + totalRepairDaysPerFullHP) / daysPerFullMaintenance;
						// Lower is better. A loss gives a negative value, which fails the check
						// below, and zero profit gives infinity, which never beats the
						// float.MaxValue starting point.
						float value = ((float)vehicleType.Price + price) / moneyPerHp;

						if (value > 0)
						{
							if (value < optimalValue)
							{
								optimalVehicleType = vehicleType;
								optimalValue = value;
							}

							// The affordability check adds the rail or air licence cost when that
							// licence is not owned yet.
							long cost = vehicleType.Price;
							switch (vehicleType.TravelType)
							{
								case TravelType.Rail:
									if (!player.UnlockedRails)
									{
										cost += GameData.Data.TrainsLicenceCost;
									}
									break;
								case TravelType.Air:
									if (!player.UnlockedAir)
									{
										cost += GameData.Data.PlanesLicenceCost;
									}
									break;
							}
							// The budget is at least 40000. For example, 10000 cash with 5000
							// income and no loans still allows a 40000 purchase.
							if (cost <= Mathf.Max(40000, player.Money + netIncomeLastMonth + (LoansUnlocked() ? player.MaxLoanAmount() : 0)) && value < affordableOptimalValue)
							{
								affordableOptimalVehicleType = vehicleType;
								affordableOptimalValue = value;
								affordableOptimalTicketMoney = moneyPerHp;
								// Prices are kept only for classes that carry load, and a nonzero
								// price later decides which slots the vehicle fills.
								affordableOptimalTicketPricePoor = passengers2Count != 0 ? optimalTicketPricePoor : 0;
								affordableOptimalTicketPriceRich = passengers1Count != 0 ? optimalTicketPriceRich : 0;
								affordableOptimalTicketPriceCargo = cargoCount != 0 ? optimalTicketPriceCargo : 0;
							}
						}
					}

					if (affordableOptimalVehicleType != null)
					{
						list.Add(new BuyVehicleCandidate
						{
							value = affordableOptimalValue,
							netIncome = affordableOptimalTicketMoney,
							affordableOptimalVehicleType = affordableOptimalVehicleType,
							item = item,
							affordableOptimalTicketPricePoor = affordableOptimalTicketPricePoor,
							affordableOptimalTicketPriceRich = affordableOptimalTicketPriceRich,
							affordableOptimalTicketPriceCargo = affordableOptimalTicketPriceCargo,
							optimalVehicleType = optimalVehicleType,
							demandPoorForward = demandPoorForward,
							demandPoorBackward = demandPoorBackward,
							demandRichForward = demandRichForward,
							demandRichBackward = demandRichBackward,
							demandCargoForward = demandCargoForward,
							demandCargoBackward = demandCargoBackward,
						});
						// After enough candidates, no more demand details are bought, but pairs
						// that already have details keep producing candidates.
						if (list.Count >= maxCandidateCount)
							spendingAllowed = false;
					}
				}
			}
		}

		// At the vehicle cap, the highest net income comes first. Otherwise the lowest value comes
		// first.
		if (vehicleLimit)
		{
			list.Sort((a, b) => { return a.netIncome > b.netIncome ? -1 : a.netIncome == b.netIncome ? 0 : 1; });
		}
		else
		{
			list.Sort((a, b) => { return a.value < b.value ? -1 : a.value == b.value ? 0 : 1; });
		}

		foreach (var candidate in list)
		{
			var vehicleType = candidate.affordableOptimalVehicleType;
			var item = candidate.item;
			
			// Road is always allowed. A missing rail or air licence is bought instead, borrowing
			// the cash shortfall when loans are allowed, and a successful licence purchase ends
			// the action so the vehicle is bought on a later one.
			bool travelTypeAllowed = false;
			switch (vehicleType.TravelType)
			{
				case TravelType.Road:
					travelTypeAllowed = true;
					break;
				case TravelType.Rail:
					if (player.UnlockedRails)
					{
						travelTypeAllowed = true;
					}
					else
					{
						if (player.Money < GameData.Data.TrainsLicenceCost && LoansUnlocked())
						{
							World.Instance.TakeLoan(GameData.Data.TrainsLicenceCost - player.Money, GameData.Data.Loan.MaxMonths, player);
						}
						
						if (World.Instance.BuyTrainsLicence(player))
							return true;
					}
					break;
				case TravelType.Air:
					if (player.UnlockedAir)
					{
						travelTypeAllowed = true;
					}
					else
					{
						if (player.Money < GameData.Data.PlanesLicenceCost && LoansUnlocked())
						{
							World.Instance.TakeLoan(GameData.Data.PlanesLicenceCost - player.Money, GameData.Data.Loan.MaxMonths, player);
						}
						
						if (World.Instance.BuyPlanesLicence(player))
							return true;
					}
					break;
			}

			if (travelTypeAllowed)
			{
				// The connection for this travel type is created on first use and reused from then
				// on.
				Connection connection = null;
				switch (vehicleType.TravelType)
				{
					case TravelType.Road:
						if (item.connectionRoad == null)
							item.connectionRoad = World.Instance.CreateConnection(new[]{item.from, item.to}, TravelType.Road, player);
						connection = item.connectionRoad;
						break;
					case TravelType.Rail:
						if (item.connectionRail == null)
							item.connectionRail = World.Instance.CreateConnection(new[]{item.from, item.to}, TravelType.Rail, player);
						connection = item.connectionRail;
						break;
					case TravelType.Air:
						if (item.connectionAir == null)
							item.connectionAir = World.Instance.CreateConnection(new[]{item.from, item.to}, TravelType.Air, player);
						connection = item.connectionAir;
						break;
				}
				
				Vehicle vehicle = null;
				// A queued vehicle of either the best or the best affordable type is moved here
				// before anything is bought. Its old item loses the slot and goes back into the
				// selection list.
				for (int i = 0; i < reassignVehicles.Count; i++)
				{
					VehicleType type = reassignVehicles[i].Item1.VehicleType;
					if (type == candidate.optimalVehicleType || type == candidate.affordableOptimalVehicleType)
					{
						var v = reassignVehicles[i].Item1;
						if (World.Instance.SendVehicleToConnection(v, connection, v.Passenger1Count == 0 && v.Passenger2Count == 0))
						{
							vehicle = v;
							
							var ci = reassignVehicles[i].Item2;
							if (ci.vehiclePoor == v)
								ci.vehiclePoor = null;
							if (ci.vehicleRich == v)
								ci.vehicleRich = null;
							if (ci.vehicleCargo == v)
								ci.vehicleCargo = null;
							
							if (connectionsSelectVehicle.IndexOf(ci) == -1)
								connectionsSelectVehicle.Add(ci);
							reassignVehicles.RemoveAt(i);
							break;
						}
					}
				}
				
				if (vehicle == null)
				{
					// At the cap, the slot with the lowest net income below 70% of the candidate's
					// is found. For example, against a candidate of 1000 the threshold is 700, and
					// slots earning 500 and 650 lead to the 500 one. Its vehicle is sold only if
					// cash, its price and any loan cover the new type's price.
					if (!player.CanBuyAdditionalVehicle)
					{
						float minNetIncome = candidate.netIncome * 0.7f;
						ConnectionItem minCI = null;
						foreach (var c in connections)
						{
							if (c.vehiclePoor != null && c.vehiclePoorNetIncome < minNetIncome)
							{
								minNetIncome = c.vehiclePoorNetIncome;
								minCI = c;
							}
							if (c.vehicleRich != null && c.vehicleRichNetIncome < minNetIncome)
							{
								minNetIncome = c.vehicleRichNetIncome;
								minCI = c;
							}
							if (c.vehicleCargo != null && c.vehicleCargoNetIncome < minNetIncome)
							{
								minNetIncome = c.vehicleCargoNetIncome;
								minCI = c;
							}
						}

						if (minCI != null)
						{
							Vehicle v;
							if (minCI.vehiclePoor != null && minCI.vehiclePoorNetIncome == minNetIncome)
								v = minCI.vehiclePoor;
							else if (minCI.vehicleRich != null && minCI.vehicleRichNetIncome == minNetIncome)
								v = minCI.vehicleRich;
							else
								v = minCI.vehicleCargo;

							if (player.Money + v.CurrentPrice + (LoansUnlocked() ? player.MaxLoanAmount() : 0) >= vehicleType.Price)
								World.Instance.SellVehicle(v);
						}
						else
						{
							// No weak enough slot exists, so the candidate limit grows. Ranking
							// stops here unless vehicles are waiting for reassignment.
							maxCandidateCount++;
    						if (reassignCandidates.Count == 0)
    							break;
						}
					}

					// Any shortfall against the price is borrowed at 110%.
					if (vehicleType.Price > player.Money)
					{
						long loanAmount = (long)((vehicleType.Price - player.Money) * 1.1);
						World.Instance.TakeLoan(loanAmount, GameData.Data.Loan.MaxMonths, player);
					}
				}

				// If the purchase fails, v2 is null and the median check below decides whether the
				// next candidate is tried.
				var v2 = vehicle ?? World.Instance.BuyVehicle(vehicleType, connection);
				if (v2 != null)
				{
					if (vehicle == null)
					{
						// Only new vehicles are subscribed to trip-end pricing and recorded in the
						// fleet and in the sorted value list. Reused vehicles already are.
						v2.OnEndTrip += CheckPrice;
						vehicles.Add(v2);
						vehicleValues.Add(candidate.value);
						vehicleValues.Sort();
					}

					if (candidate.affordableOptimalTicketPricePoor != 0)
					{
						// Prices are floored to two decimals. For example, 0.1279 becomes 0.12.
						// Cargo prices also go into PricePerKm2.
						v2.PricePerKm2 = Mathf.Floor(candidate.affordableOptimalTicketPricePoor * 100) * 0.01f;
					}

					if (candidate.affordableOptimalTicketPriceRich != 0)
					{
						v2.PricePerKm1 = Mathf.Floor(candidate.affordableOptimalTicketPriceRich * 100) * 0.01f;
					}

					if (candidate.affordableOptimalTicketPriceCargo != 0)
					{
						v2.PricePerKm2 = Mathf.Floor(candidate.affordableOptimalTicketPriceCargo * 100) * 0.01f;
					}

					// A slot is filled for each class that has a nonzero price, so one vehicle may
					// take both passenger slots of the pair.
					if (candidate.affordableOptimalTicketPricePoor != 0)
					{
						item.optimalVehicleTypePoor = candidate.optimalVehicleType;
						item.vehiclePoor = v2;
						item.idealPricePoor = v2.PricePerKm2;
						item.vehiclePoorValue = candidate.value;
						item.vehiclePoorNetIncome = candidate.netIncome;
					}

					if (candidate.affordableOptimalTicketPriceRich != 0)
					{
						item.optimalVehicleTypeRich = candidate.optimalVehicleType;
						item.vehicleRich = v2;
						item.idealPriceRich = v2.PricePerKm1;
						item.vehicleRichValue = candidate.value;
						item.vehicleRichNetIncome = candidate.netIncome;
					}

					if (candidate.affordableOptimalTicketPriceCargo != 0)
					{
						item.optimalVehicleTypeCargo = candidate.optimalVehicleType;
						item.vehicleCargo = v2;
						item.idealPriceCargo = v2.PricePerKm2;
						item.vehicleCargoValue = candidate.value;
						item.vehicleCargoNetIncome = candidate.netIncome;
					}

					// The pair leaves the selection list once every class either has an optimal
					// type recorded or had no demand in either direction.
					if ((item.optimalVehicleTypePoor != null || (candidate.demandPoorForward == null && candidate.demandPoorBackward == null)) && (item.optimalVehicleTypeRich != null || (candidate.demandRichForward == null && candidate.demandRichBackward == null)) && (item.optimalVehicleTypeCargo != null || (candidate.demandCargoForward == null && candidate.demandCargoBackward == null)))
						connectionsSelectVehicle.Remove(item);

					maxCandidateCount++;
					return true;
				}
			}

			// vehicleValues is sorted ascending, so Count / 2 is the median. For example, with [2,
			// 5, 9], a candidate valued 5 or less stops further spending, and ranking ends unless
			// vehicles are waiting for reassignment.
			if (vehicleValues.Count > 0 && candidate.value <= vehicleValues[vehicleValues.Count / 2])
			{
				spendingAllowed = false;
				if (reassignCandidates.Count == 0)
					break;
			}
		}

		return false;
	}

	/// <summary>
	/// Rebuilds the list of new pairs in three distance bands, short, medium and long, using the
	/// global thresholds in global mode. Within each band it scans station sizes 0 to 2 across the
	/// poor, rich and cargo tables. Results are appended in that order as fresh ConnectionItems to
	/// both connections and connectionsSelectVehicle.
	/// </summary>
	void UpdateNewDemandList()
	{
		newDemands.Clear();
		countriesToUnlock.Clear();
		float smallDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalSmallDistance : GameData.Data.Demand.SmallDistance;
		float mediumDistance = World.Instance.GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.Demand.GlobalMediumDistance : GameData.Data.Demand.MediumDistance;
		var demandData = GameData.Data.Demand;

		for (int i = 0; i < 3; i++)
		{
			FindDemands(i, 0, smallDistance, Demand.PoorDemands, demandData.DemandSizeSmallMediumPoor, demandData.DemandSizeMediumLargePoor);
			FindDemands(i, 0, smallDistance, Demand.RichDemands, demandData.DemandSizeSmallMediumRich, demandData.DemandSizeMediumLargeRich);
			FindDemands(i, 0, smallDistance, Demand.CargoDemands, demandData.DemandSizeSmallMediumCargo, demandData.DemandSizeMediumLargeCargo);
		}

		for (int i = 0; i < 3; i++)
		{
			FindDemands(i, smallDistance, mediumDistance, Demand.PoorDemands, demandData.DemandSizeSmallMediumPoor, demandData.DemandSizeMediumLargePoor);
			FindDemands(i, smallDistance, mediumDistance, Demand.RichDemands, demandData.DemandSizeSmallMediumRich, demandData.DemandSizeMediumLargeRich);
			FindDemands(i, smallDistance, mediumDistance, Demand.CargoDemands, demandData.DemandSizeSmallMediumCargo, demandData.DemandSizeMediumLargeCargo);
		}

		for (int i = 0; i < 3; i++)
		{
			FindDemands(i, mediumDistance, float.MaxValue, Demand.PoorDemands, demandData.DemandSizeSmallMediumPoor, demandData.DemandSizeMediumLargePoor);
			FindDemands(i, mediumDistance, float.MaxValue, Demand.RichDemands, demandData.DemandSizeSmallMediumRich, demandData.DemandSizeMediumLargeRich);
			FindDemands(i, mediumDistance, float.MaxValue, Demand.CargoDemands, demandData.DemandSizeSmallMediumCargo, demandData.DemandSizeMediumLargeCargo);
		}

		if (newDemands.Count > 0)
		{
			foreach (var demand in newDemands)
			{
				var (from, to, score) = demand;
				var item = new ConnectionItem
				{
					from = from,
					to = to
				};

				connectionsSelectVehicle.Add(item);
				connections.Add(item);
			}
			
			newDemands.Clear();
		}
	}

	/// <summary>
	/// Collects unserved pairs from unlocked stations of one size whose demand distance lies
	/// strictly between the bounds. Because the bounds are exclusive, a pair at exactly a band
	/// limit falls in neither band. Pairs already planned in either direction, already found in
	/// this refresh or already added in reverse are skipped. Each pair is scored 1 to 3 by income,
	/// and the scan sorts by score, lowest first, before appending.
	/// </summary>
	void FindDemands(int stationSize, float minDistance, float maxDistance, Dictionary<int, Demand>[] demands, float smallMedium, float mediumLarge)
	{
		var currentList = new List<(Station, Station, int)>();
		foreach (var country in player.UnlockedCountries)
		{
			foreach (var from in country.Stations)
			{
				var demand = demands[from.GlobalStationIndex];
				foreach (var pair in demand)
				{
					var to = World.Instance.Stations[pair.Key];
					if (pair.Value.distance > minDistance && pair.Value.distance < maxDistance)
					{
						if (player.IsCountryUnlocked(to.Country))
						{
							if (from.Size == stationSize &&
							    connections.Find(item => item.from == from && item.to == to || item.from == to && item.to == from) == null)
							{
								var found = newDemands.Find(d => d.Item1 == from && d.Item2 == to || d.Item1 == to && d.Item2 == from);
								// A default tuple, with both stations null and a score of 0, means
								// the lookup found nothing.
								if (found.Item1 == null && found.Item2 == null && found.Item3 == 0 &&
								    !currentList.Exists(d => d.Item1 == to && d.Item2 == from))
								{
									// When the reverse demand exists, its backward income is used
									// for the score instead of the forward one.
									float income = pair.Value.totalIncomePerDayForward;
									if (demands[to.GlobalStationIndex].TryGetValue(from.GlobalStationIndex, out var demand2))
									{
										income = demand2.totalIncomePerDayBackward;
									}

									int score;
									// Incomes up to smallMedium score 1, up to mediumLarge score
									// 2, and anything above scores 3.
									if (income <= smallMedium)
										score = 1;
									else if (income <= mediumLarge)
										score = 2;
									else
										score = 3;
									currentList.Add((from, to, score));
								}
							}
						}
						else
						{
							// A locked destination country is noted for UnlockCountry instead of
							// being planned.
							countriesToUnlock.Add(to.Country);
						}
					}
				}
			}
		}
		
		currentList.Sort((a, b) => a.Item3 - b.Item3);
		newDemands.AddRange(currentList);
	}
	
	/// <summary>
	/// Does nothing unless the settings allow countries. It tries at most the first five noted
	/// countries, or a random locked country when none were noted. A purchase marks the demand list
	/// for a rescan.
	/// </summary>
	bool UnlockCountry()
	{
		if (!World.Instance.GameSettings.allowedCountries)
			return false;
		
		if (countriesToUnlock.Count > 0)
		{
			for (int i = 0, count = Mathf.Min(countriesToUnlock.Count, 5); i < count; i++)
			{
				if (World.Instance.BuyCountryLicense(countriesToUnlock[i], player))
				{
					newDemandsDirty = true;
					return true;
				}
			}
		}
		else
		{
			var list = new List<Country>();
			foreach (var country in World.Instance.Countries)
			{
				if (!player.IsCountryUnlocked(country))
					list.Add(country);
			}

			if (list.Count > 0)
			{
				var c = list[UnityEngine.Random.Range(0, list.Count)];
				if (World.Instance.BuyCountryLicense(c, player))
				{
					newDemandsDirty = true;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Loans count as available outside career mode, or in missions that allow them, and never in
	/// the tutorial.
	/// </summary>
	bool LoansUnlocked()
	{
		return (!World.Instance.CareerMode || World.Instance.Mission.allowedLoans) && !World.Instance.IsTutorial;
	}

	/// <summary>
	/// Runs at the end of each trip of a subscribed vehicle. If the trip was not full, the class's
	/// price drops by (1 − occupancy) × 0.05, but not below ideal − 0.08. For example, 0.50 at 60%
	/// occupancy becomes 0.48. A full trip raises it by 0.01, up to the ideal price. A price at or
	/// below ideal − 0.04 for poor, − 0.05 for rich or − 0.03 for cargo counts as a bad trip.
	/// </summary>
	void CheckPrice(Vehicle vehicle, int tripMoney, float tripOccupancy1, float tripOccupancy2)
	{
		ConnectionItem ci = null;
		bool poor = false;
		bool rich = false;
		bool cargo = false;
		foreach (var c in connections)
		{
			poor = vehicle == c.vehiclePoor;
			rich = vehicle == c.vehicleRich;
			cargo = vehicle == c.vehicleCargo;
			if (poor || rich || cargo)
			{
				ci = c;
				break;
			}
		}

		bool reassign = false;
		if (ci != null)
		{
			float newPrice;
			if (poor)
			{
				if (tripOccupancy2 < 1)
				{
					newPrice = Mathf.Max(vehicle.PricePerKm2 - (1 - tripOccupancy2) * 0.05f, ci.idealPricePoor - 0.08f);
					if (newPrice <= ci.idealPricePoor - 0.04f)
						reassign = true;
				}
				else
				{
					newPrice = Mathf.Min(vehicle.PricePerKm2 + 0.01f, ci.idealPricePoor);
				}
				if (newPrice != vehicle.PricePerKm2)
					vehicle.PricePerKm2 = newPrice;
			}

			if (rich)
			{
				if (tripOccupancy1 < 1)
				{
					newPrice = Mathf.Max(vehicle.PricePerKm1 - (1 - tripOccupancy1) * 0.05f, ci.idealPriceRich - 0.08f);
					if (newPrice <= ci.idealPriceRich - 0.05f)
						reassign = true;
				}
				else
				{
					newPrice = Mathf.Min(vehicle.PricePerKm1 + 0.01f, ci.idealPriceRich);
				}
				if (newPrice != vehicle.PricePerKm1)
					vehicle.PricePerKm1 = newPrice;
			}

			if (cargo)
			{
				if (tripOccupancy2 < 1)
				{
					newPrice = Mathf.Max(vehicle.PricePerKm2 - (1 - tripOccupancy2) * 0.05f, ci.idealPriceCargo - 0.08f);
					if (newPrice <= ci.idealPriceCargo - 0.03f)
						reassign = true;
				}
				else
				{
					newPrice = Mathf.Min(vehicle.PricePerKm2 + 0.01f, ci.idealPriceCargo);
				}
				if (newPrice != vehicle.PricePerKm2)
					vehicle.PricePerKm2 = newPrice;
			}
		}

		// Bad trips are counted per vehicle, and full trips do not reset the count. The tenth bad
		// trip moves the vehicle to reassignVehicles and clears its demand-detail flag.
		if (reassign)
		{
			bool done = false;
			for (int i = 0; i < reassignCandidates.Count; i++)
			{
				if (reassignCandidates[i].Item1 == vehicle)
				{
					var (_, count) = reassignCandidates[i];
					count++;
					if (count >= 10)
					{
						reassignCandidates.RemoveAt(i);
						if (ci.vehiclePoor == vehicle)
							ci.demandDetailPoor = false;
						if (ci.vehicleRich == vehicle)
							ci.demandDetailRich = false;
						if (ci.vehicleCargo == vehicle)
							ci.demandDetailCargo = false;
						reassignVehicles.Add((vehicle, ci));
					}
					else
						reassignCandidates[i] = (vehicle, count);
					done = true;
					break;
				}
			}

			if (!done)
			{
				reassignCandidates.Add((vehicle, 1));
			}
		}

		// In global mode, a connection whose stations all have a best player marks the pair
		// captured and queues the vehicle for reassignment, once.
		if (World.Instance.GlobalMode)
		{
			Connection connection = null;
			switch (vehicle.TravelType)
			{
				case TravelType.Road:
					connection = ci.connectionRoad;
					break;
				case TravelType.Rail:
					connection = ci.connectionRail;
					break;
				case TravelType.Air:
					connection = ci.connectionAir;
					break;
			}

			bool capturedAll = true;
			foreach (var station in connection.Stations)
			{
				if (station.BestPlayer == null)
				{
					capturedAll = false;
					break;
				}
			}

			if (capturedAll)
			{
				ci.captured = true;
				if (reassignVehicles.IndexOf((vehicle, ci)) == -1)
				{
					reassignVehicles.Add((vehicle, ci));
				}
			}
		}
	}

	/// <summary>
	/// Clears the vehicle's slots and its reassignment entries. The loop puts every planned pair,
	/// not just the vehicle's own, back into the selection list.
	/// </summary>
	void RemoveVehicle(Vehicle vehicle)
	{
		vehicles.Remove(vehicle);
		vehicle.OnEndTrip -= CheckPrice;
		foreach (var c in connections)
		{
			if (c.vehiclePoor == vehicle)
				c.vehiclePoor = null;
			if (c.vehicleRich == vehicle)
				c.vehicleRich = null;
			if (c.vehicleCargo == vehicle)
				c.vehicleCargo = null;
			if (connectionsSelectVehicle.IndexOf(c) == -1)
				connectionsSelectVehicle.Add(c);
		}
		reassignCandidates.RemoveAll(v => v.Item1 == vehicle);
		reassignVehicles.RemoveAll(v => v.Item1 == vehicle);
	}

	/// <summary>
	/// A new depot starts its idle clock on the day it is added. The depots list itself only grows
	/// through the purchases made here.
	/// </summary>
	void AddDepot(Depot depot)
	{
		depotUsage[depot] = World.Instance.CurrentDay;
	}

	void RemoveDepot(Depot depot)
	{
		depots.Remove(depot);
		depotUsage.Remove(depot);
	}

	/// <summary>
	/// Net income here is ticket and cargo income minus fuel, loan paybacks and debt paybacks, and
	/// no other stats are counted.
	/// </summary>
	void UpdateNetIncome(Player.Stats stats)
	{
		netIncomeLastMonth =
			stats.Tickets1Class +
			stats.Tickets2Class +
			stats.Cargo -
			stats.Fuel -
			stats.LoansPaybacks -
			stats.DebetPaybacks;
	}

	/// <summary>
	/// Stops all further actions from Tick.
	/// </summary>
	internal void Disable()
	{
		enabled = false;
	}

	/// <summary>
	/// The field order must match the save layout. depotUsage needs version 28, the candidate limit
	/// and licence flag need 25, and the reassignment queues and vehicle-cap flag need 26. Saves
	/// before 25 derive the limit as the fleet size plus 3. Event handlers are not saved, so they
	/// are re-attached after loading.
	/// </summary>
	void SerializableObject.Serialize(Serializer serializer)
	{
		serializer.Serialize(ref player);
		serializer.Serialize(ref enabled);
		serializer.Serialize(ref newDemandsDirty);
		
		serializer.SerializeList(ref newDemands, (ref (Station, Station, int) v) =>
		{
			serializer.Serialize(ref v.Item1);
			serializer.Serialize(ref v.Item2);
			serializer.Serialize(ref v.Item3);
		});
		
		serializer.SerializeList(ref countriesToUnlock, (ref Country country) => { serializer.Serialize(ref country); });
		
		serializer.SerializeList(ref depots, (ref Depot depot) => { serializer.Serialize(ref depot); });

		if (serializer.Version >= 28)
		{
			serializer.SerializeDictionary(ref depotUsage, (ref Depot depot, ref int day) =>
			{
				serializer.Serialize(ref depot);
				serializer.Serialize(ref day);
			});
		}

		serializer.SerializeList(ref vehicles, (ref Vehicle vehicle) => { serializer.Serialize(ref vehicle); });
		
		serializer.SerializeList(ref connectionsSelectVehicle, (ref ConnectionItem item) => { serializer.Serialize(ref item); });
		
		serializer.SerializeList(ref connections, (ref ConnectionItem item) => { serializer.Serialize(ref item); });
		serializer.Serialize(ref netIncomeLastMonth);
		
		serializer.SerializeList(ref vehicleValues, (ref float value) => { serializer.Serialize(ref value); });

		serializer.Serialize(ref consecutiveRepairs);

		if (serializer.Version >= 25)
		{
			serializer.Serialize(ref maxCandidateCount);
			serializer.Serialize(ref buyCountryLicence);
		}
		else if (serializer.IsLoading)
		{
			maxCandidateCount = vehicles.Count + 3;
		}

		serializer.Serialize(ref timeToNextAction);
		
		if (serializer.Version >= 26)
		{
			serializer.SerializeList(ref reassignCandidates, (ref(Vehicle, int) v) =>
			{
				serializer.Serialize(ref v.Item1);
				serializer.Serialize(ref v.Item2);
			});
			serializer.SerializeList(ref reassignVehicles, (ref(Vehicle, ConnectionItem) v) =>
			{
				serializer.Serialize(ref v.Item1);
				serializer.Serialize(ref v.Item2);
			});
			
			serializer.Serialize(ref vehicleLimit);
		}

		if (serializer.IsLoading)
		{
			player.OnStatsChanged += UpdateNetIncome;
			player.OnVehicleRemoved += RemoveVehicle;
			player.OnDepotAdded += AddDepot;
			player.OnDepotRemoved += RemoveDepot;
			foreach (var vehicle in vehicles)
			{
				vehicle.OnEndTrip += CheckPrice;
			}
		}
	}
}
