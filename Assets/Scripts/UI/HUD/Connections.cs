/*
 * Keeps the local player's connection and hub lists in the HUD in step with the world. Start
 * subscribes to world and player events, then passes the existing connections and hubs through the
 * same handlers that the events use later. Connections are split by travel type into road, rail
 * and air. Each type has its own UI parent, empty placeholder, item list and sort mode. Adding a
 * row, choosing a sort or a profit change re-sorts that list and reorders its UI children to
 * match. Hubs form one unsorted list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class Connections : MonoBehaviour {
    [SerializeField]
    private ConnectionsItemConnection uiItemPrototype;

    [SerializeField]
    private ItemHubConnections uiItemHubPrototype;

    [SerializeField]
    private Transform uiListRoad;

    [SerializeField]
    private Transform uiListRail;

    [SerializeField]
    private Transform uiListAir;

    [SerializeField]
    private Transform uiListHub;

    [SerializeField]
    private GameObject uiNoRoadItems;
     
    [SerializeField]
    private GameObject uiNoRailItems;

    [SerializeField]
    private GameObject uiNoAirItems;

    [SerializeField]
    private GameObject uiNoHubItems;

    [SerializeField]
    private TabToggle uiTrainTab;

    [SerializeField]
    private TabToggle uiPlaneTab;

    [SerializeField]
    private TabToggle uiHubTab;

    private enum SortBy {
        Date,
        Profit,
        Alphabet
    }

    /// <summary>
    /// Rows per travel type, in their sorted order. Sort reorders the UI children from these lists,
    /// so every row must be added here and removed again when it is destroyed.
    /// </summary>
    private List<ConnectionsItemConnection> roadList = new List<ConnectionsItemConnection>();

    private List<ConnectionsItemConnection> railList = new List<ConnectionsItemConnection>();

    private List<ConnectionsItemConnection> airList = new List<ConnectionsItemConnection>();

    /// <summary>
    /// Sort mode per list, starting at Date; new rows and balance changes reuse it so the chosen
    /// order holds.
    /// </summary>
    private SortBy roadSortBy = SortBy.Date;

    private SortBy railSortBy = SortBy.Date;

    private SortBy airSortBy = SortBy.Date;

    private void Start() {
        World.Instance.OnConnectionAdded += AddConnection;
        World.Instance.OnConnectionRemoved += RemoveConnection;
        WorldView.Instance.Player.OnHubAdded += AddHub;
        WorldView.Instance.Player.OnHubRemoved += RemoveHub;

        uiTrainTab.interactable = World.Instance.GameSettings.allowedTrains;
        uiPlaneTab.interactable = World.Instance.GameSettings.allowedPlanes;

        // AddConnection skips other players' connections, so the whole world list can be passed
        // here.
        foreach (Connection connection in World.Instance.Connections) {
            AddConnection(connection, false);
        }
        foreach (Hub hub in WorldView.Instance.Player.Hubs) {
            AddHub(hub);
        }

        // Outside career mode the hub tab is always usable; in career mode the current mission
        // decides.
        uiHubTab.interactable = !World.Instance.CareerMode || World.Instance.Mission.allowedHubs;
    }

    /// <summary>
    /// The travel type picks the parent, placeholder, list and sort mode, and subscribes the
    /// matching profit handler that RemoveConnection later unsubscribes. Sorting right after the
    /// add puts the new row in its place, for example mid-list under Alphabet rather than at the
    /// bottom.
    /// </summary>
    private void AddConnection(Connection connection, bool isNew) {
        if (connection.Player == WorldView.Instance.Player) {
            Transform listTransform = null;
            GameObject noItems = null;
            List<ConnectionsItemConnection> list = null;
            SortBy sortBy = SortBy.Date;
            
            switch (connection.TravelType) {
                case TravelType.Road:
                    listTransform = uiListRoad;
                    noItems = uiNoRoadItems;
                    list = roadList;
                    sortBy = roadSortBy;
                    
                    connection.OnStatisticsChanged += CheckRoadSort;
                    break;
                case TravelType.Rail:
                    listTransform = uiListRail;
                    noItems = uiNoRailItems;
                    list = railList;
                    sortBy = railSortBy;

                    connection.OnStatisticsChanged += CheckRailSort;
                    break;
                case TravelType.Air:
                    listTransform = uiListAir;
                    noItems = uiNoAirItems;
                    list = airList;
                    sortBy = airSortBy;

                    connection.OnStatisticsChanged += CheckAirSort;
                    break;
            }

            ConnectionsItemConnection newItem = Instantiate(uiItemPrototype, listTransform);
            newItem.Setup(connection);
            
            list.Add(newItem);
            noItems.SetActive(false);
            Sort(list, sortBy);
        }
    }

    /// <summary>
    /// Uses the same switch as AddConnection, then destroys only the first row holding this
    /// connection. Removing a row keeps the others in order, so no re-sort is needed.
    /// </summary>
    private void RemoveConnection(Connection connection) {
        if (connection.Player == WorldView.Instance.Player) {
            GameObject noItems = null;
            List<ConnectionsItemConnection> list = null;

            switch (connection.TravelType) {
                case TravelType.Road:
                    noItems = uiNoRoadItems;
                    list = roadList;
                    
                    connection.OnStatisticsChanged -= CheckRoadSort;
                    break;
                case TravelType.Rail:
                    noItems = uiNoRailItems;
                    list = railList;

                    connection.OnStatisticsChanged -= CheckRailSort;
                    break;
                case TravelType.Air:
                    noItems = uiNoAirItems;
                    list = airList;

                    connection.OnStatisticsChanged -= CheckAirSort;
                    break;
            }

            for (int i = 0, count = list.Count; i < count; i++) {
                if (list[i].Connection == connection) {
                    Destroy(list[i].gameObject);
                    list.RemoveAt(i);
                    break;
                }
            }

            // Removing the only rail connection leaves railList empty and shows uiNoRailItems
            // again.
            noItems.SetActive(list.Count == 0);
        }
    }

    private void AddHub(Hub hub) {
        Instantiate(uiItemHubPrototype, uiListHub).Setup(hub);
        uiNoHubItems.SetActive(false);
    }

    private void RemoveHub(Hub hub) {
        // Destroy takes effect at the end of the frame, so the child count and indices stay stable
        // in this loop. Every row for this hub goes, not just the first.
        for (int i = 0; i < uiListHub.childCount; i++) {
            if (uiListHub.GetChild(i).GetComponent<ItemHubConnections>().Hub == hub) {
                Destroy(uiListHub.GetChild(i).gameObject);
            }
        }

        // Destroyed rows are still children until the frame ends, so the placeholder follows the
        // player's hub count instead.
        uiNoHubItems.SetActive(WorldView.Instance.Player.Hubs.Count == 0);
    }

    /// <summary>
    /// A call with false returns early, so only a call with true sets the mode and re-sorts. The
    /// nine sort handlers differ only in list and mode.
    /// </summary>
    public void RoadSortByDate(bool b) {
        if (!b) {
            return;
        }
        roadSortBy = SortBy.Date;
        Sort(roadList, roadSortBy);
    }
    
    public void RoadSortByProfit(bool b) {
        if (!b) {
            return;
        }
        roadSortBy = SortBy.Profit;
        Sort(roadList, roadSortBy);
    }
    
    public void RoadSortByAlphabet(bool b) {
        if (!b) {
            return;
        }
        roadSortBy = SortBy.Alphabet;
        Sort(roadList, roadSortBy);
    }

    public void RailSortByDate(bool b) {
        if (!b) {
            return;
        }
        railSortBy = SortBy.Date;
        Sort(railList, railSortBy);
    }
    
    public void RailSortByProfit(bool b) {
        if (!b) {
            return;
        }
        railSortBy = SortBy.Profit;
        Sort(railList, railSortBy);
    }
    
    public void RailSortByAlphabet(bool b) {
        if (!b) {
            return;
        }
        railSortBy = SortBy.Alphabet;
        Sort(railList, railSortBy);
    }

    public void AirSortByDate(bool b) {
        if (!b) {
            return;
        }
        airSortBy = SortBy.Date;
        Sort(airList, airSortBy);
    }
    
    public void AirSortByProfit(bool b) {
        if (!b) {
            return;
        }
        airSortBy = SortBy.Profit;
        Sort(airList, airSortBy);
    }
    
    public void AirSortByAlphabet(bool b) {
        if (!b) {
            return;
        }
        airSortBy = SortBy.Alphabet;
        Sort(airList, airSortBy);
    }

    /// <summary>
    /// Statistics changes move balances, which only the Profit order uses, so the other modes skip
    /// the re-sort. The comparer reads the balances itself rather than these arguments.
    /// </summary>
    private void CheckRoadSort(int passengers, int profit) {
        if (roadSortBy == SortBy.Profit) {
            Sort(roadList, roadSortBy);
        }
    }

    private void CheckRailSort(int passengers, int profit) {
        if (railSortBy == SortBy.Profit) {
            Sort(railList, railSortBy);
        }
    }

    private void CheckAirSort(int passengers, int profit) {
        if (airSortBy == SortBy.Profit) {
            Sort(airList, airSortBy);
        }
    }

    /// <summary>
    /// Sorts with the mode's comparer, then moves each row to the end of its parent in list order
    /// to rebuild the sibling order. For example, rows shown as C, A, B sort to A, B, C; A goes
    /// last, then B, then C, giving A, B, C. List.Sort is unstable, so rows with equal keys may
    /// swap between sorts.
    /// </summary>
    private void Sort(List<ConnectionsItemConnection> list, SortBy sortBy) {
        switch (sortBy) {
            case SortBy.Date:
                list.Sort(CompareDate);
                break;
            case SortBy.Profit:
                list.Sort(CompareProfit);
                break;
            case SortBy.Alphabet:
                list.Sort(CompareAlphabet);
                break;
        }

        foreach (ConnectionsItemConnection item in list) {
            item.transform.SetAsLastSibling();
        }
    }

    private int CompareDate(ConnectionsItemConnection item1, ConnectionsItemConnection item2) {
        if (item1.Connection.TimeOfCreation < item2.Connection.TimeOfCreation) {
            return -1;
        }
        if (item1.Connection.TimeOfCreation == item2.Connection.TimeOfCreation) {
            return 0;
        }
        return 1;
    }
    
    /// <summary>
    /// Ascending, so the lowest balance leads: 50, -10 and 200 give -10, 50, 200. CompareDate
    /// likewise puts the oldest connection first.
    /// </summary>
    private int CompareProfit(ConnectionsItemConnection item1, ConnectionsItemConnection item2) {
        if (item1.Connection.Balance < item2.Connection.Balance) {
            return -1;
        }
        if (item1.Connection.Balance == item2.Connection.Balance) {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// string.CompareTo compares by the current culture, not ordinally.
    /// </summary>
    private int CompareAlphabet(ConnectionsItemConnection item1, ConnectionsItemConnection item2) {
        return item1.Connection.Name.CompareTo(item2.Connection.Name);
    }
}
