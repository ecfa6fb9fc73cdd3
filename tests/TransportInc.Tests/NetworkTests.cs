/*
 * Drives free-play games through their UI and then checks the world model, covering licences,
 * vehicle purchases and moves, pricing, depots, routes, keyboard shortcuts and hubs. Input comes
 * from Game.Run command strings and from direct calls on WorldView and HUD. The static helpers
 * find station views by city name, click them, read the error text and set the player's private
 * money field. Most tests begin from StartWithDepotAndRoute, so their money checks count from the
 * balance that helper leaves. Frames are run between steps and before screen reads, so the views
 * have caught up with the world.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// The player is read again on each use, so it always belongs to the game the current test
    /// started.
    /// </summary>
    static Player Player => WorldView.Instance.Player;
    /// <summary>
    /// First throws if no station view has that exact name, so a misspelt city fails the test at
    /// once.
    /// </summary>
    static StationView View(string name) => WorldView.Instance.StationViews.First(s => s.Station.Name == name);
    static void Click(string city) => WorldView.Instance.OnStationClick(View(city), PointerEventData.InputButton.Left);
    /// <summary>
    /// Writes the private field directly by reflection, so the balance becomes exactly the given
    /// value and raises no transaction. If the field is renamed, GetField returns null and the test
    /// fails with a NullReferenceException.
    /// </summary>
    static void SetMoney(long money) => typeof(Player).GetField("money", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Player, money);
    /// <summary>
    /// Returns the HUD error text as the screen command prints it, so callers assert with Contains
    /// rather than Equals.
    /// </summary>
    static string Error => Game.Run("screen HUD/uiErrorText");

    /// France start with a road depot in Paris and the road route Paris - Reims (Reims is Paris's nearest city, so the two always have demand), made through the station's bottom panel.
    static Connection StartWithDepotAndRoute()
    {
        // The steps must run in this order: the depot is bought and its message box confirmed,
        // then route creation starts from the selected Paris station and waits for a clicked
        // destination.
        Game.StartFreePlay("France");
        WorldView.Instance.SelectStation(View("Paris"));
        Game.Run("call StationBottomPanel BuyRoadDepot", "call BuyDepotMessageBox Buy", "call StationBottomPanel CreateRoadConnection");
        Click("Reims");
        Game.Run("frames 1");
        // Single fails on zero or several routes, so the helper also proves that exactly one route
        // was made.
        return World.Instance.Connections.Single(c => c.Player == Player);
    }

    /// Opens the shop and drags the item of the vehicle type onto the component, as a player does.
    static void DragFromShop(string typeName, string onto)
    {
        Game.Run("call IconToggle@uiShopToggle set_isOn true", "frames 2");
        // Scans ItemShop#0 to ItemShop#19 for the vehicle type's name. First throws if none of
        // these 20 items matches.
        Game.Run("drag ItemShop#" + Enumerable.Range(0, 20).First(i => Game.Run("get ItemShop#" + i + " VehicleType.Name").Trim() == typeName) + " " + onto);
    }

    /// Opens the shop, buys a vehicle of the type through ItemShop.Buy and picks the route from its popup.
    static void BuyFromShopOntoRoute(string typeName)
    {
        // FindObjectsOfType returns only active objects, so the shop has to be open, and given two
        // frames, before its items can be found.
        Game.Run("call IconToggle@uiShopToggle set_isOn true", "frames 2");
        Object.FindObjectsOfType<ItemShop>().First(i => i.VehicleType.Name == typeName).Buy();
        // Takes the first popup button, which is the route, since the helper's game has one route.
        Object.FindObjectsOfType<Button>().First(b => b.name.StartsWith("itemPopupPrototype")).onClick.Invoke();
        Game.Run("frames 1");
    }

    [Fact]
    public void CountryLicenceIsBoughtFromTheCountryPanel()
    {
        Game.StartFreePlay("France");
        // The screen text shows the price with group separators, so the string match depends on
        // the formatting culture.
        string panel = Game.Run("call WorldView SelectCountry CountryView@Germany", "screen BottomPanel/uiCountry");
        Assert.Contains("uiLicencePrice: 38,000", panel);
        Game.Run("call CountryBottomPanel BuyLicense", "call BuyCountryLicenseMessageBox Buy", "frames 1");
        Assert.True(Player.IsCountryUnlocked(Game.City("Berlin").Country));
        // The panel's 38,000 and the 62,000 left add up to 100,000, the balance before the
        // purchase.
        Assert.Contains("uiMoney: 62,000", Game.Run("screen MoneyPanel"));
    }

    [Fact]
    public void CountryLicenceIsRefusedWhenMoneyIsShort()
    {
        Game.StartFreePlay("France");
        // One unit below the licence cost is the closest failing case, and the money must stay
        // exactly as set.
        long shortOf = Game.City("Zurich").Country.LicenseCost - 1;
        SetMoney(shortOf);
        Game.Run("call WorldView SelectCountry CountryView@Switzerland", "call CountryBottomPanel BuyLicense", "call BuyCountryLicenseMessageBox Buy");
        Assert.False(Player.IsCountryUnlocked(Game.City("Zurich").Country));
        Assert.Equal(shortOf, Player.Money);
        Assert.Contains("Not enough money", Error);
    }

    [Fact]
    public void TrainLicenceIsBoughtAndThePlaneLicenceRefusedWithoutMoney()
    {
        Game.StartFreePlay("France");
        // Planes are tried first with the starting balance and refused, so the error text and the
        // unchanged flag come from that refusal.
        Game.Run("call IconToggle@uiShopToggle set_isOn true", "frames 2", "call Shop UnlockPlanes");
        Assert.False(Player.UnlockedAir);
        Assert.Contains("Not enough money", Error);
        // Before the train licence the shop lists no trainList items, and afterwards it does, so
        // the UI rebuilds the shop when the licence changes.
        Assert.DoesNotContain("trainList", Game.Run("find ItemShop"));
        Game.Run("call Shop UnlockTrains", "frames 1");
        Assert.True(Player.UnlockedRails);
        Assert.Contains("uiTrainList/trainList/", Game.Run("find ItemShop"));
        // The train licence takes the whole balance, leaving exactly 0.
        Assert.Equal(0, Player.Money);
        SetMoney(600000);
        Game.Run("call Shop UnlockPlanes", "frames 1");
        Assert.True(Player.UnlockedAir);
        // 600,000 − 100,000: the plane licence costs 500,000.
        Assert.Equal(100000, Player.Money);
        Assert.DoesNotContain("uiPlaneLicence", Game.Run("screen HUD/uiPanels"));
    }

    [Fact]
    public void VehiclesAreBoughtIntoADepotAndOntoARoute()
    {
        Connection route = StartWithDepotAndRoute();
        Depot depot = Game.City("Paris").RoadDepot;
        HUD.Instance.ShowDepotWindow(depot);
        DragFromShop("CityBus", "DepotWindow");
        // A new bus in the depot was never repaired: the city shows no repaired-vehicle highlight.
        Assert.All(new[] { "uiRoadDepotHighlight", "uiRoadDepotHighlight2" },
            h => Assert.False(((GameObject)typeof(StationView).GetField(h, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View("Paris"))).activeSelf));
        BuyFromShopOntoRoute("Truck");
        Assert.Single(depot.Vehicles);
        Assert.Single(route.Vehicles);
        // 90,000 − 25,000 − 30,000 = 35,000: the bus into the depot and the truck onto the route
        // come out of the same balance.
        Assert.Equal(90000 - 25000 - 30000, Player.Money);
        // The depot window is read after a frame, so it already lists the new bus under its
        // generated name.
        Assert.Contains("Bus-001", Game.Run("frames 1", "screen HUD/windowParent/depotWindowPrototype(Clone)"));
    }

    [Fact]
    public void VehiclePurchaseChecksDepotCapacityAndMoney()
    {
        StartWithDepotAndRoute();
        HUD.Instance.ShowDepotWindow(Game.City("Paris").RoadDepot);
        foreach (string type in new[] { "CityBus", "CityBus", "Truck" })
            DragFromShop(type, "DepotWindow");
        // The two buses fill the depot, so the truck is refused for capacity, and two vehicles
        // remain.
        Assert.Equal(2, Player.Vehicles.Count);
        Assert.Contains("The depot is full", Error);
        // The coach goes onto the route rather than into the full depot, so the refusal it meets
        // is about money and not capacity.
        BuyFromShopOntoRoute("Coach");
        Assert.Equal(2, Player.Vehicles.Count);
        Assert.Contains("Not enough money", Error);
    }

    [Fact]
    public void VehiclesAreDraggedOntoARouteAnotherRouteAndADepot()
    {
        Connection first = StartWithDepotAndRoute();
        HUD.Instance.ShowConnectionWindow(first);
        DragFromShop("CityBus", "ConnectionWindow");
        Vehicle bus = Assert.Single(first.Vehicles);
        WorldView.Instance.SelectStation(View("Lyon"));
        Game.Run("call StationBottomPanel CreateRoadConnection");
        Click("Grenoble");
        HUD.Instance.ShowConnectionWindow(first);
        // The vehicle item is dragged from the first route's window onto the bottom panel, and the
        // popup click picks the target route.
        Game.Run("frames 1", "drag ItemVehicleConnection ConnectionBottomPanel", "click Button@itemPopupPrototype(Clone)", "frames 1");
        Assert.Empty(first.Vehicles);
        // The Lyon – Grenoble route is the player's latest connection, so Last finds it.
        Assert.Contains(bus, World.Instance.Connections.Last(c => c.Player == Player).Vehicles);
        Depot depot = Game.City("Paris").RoadDepot;
        HUD.Instance.ShowDepotWindow(depot);
        // Dragging the route vehicle item onto the depot window sends the bus back to the depot.
        Game.Run("frames 1", "drag ItemConnectionVehicleBP DepotWindow", "frames 1");
        Assert.Contains(bus, depot.Vehicles);
    }

    [Fact]
    public void AVehicleIsPricedRenamedUpgradedAndSold()
    {
        StartWithDepotAndRoute();
        BuyFromShopOntoRoute("CityBus");
        Vehicle bus = Player.Vehicles.Single();
        WorldView.Instance.SelectVehicle(WorldView.Instance.VehicleView(bus));
        // The typed 80 becomes 0.8 on PricePerKm2, so typed prices are hundredths. Price1Up moves
        // PricePerKm1 one step, and the test expects 0.51.
        Game.Run("frames 1", "type uiPricePoor 80", "call VehicleBottomPanel Price1Up");
        Assert.Equal(0.8f, bus.PricePerKm2, 3);
        Assert.Equal(0.51f, bus.PricePerKm1, 3);
        HUD.Instance.ShowVehicleWindow(bus);
        WorldView.Instance.Deselect();
        // With the vehicle window open and nothing selected, the typed fields set both prices:
        // poor goes to PricePerKm2 (30 → 0.3) and rich goes to PricePerKm1 (70 → 0.7).
        Game.Run("frames 1", "type uiPricePoor 30", "type uiPriceRich 70");
        Assert.Equal(0.3f, bus.PricePerKm2, 3);
        Assert.Equal(0.7f, bus.PricePerKm1, 3);
        Game.Run("call VehicleWindow Rename");
        // The rename box's input field is written directly and then confirmed through the box's
        // Rename call.
        Object.FindObjectOfType<RenameVehicleMessageBox>().GetComponentInChildren<InputField>().text = "Paris Express";
        Game.Run("call RenameVehicleMessageBox Rename", "call ItemVehicleUpgrade#1 Upgrade", "frames 1");
        Assert.Equal("Paris Express", bus.Name);
        Assert.Equal(100, bus.Speed);
        // 90,000 − 25,000 − 6,000 = 59,000, so the upgrade through ItemVehicleUpgrade#1 cost 6,000
        // and set the speed to 100.
        Assert.Equal(90000 - 25000 - 6000, Player.Money);
        WorldView.Instance.SelectVehicle(WorldView.Instance.VehicleView(bus));
        Game.Run("call VehicleBottomPanel SellVehicle", "call SellVehicleMessageBox Sell", "frames 1");
        Assert.Empty(Player.Vehicles);
        // The balance before the sale was 59,000, so any sale price lifts it above that.
        Assert.True(Player.Money > 59000);
    }

    [Fact]
    public void ADepotIsUpgradedAndSoldOnlyWhenEmpty()
    {
        StartWithDepotAndRoute();
        Depot depot = Game.City("Paris").RoadDepot;
        HUD.Instance.ShowDepotWindow(depot);
        DragFromShop("CityBus", "DepotWindow");
        // A new bus in the depot was never repaired: the city shows no repaired-vehicle highlight.
        Assert.All(new[] { "uiRoadDepotHighlight", "uiRoadDepotHighlight2" },
            h => Assert.False(((GameObject)typeof(StationView).GetField(h, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View("Paris"))).activeSelf));
        Game.Run("frames 1", "call DepotWindow UpgradeCapacity", "call DepotWindow UpgradeMaintenance", "frames 1");
        // The same depot once held only two vehicles, and one capacity upgrade takes it to 4,
        // shown as 1/4 with the bus inside.
        Assert.Equal(4, depot.Capacity);
        Assert.Contains("uiCapacity: 1/4", Game.Run("screen HUD/windowParent/depotWindowPrototype(Clone)"));
        // 90,000 − 25,000 − 10,000: the capacity and maintenance upgrades together cost 10,000.
        Assert.Equal(90000 - 25000 - 10000, Player.Money);
        Game.Run("call DepotWindow SellDepot", "call SellDepotMessageBox Sell");
        // Selling is refused while the bus is in the depot, so the same depot object is still on
        // the city.
        Assert.Same(depot, Game.City("Paris").RoadDepot);
        // Once the bus is sold through ItemDepot#0 the depot is empty, and the same two sell calls
        // now remove it.
        Game.Run("call ItemDepot#0 Sell", "call SellVehicleMessageBox Sell", "call DepotWindow SellDepot", "call SellDepotMessageBox Sell", "frames 1");
        Assert.Null(Game.City("Paris").RoadDepot);
        Assert.Empty(Player.Depots);
    }

    [Fact]
    public void ARouteIsCreatedEditedAndDeleted()
    {
        Connection route = StartWithDepotAndRoute();
        Assert.Contains("Paris - Reims", Game.Run("screen BottomPanel/uiConnection"));
        HUD.Instance.ShowConnectionWindow(route);
        Game.Run("frames 1", "call ConnectionWindow AddStationMode true");
        Click("Marseille");
        // The added station is appended, giving [Paris, Reims, Marseille]. The first item toggle
        // selects Paris, and MoveStationDown swaps it with Reims, giving [Reims, Paris,
        // Marseille]. RemoveStation then removes the still-selected Paris.
        Game.Run("call ConnectionWindow AddStationMode false", "frames 1", "call Toggle@itemStationPrototype(Clone) set_isOn true", "call ConnectionWindow MoveStationDown", "frames 1");
        Assert.Equal(new[] { "Reims", "Paris", "Marseille" }, route.Stations.Select(s => s.Name));
        Game.Run("call ConnectionWindow RemoveStation", "frames 1");
        Assert.Equal(new[] { "Reims", "Marseille" }, route.Stations.Select(s => s.Name));
        Game.Run("call ConnectionWindow DeleteConnection", "frames 1");
        Assert.DoesNotContain(route, World.Instance.Connections);
        // Deleting the route also removes its view, and the later check on view names relies on
        // this list being empty.
        Assert.Empty(WorldView.Instance.ConnectionViews);

        // A balance of 2,000,000 is enough for both the train and plane licences and the two
        // country licences below.
        SetMoney(2000000);
        Game.Run("call IconToggle@uiShopToggle set_isOn true", "frames 2", "call Shop UnlockTrains", "call Shop UnlockPlanes");
        // Dublin is excluded so that the air route joins two different airports.
        Station airport = World.Instance.Stations.First(s => s.HasAirport && s.Name != "Dublin");
        World.Instance.BuyCountryLicense(airport.Country, Player);
        World.Instance.BuyCountryLicense(Game.City("Dublin").Country, Player);
        WorldView.Instance.SelectStation(View("Paris"));
        Game.Run("call StationBottomPanel CreateRailConnection", "key LeftShift");
        Click("Marseille");
        // Cancelling after one click ends the edit, so each route has exactly two stations.
        WorldView.Instance.CancelEditConnection();
        WorldView.Instance.SelectStation(View(airport.Name));
        Game.Run("call StationBottomPanel CreateAirConnection", "key LeftShift");
        Click("Dublin");
        WorldView.Instance.CancelEditConnection();
        Game.Run("frames 1");
        Assert.Equal(new[] { "Paris - Marseille", airport.Name + " - Dublin" }, WorldView.Instance.ConnectionViews.Select(v => v.name));
    }

    [Fact]
    public void KeysBuyAndOpenTheDepotStartARouteAndDeleteItUnlessVehiclesRunOnIt()
    {
        Game.StartFreePlay("France");
        WorldView.Instance.SelectStation(View("Paris"));
        // With no depot, R opens the buy prompt. After the purchase, R opens the depot window, and
        // Q starts a road route from the selected Paris.
        Game.Run("key R", "call BuyDepotMessageBox Buy", "key R", "key Q");
        Assert.Contains("depotWindowPrototype", Game.Run("find DepotWindow"));
        Click("Reims");
        // Delete removes a route that has no vehicles.
        Game.Run("frames 1", "key Delete", "frames 1");
        Assert.DoesNotContain(World.Instance.Connections, c => c.Player == Player);
        WorldView.Instance.SelectStation(View("Paris"));
        Game.Run("key Q");
        Click("Reims");
        BuyFromShopOntoRoute("CityBus");
        // After five seconds the bus is running on the route, so Delete is refused and the route
        // stays.
        Game.Run("seconds 5", "key Delete", "frames 1");
        Assert.Single(World.Instance.Connections, c => c.Player == Player);
    }

    [Fact]
    public void RoutesAreRefusedIntoALockedCountryOrWhereNothingLinksTheCities()
    {
        Game.StartFreePlay("France");
        WorldView.Instance.SelectStation(View("Lyon"));
        Game.Run("call StationBottomPanel CreateRoadConnection");
        Click("Munich");
        // The Munich attempt runs before any licence is bought. Ireland's licence is then bought,
        // so the Dublin attempt below is refused for another reason.
        Game.Run("call WorldView CancelEditConnection", "call WorldView SelectCountry CountryView@Ireland", "call CountryBottomPanel BuyLicense", "call BuyCountryLicenseMessageBox Buy");
        WorldView.Instance.SelectStation(View("Lyon"));
        Game.Run("call StationBottomPanel CreateRoadConnection");
        Click("Dublin");
        Game.Run("call WorldView CancelEditConnection", "frames 1");
        Assert.DoesNotContain(World.Instance.Connections, c => c.Player == Player);
        // Calling the world directly shows that a rail route between the same two cities is
        // refused as well, by a null return.
        Assert.Null(World.Instance.CreateConnection(new[] { Game.City("Lyon"), Game.City("Dublin") }, TravelType.Rail, Player));
    }

    [Fact]
    public void AHubIsBoughtLinkedUpgradedAndSold()
    {
        Game.StartFreePlay("France");
        WorldView.Instance.SelectStation(View("Lyon"));
        Game.Run("call StationBottomPanel BuildHub", "call BuyHubMessageBox Buy", "frames 1");
        Hub hub = Game.City("Lyon").Hub;
        Assert.NotNull(hub);
        HUD.Instance.ShowHubWindow(hub);
        // UpgradeCapacity takes the hub to 4. ItemHub Add then takes its two stations from the
        // next two city clicks.
        Game.Run("frames 1", "call HubWindow UpgradeCapacity", "call ItemHub Add");
        Click("Paris");
        Click("Marseille");
        Game.Run("call IconToggle@uiConnectionsToggle set_isOn true", "frames 2");
        Assert.Equal(4, hub.Capacity);
        Assert.Contains("uiStations: Paris - Marseille", Game.Run("screen HUD/windowParent/hubWindowPrototype(Clone)"));
        // The connections panel lists the hub with one connection after the Paris and Marseille
        // clicks.
        Assert.Contains("uiListHub/uiItemHubPrototype(Clone)/uiConnectionCount: 1", Game.Run("screen HUD/uiPanels"));
        Game.Run("call ItemHub#0 Remove", "frames 1");
        Assert.Empty(hub.Items);
        Game.Run("call HubWindow SellHub", "call SellHubMessageBox Sell", "frames 1");
        Assert.Null(Game.City("Lyon").Hub);
        Assert.Empty(Player.Hubs);
    }
}
