/*
 * Keeps one company's state in the transport simulation: its cash, assets, loans, licences, staff,
 * pending takeover offers and per-month statistics, and saves and loads all of it through the
 * serializer. Every change of money goes through AddTransaction or AddTransactions. These update
 * the balance, add the amount to the current-month and all-time Stats by transaction type, raise
 * events and recompute net worth. PostInit runs once after construction to set starting salaries
 * and the first history entry. Tick, TickDay and TickMonth then advance the player, and TickMonth
 * pays salaries, loans and interest, may start strikes and closes the month into the history
 * lists. Net worth feeds the loan limit and the price other companies ask in takeovers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : Serializer.SerializableObject
{
    /// <summary>
    /// Each value picks the Stats field an amount is booked under in AddToStats. Values with no
    /// case there still move money and still raise OnTransaction.
    /// </summary>
    public enum TransactionType
    {
        DriverSalaries,
        ManagersSalaries,
        LoanTaken,
        LoanPayments,
        DebitPayments,
        DemandSurvey,
        RegionLicencePurchase,
        VehiclePurchases,
        VehicleUpgrades,
        VehicleFullRepair,
        FuelRefill,
        TowVehicle,
        DepotPurchases,
        DepotUpkeep,
        DepotUpgrades,
        DepotSales,
        HubPurchases,
        HubUpkeep,
        HubUpgrades,
        HubSales,
        DirtyActions,
        EconomyClassTickets,
        FirstClassTickets,
        TicketsCargo,
        VehicleSales,
        CompanyPurchases,
        CompanySubsidiaryPurchases,
        PlayersTrading,
        Auctions,
        Donations,
        DP
    }

    /// <summary>
    /// Money spent (expenses) and earned (income) per kind of transaction, all as positive amounts.
    /// </summary>
    public class Stats
    {
        // expenses
        public long Drivers;
        public long Managers;
        public long LoansPaybacks;
        public long DebetPaybacks;
        public long DemandDetail;
        public long Licences;
        public long VehiclePurchases;
        public long VehicleUpgrades;
        public long VehicleRepairs;
        public long Fuel;
        public long Tow;
        public long DepotPurchases;
        public long DepotUpkeep;
        public long DepotUpgrades;
        public long HubPurchases;
        public long HubUpkeep;
        public long HubUpgrades;
        public long DirtyActions;
        public long CompanyPurchases;
        public long SubsidiaryPurchases;

        // income
        public long LoansTaken;
        public long Tickets2Class;
        public long Tickets1Class;
        public long Cargo;
        public long VehicleSales;
        public long DepotSales;
        public long HubSales;
    }

    /// <summary>
    /// Converts ProtectionPeriodMonths into days for the strike protection end day.
    /// </summary>
    private const int DaysPerMonth = 28;

    private string name;
    private long money;
    private long netWorth;
    private int maxVehicleCount;
    private bool isAi;
    /// <summary>
    /// True from creation. The load constructor also leaves it true until Serialize overwrites it.
    /// </summary>
    private bool isPlaying = true;

    private bool unlockedRails;
    private bool unlockedAir;
    /// <summary>
    /// The number of countries given at creation. UpdateNetWorth only values the countries after
    /// this index, so free starting countries add nothing to net worth.
    /// </summary>
    private int startingCountryCount;
    private List<Country> unlockedCountries = new List<Country>();

    private List<Vehicle> vehicles = new List<Vehicle>();
    private List<Depot> depots = new List<Depot>();
    private List<Hub> hubs = new List<Hub>();
    private List<Subsidiary> subsidiaries = new List<Subsidiary>();
    private List<Loan> loans = new List<Loan>();

    private Drivers busDrivers;
    private Drivers trainDrivers;
    private Drivers pilots;
    /// <summary>
    /// Indexed by (int)TravelType, like managers, so only travel types that cast to 0, 1 or 2 are
    /// valid. The value is the first day a new strike may start for that type.
    /// </summary>
    private int[] strikeProtectionEndDay = new int[3];
    /// <summary>
    /// Holds at most one manager per travel type. A null slot means no manager has been hired for
    /// that type.
    /// </summary>
    private Manager[] managers = new Manager[3];

    private long transportedPoor;
    private long transportedRich;
    private long transportedCargo;
    private int capturedCityCount;
    private int companiesPurchased;
    private int successfulDirtyActions;

    /// <summary>
    /// A detailed demand is stored once per station pair and type. An endDay of -1 marks a demand
    /// that never expires.
    /// </summary>
    private List<(Station station0, Station station1, int type, int endDay)> detailedDemands = new List<(Station station0, Station station1, int type, int endDay)>();

    /// <summary>
    /// Holds at most one pending takeover offer per target company: the offered amount and the day
    /// it is resolved.
    /// </summary>
    private Dictionary<Player, (long amount, int day)> offers = new Dictionary<Player, (long amount, int day)>();
    /// <summary>
    /// The amount of the last resolved offer per target, whether it was accepted or refused.
    /// </summary>
    private Dictionary<Player, long> previousOffers = new Dictionary<Player, long>();

    /// <summary>
    /// currentStats collects the running month and is replaced at each snapshot. lastStats is the
    /// month before, and totalStats keeps everything since creation.
    /// </summary>
    private Stats currentStats = new Stats();
    private Stats lastStats = new Stats();
    private Stats totalStats = new Stats();

    /// <summary>
    /// The history lists grow by one entry in PostInit and one at each stat snapshot, so all six
    /// always have the same length.
    /// </summary>
    private List<long> incomeHistory = new List<long>();
    private List<long> expensesHistory = new List<long>();
    private List<long> netIncomeHistory = new List<long>();
    private List<long> networthHistory = new List<long>();
    private List<long> transportedHistory = new List<long>();
    private List<int> vehicleCountHistory = new List<int>();

    public event Action<string> OnNameChanged;
    /// <summary>
    /// Arguments are the new balance, the signed change and an optional world position for showing
    /// the change.
    /// </summary>
    public event Action<long, long, Vector2?> OnMoneyChange;
    public event Action<long, TransactionType> OnTransaction;
    public event Action<long> OnNetWorthChanged;
    public event Action<Stats> OnStatsChanged;

    public event Action<Vehicle> OnVehicleAdded;
    public event Action<Vehicle> OnVehicleRemoved;
    public event Action<Depot> OnDepotAdded;
    public event Action<Depot> OnDepotRemoved;
    public event Action<Hub> OnHubAdded;
    public event Action<Hub> OnHubRemoved;
    public event Action<Subsidiary> OnSubsidiaryAdded;
    public event Action<Subsidiary> OnSubsidiaryRemoved;

    public event Action<Country> OnCountryUnlocked;
    public event Action OnRailsUnlocked;
    public event Action OnAirUnlocked;

    public event Action<int, TravelType> OnCurrentSalaryChanged;
    public event Action<int, TravelType> OnNextSalaryChanged;
    public event Action OnDriversMoodChanged;
    public event Action<Manager> OnManagerSet;

    public event Action<Loan> OnLoanAdded;
    public event Action<Loan> OnLoanRemoved;

    public event Action<long> OnTransportedPoor;
    public event Action<long> OnTransportedRich;
    public event Action<long> OnTransportedCargo;

    /// <summary>
    /// Arguments are the target company, the offered amount and whether the takeover went through.
    /// </summary>
    public event Action<Player, long, bool> OnOfferResolved;

    public string Name
    {
        get => name;
        internal set
        {
            name = value;
            OnNameChanged?.Invoke(name);
        }
    }

    public long Money => money;
    public long NetWorth => netWorth;
    public bool IsAi => isAi;
    public bool IsPlaying => isPlaying;
    public int MaxVehicleCount => maxVehicleCount;
    /// <summary>
    /// A maxVehicleCount of zero or less means there is no cap. For example, with a cap of 10 the
    /// player can buy only while owning 9 or fewer vehicles.
    /// </summary>
    public bool CanBuyAdditionalVehicle => maxVehicleCount <= 0 || vehicles.Count < maxVehicleCount;

    public bool UnlockedRails => unlockedRails;
    public bool UnlockedAir => unlockedAir;
    public IReadOnlyList<Country> UnlockedCountries => unlockedCountries;

    public IReadOnlyList<Vehicle> Vehicles => vehicles;
    public IReadOnlyList<Depot> Depots => depots;
    public IReadOnlyList<Hub> Hubs => hubs;
    public IReadOnlyList<Subsidiary> Subsidiaries => subsidiaries;
    public IReadOnlyList<Loan> Loans => loans;

    public Drivers BusDrivers => busDrivers;
    public Drivers TrainDrivers => trainDrivers;
    public Drivers Pilots => pilots;

    public long TransportedPoor => transportedPoor;
    public long TransportedRich => transportedRich;
    public long TransportedCargo => transportedCargo;
    public int CapturedCityCount => capturedCityCount;
    public int CompaniesPurchased => companiesPurchased;

    public Stats LastStats => lastStats;
    public Stats TotalStats => totalStats;

    public IReadOnlyList<long> IncomeHistory => incomeHistory;
    public IReadOnlyList<long> ExpensesHistory => expensesHistory;
    public IReadOnlyList<long> NetIncomeHistory => netIncomeHistory;
    public IReadOnlyList<long> NetworthHistory => networthHistory;
    public IReadOnlyList<long> TransportedHistory => transportedHistory;
    public IReadOnlyList<int> VehicleCountHistory => vehicleCountHistory;

    /// <summary>
    /// Used when loading a save. Field initializers still create the empty lists and arrays, and
    /// Serialize then fills every field, including the three Drivers objects that only the other
    /// constructor creates.
    /// </summary>
    public Player(Serializer.LoadConstructor loadConstructor)
    {
    }

    internal Player(string name, long money, int maxVehicleCount, bool isAi, Country[] unlockedCountries)
    {
        this.name = name;
        this.money = money;
        this.maxVehicleCount = maxVehicleCount;
        this.isAi = isAi;

        if (unlockedCountries != null)
        {
            this.unlockedCountries.AddRange(unlockedCountries);
        }
        // Counted after the null check, so a null array gives 0 and every country unlocked later
        // counts toward net worth.
        startingCountryCount = this.unlockedCountries.Count;

        busDrivers = new Drivers();
        trainDrivers = new Drivers();
        pilots = new Drivers();

        // Starts equal to the cash because nothing else is owned yet. PostInit recomputes it
        // properly.
        netWorth = money;
    }

    /// <summary>
    /// Called by the world once the salary demands and the interest rate are set up.
    /// </summary>
    internal void PostInit()
    {
        // Sets each staff group's pay to the top of its neutral range. For example, with a demand
        // of 100 and NeutralMoodRange 20 the salary is 110, which makes DriversMood start at 1.
        foreach (TravelType travelType in new[] { TravelType.Road, TravelType.Rail, TravelType.Air })
        {
            Drivers drivers = GetDrivers(travelType);
            int salary = SalaryDemand(travelType) + GetDriversData(travelType).NeutralMoodRange / 2;
            drivers.CurrentSalary = salary;
            // Current and next salary start equal, so the first PayDrivers does not raise
            // OnCurrentSalaryChanged.
            drivers.NextSalary = salary;
        }

        UpdateNetWorth();
        // Writes the opening history entry: zero income and expenses, the starting net worth and
        // zero transported.
        AppendHistory();
    }

    internal void SetPlaying(bool playing)
    {
        isPlaying = playing;
    }

    #region Money

    /// <summary>
    /// Pays the amount if the player has enough money; otherwise nothing changes and it returns false.
    /// </summary>
    internal bool CheckAndSubtractMoney(long amount, TransactionType type, Vector2? position = null)
    {
        // A balance exactly equal to the amount is enough, and the payment then leaves the balance
        // at 0.
        if (money < amount)
        {
            return false;
        }

        AddTransaction(-amount, type, position);
        return true;
    }

    /// <summary>
    /// Adds income (positive amount) or an expense (negative amount). The money may go below zero.
    /// </summary>
    internal void AddTransaction(long amount, TransactionType type, Vector2? position = null)
    {
        // A zero amount changes nothing: no stats entry, no events and no net worth update.
        if (amount == 0)
        {
            return;
        }

        // Nothing stops the balance from going negative here. PayDebetInterest charges interest on
        // such a balance each month.
        money += amount;
        RecordTransaction(amount, type);
        OnMoneyChange?.Invoke(money, amount, position);
        UpdateNetWorth();
    }

    /// <summary>
    /// Books several amounts as one change. Each nonzero amount is recorded in the stats separately
    /// and raises its own OnTransaction, but OnMoneyChange fires once with the net total.
    /// </summary>
    internal void AddTransactions((long amount, TransactionType type)[] transactions, Vector2? position = null)
    {
        long total = 0;
        foreach (var (amount, type) in transactions)
        {
            if (amount == 0)
            {
                continue;
            }

            total += amount;
            money += amount;
            RecordTransaction(amount, type);
        }

        // Amounts that cancel out, such as +50 and -50, raise no OnMoneyChange, yet both still
        // appear in the stats.
        if (total != 0)
        {
            OnMoneyChange?.Invoke(money, total, position);
        }
        UpdateNetWorth();
    }

    internal void SetZeroMoney()
    {
        // Sets the balance directly without RecordTransaction. The wipe is therefore absent from
        // Stats and history, raises no OnTransaction, and net worth is not recomputed here.
        long change = -money;
        money = 0;
        if (change != 0)
        {
            OnMoneyChange?.Invoke(money, change, null);
        }
    }

    /// <summary>
    /// Books the amount in both the running month and the all-time totals, so lastStats only
    /// receives it when the month closes.
    /// </summary>
    private void RecordTransaction(long amount, TransactionType type)
    {
        AddToStats(currentStats, amount, type);
        AddToStats(totalStats, amount, type);
        OnTransaction?.Invoke(amount, type);
    }

    /// <summary>
    /// Expenses arrive as negative amounts and are subtracted, income arrives positive and is
    /// added, so every Stats field grows as a positive sum. For example, AddTransaction(-500,
    /// FuelRefill) adds 500 to Fuel. Types without a case are left out of the stats.
    /// </summary>
    private static void AddToStats(Stats stats, long amount, TransactionType type)
    {
        switch (type)
        {
            case TransactionType.DriverSalaries: stats.Drivers -= amount; break;
            case TransactionType.ManagersSalaries: stats.Managers -= amount; break;
            case TransactionType.LoanPayments: stats.LoansPaybacks -= amount; break;
            case TransactionType.DebitPayments: stats.DebetPaybacks -= amount; break;
            case TransactionType.DemandSurvey: stats.DemandDetail -= amount; break;
            case TransactionType.RegionLicencePurchase: stats.Licences -= amount; break;
            case TransactionType.VehiclePurchases: stats.VehiclePurchases -= amount; break;
            case TransactionType.VehicleUpgrades: stats.VehicleUpgrades -= amount; break;
            case TransactionType.VehicleFullRepair: stats.VehicleRepairs -= amount; break;
            case TransactionType.FuelRefill: stats.Fuel -= amount; break;
            case TransactionType.TowVehicle: stats.Tow -= amount; break;
            case TransactionType.DepotPurchases: stats.DepotPurchases -= amount; break;
            case TransactionType.DepotUpkeep: stats.DepotUpkeep -= amount; break;
            case TransactionType.DepotUpgrades: stats.DepotUpgrades -= amount; break;
            case TransactionType.HubPurchases: stats.HubPurchases -= amount; break;
            case TransactionType.HubUpkeep: stats.HubUpkeep -= amount; break;
            case TransactionType.HubUpgrades: stats.HubUpgrades -= amount; break;
            case TransactionType.DirtyActions: stats.DirtyActions -= amount; break;
            case TransactionType.CompanyPurchases: stats.CompanyPurchases -= amount; break;
            case TransactionType.CompanySubsidiaryPurchases: stats.SubsidiaryPurchases -= amount; break;

            case TransactionType.LoanTaken: stats.LoansTaken += amount; break;
            case TransactionType.EconomyClassTickets: stats.Tickets2Class += amount; break;
            case TransactionType.FirstClassTickets: stats.Tickets1Class += amount; break;
            case TransactionType.TicketsCargo: stats.Cargo += amount; break;
            case TransactionType.VehicleSales: stats.VehicleSales += amount; break;
            case TransactionType.DepotSales: stats.DepotSales += amount; break;
            case TransactionType.HubSales: stats.HubSales += amount; break;
        }
    }

    /// <summary>
    /// Loans taken count as income here, so a month with a big loan shows a high net income.
    /// </summary>
    private static long Income(Stats stats)
    {
        return stats.Tickets2Class + stats.Tickets1Class + stats.Cargo + stats.VehicleSales + stats.DepotSales + stats.LoansTaken + stats.HubSales;
    }

    /// <summary>
    /// Covers every expense field, including loan paybacks and debt interest.
    /// </summary>
    private static long Expenses(Stats stats)
    {
        return stats.Drivers + stats.Managers + stats.LoansPaybacks + stats.DebetPaybacks + stats.DemandDetail + stats.Licences +
               stats.VehiclePurchases + stats.VehicleUpgrades + stats.VehicleRepairs + stats.Fuel + stats.Tow +
               stats.DepotPurchases + stats.DepotUpkeep + stats.DepotUpgrades + stats.DirtyActions + stats.CompanyPurchases +
               stats.SubsidiaryPurchases + stats.HubPurchases + stats.HubUpgrades + stats.HubUpkeep;
    }

    /// <summary>
    /// Money plus what the player's assets and licences are worth, minus what is still owed on loans.
    /// </summary>
    internal void UpdateNetWorth()
    {
        // Sums cash with the value of each owned thing, then subtracts what is still owed on
        // loans.
        long value = money;

        foreach (Vehicle vehicle in vehicles)
        {
            value += vehicle.CurrentPrice;
        }
        foreach (Depot depot in depots)
        {
            value += depot.SellingCost;
        }
        foreach (Hub hub in hubs)
        {
            value += hub.SellingCost;
        }
        foreach (Subsidiary subsidiary in subsidiaries)
        {
            SubsidiaryData data = GameData.Data.GetSubsidiaryData(subsidiary.TravelType);
            if (data != null)
            {
                // A subsidiary counts for half of what it cost with its upgrades. For example,
                // with Price 1000, 2 upgrades and UpgradePrice 300, it adds (1000 + 600) / 2 =
                // 800. A subsidiary whose travel type has no data adds nothing.
                value += (data.Price + subsidiary.Upgrades * (long)data.UpgradePrice) / 2;
            }
        }

        // Only countries unlocked after creation are valued, each at its LicenseCost times the
        // global country factor.
        for (int i = startingCountryCount; i < unlockedCountries.Count; i++)
        {
            value += (long)(unlockedCountries[i].LicenseCost * GameData.Data.CountryLicenseCost);
        }
        if (unlockedRails)
        {
            value += (long)(GameData.Data.TrainsLicenceCost * GameData.Data.VehicleLicenceNetworthFactor);
        }
        if (unlockedAir)
        {
            value += (long)(GameData.Data.PlanesLicenceCost * GameData.Data.VehicleLicenceNetworthFactor);
        }

        // Outstanding loans lower net worth. This in turn lowers MaxLoanAmount and what other
        // companies ask in a takeover.
        foreach (Loan loan in loans)
        {
            value -= loan.RemainingToBePaid;
        }

        // Listeners only hear about real changes, so calling this often is cheap for the UI.
        if (value != netWorth)
        {
            netWorth = value;
            OnNetWorthChanged?.Invoke(netWorth);
        }
    }

    #endregion

    #region Statistics

    /// <summary>
    /// Closes the month on demand, outside TickMonth. It moves currentStats into lastStats and
    /// appends a history entry just as the monthly tick does.
    /// </summary>
    public void ForceStatSnapshot()
    {
        TakeStatSnapshot();
    }

    private void TakeStatSnapshot()
    {
        UpdateNetWorth();
        // The history must be appended before currentStats is swapped out, because AppendHistory
        // reads the month that is just ending.
        AppendHistory();
        // lastStats takes the same object and a fresh one starts the new month, so nothing is
        // copied.
        lastStats = currentStats;
        currentStats = new Stats();
        OnStatsChanged?.Invoke(lastStats);
    }

    private void AppendHistory()
    {
        long income = Income(currentStats);
        long expenses = Expenses(currentStats);
        incomeHistory.Add(income);
        expensesHistory.Add(expenses);
        netIncomeHistory.Add(income - expenses);
        networthHistory.Add(netWorth);
        // Stores the running all-time totals of passengers and cargo at this point, not the amount
        // moved this month.
        transportedHistory.Add(transportedPoor + transportedRich + transportedCargo);
        vehicleCountHistory.Add(vehicles.Count);
    }

    internal void AddTransportedPoor(long count)
    {
        transportedPoor += count;
        OnTransportedPoor?.Invoke(transportedPoor);
    }

    internal void AddTransportedRich(long count)
    {
        transportedRich += count;
        OnTransportedRich?.Invoke(transportedRich);
    }

    internal void AddTransportedCargo(long count)
    {
        transportedCargo += count;
        OnTransportedCargo?.Invoke(transportedCargo);
    }

    internal void AddCapturedCity()
    {
        capturedCityCount++;
    }

    internal void AddSuccessfullyExecutedDirtyAction()
    {
        successfulDirtyActions++;
    }

    #endregion

    #region Assets

    /// <summary>
    /// Every asset add and remove recomputes net worth at once, because the asset's value is part
    /// of it.
    /// </summary>
    internal void AddVehicle(Vehicle vehicle)
    {
        vehicles.Add(vehicle);
        OnVehicleAdded?.Invoke(vehicle);
        UpdateNetWorth();
    }

    /// <summary>
    /// Removing something the player does not own does nothing and raises no event.
    /// </summary>
    internal void RemoveVehicle(Vehicle vehicle)
    {
        if (vehicles.Remove(vehicle))
        {
            OnVehicleRemoved?.Invoke(vehicle);
            UpdateNetWorth();
        }
    }

    internal void AddDepot(Depot depot)
    {
        depots.Add(depot);
        OnDepotAdded?.Invoke(depot);
        UpdateNetWorth();
    }

    internal void RemoveDepot(Depot depot)
    {
        if (depots.Remove(depot))
        {
            OnDepotRemoved?.Invoke(depot);
            UpdateNetWorth();
        }
    }

    internal void AddHub(Hub hub)
    {
        hubs.Add(hub);
        OnHubAdded?.Invoke(hub);
        UpdateNetWorth();
    }

    internal void RemoveHub(Hub hub)
    {
        if (hubs.Remove(hub))
        {
            OnHubRemoved?.Invoke(hub);
            UpdateNetWorth();
        }
    }

    internal void AddSubsidiary(Subsidiary subsidiary)
    {
        subsidiaries.Add(subsidiary);
        OnSubsidiaryAdded?.Invoke(subsidiary);
        UpdateNetWorth();
    }

    internal void RemoveSubsidiary(Subsidiary subsidiary)
    {
        if (subsidiaries.Remove(subsidiary))
        {
            OnSubsidiaryRemoved?.Invoke(subsidiary);
            UpdateNetWorth();
        }
    }

    #endregion

    #region Licences

    public bool IsCountryUnlocked(Country country)
    {
        return unlockedCountries.Contains(country);
    }

    /// <summary>
    /// Null countries and repeats are ignored, so each country appears once and is valued once.
    /// </summary>
    internal void UnlockCountry(Country country)
    {
        if (country == null || unlockedCountries.Contains(country))
        {
            return;
        }

        unlockedCountries.Add(country);
        OnCountryUnlocked?.Invoke(country);
        UpdateNetWorth();
    }

    internal void UnlockTrains()
    {
        unlockedRails = true;
        OnRailsUnlocked?.Invoke();
        UpdateNetWorth();
    }

    internal void UnlockPlanes()
    {
        unlockedAir = true;
        OnAirUnlocked?.Invoke();
        UpdateNetWorth();
    }

    /// <summary>
    /// Clears every licence, including starting countries. Without a starting count, any country
    /// unlocked again later is valued in net worth. Net worth is not recomputed and no event fires
    /// here.
    /// </summary>
    internal void RemoveLicences()
    {
        unlockedCountries.Clear();
        startingCountryCount = 0;
        unlockedRails = false;
        unlockedAir = false;
    }

    #endregion

    #region Drivers and managers

    /// <summary>
    /// Any type other than Road, Rail or Air gives null, and callers then fail when they read its
    /// fields.
    /// </summary>
    private Drivers GetDrivers(TravelType travelType)
    {
        switch (travelType)
        {
            case TravelType.Road: return busDrivers;
            case TravelType.Rail: return trainDrivers;
            case TravelType.Air: return pilots;
            default: return null;
        }
    }

    private static DriversData GetDriversData(TravelType travelType)
    {
        switch (travelType)
        {
            case TravelType.Road: return GameData.Data.BusDrivers;
            case TravelType.Rail: return GameData.Data.TrainDrivers;
            case TravelType.Air: return GameData.Data.Pilots;
            default: return null;
        }
    }

    private static int SalaryDemand(TravelType travelType)
    {
        switch (travelType)
        {
            case TravelType.Road: return Drivers.CurrentBusDriverSalaryDemand;
            case TravelType.Rail: return Drivers.CurrentTrainDriverSalaryDemand;
            case TravelType.Air: return Drivers.CurrentPilotSalaryDemand;
            default: return 0;
        }
    }

    /// <summary>
    /// One driver per vehicle of that travel type, so the number of staff paid equals the number of
    /// vehicles.
    /// </summary>
    private int DriverCount(TravelType travelType)
    {
        int count = 0;
        foreach (Vehicle vehicle in vehicles)
        {
            if (vehicle.TravelType == travelType)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Reads straight from the Drivers object of that type, so it needs a Road, Rail or Air value.
    /// </summary>
    public int CurrentSalary(TravelType travelType)
    {
        return GetDrivers(travelType).CurrentSalary;
    }

    public int NextSalary(TravelType travelType)
    {
        return GetDrivers(travelType).NextSalary;
    }

    public bool IsStrike(TravelType travelType)
    {
        return GetDrivers(travelType).IsStrike;
    }

    /// <summary>
    /// -1 angry (the salary is below the neutral range around the drivers' demand, or they are on strike),
    /// 0 neutral, 1 happy (the salary reaches the top of the neutral range).
    /// </summary>
    public int DriversMood(TravelType travelType)
    {
        Drivers drivers = GetDrivers(travelType);
        if (drivers.IsStrike)
        {
            return -1;
        }

        // For example, with a demand of 100 and NeutralMoodRange 20, halfRange is 10. NextSalary
        // 110 or more gives 1, below 90 gives -1, and 90 to 109 gives 0. The mood follows the
        // salary the player has set for next month, not the one being paid.
        int demand = SalaryDemand(travelType);
        int halfRange = GetDriversData(travelType).NeutralMoodRange / 2;
        if (drivers.NextSalary >= demand + halfRange)
        {
            return 1;
        }
        if (drivers.NextSalary < demand - halfRange)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Only the next salary changes. PayDrivers pays the old one once more and then adopts this
    /// value.
    /// </summary>
    internal void SetDriversSalaries(int salary, TravelType travelType)
    {
        Drivers drivers = GetDrivers(travelType);
        // Negative input is clamped to 0.
        drivers.NextSalary = Mathf.Max(0, salary);
        OnNextSalaryChanged?.Invoke(drivers.NextSalary, travelType);
        OnDriversMoodChanged?.Invoke();
    }

    /// <summary>
    /// The payoff that ends a strike: StrikePayoff for each driver; nothing when they are not on strike.
    /// </summary>
    public int EndStrikeCost(TravelType travelType)
    {
        if (!GetDrivers(travelType).IsStrike)
        {
            return 0;
        }

        DriversData data = GetDriversData(travelType);
        // Rounds up and never goes below 0. For example, a StrikePayoff of 2.5 with 3 vehicles
        // gives 7.5, rounded up to 8.
        return Mathf.Max(0, Mathf.CeilToInt(data.StrikePayoff * DriverCount(travelType)));
    }

    internal void EndStrike(TravelType travelType)
    {
        Drivers drivers = GetDrivers(travelType);
        // Without an active strike nothing happens, so the protection period is not restarted.
        if (drivers.Strike == null)
        {
            return;
        }

        drivers.StrikePaidOff = true;
        drivers.Strike.RemoveEvent();
        drivers.Strike = null;
        // After a paid-off strike, protection runs from today. After a strike that runs its
        // course, CheckStrike already set it from the strike's end day.
        strikeProtectionEndDay[(int)travelType] = World.Instance.CurrentDay + GetDriversData(travelType).ProtectionPeriodMonths * DaysPerMonth;
        OnDriversMoodChanged?.Invoke();
    }

    private void PayDrivers(TravelType travelType)
    {
        Drivers drivers = GetDrivers(travelType);
        // The current salary is paid once per vehicle of this type. The cast to long happens
        // before the multiplication, so a large salary times many vehicles does not overflow int.
        AddTransaction(-(long)drivers.CurrentSalary * DriverCount(travelType), TransactionType.DriverSalaries);

        // The salary set during the month takes effect only after this payment, so a raise is paid
        // from the following month on.
        if (drivers.CurrentSalary != drivers.NextSalary)
        {
            drivers.CurrentSalary = drivers.NextSalary;
            OnCurrentSalaryChanged?.Invoke(drivers.CurrentSalary, travelType);
        }
    }

    /// <summary>
    /// Angry drivers may go on strike, with a chance growing with how far their salary is below the neutral range,
    /// unless they are still in the protection period after their last strike.
    /// </summary>
    private void CheckStrike(TravelType travelType)
    {
        Drivers drivers = GetDrivers(travelType);
        int day = World.Instance.CurrentDay;
        // No strike starts while one is running, during protection, or when the player has no
        // vehicles of this type.
        if (drivers.IsStrike || day < strikeProtectionEndDay[(int)travelType] || DriverCount(travelType) == 0)
        {
            return;
        }

        DriversData data = GetDriversData(travelType);
        // This check uses CurrentSalary, which TickMonth has just updated from NextSalary in
        // PayDrivers.
        int lowerBound = SalaryDemand(travelType) - data.NeutralMoodRange / 2;
        if (drivers.CurrentSalary >= lowerBound)
        {
            return;
        }

        // The shortfall is measured in neutral ranges, and Max(1, ...) avoids dividing by zero.
        // For example, with a lower bound of 90, salary 80 and range 20, shortfall is 0.5. A
        // StrikeChanceFactor of 0.6 then gives a 30% chance.
        float shortfall = (lowerBound - drivers.CurrentSalary) / (float)Mathf.Max(1, data.NeutralMoodRange);
        float chance = Mathf.Clamp01(data.StrikeChanceFactor * shortfall);
        // A roll at or above the chance means no strike this month.
        if (UnityEngine.Random.Range(0f, 1f) >= chance)
        {
            return;
        }

        // The integer Random.Range excludes its upper bound, so the +1 makes MaxStrikeDurationDays
        // itself possible.
        int endDay = day + UnityEngine.Random.Range(data.MinStrikeDurationDays, data.MaxStrikeDurationDays + 1);
        drivers.StrikePaidOff = false;
        drivers.Strike = new Drivers.DriverStrike(data, endDay, drivers, this, travelType);
        // Protection starts at the planned end of the strike, so a new strike cannot follow right
        // after this one ends.
        strikeProtectionEndDay[(int)travelType] = endDay + data.ProtectionPeriodMonths * DaysPerMonth;
        GameEvent.AddEvent(drivers.Strike);
        OnDriversMoodChanged?.Invoke();
    }

    public Manager GetManager(TravelType travelType)
    {
        return managers[(int)travelType];
    }

    /// <summary>
    /// Hiring is one-time per type. A second call keeps the existing manager and raises no event.
    /// </summary>
    internal void SetManager(TravelType travelType)
    {
        if (managers[(int)travelType] != null)
        {
            return;
        }

        Manager manager = new Manager(this, travelType);
        managers[(int)travelType] = manager;
        OnManagerSet?.Invoke(manager);
    }

    /// <summary>
    /// Each manager is paid the manager salary for every vehicle it manages, plus the full repair salary
    /// for every managed vehicle that is overhauled automatically.
    /// </summary>
    private void PayManagers()
    {
        long total = 0;
        foreach (Manager manager in managers)
        {
            if (manager == null)
            {
                continue;
            }

            ManagerData data = GameData.Data.GetManagerData(manager.TravelType);
            foreach (Vehicle vehicle in manager.Vehicles)
            {
                total += data.Salary;
                if (vehicle.AutomaticOverhaul)
                {
                    total += data.FullRepairSalary;
                }
            }
        }

        // Managers are paid by the number of vehicles they hold at the moment of payment. With no
        // managers or vehicles the total is 0, and AddTransaction then does nothing.
        AddTransaction(-total, TransactionType.ManagersSalaries);
    }

    #endregion

    #region Loans

    /// <summary>
    /// For example, with net worth 10000, MaxLoanAmountFactor 0.5 and 3000 still owed, the limit is
    /// 5000 - 3000 = 2000. A negative result becomes 0.
    /// </summary>
    public long MaxLoanAmount()
    {
        long max = (long)(netWorth * GameData.Data.Loan.MaxLoanAmountFactor);
        foreach (Loan loan in loans)
        {
            max -= loan.RemainingToBePaid;
        }
        return Math.Max(0L, max);
    }

    internal void Loan(long amount, int payments)
    {
        // At least one payment is used, so a loan always has a positive installment count.
        Loan loan = new Loan(amount, Mathf.Max(1, payments));
        loans.Add(loan);
        OnLoanAdded?.Invoke(loan);
        AddTransaction(amount, TransactionType.LoanTaken);
    }

    /// <summary>
    /// Pays off the whole remainder of a loan at once. A loan the player does not hold is ignored.
    /// </summary>
    internal void PayLoan(Loan loan)
    {
        if (!loans.Remove(loan))
        {
            return;
        }

        // The remainder is read before remainingPayments is set to 0, because the remainder is
        // read from the loan and the zeroing can change it.
        long amount = loan.RemainingToBePaid;
        loan.remainingPayments = 0;
        loan.OnChange?.Invoke();
        OnLoanRemoved?.Invoke(loan);
        AddTransaction(-amount, TransactionType.LoanPayments);
    }

    /// <summary>
    /// Drops all loans without paying them. The list is copied first so that listeners see an
    /// already empty Loans while the events fire.
    /// </summary>
    internal void RemoveLoans()
    {
        // Net worth is not recomputed here, unlike in TransferLoansFrom.
        List<Loan> removed = new List<Loan>(loans);
        loans.Clear();
        foreach (Loan loan in removed)
        {
            OnLoanRemoved?.Invoke(loan);
        }
    }

    /// <summary>
    /// Adds the other company's loans to this player, skipping any it already holds. The other
    /// player's list is only read.
    /// </summary>
    internal void TransferLoansFrom(Player player)
    {
        foreach (Loan loan in player.loans)
        {
            if (!loans.Contains(loan))
            {
                loans.Add(loan);
                OnLoanAdded?.Invoke(loan);
            }
        }
        UpdateNetWorth();
    }

    /// <summary>
    /// One installment per loan each month. The list is copied because loans that end are removed
    /// from it inside the loop.
    /// </summary>
    private void PayLoanInstallments()
    {
        foreach (Loan loan in new List<Loan>(loans))
        {
            loan.remainingPayments--;
            if (loan.remainingPayments <= 0)
            {
                loan.remainingPayments = 0;
                loans.Remove(loan);
                loan.OnChange?.Invoke();
                OnLoanRemoved?.Invoke(loan);
            }
            else
            {
                loan.OnChange?.Invoke();
            }
            // The installment is charged on every pass, including the last one when the loan is
            // removed, and it is read after remainingPayments has been decremented.
            AddTransaction(-loan.MonthPayment, TransactionType.LoanPayments);
        }
    }

    /// <summary>
    /// A negative balance costs DebetInterestRatePercentage percent of the debt each month.
    /// </summary>
    private void PayDebetInterest()
    {
        if (money < 0 && GameData.Data.DebetInterestRatePercentage > 0f)
        {
            // Rounds up to a whole unit. For example, with money -1000 and a rate of 1.5, the
            // interest is ceil(15.0) = 15.
            long interest = (long)Math.Ceiling(-money * (double)GameData.Data.DebetInterestRatePercentage / 100.0);
            AddTransaction(-interest, TransactionType.DebitPayments);
        }
    }

    #endregion

    #region Detailed demand

    /// <summary>
    /// Registers the demand on both stations so that each side knows about the other.
    /// </summary>
    internal void AddDetailedDemnand(Station station0, Station station1, int type)
    {
        int duration = GameData.Data.DemandDetail.DurationDays;
        // A duration of 0 or less stores -1, and RemoveExpiredDetailedDemands never removes such a
        // demand.
        int endDay = duration > 0 ? World.Instance.CurrentDay + duration : -1;
        detailedDemands.Add((station0, station1, type, endDay));
        station0.AddDetailedDemand(station1, this, type);
        station1.AddDetailedDemand(station0, this, type);
    }

    /// <summary>
    /// Station order does not matter: (A, B) matches a demand stored as (B, A) with the same type.
    /// </summary>
    public bool HasDetailedDemnand(Station station0, Station station1, int type)
    {
        foreach (var demand in detailedDemands)
        {
            if (demand.type == type &&
                (demand.station0 == station0 && demand.station1 == station1 || demand.station0 == station1 && demand.station1 == station0))
            {
                return true;
            }
        }
        return false;
    }

    private void RemoveExpiredDetailedDemands(int day)
    {
        // Walks backward so that RemoveAt does not shift entries that have not been checked yet. A
        // demand is removed on its end day itself.
        for (int i = detailedDemands.Count - 1; i >= 0; i--)
        {
            var demand = detailedDemands[i];
            if (demand.endDay >= 0 && day >= demand.endDay)
            {
                detailedDemands.RemoveAt(i);
                demand.station0.RemoveDetailedDemand(demand.station1, this, demand.type);
                demand.station1.RemoveDetailedDemand(demand.station0, this, demand.type);
            }
        }
    }

    #endregion

    #region Company offers

    /// <summary>
    /// Offers to buy another company. The owners answer after BuyCompanyDelayDaysMin..Max days.
    /// </summary>
    internal void AddOffer(Player player, long amount)
    {
        // Offers to itself, to null or with a negative amount are ignored.
        if (player == null || player == this || amount < 0)
        {
            return;
        }

        GameData data = GameData.Data;
        // The integer Random.Range excludes its upper bound, so the +1 makes the max inclusive.
        // The Max keeps the range valid if the max is set below the min.
        int delay = UnityEngine.Random.Range(data.BuyCompanyDelayDaysMin, Mathf.Max(data.BuyCompanyDelayDaysMin, data.BuyCompanyDelayDaysMax) + 1);
        // A new offer to the same company replaces the pending one and restarts the waiting
        // period.
        offers[player] = (amount, World.Instance.CurrentDay + delay);
    }

    /// <summary>
    /// Returns -1 when there is no pending offer, so an offer of 0 can be told apart from none.
    /// </summary>
    public long GetCurrentOffer(Player player)
    {
        return offers.TryGetValue(player, out var offer) ? offer.amount : -1L;
    }

    public long GetPreviousOffer(Player player)
    {
        return previousOffers.TryGetValue(player, out long offer) ? offer : -1L;
    }

    /// <summary>
    /// The owners ask for their net worth times BuyCompanyNetworthFactor, plus last month's net worth growth
    /// times BuyCompanyNetworthDeltaFactor, all times a random factor; an offer of at least that is accepted.
    /// </summary>
    private bool IsOfferAccepted(Player player, long amount)
    {
        // A company that has left the game, or an offer the buyer cannot pay, is refused before
        // any random roll.
        if (!player.IsPlaying || money < amount)
        {
            return false;
        }

        GameData data = GameData.Data;
        long current = player.NetWorth;
        // The last history entry is the net worth at the last month close. Without history the
        // growth term is 0.
        long previous = player.networthHistory.Count > 0 ? player.networthHistory[player.networthHistory.Count - 1] : current;
        // For example, with net worth 1000, previous 800, factor 1.2 and delta factor 2, the base
        // is 1200 + 400 = 1600, which is then scaled by the random factor. A shrinking company
        // gives a negative growth term and asks less.
        double asked = (current * (double)data.BuyCompanyNetworthFactor + (current - previous) * (double)data.BuyCompanyNetworthDeltaFactor) *
                       UnityEngine.Random.Range(data.BuyCompanyRandomFactorMin, data.BuyCompanyRandomFactorMax);
        return amount >= asked;
    }

    /// <summary>
    /// Resolves each offer whose day has come, in no fixed order among the due ones.
    /// </summary>
    private void ResolveOffers(int day)
    {
        // The due offers are gathered first because the dictionary cannot be changed while it is
        // being enumerated.
        List<Player> due = new List<Player>();
        foreach (var offer in offers)
        {
            if (day >= offer.Value.day)
            {
                due.Add(offer.Key);
            }
        }

        foreach (Player player in due)
        {
            long amount = offers[player].amount;
            offers.Remove(player);
            // The amount is stored before acceptance is decided, so a refused offer can still be
            // shown as the last one made.
            previousOffers[player] = amount;

            // Short-circuit order matters: money is only taken after the owners accept.
            bool accepted = IsOfferAccepted(player, amount) && CheckAndSubtractMoney(amount, TransactionType.CompanyPurchases);
            if (accepted)
            {
                companiesPurchased++;
                // Runs after the payment, and net worth is recomputed once the seller's assets
                // have been taken over.
                World.Instance.TransferPlayerAssets(player, this);
                UpdateNetWorth();
            }

            // Raised for both outcomes, after the offer has left the pending list.
            OnOfferResolved?.Invoke(player, amount, accepted);
        }
    }

    #endregion

    #region Ticks

    /// <summary>
    /// Called more often than TickDay and only advances the hired managers.
    /// </summary>
    internal void Tick()
    {
        foreach (Manager manager in managers)
        {
            manager?.Tick();
        }
    }

    /// <summary>
    /// Demands expire before offers are resolved. Net worth is then refreshed daily, because asset
    /// values change over time.
    /// </summary>
    internal void TickDay(int day)
    {
        RemoveExpiredDetailedDemands(day);
        ResolveOffers(day);
        UpdateNetWorth();
    }

    /// <summary>
    /// Runs the month in order: payments first, then strike checks against the new current
    /// salaries, then the snapshot. That order puts all of this month's payments into the stats
    /// being closed.
    /// </summary>
    internal void TickMonth()
    {
        PayDrivers(TravelType.Road);
        PayDrivers(TravelType.Rail);
        PayDrivers(TravelType.Air);
        PayManagers();
        PayLoanInstallments();
        PayDebetInterest();

        // When the game settings do not allow drivers, no strikes start, but salaries are still
        // paid.
        if (World.Instance.GameSettings.allowedDrivers)
        {
            CheckStrike(TravelType.Road);
            CheckStrike(TravelType.Rail);
            CheckStrike(TravelType.Air);
        }
        OnDriversMoodChanged?.Invoke();

        // Must come last so that the history entry holds the balance and net worth after this
        // month's payments.
        TakeStatSnapshot();
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Stats is a reference type, so on load a fresh object is created before its fields are read
    /// in. The field order must stay the same for saving and loading.
    /// </summary>
    private static void SerializeStats(Serializer serializer, ref Stats stats)
    {
        if (serializer.IsLoading)
        {
            stats = new Stats();
        }

        serializer.Serialize(ref stats.Drivers);
        serializer.Serialize(ref stats.Managers);
        serializer.Serialize(ref stats.LoansPaybacks);
        serializer.Serialize(ref stats.DebetPaybacks);
        serializer.Serialize(ref stats.DemandDetail);
        serializer.Serialize(ref stats.Licences);
        serializer.Serialize(ref stats.VehiclePurchases);
        serializer.Serialize(ref stats.VehicleUpgrades);
        serializer.Serialize(ref stats.VehicleRepairs);
        serializer.Serialize(ref stats.Fuel);
        serializer.Serialize(ref stats.Tow);
        serializer.Serialize(ref stats.DepotPurchases);
        serializer.Serialize(ref stats.DepotUpkeep);
        serializer.Serialize(ref stats.DepotUpgrades);
        serializer.Serialize(ref stats.HubPurchases);
        serializer.Serialize(ref stats.HubUpkeep);
        serializer.Serialize(ref stats.HubUpgrades);
        serializer.Serialize(ref stats.DirtyActions);
        serializer.Serialize(ref stats.CompanyPurchases);
        serializer.Serialize(ref stats.SubsidiaryPurchases);
        serializer.Serialize(ref stats.LoansTaken);
        serializer.Serialize(ref stats.Tickets2Class);
        serializer.Serialize(ref stats.Tickets1Class);
        serializer.Serialize(ref stats.Cargo);
        serializer.Serialize(ref stats.VehicleSales);
        serializer.Serialize(ref stats.DepotSales);
        serializer.Serialize(ref stats.HubSales);
    }

    /// <summary>
    /// One method both writes and reads, so the sequence of calls is the file format. Fields must
    /// keep this order, and new fields need a version check like the ones below.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        serializer.Serialize(ref name);
        serializer.Serialize(ref money);
        serializer.Serialize(ref netWorth);
        // Saves older than version 26 keep maxVehicleCount at 0, which means no vehicle cap.
        if (serializer.Version >= 26)
        {
            serializer.Serialize(ref maxVehicleCount);
        }
        serializer.Serialize(ref isAi);
        serializer.Serialize(ref isPlaying);

        serializer.Serialize(ref unlockedRails);
        serializer.Serialize(ref unlockedAir);
        serializer.Serialize(ref startingCountryCount);
        serializer.Serialize(ref unlockedCountries);

        serializer.Serialize(ref vehicles);
        serializer.Serialize(ref depots);
        // Older saves skip these lists, which then stay as the empty lists created by the field
        // initializers.
        if (serializer.Version >= 38)
        {
            serializer.Serialize(ref hubs);
        }
        if (serializer.Version >= 32)
        {
            serializer.Serialize(ref subsidiaries);
        }
        serializer.Serialize(ref loans);

        serializer.Serialize(ref busDrivers);
        serializer.Serialize(ref trainDrivers);
        serializer.Serialize(ref pilots);
        // The protection days are stored per travel type in index order, matching the
        // (int)TravelType indexing.
        serializer.SerializeArray(ref strikeProtectionEndDay, (ref int day) => serializer.Serialize(ref day));
        serializer.Serialize(ref managers);

        serializer.Serialize(ref transportedPoor);
        serializer.Serialize(ref transportedRich);
        serializer.Serialize(ref transportedCargo);
        serializer.Serialize(ref capturedCityCount);
        serializer.Serialize(ref companiesPurchased);
        serializer.Serialize(ref successfulDirtyActions);

        // Each tuple is written field by field, so the order of station0, station1, type and
        // endDay is part of the format.
        serializer.SerializeList(ref detailedDemands, (ref (Station station0, Station station1, int type, int endDay) v) =>
        {
            serializer.Serialize(ref v.station0);
            serializer.Serialize(ref v.station1);
            serializer.Serialize(ref v.type);
            serializer.Serialize(ref v.endDay);
        });

        serializer.SerializeDictionary(ref offers, (ref Player player, ref (long amount, int day) offer) =>
        {
            serializer.Serialize(ref player);
            serializer.Serialize(ref offer.amount);
            serializer.Serialize(ref offer.day);
        });
        serializer.SerializeDictionary(ref previousOffers, (ref Player player, ref long amount) =>
        {
            serializer.Serialize(ref player);
            serializer.Serialize(ref amount);
        });

        // currentStats, lastStats and totalStats are stored in that order, with the same field
        // order through SerializeStats.
        SerializeStats(serializer, ref currentStats);
        SerializeStats(serializer, ref lastStats);
        SerializeStats(serializer, ref totalStats);

        serializer.SerializeList(ref incomeHistory, (ref long v) => serializer.Serialize(ref v));
        serializer.SerializeList(ref expensesHistory, (ref long v) => serializer.Serialize(ref v));
        serializer.SerializeList(ref netIncomeHistory, (ref long v) => serializer.Serialize(ref v));
        serializer.SerializeList(ref networthHistory, (ref long v) => serializer.Serialize(ref v));
        serializer.SerializeList(ref transportedHistory, (ref long v) => serializer.Serialize(ref v));
        serializer.SerializeList(ref vehicleCountHistory, (ref int v) => serializer.Serialize(ref v));
    }

    /// <summary>
    /// Writes a readable text snapshot of the player's state into the feedback dump. Sections are
    /// opened and closed in pairs, and loans are nested in a section each.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue("name = " + name);
        feedbackDump.AddValue($"money = {money}");
        feedbackDump.AddValue($"netWorth = {netWorth}");
        feedbackDump.AddValue($"maxVehicleCount = {maxVehicleCount}");
        feedbackDump.AddValue($"isAi = {isAi}");
        feedbackDump.AddValue($"isPlaying = {isPlaying}");
        feedbackDump.AddValue($"unlockedRails = {unlockedRails}");
        feedbackDump.AddValue($"unlockedAir = {unlockedAir}");
        feedbackDump.AddValue($"transportedPoor = {transportedPoor}");
        feedbackDump.AddValue($"transportedRich = {transportedRich}");
        feedbackDump.AddValue($"transportedCargo = {transportedCargo}");
        feedbackDump.AddValue($"capturedCityCount = {capturedCityCount}");
        feedbackDump.AddValue($"companiesPurchased = {companiesPurchased}");
        feedbackDump.AddValue($"successfulDirtyActions = {successfulDirtyActions}");
        feedbackDump.AddValue($"vehicles = {vehicles.Count}");
        feedbackDump.AddValue($"depots = {depots.Count}");
        feedbackDump.AddValue($"hubs = {hubs.Count}");
        feedbackDump.AddValue($"subsidiaries = {subsidiaries.Count}");

        feedbackDump.BeginSection("UnlockedCountries");
        foreach (Country country in unlockedCountries)
            feedbackDump.AddValue(country.Name);
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Drivers");
        foreach (TravelType travelType in new[] { TravelType.Road, TravelType.Rail, TravelType.Air })
        {
            Drivers drivers = GetDrivers(travelType);
            feedbackDump.AddValue($"{travelType}: currentSalary = {drivers.CurrentSalary}, nextSalary = {drivers.NextSalary}, strike = {drivers.IsStrike}, strikePaidOff = {drivers.StrikePaidOff}, strikeProtectionEndDay = {strikeProtectionEndDay[(int)travelType]}");
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Managers");
        foreach (Manager manager in managers)
        {
            if (manager != null)
                feedbackDump.AddValue($"{manager.TravelType}: vehicles = {manager.Vehicles.Count}, autoAssign = {manager.AutoAssign}");
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Loans");
        foreach (Loan loan in loans)
        {
            feedbackDump.BeginSection("Loan");
            loan.Dump(feedbackDump);
            feedbackDump.EndSection();
        }
        feedbackDump.EndSection();

        feedbackDump.BeginSection("DetailedDemands");
        foreach (var (station0, station1, type, endDay) in detailedDemands)
            feedbackDump.AddValue($"{station0.Name}, {station1.Name}, type = {type}, endDay = {endDay}");
        feedbackDump.EndSection();

        feedbackDump.BeginSection("Offers");
        foreach (var offer in offers)
            feedbackDump.AddValue($"{offer.Key.Name}: amount = {offer.Value.amount}, day = {offer.Value.day}");
        foreach (var offer in previousOffers)
            feedbackDump.AddValue($"{offer.Key.Name}: previous amount = {offer.Value}");
        feedbackDump.EndSection();
    }

    #endregion
}
