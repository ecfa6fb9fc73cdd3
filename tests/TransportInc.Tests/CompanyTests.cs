using System.Linq;
using UnityEngine;
using Xunit;

public class CompanyTests
{
    static Player Me => WorldView.Instance.Player;


    /// The player's own buses on a Berlin - Hamburg road route, bought as the shop and depot would.
    static Vehicle[] Buses(int count)
    {
        World.Instance.CheatAddMoney(Me, 1000000);
        Depot depot = World.Instance.BuyDepot(TravelType.Road, Game.City("Berlin"), Me);
        Connection connection = World.Instance.CreateConnection(new[] { Game.City("Berlin"), Game.City("Hamburg") }, TravelType.Road, Me);
        VehicleType bus = GameData.Data.Vehicles.Vehicles.First(v => v.TravelType == TravelType.Road && !v.Cargo);
        var buses = Enumerable.Range(0, count).Select(i => World.Instance.BuyVehicle(bus, connection)).ToArray();
        Assert.NotNull(depot);
        Assert.All(buses, Assert.NotNull);
        return buses;
    }

    [Fact]
    public void RenameCompanyFromItsMessageBox()
    {
        Game.StartFreePlay();
        Game.Run("call HUD ShowRenameCompanyMessageBox", "call InputField@uiName set_text \"Trans Alpina\"", "call RenameCompanyMessageBox Rename");
        Assert.Equal("Trans Alpina", Me.Name);
        Game.Run("call HUD ShowRenameCompanyMessageBox", "call InputField@uiName set_text Other", "call RenameCompanyMessageBox Close");
        Assert.Equal("Trans Alpina", Me.Name);
        Assert.Empty(Game.Run("find RenameCompanyMessageBox"));
    }

    [Fact]
    public void LoanTakenWithinTheMaximumPaidMonthlyAndPaidBack()
    {
        Game.StartFreePlay();
        Game.Run("call IconToggle@uiLoansToggle set_isOn true", "frames 2", "call Scroll@uiLoanAmountScroll set_CurrentValue 20000",
            "call Scroll@uiNumberOfPaymentsScroll set_CurrentValue 12", "call Loans AskForLoan");
        Assert.Equal(120000, Me.Money);
        Game.Run("call Scroll@uiLoanAmountScroll set_CurrentValue 9000000", "call Loans AskForLoan");
        Assert.Equal(120000, Me.Money);
        Loan loan = Assert.Single(Me.Loans);
        Assert.Contains("uiLoanAmount: 20,000", Game.Run("screen HUD/uiPanels"));
        long payment = loan.MonthPayment;
        Game.Run("call WorldView SetGameSpeed 4", "seconds 60");
        Assert.Equal(11, loan.RemainingPayments);
        Assert.Equal(120000 - payment, Me.Money);
        long rest = loan.RemainingToBePaid;
        Game.Run("call ItemLoan PayBack");
        Assert.Empty(Me.Loans);
        Assert.Equal(120000 - payment - rest, Me.Money);
        Assert.Empty(Game.Run("find ItemLoan"));
    }

    [Fact]
    public void LoansAreRefusedInTheTutorialAndWhereTheMissionForbidsThem()
    {
        Game.StartFreePlay();
        GameSettings settings = World.Instance.GameSettings;
        settings.mode = GameSettings.Mode.Career;
        settings.missionIndex = 0;
        Assert.False(World.Instance.TakeLoan(10000, 12, Me));
        settings.missionIndex = GameData.Data.Missions.ToList().FindIndex(m => !m.allowedLoans && m != GameData.Data.Missions[0]);
        Assert.True(settings.missionIndex > 0);
        Assert.False(World.Instance.TakeLoan(10000, 12, Me));
        settings.missionIndex = GameData.Data.Missions.ToList().FindIndex(m => m.allowedLoans && m != GameData.Data.Missions[0]);
        Assert.True(World.Instance.TakeLoan(10000, 12, Me));
        Assert.Equal(110000, Me.Money);
    }

    [Fact]
    public void DemandSurveyShowsTheDetailedDemandOfAStation()
    {
        Game.StartFreePlay();
        Game.Run("call WorldView Zoom -5", "call WorldView Zoom -5", "call WorldView Zoom -5", "call WorldView Zoom -5",
            "call WorldView OnStationClick StationView@Berlin Left", "frames 2");
        int price = World.Instance.DemandDetailPrice(Game.City("Berlin"), Game.City("Potsdam"), Demand.DemandPoor(Game.City("Berlin"), Game.City("Potsdam")), Demand.DemandPoor(Game.City("Potsdam"), Game.City("Berlin")), 0);
        Game.Run("call StationView@Potsdam BuyDemandDetailPoor");
        Assert.Equal(100000 - price, Me.Money);
        Assert.True(Me.HasDetailedDemnand(Game.City("Berlin"), Game.City("Potsdam"), 0));
        Assert.False(Me.HasDetailedDemnand(Game.City("Berlin"), Game.City("Potsdam"), 2));
        var potsdam = WorldView.Instance.StationViews.First(s => s.Station.Name == "Potsdam");
        Assert.True(((DemandView)typeof(StationView).GetField("demandPoor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(potsdam)).Detailed);
    }

    static void Offer(ItemCompany item, long amount)
    {
        ((Scroll)typeof(ItemCompany).GetField("uiScrollbar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(item)).CurrentValue = amount;
        item.Offer();
    }

    [Fact]
    public void BuyingAnOpponentCompanyHandsItsAssetsOverAfterTheDelay()
    {
        Game.StartFreePlay();
        Game.Run("call WorldView SetGameSpeed 4", "seconds 20");
        World.Instance.CheatAddMoney(Me, 900000);
        Game.Run("call IconToggle@uiCompaniesToggle set_isOn true", "frames 2");
        var items = Object.FindObjectsOfType<ItemCompany>();
        Player bought = items[0].Player, refused = items[1].Player;
        int vehicles = bought.Vehicles.Count, depots = bought.Depots.Count;
        Offer(items[0], 500000);
        Offer(items[1], 1000);
        Assert.Equal(1000000, Me.Money);
        Game.Run("seconds 10");
        Assert.Equal(500000, Me.TotalStats.CompanyPurchases);
        Assert.False(bought.IsPlaying);
        Assert.Equal(0, bought.Money);
        Assert.Empty(bought.Vehicles);
        Assert.Empty(bought.Depots);
        Assert.InRange(Me.Vehicles.Count, vehicles, vehicles + 3);
        Assert.InRange(Me.Depots.Count, depots, depots + 1);
        Assert.All(Me.Vehicles, v => Assert.Same(Me, v.Player));
        Assert.Equal(1, Me.CompaniesPurchased);
        Assert.True(refused.IsPlaying);
        Assert.Equal(1000, Me.GetPreviousOffer(refused));
        Assert.Equal(5, Object.FindObjectsOfType<ItemCompany>().Length);
        Assert.Contains("Your offer was", Game.Run("screen HUD/uiEventMessagePanel"));
    }

    [Fact]
    public void DirtyActionsAgainstAnOpponentVehicleCostTheirPriceAndReportTheirOutcome()
    {
        Game.StartFreePlay();
        Game.Run("call WorldView SetGameSpeed 4", "seconds 20", "call WorldView SelectCompetition CompetitionView", "call BottomPanel OpenWindow", "frames 2");
        Vehicle target = Object.FindObjectOfType<CompetitionVehicleWindow>().Vehicle;
        Assert.NotSame(Me, target.Player);
        int damage = (int)(GameData.Data.DirtyActions.DamageVehicle.PriceFactor * target.VehicleType.Price);
        Game.Run("call CompetitionVehicleWindow DamageVehicle");
        Assert.Equal(100000 - damage, Me.Money);
        Game.Run("call CompetitionVehicleWindow CloseRoad");
        Assert.Equal(100000 - damage - GameData.Data.DirtyActions.CloseRoad.Price, Me.Money);
        Game.Run("seconds 10");
        Assert.Matches("(Damage vehicle|Close road): (success|failed)", Game.Run("screen HUD/uiEventMessagePanel"));
    }

    [Fact]
    public void DirtyActionsAreRefusedWithoutTheMoney()
    {
        Game.StartFreePlay();
        Game.Run("call WorldView SetGameSpeed 4", "seconds 20");
        Depot depot = World.Instance.Players.Where(p => p != Me).SelectMany(p => p.Depots).First();
        World.Instance.CheatAddMoney(Me, -Me.Money + 10);
        World.Instance.DamageDepot(depot, Me);
        World.Instance.CrashVehicle(depot.Player.Vehicles[0], Me);
        Assert.Equal(10, Me.Money);
        World.Instance.CheatAddMoney(Me, 1000000);
        World.Instance.DamageDepot(depot, Me);
        Assert.Equal(1000010 - GameData.Data.DirtyActions.DamageDepot.Price, Me.Money);
    }

    [Fact]
    public void DriversSalaryMoodStrikeAndItsEnd()
    {
        Game.StartFreePlay();
        Buses(3);
        Game.Run("call IconToggle@uiDriversToggle set_isOn true", "frames 2", "call DriverGroup SetDriversSalary 2500");
        Assert.Equal(1, Me.DriversMood(TravelType.Road));
        Assert.Contains("Road/uiTotalSalary: 7,500", Game.Run("screen HUD/uiPanels"));
        Game.Run("call DriverGroup SetDriversSalary 100");
        Assert.Equal(-1, Me.DriversMood(TravelType.Road));
        long before = Me.TotalStats.Drivers;
        Game.Run("call DriverGroup EndStrike");
        Assert.Equal(before, Me.TotalStats.Drivers);
        Game.Run("call WorldView SetGameSpeed 4");
        Random.InitState(7);
        for (int i = 0; i < 60 && !Me.IsStrike(TravelType.Road); i++)
            Game.Run("seconds 10");
        Assert.True(Me.IsStrike(TravelType.Road));
        int cost = Me.EndStrikeCost(TravelType.Road);
        Assert.Equal(Me.Vehicles.Count * (int)GameData.Data.BusDrivers.StrikePayoff, cost);
        Assert.Contains("uiEndStrikeCost: " + cost.ToString("N0"), Game.Run("screen HUD/uiPanels"));
        before = Me.TotalStats.Drivers;
        Game.Run("call DriverGroup EndStrike");
        Assert.False(Me.IsStrike(TravelType.Road));
        Assert.Equal(before + cost, Me.TotalStats.Drivers);
    }

    [Fact]
    public void ManagerOfficeTakesVehiclesAndSendsThemBackFromRepair()
    {
        Game.StartFreePlay();
        Vehicle[] buses = Buses(2);
        Game.Run("call IconToggle@uiManagersToggle set_isOn true", "frames 2", "call ManagersPanel#0 AssignAll");
        Assert.Null(Me.GetManager(TravelType.Road));
        long before = Me.Money;
        Game.Run("call ManagersPanel#0 BuyOffice", "call ManagersPanel#0 AssignAll", "call ManagersPanel#0 SetAutoAssign true", "call AllManagers SetRepairValue 95");
        Manager manager = Me.GetManager(TravelType.Road);
        Assert.Equal(before - GameData.Data.GetManagerData(TravelType.Road).OfficePrice, Me.Money);
        Assert.Equal(buses, manager.Vehicles);
        Assert.True(manager.AutoAssign);
        Assert.Equal(0.95f, manager.RepairThreshold, 3);
        Assert.Equal(2, Game.Run("screen HUD/uiPanels").Split('\n').Count(l => l.Contains("Tab1/uiContent") && l.Contains("uiRepairThresholdText")));
        Game.Run("frames 2");
        Depot depot = Me.Depots[0];
        foreach (Vehicle bus in buses)
            World.Instance.SendVehicleToDepot(bus, depot, true);
        Game.Run("call WorldView SetGameSpeed 4");
        for (int i = 0; i < 20 && buses.Any(b => b.GetDepot != null); i++)
            Game.Run("seconds 10");
        Assert.All(buses, b => Assert.Null(b.GetDepot));
        Assert.All(buses, b => Assert.NotNull(b.CurrentConnection));
    }

    [Fact]
    public void SubsidiaryBoughtForAStationCountrySetUpUpgradedGivenVehiclesAndSold()
    {
        Game.StartFreePlay();
        Vehicle[] buses = Buses(2);
        Game.Run("call WorldView Zoom -5", "call WorldView Zoom -5", "call WorldView Zoom -5", "call WorldView Zoom -5", "call WorldView SelectStation StationView@Berlin", "frames 2",
            "call StationBottomPanel BuildRoadSubsidiary", "call BuySubsidiaryMessageBox Buy", "call StationBottomPanel BuildRoadSubsidiary", "call BuySubsidiaryMessageBox Buy");
        Subsidiary subsidiary = Assert.Single(Me.Subsidiaries);
        Assert.Equal(Game.City("Berlin").Country, Assert.Single(subsidiary.Countries));
        string row = Game.Run("call IconToggle@uiSubsidiariesToggle set_isOn true", "frames 2", "screen HUD/uiPanels/uiSubsidiaries");
        Assert.Contains("uiUpkeep: 2,000", row);
        Assert.Contains("uiRegions: 1", row);
        Game.Run("call ItemSubsidiary OpenWindow", "frames 2", "call SubsidiaryWindow SetMonthlyResources 5000", "call SubsidiaryWindow SetResearchLimit 3000", "call SubsidiaryWindow Upgrade");
        Assert.Equal(5000, subsidiary.DemandBudget);
        Assert.Equal(3000, subsidiary.MaxDemandPrice);
        Assert.Equal(1, subsidiary.Upgrades);
        Game.Run("drag VehicleView#0 SubsidiaryWindow", "drag VehicleView#1 SubsidiaryWindow");
        Assert.Contains("uiVehicleCount: 2/15", Game.Run("screen HUD/windowParent"));
        // Selecting a subsidiary ends the editing of its regions begun in the window, and the cities take clicks again.
        Game.Run("call SubsidiaryWindow EditRegions true", "call ItemSubsidiary Select true");
        Assert.Null(WorldView.Instance.EditedSubsidiary);
        Assert.All(WorldView.Instance.StationViews, s => Assert.True(s.Interactable));
        Game.Run("call WorldView SetGameSpeed 4", "seconds 10");
        Assert.All(buses, b => Assert.Same(subsidiary, b.Subsidiary));
        Game.Run("call SubsidiaryWindow Sell");
        Assert.Empty(Me.Subsidiaries);
        Assert.All(buses, b => Assert.Null(b.Subsidiary));
        Assert.Empty(Game.Run("find SubsidiaryWindow"));
        Assert.Empty(Game.Run("frames 1", "find ItemSubsidiary"));
    }
}
