/*
 * Keeps three HUD lists of the local player's vehicles, one each for road, rail and air, in step
 * with the world and ordered by a sort key that each list chooses for itself. Start fills the
 * lists from the world and subscribes to vehicle add and remove events. AddVehicle spawns a row
 * from the prototype under the matching container and re-sorts, and RemoveVehicle destroys the row
 * and shows the empty placeholder once nothing is left. A list is re-sorted when its sort toggle
 * changes, when a balance changes, when a broken-vehicle event comes or goes, and when a row calls
 * Resort. Broken-vehicle events also light the tab highlights, and OnDestroy undoes every
 * subscription made in Start and AddVehicle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Vehicles : MonoBehaviour
{
    /// <summary>
    /// Sort keys. Each travel type keeps its own key, and Date is the default value of a fresh
    /// field.
    /// </summary>
    private enum SortBy
    {
        Date,
        Profit,
        ProfitMonth,
        Type,
        Broken
    }

    [SerializeField]
    private VehiclesItemVehicle uiItemPrototype;
    [SerializeField]
    private Transform uiListRoad;
    [SerializeField]
    private Transform uiListRail;
    [SerializeField]
    private Transform uiListAir;
    [SerializeField]
    private GameObject uiNoRoadItems;
    [SerializeField]
    private GameObject uiNoRailItems;
    [SerializeField]
    private GameObject uiNoAirItems;
    [SerializeField]
    private TabToggle uiTrainTab;
    [SerializeField]
    private TabToggle uiPlaneTab;

    [SerializeField]
    private GameObject uiRoadTabHighlight;
    [SerializeField]
    private GameObject uiRailTabHighlight;
    [SerializeField]
    private GameObject uiAirTabHighlight;

    /// <summary>
    /// One list per travel type, holding the rows spawned under the matching container. Sort keeps
    /// each list's order equal to the sibling order of its rows.
    /// </summary>
    private List<VehiclesItemVehicle> roadList = new List<VehiclesItemVehicle>();
    private List<VehiclesItemVehicle> railList = new List<VehiclesItemVehicle>();
    private List<VehiclesItemVehicle> airList = new List<VehiclesItemVehicle>();

    /// <summary>
    /// These fields are never initialised, so every list starts sorted by Date.
    /// </summary>
    private SortBy roadSortBy;
    private SortBy railSortBy;
    private SortBy airSortBy;

    /// <summary>
    /// The single row whose selection highlight is shown. Unity's null check treats a destroyed row
    /// as false in HighlightVehicle.
    /// </summary>
    private VehiclesItemVehicle highlightedVehicle;

    void Start()
    {
        // Vehicles that already exist are added before subscribing, so each one gets exactly one
        // row. Each AddVehicle call re-sorts its list.
        foreach (Vehicle vehicle in World.Instance.Vehicles)
        {
            AddVehicle(vehicle);
        }
        World.Instance.OnVehicleAdded += AddVehicle;
        World.Instance.OnVehicleRemoved += RemoveVehicle;

        // The train and plane tabs stop taking clicks when the game settings disallow those
        // vehicles. The road tab is left untouched.
        uiTrainTab.interactable = World.Instance.GameSettings.allowedTrains;
        uiPlaneTab.interactable = World.Instance.GameSettings.allowedPlanes;

        // Events that are already active are replayed, so vehicles that were broken before the
        // panel opened still light their tab.
        foreach (GameEvent gameEvent in GameEvent.Events)
        {
            AddEvent(gameEvent);
        }
        GameEvent.OnEventCreate += AddEvent;
        GameEvent.OnEventDestroy += RemoveEvent;
    }

    /// <summary>
    /// Each vehicle's balance handler is removed by walking the lists. Otherwise the vehicles would
    /// keep calling Sort on this destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        World.Instance.OnVehicleAdded -= AddVehicle;
        World.Instance.OnVehicleRemoved -= RemoveVehicle;
        GameEvent.OnEventCreate -= AddEvent;
        GameEvent.OnEventDestroy -= RemoveEvent;

        foreach (VehiclesItemVehicle item in roadList)
        {
            item.Vehicle.OnBalanceTotalChanged -= CheckRoadSort;
        }
        foreach (VehiclesItemVehicle item in railList)
        {
            item.Vehicle.OnBalanceTotalChanged -= CheckRailSort;
        }
        foreach (VehiclesItemVehicle item in airList)
        {
            item.Vehicle.OnBalanceTotalChanged -= CheckAirSort;
        }
    }

    /// <summary>
    /// Rows call this when a balance changes. totalBalance tells which balance changed: true means
    /// the total, which matches Profit, and false means the monthly balance, which matches
    /// ProfitMonth. activated forces a sort whatever the key. For example, if rail is sorted by
    /// ProfitMonth, a total change does not sort but a monthly change does.
    /// </summary>
    public void Resort(TravelType travelType, bool totalBalance, bool activated)
    {
        switch (travelType)
        {
            case TravelType.Road:
                if (activated || roadSortBy == (totalBalance ? SortBy.Profit : SortBy.ProfitMonth))
                {
                    Sort(roadList, roadSortBy);
                }
                break;
            case TravelType.Rail:
                if (activated || railSortBy == (totalBalance ? SortBy.Profit : SortBy.ProfitMonth))
                {
                    Sort(railList, railSortBy);
                }
                break;
            case TravelType.Air:
                if (activated || airSortBy == (totalBalance ? SortBy.Profit : SortBy.ProfitMonth))
                {
                    Sort(airList, airSortBy);
                }
                break;
        }
    }

    /// <summary>
    /// Only broken-vehicle events count here, and only for vehicles that belong to the local player
    /// and to no subsidiary. Such an event lights its tab and re-sorts the list if that list is
    /// sorted by Broken.
    /// </summary>
    private void AddEvent(GameEvent gameEvent)
    {
        if (gameEvent is Vehicle.BrokenVehicleEvent)
        {
            Vehicle vehicle = (gameEvent as Vehicle.BrokenVehicleEvent).Vehicle;
            if (vehicle.Player == WorldView.Instance.Player && vehicle.Subsidiary == null)
            {
                TravelType travelType = vehicle.TravelType;
                SetHighlightVisible(travelType, true);
                switch (travelType)
                {
                    case TravelType.Road:
                        if (roadSortBy == SortBy.Broken)
                        {
                            Sort(roadList, roadSortBy);
                        }
                        break;
                    case TravelType.Rail:
                        if (railSortBy == SortBy.Broken)
                        {
                            Sort(railList, railSortBy);
                        }
                        break;
                    case TravelType.Air:
                        if (airSortBy == SortBy.Broken)
                        {
                            Sort(airList, airSortBy);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The tab highlight cannot just be switched off, because other vehicles of the same type may
    /// still be broken. All current events are rescanned and all three highlights recomputed. For
    /// example, with two broken rail vehicles, ending one event leaves the rail highlight on as
    /// long as the other event is still listed.
    /// </summary>
    private void RemoveEvent(GameEvent gameEvent)
    {
        if (gameEvent is Vehicle.BrokenVehicleEvent && (gameEvent as Vehicle.BrokenVehicleEvent).Vehicle.Player == WorldView.Instance.Player)
        {
            bool road = false;
            bool rail = false;
            bool air = false;
            foreach (GameEvent usedEvent in GameEvent.Events)
            {
                if (usedEvent is Vehicle.BrokenVehicleEvent && (usedEvent as Vehicle.BrokenVehicleEvent).Vehicle.Player == WorldView.Instance.Player && (usedEvent as Vehicle.BrokenVehicleEvent).Vehicle.Subsidiary == null)
                {
                    switch ((usedEvent as Vehicle.BrokenVehicleEvent).Vehicle.TravelType)
                    {
                        case TravelType.Road:
                            road = true;
                            break;
                        case TravelType.Rail:
                            rail = true;
                            break;
                        case TravelType.Air:
                            air = true;
                            break;
                    }
                }
            }
            uiRoadTabHighlight.SetActive(road);
            uiRailTabHighlight.SetActive(rail);
            uiAirTabHighlight.SetActive(air);

            switch ((gameEvent as Vehicle.BrokenVehicleEvent).Vehicle.TravelType)
            {
                case TravelType.Road:
                    if (roadSortBy == SortBy.Broken)
                    {
                        Sort(roadList, roadSortBy);
                    }
                    break;
                case TravelType.Rail:
                    if (railSortBy == SortBy.Broken)
                    {
                        Sort(railList, railSortBy);
                    }
                    break;
                case TravelType.Air:
                    if (airSortBy == SortBy.Broken)
                    {
                        Sort(airList, airSortBy);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Shows or hides the highlight of a single tab. It is only called from AddEvent, and only to
    /// turn a highlight on.
    /// </summary>
    private void SetHighlightVisible(TravelType travelType, bool visible)
    {
        switch (travelType)
        {
            case TravelType.Road:
                uiRoadTabHighlight.SetActive(visible);
                break;
            case TravelType.Rail:
                uiRailTabHighlight.SetActive(visible);
                break;
            case TravelType.Air:
                uiAirTabHighlight.SetActive(visible);
                break;
        }
    }

    /// <summary>
    /// Vehicles of other players are ignored. The switch picks the container, the empty
    /// placeholder, the list and the sort key for the vehicle's travel type, and subscribes that
    /// list's balance handler.
    /// </summary>
    private void AddVehicle(Vehicle vehicle)
    {
        if (vehicle.Player == WorldView.Instance.Player)
        {
            Transform list = null;
            GameObject noItems = null;
            List<VehiclesItemVehicle> vehicles = null;
            SortBy sortBy = SortBy.Date;
            switch (vehicle.VehicleType.TravelType)
            {
                case TravelType.Road:
                    list = uiListRoad;
                    noItems = uiNoRoadItems;
                    vehicles = roadList;
                    sortBy = roadSortBy;
                    vehicle.OnBalanceTotalChanged += CheckRoadSort;
                    break;
                case TravelType.Rail:
                    list = uiListRail;
                    noItems = uiNoRailItems;
                    vehicles = railList;
                    sortBy = railSortBy;
                    vehicle.OnBalanceTotalChanged += CheckRailSort;
                    break;
                case TravelType.Air:
                    list = uiListAir;
                    noItems = uiNoAirItems;
                    vehicles = airList;
                    sortBy = airSortBy;
                    vehicle.OnBalanceTotalChanged += CheckAirSort;
                    break;
            }

            // The row is parented to the list's container, so its sibling index can later be set
            // by Sort.
            VehiclesItemVehicle vehiclesItem = Instantiate(uiItemPrototype, list);
            vehiclesItem.Setup(vehicle, this);
            vehicles.Add(vehiclesItem);
            noItems.SetActive(false);

            // The whole list is sorted again, so the new row moves to its place under the current
            // key.
            Sort(vehicles, sortBy);
        }
    }

    /// <summary>
    /// Reverses AddVehicle: it unsubscribes the balance handler and removes the first row bound to
    /// this vehicle.
    /// </summary>
    private void RemoveVehicle(Vehicle vehicle)
    {
        if (vehicle.Player == WorldView.Instance.Player)
        {
            GameObject noItems = null;
            List<VehiclesItemVehicle> vehicles = null;
            TravelType travelType = vehicle.VehicleType.TravelType;
            switch (travelType)
            {
                case TravelType.Road:
                    noItems = uiNoRoadItems;
                    vehicles = roadList;
                    vehicle.OnBalanceTotalChanged -= CheckRoadSort;
                    break;
                case TravelType.Rail:
                    noItems = uiNoRailItems;
                    vehicles = railList;
                    vehicle.OnBalanceTotalChanged -= CheckRailSort;
                    break;
                case TravelType.Air:
                    noItems = uiNoAirItems;
                    vehicles = airList;
                    vehicle.OnBalanceTotalChanged -= CheckAirSort;
                    break;
            }

            // The break right after RemoveAt matters: the count was cached before the loop, and
            // the removal shifts later indexes down.
            for (int i = 0, count = vehicles.Count; i < count; i++)
            {
                if (vehicles[i].Vehicle == vehicle)
                {
                    Destroy(vehicles[i].gameObject);
                    vehicles.RemoveAt(i);
                    break;
                }
            }

            // The placeholder appears only once the last row of this type is gone.
            noItems.SetActive(vehicles.Count == 0);
        }
    }

    /// <summary>
    /// These handlers take the toggle's new state. Calls with false are ignored, so only the option
    /// being switched on changes the key and re-sorts the list.
    /// </summary>
    public void RoadSortByDate(bool b)
    {
        if (b)
        {
            roadSortBy = SortBy.Date;
            Sort(roadList, roadSortBy);
        }
    }

    public void RoadSortByProfit(bool b)
    {
        if (b)
        {
            roadSortBy = SortBy.Profit;
            Sort(roadList, roadSortBy);
        }
    }

    public void RoadSortByProfitMonth(bool b)
    {
        if (b)
        {
            roadSortBy = SortBy.ProfitMonth;
            Sort(roadList, roadSortBy);
        }
    }

    public void RoadSortByType(bool b)
    {
        if (b)
        {
            roadSortBy = SortBy.Type;
            Sort(roadList, roadSortBy);
        }
    }

    public void RoadSortByBroken(bool b)
    {
        if (b)
        {
            roadSortBy = SortBy.Broken;
            Sort(roadList, roadSortBy);
        }
    }

    /// <summary>
    /// The rail handlers repeat the road pattern for railList and railSortBy.
    /// </summary>
    public void RailSortByDate(bool b)
    {
        if (b)
        {
            railSortBy = SortBy.Date;
            Sort(railList, railSortBy);
        }
    }

    public void RailSortByProfit(bool b)
    {
        if (b)
        {
            railSortBy = SortBy.Profit;
            Sort(railList, railSortBy);
        }
    }

    public void RailSortByProfitMonth(bool b)
    {
        if (b)
        {
            railSortBy = SortBy.ProfitMonth;
            Sort(railList, railSortBy);
        }
    }

    public void RailSortByType(bool b)
    {
        if (b)
        {
            railSortBy = SortBy.Type;
            Sort(railList, railSortBy);
        }
    }

    public void RailSortByBroken(bool b)
    {
        if (b)
        {
            railSortBy = SortBy.Broken;
            Sort(railList, railSortBy);
        }
    }

    /// <summary>
    /// The air handlers repeat the same pattern for airList and airSortBy.
    /// </summary>
    public void AirSortByDate(bool b)
    {
        if (b)
        {
            airSortBy = SortBy.Date;
            Sort(airList, airSortBy);
        }
    }

    public void AirSortByProfit(bool b)
    {
        if (b)
        {
            airSortBy = SortBy.Profit;
            Sort(airList, airSortBy);
        }
    }

    public void AirSortByProfitMonth(bool b)
    {
        if (b)
        {
            airSortBy = SortBy.ProfitMonth;
            Sort(airList, airSortBy);
        }
    }

    public void AirSortByType(bool b)
    {
        if (b)
        {
            airSortBy = SortBy.Type;
            Sort(airList, airSortBy);
        }
    }

    public void AirSortByBroken(bool b)
    {
        if (b)
        {
            airSortBy = SortBy.Broken;
            Sort(airList, airSortBy);
        }
    }

    /// <summary>
    /// This is subscribed to each road vehicle's total balance change, and the balance argument is
    /// not used. It re-sorts when either profit key is active, because a new total can move the
    /// vehicle under both keys.
    /// </summary>
    private void CheckRoadSort(long balance)
    {
        if (roadSortBy == SortBy.Profit || roadSortBy == SortBy.ProfitMonth)
        {
            Sort(roadList, roadSortBy);
        }
    }

    private void CheckRailSort(long balance)
    {
        if (railSortBy == SortBy.Profit || railSortBy == SortBy.ProfitMonth)
        {
            Sort(railList, railSortBy);
        }
    }

    private void CheckAirSort(long balance)
    {
        if (airSortBy == SortBy.Profit || airSortBy == SortBy.ProfitMonth)
        {
            Sort(airList, airSortBy);
        }
    }

    /// <summary>
    /// List.Sort is not stable, so rows with equal keys may swap places between sorts. The loop
    /// then moves each row to the end in list order. For [A, B, C], A goes last, then B, then C,
    /// which leaves the siblings as A, B, C, matching the list.
    /// </summary>
    private void Sort(List<VehiclesItemVehicle> list, SortBy sortBy)
    {
        switch (sortBy)
        {
            case SortBy.Date:
                list.Sort(CompareDate);
                break;
            case SortBy.Profit:
                list.Sort(CompareProfit);
                break;
            case SortBy.ProfitMonth:
                list.Sort(CompareProfitMonth);
                break;
            case SortBy.Type:
                list.Sort(CompareType);
                break;
            case SortBy.Broken:
                list.Sort(CompareBroken);
                break;
        }

        foreach (VehiclesItemVehicle vehicle in list)
        {
            vehicle.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Ascending by BoughtDay, so the earliest purchases come first.
    /// </summary>
    private int CompareDate(VehiclesItemVehicle item1, VehiclesItemVehicle item2)
    {
        if (item1.Vehicle.BoughtDay < item2.Vehicle.BoughtDay)
        {
            return -1;
        }
        else if (item1.Vehicle.BoughtDay == item2.Vehicle.BoughtDay)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Ascending by total balance, so the least profitable rows come first. A total of -500 sorts
    /// above one of 1200.
    /// </summary>
    private int CompareProfit(VehiclesItemVehicle item1, VehiclesItemVehicle item2)
    {
        if (item1.Vehicle.BalanceTotal < item2.Vehicle.BalanceTotal)
        {
            return -1;
        }
        else if (item1.Vehicle.BalanceTotal == item2.Vehicle.BalanceTotal)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Ascending by last month's balance, in the same way as CompareProfit.
    /// </summary>
    private int CompareProfitMonth(VehiclesItemVehicle item1, VehiclesItemVehicle item2)
    {
        if (item1.Vehicle.BalanceLastMonth < item2.Vehicle.BalanceLastMonth)
        {
            return -1;
        }
        else if (item1.Vehicle.BalanceLastMonth == item2.Vehicle.BalanceLastMonth)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Orders rows by where their type sits in the game's vehicle table. A type missing from the
    /// table gets an index of -1 and sorts first. Each comparison searches the table linearly.
    /// </summary>
    private int CompareType(VehiclesItemVehicle item1, VehiclesItemVehicle item2)
    {
        int t1 = Array.IndexOf(GameData.Data.Vehicles.Vehicles, item1.Vehicle.VehicleType);
        int t2 = Array.IndexOf(GameData.Data.Vehicles.Vehicles, item2.Vehicle.VehicleType);
        if (t1 < t2)
        {
            return -1;
        }
        else if (t1 == t2)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Gives each row a rank: broken is 0, angry but not broken is 2, and anything else is 1. The
    /// difference of the ranks puts broken rows first and angry rows last. For example, broken
    /// against angry gives 0 - 2 = -2.
    /// </summary>
    private int CompareBroken(VehiclesItemVehicle item1, VehiclesItemVehicle item2)
    {
        int i1 = item1.Vehicle.IsBroken ? 0 : item1.Vehicle.GetSmileState == Vehicle.SmileState.Angry ? 2 : 1;
        int i2 = item2.Vehicle.IsBroken ? 0 : item2.Vehicle.GetSmileState == Vehicle.SmileState.Angry ? 2 : 1;
        return i1 - i2;
    }

    /// <summary>
    /// The previous highlight is cleared first. The lists are then searched in the order road,
    /// rail, air, and the first row bound to the vehicle is highlighted. If no row matches, nothing
    /// is highlighted, but the field still refers to the old row.
    /// </summary>
    public void HighlightVehicle(Vehicle vehicle)
    {
        if (highlightedVehicle)
        {
            highlightedVehicle.SetHighlightVisible(false);
        }

        foreach (VehiclesItemVehicle vehicleItem in roadList)
        {
            if (vehicleItem.Vehicle == vehicle)
            {
                highlightedVehicle = vehicleItem;
                highlightedVehicle.SetHighlightVisible(true);
                return;
            }
        }

        foreach (VehiclesItemVehicle vehicleItem in railList)
        {
            if (vehicleItem.Vehicle == vehicle)
            {
                highlightedVehicle = vehicleItem;
                highlightedVehicle.SetHighlightVisible(true);
                return;
            }
        }

        foreach (VehiclesItemVehicle vehicleItem in airList)
        {
            if (vehicleItem.Vehicle == vehicle)
            {
                highlightedVehicle = vehicleItem;
                highlightedVehicle.SetHighlightVisible(true);
                return;
            }
        }
    }
}
