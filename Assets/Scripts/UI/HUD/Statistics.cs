/*
 * Statistics screen that refreshes once at Start and again whenever the in-game month changes.
 * Each refresh passes six per-player history series to six graphs, adds a list row for every
 * player that has no row yet, and fills expense and income tables for WorldView's player, showing
 * last month and all-time values along with their sums. Player index j is shared by the graph
 * series, World.Instance.Players and the list rows, and each row calls SetGraphVisible back with
 * that index to show or hide one player's lines. oldMonth is the only state kept between frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Statistics : MonoBehaviour
{
    [SerializeField]
    private ItemStatPlayer uiItemStatPlayer = default;

    [Header("Graphs")]
    [SerializeField]
    private Graph transportedGraph = default;
    [SerializeField]
    private Graph vehicleGraph = default;
    [SerializeField]
    private Graph networthGraph = default;
    [SerializeField]
    private Graph incomeGraph = default;
    [SerializeField]
    private Graph expensesGraph = default;
    [SerializeField]
    private Graph netIncomeGraph = default;

    [SerializeField]
    private RectTransform uiPlayerList = default;
    [Header("Expenses")]
    [SerializeField]
    private Text uiDriversLastMonth = default;
    [SerializeField]
    private Text uiDriversTotal = default;
    [SerializeField]
    private Text uiManagersLastMonth = default;
    [SerializeField]
    private Text uiManagersTotal = default;
    [SerializeField]
    private Text uiLoansPaybacksLastMonth = default;
    [SerializeField]
    private Text uiLoansPaybacksTotal = default;
    [SerializeField]
    private Text uiDebetPaybacksLastMonth = default;
    [SerializeField]
    private Text uiDebetPaybacksTotal = default;
    [SerializeField]
    private Text uiDemandDetailLastMonth = default;
    [SerializeField]
    private Text uiDemandDetailTotal = default;
    [SerializeField]
    private Text uiLicencesLastMonth = default;
    [SerializeField]
    private Text uiLicencesTotal = default;
    [SerializeField]
    private Text uiVehiclePurchasesLastMonth = default;
    [SerializeField]
    private Text uiVehiclePurchasesTotal = default;
    [SerializeField]
    private Text uiVehicleUpgradesLastMonth = default;
    [SerializeField]
    private Text uiVehicleUpgradesTotal = default;
    [SerializeField]
    private Text uiVehicleRepairsLastMonth = default;
    [SerializeField]
    private Text uiVehicleRepairsTotal = default;
    [SerializeField]
    private Text uiFuelLastMonth = default;
    [SerializeField]
    private Text uiFuelTotal = default;
    [SerializeField]
    private Text uiTowLastMonth = default;
    [SerializeField]
    private Text uiTowTotal = default;
    [SerializeField]
    private Text uiDepotPurchasesLastMonth = default;
    [SerializeField]
    private Text uiDepotPurchasesTotal = default;
    [SerializeField]
    private Text uiDepotUpkeepLastMonth = default;
    [SerializeField]
    private Text uiDepotUpkeepTotal = default;
    [SerializeField]
    private Text uiDepotUpgradesLastMonth = default;
    [SerializeField]
    private Text uiDepotUpgradesTotal = default;
    [SerializeField]
    private Text uiHubPurchasesLastMonth = default;
    [SerializeField]
    private Text uiHubPurchasesTotal = default;
    [SerializeField]
    private Text uiHubUpkeepLastMonth = default;
    [SerializeField]
    private Text uiHubUpkeepTotal = default;
    [SerializeField]
    private Text uiHubUpgradesLastMonth = default;
    [SerializeField]
    private Text uiHubUpgradesTotal = default;
    [SerializeField]
    private Text uiDirtyActionsLastMonth = default;
    [SerializeField]
    private Text uiDirtyActionsTotal = default;
    [SerializeField]
    private Text uiCompanyPurchasesLastMonth = default;
    [SerializeField]
    private Text uiCompanyPurchasesTotal = default;
    [SerializeField]
    private Text uiSubsidiaryPurchasesLastMonth = default;
    [SerializeField]
    private Text uiSubsidiaryPurchasesTotal = default;
    [SerializeField]
    private Text uiTotalExpensesLastMonth = default;
    [SerializeField]
    private Text uiTotalExpensesTotal = default;

    [Header("Income")]
    [SerializeField]
    private Text uiTickets2ClassLastMonth = default;
    [SerializeField]
    private Text uiTickets2ClassTotal = default;
    [SerializeField]
    private Text uiTickets1ClassLastMonth = default;
    [SerializeField]
    private Text uiTickets1ClassTotal = default;
    [SerializeField]
    private Text uiCargoLastMonth = default;
    [SerializeField]
    private Text uiCargoTotal = default;
    [SerializeField]
    private Text uiVehicleSalesLastMonth = default;
    [SerializeField]
    private Text uiVehicleSalesTotal = default;
    [SerializeField]
    private Text uiDepotSalesLastMonth = default;
    [SerializeField]
    private Text uiDepotSalesTotal = default;
    [SerializeField]
    private Text uiHubSalesLastMonth = default;
    [SerializeField]
    private Text uiHubSalesTotal = default;
    [SerializeField]
    private Text uiLoansTakenLastMonth = default;
    [SerializeField]
    private Text uiLoansTakenTotal = default;
    [SerializeField]
    private Text uiTotalIncomeLastMonth = default;
    [SerializeField]
    private Text uiTotalIncomeTotal = default;

    /// <summary>
    /// Starts at 0, the month at game time 0, so Update does not refresh during the first month;
    /// Start does the first fill.
    /// </summary>
    private int oldMonth = 0;

    /// <summary>
    /// Update only reacts to month changes, so this call fills the screen the first time it is
    /// shown.
    /// </summary>
    void Start()
    {
        UpdateStatistics();
    }

    void Update()
    {
        // Update time
        int day = (int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay);
        // The calendar is fixed at 7 days a week, 4 weeks a month and 12 months a year. For
        // example, with RealSecsPerGameDay 2 and Time 130: day 65, week 9, month 2, year 0; after
        // the modulo steps, day 2, week 1, month 2.
        int week = day / 7;
        int month = week / 4;
        int year = month / 12;
        day %= 7;
        week %= 4;
        month %= 12;
        // Only the month of the year is compared, so going from month 11 to month 0 also counts as
        // a change. Day, week and year are computed but not otherwise used.
        if (month != oldMonth)
        {
            oldMonth = month;
            UpdateStatistics();
        }
    }

    private void UpdateStatistics()
    {
        // All six arrays are sized and indexed like World.Instance.Players, so series j in every
        // graph belongs to the same player.
        int playerCount = World.Instance.Players.Length;
        IReadOnlyList<long>[] hist_transported = new IReadOnlyList<long>[playerCount];
        IReadOnlyList<int>[] hist_vehiclecount = new IReadOnlyList<int>[playerCount];
        IReadOnlyList<long>[] hist_networth = new IReadOnlyList<long>[playerCount];
        IReadOnlyList<long>[] hist_income = new IReadOnlyList<long>[playerCount];
        IReadOnlyList<long>[] hist_expenses = new IReadOnlyList<long>[playerCount];
        IReadOnlyList<long>[] hist_netincome = new IReadOnlyList<long>[playerCount];

        for (int j = 0; j < playerCount; j++)
        {
            hist_transported[j] = World.Instance.Players[j].TransportedHistory;
            hist_vehiclecount[j] = World.Instance.Players[j].VehicleCountHistory;
            hist_networth[j] = World.Instance.Players[j].NetworthHistory;
            hist_income[j] = World.Instance.Players[j].IncomeHistory;
            hist_expenses[j] = World.Instance.Players[j].ExpensesHistory;
            hist_netincome[j] = World.Instance.Players[j].NetIncomeHistory;
        }

        // The graphs are set up again on every refresh with newly built arrays, including any
        // players added since the last one.
        transportedGraph.Setup(hist_transported);
        vehicleGraph.Setup(hist_vehiclecount);
        networthGraph.Setup(hist_networth);
        incomeGraph.Setup(hist_income);
        expensesGraph.Setup(hist_expenses);
        netIncomeGraph.Setup(hist_netincome);

        // Iterate player profits
        for (int i = uiPlayerList.childCount; i < playerCount; i++)
        {
            // add new ui player row
            ItemStatPlayer uiItemStatPlayerInstance = Instantiate(uiItemStatPlayer, uiPlayerList);
            // The loop starts at uiPlayerList.childCount, so only players beyond the existing rows
            // get a new row, and rows are never removed. For example, with 3 rows and 4 players
            // one row is added with index 3, which it later passes back to SetGraphVisible. This
            // treats every child of uiPlayerList as a player row.
            uiItemStatPlayerInstance.Setup(i, SetGraphVisible);
        }

        // Iterate expenses
        Player.Stats lastMonth = WorldView.Instance.Player.LastStats;
        // The tables cover only WorldView.Instance.Player, not every player: LastStats fills the
        // last-month column and TotalStats fills the total column.
        Player.Stats total = WorldView.Instance.Player.TotalStats;

        // Every cell uses N0, meaning whole numbers with group separators.
        uiDriversLastMonth.text = lastMonth.Drivers.ToString("N0");
        uiDriversTotal.text = total.Drivers.ToString("N0");
        uiManagersLastMonth.text = lastMonth.Managers.ToString("N0");
        uiManagersTotal.text = total.Managers.ToString("N0");
        uiLoansPaybacksLastMonth.text = lastMonth.LoansPaybacks.ToString("N0");
        uiLoansPaybacksTotal.text = total.LoansPaybacks.ToString("N0");
        uiDebetPaybacksLastMonth.text = lastMonth.DebetPaybacks.ToString("N0");
        uiDebetPaybacksTotal.text = total.DebetPaybacks.ToString("N0");
        uiDemandDetailLastMonth.text = lastMonth.DemandDetail.ToString("N0");
        uiDemandDetailTotal.text = total.DemandDetail.ToString("N0");
        uiLicencesLastMonth.text = lastMonth.Licences.ToString("N0");
        uiLicencesTotal.text = total.Licences.ToString("N0");
        uiVehiclePurchasesLastMonth.text = lastMonth.VehiclePurchases.ToString("N0");
        uiVehiclePurchasesTotal.text = total.VehiclePurchases.ToString("N0");
        uiVehicleUpgradesLastMonth.text = lastMonth.VehicleUpgrades.ToString("N0");
        uiVehicleUpgradesTotal.text = total.VehicleUpgrades.ToString("N0");
        uiVehicleRepairsLastMonth.text = lastMonth.VehicleRepairs.ToString("N0");
        uiVehicleRepairsTotal.text = total.VehicleRepairs.ToString("N0");
        uiFuelLastMonth.text = lastMonth.Fuel.ToString("N0");
        uiFuelTotal.text = total.Fuel.ToString("N0");
        uiTowLastMonth.text = lastMonth.Tow.ToString("N0");
        uiTowTotal.text = total.Tow.ToString("N0");
        uiDepotPurchasesLastMonth.text = lastMonth.DepotPurchases.ToString("N0");
        uiDepotPurchasesTotal.text = total.DepotPurchases.ToString("N0");
        uiDepotUpkeepLastMonth.text = lastMonth.DepotUpkeep.ToString("N0");
        uiDepotUpkeepTotal.text = total.DepotUpkeep.ToString("N0");
        uiDepotUpgradesLastMonth.text = lastMonth.DepotUpgrades.ToString("N0");
        uiDepotUpgradesTotal.text = total.DepotUpgrades.ToString("N0");
        uiHubPurchasesLastMonth.text = lastMonth.HubPurchases.ToString("N0");
        uiHubPurchasesTotal.text = total.HubPurchases.ToString("N0");
        uiHubUpkeepLastMonth.text = lastMonth.HubUpkeep.ToString("N0");
        uiHubUpkeepTotal.text = total.HubUpkeep.ToString("N0");
        uiHubUpgradesLastMonth.text = lastMonth.HubUpgrades.ToString("N0");
        uiHubUpgradesTotal.text = total.HubUpgrades.ToString("N0");
        uiDirtyActionsLastMonth.text = lastMonth.DirtyActions.ToString("N0");
        uiDirtyActionsTotal.text = total.DirtyActions.ToString("N0");
        uiCompanyPurchasesLastMonth.text = lastMonth.CompanyPurchases.ToString("N0");
        uiCompanyPurchasesTotal.text = total.CompanyPurchases.ToString("N0");
        uiSubsidiaryPurchasesLastMonth.text = lastMonth.SubsidiaryPurchases.ToString("N0");
        uiSubsidiaryPurchasesTotal.text = total.SubsidiaryPurchases.ToString("N0");
        // Sums the same 20 expense fields shown above, in a different order. The accumulator is
        // long. Adding an expense field means changing the display rows, this sum and the total
        // sum together.
        long expensesLastMonth = 0;
        expensesLastMonth += lastMonth.Drivers;
        expensesLastMonth += lastMonth.Managers;
        expensesLastMonth += lastMonth.LoansPaybacks;
        expensesLastMonth += lastMonth.DebetPaybacks;
        expensesLastMonth += lastMonth.DemandDetail;
        expensesLastMonth += lastMonth.Licences;
        expensesLastMonth += lastMonth.VehiclePurchases;
        expensesLastMonth += lastMonth.VehicleUpgrades;
        expensesLastMonth += lastMonth.VehicleRepairs;
        expensesLastMonth += lastMonth.Fuel;
        expensesLastMonth += lastMonth.Tow;
        expensesLastMonth += lastMonth.DepotPurchases;
        expensesLastMonth += lastMonth.DepotUpkeep;
        expensesLastMonth += lastMonth.DepotUpgrades;
        expensesLastMonth += lastMonth.DirtyActions;
        expensesLastMonth += lastMonth.CompanyPurchases;
        expensesLastMonth += lastMonth.SubsidiaryPurchases;
        expensesLastMonth += lastMonth.HubPurchases;
        expensesLastMonth += lastMonth.HubUpgrades;
        expensesLastMonth += lastMonth.HubUpkeep;
        // Same 20 fields as the last-month sum, taken from the all-time stats so both columns add
        // up the same categories.
        long expensesTotal = 0;
        expensesTotal += total.Drivers;
        expensesTotal += total.Managers;
        expensesTotal += total.LoansPaybacks;
        expensesTotal += total.DebetPaybacks;
        expensesTotal += total.DemandDetail;
        expensesTotal += total.Licences;
        expensesTotal += total.VehiclePurchases;
        expensesTotal += total.VehicleUpgrades;
        expensesTotal += total.VehicleRepairs;
        expensesTotal += total.Fuel;
        expensesTotal += total.Tow;
        expensesTotal += total.DepotPurchases;
        expensesTotal += total.DepotUpkeep;
        expensesTotal += total.DepotUpgrades;
        expensesTotal += total.DirtyActions;
        expensesTotal += total.CompanyPurchases;
        expensesTotal += total.SubsidiaryPurchases;
        expensesTotal += total.HubPurchases;
        expensesTotal += total.HubUpgrades;
        expensesTotal += total.HubUpkeep;
        // The totals are shown with the same N0 formatting as the individual rows.
        uiTotalExpensesLastMonth.text = expensesLastMonth.ToString("N0");
        uiTotalExpensesTotal.text = expensesTotal.ToString("N0");

        // Iterate income
        uiLoansTakenLastMonth.text = lastMonth.LoansTaken.ToString("N0");
        // Loans taken are listed as income here, while loan paybacks appear among the expenses.
        uiLoansTakenTotal.text = total.LoansTaken.ToString("N0");
        uiTickets2ClassLastMonth.text = lastMonth.Tickets2Class.ToString("N0");
        uiTickets2ClassTotal.text = total.Tickets2Class.ToString("N0");
        uiTickets1ClassLastMonth.text = lastMonth.Tickets1Class.ToString("N0");
        uiTickets1ClassTotal.text = total.Tickets1Class.ToString("N0");
        uiCargoLastMonth.text = lastMonth.Cargo.ToString("N0");
        uiCargoTotal.text = total.Cargo.ToString("N0");
        uiVehicleSalesLastMonth.text = lastMonth.VehicleSales.ToString("N0");
        uiVehicleSalesTotal.text = total.VehicleSales.ToString("N0");
        uiDepotSalesLastMonth.text = lastMonth.DepotSales.ToString("N0");
        uiDepotSalesTotal.text = total.DepotSales.ToString("N0");
        uiHubSalesLastMonth.text = lastMonth.HubSales.ToString("N0");
        uiHubSalesTotal.text = total.HubSales.ToString("N0");

        // Sums the 7 income fields displayed above: both ticket classes, cargo, vehicle, depot and
        // hub sales, and loans taken.
        long totalIncomeLastMonth = 0L;
        totalIncomeLastMonth += lastMonth.Tickets2Class;
        totalIncomeLastMonth += lastMonth.Tickets1Class;
        totalIncomeLastMonth += lastMonth.Cargo;
        totalIncomeLastMonth += lastMonth.VehicleSales;
        totalIncomeLastMonth += lastMonth.DepotSales;
        totalIncomeLastMonth += lastMonth.LoansTaken;
        totalIncomeLastMonth += lastMonth.HubSales;

        // Same 7 fields from the all-time stats, keeping the two income columns in step.
        long totalIncomeTotal = 0L;
        totalIncomeTotal += total.Tickets2Class;
        totalIncomeTotal += total.Tickets1Class;
        totalIncomeTotal += total.Cargo;
        totalIncomeTotal += total.VehicleSales;
        totalIncomeTotal += total.DepotSales;
        totalIncomeTotal += total.LoansTaken;
        totalIncomeTotal += total.HubSales;
        // Net income is not computed here; only the income and expense totals are displayed.
        uiTotalIncomeLastMonth.text = totalIncomeLastMonth.ToString("N0");
        uiTotalIncomeTotal.text = totalIncomeTotal.ToString("N0");
    }

    /// <summary>
    /// Callback handed to every ItemStatPlayer row. It applies one player's visibility to all six
    /// graphs at once, so a player is never shown in some graphs and hidden in others.
    /// </summary>
    internal void SetGraphVisible(int playerIndex, bool b)
    {
        transportedGraph.SetVisible(playerIndex, b);
        vehicleGraph.SetVisible(playerIndex, b);
        networthGraph.SetVisible(playerIndex, b);
        incomeGraph.SetVisible(playerIndex, b);
        expensesGraph.SetVisible(playerIndex, b);
        netIncomeGraph.SetVisible(playerIndex, b);
    }
}
