/*
 * Lists one destination's passenger and cargo demand for a pair of stations and offers a create or
 * select button for each travel type. Setup stores both stations and fills the demand display.
 * Initialize looks for direct connections already joining the pair and subscribes to player
 * unlocks and to world connection additions and removals; Shutdown releases those subscriptions.
 * Every handler keeps each travel type's pair of buttons in step: select is shown while a
 * connection view is held, and create is shown otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemWindowDemand : InitBehaviour
{
    [SerializeField]
    private Text uiText;

    [SerializeField]
    private Text uiPoorText;

    [SerializeField]
    private Text uiRichText;

    [SerializeField]
    private Text uiCargoText;

    [SerializeField]
    private GameObject[] uiPoor;

    [SerializeField]
    private GameObject[] uiRich;

    [SerializeField]
    private GameObject[] uiCargo;

    [SerializeField]
    private IconButton uiCreateRoadConnection;

    [SerializeField]
    private IconButton uiCreateRailConnection;

    [SerializeField]
    private IconButton uiCreateAirConnection;

    [SerializeField]
    private IconButton uiSelectRoadConnection;

    [SerializeField]
    private IconButton uiSelectRailConnection;

    [SerializeField]
    private IconButton uiSelectAirConnection;

    /// <summary>
    /// Holds the view of an existing direct connection between the two stations, one per travel
    /// type. Null means there is none, which shows the create button instead of select.
    /// </summary>
    private ConnectionView roadConnection;

    private ConnectionView railConnection;

    private ConnectionView airConnection;

    public Station StationFrom { get; private set; }

    public Station StationTo { get; private set; }

    public void Setup(string stationName, int poor, int rich, int cargo, Station from, Station to, float totalPoor, float totalRich, float totalCargo)
    {
        PreInit();

        // Initialize, the event handlers and the create methods all read these two stations, so
        // Setup assigns them before anything else uses them.
        StationFrom = from;
        StationTo = to;

        uiText.text = TextDatabase.Translate(stationName);

        // On Hard and above, demand is shown as a row of icons rather than numbers. The first
        // count entries of each array are switched on; for example, poor 3 with five poor icons
        // shows three and hides two, and a count above the array length shows every icon.
        if (World.Instance.GameSettings.difficulty >= GameSettings.Difficulty.Hard)
        {
            uiPoorText.gameObject.SetActive(false);
            uiRichText.gameObject.SetActive(false);
            uiCargoText.gameObject.SetActive(false);
            for (int i = 0; i < uiPoor.Length; i++)
            {
                uiPoor[i].SetActive(i < poor);
            }

            for (int j = 0; j < uiRich.Length; j++)
            {
                uiRich[j].SetActive(j < rich);
            }

            for (int k = 0; k < uiCargo.Length; k++)
            {
                uiCargo[k].SetActive(k < cargo);
            }
        }
        else
        {
            // Below Hard, every icon is hidden first and only element 0 of each array comes back,
            // as a marker that some demand of that kind exists. The marker sits next to the total,
            // formatted with "N0" (12345.6 becomes 12,346 in an English culture). Each array
            // therefore needs at least one element.
            for (int l = 0; l < uiPoor.Length; l++)
            {
                uiPoor[l].SetActive(false);
            }

            for (int m = 0; m < uiRich.Length; m++)
            {
                uiRich[m].SetActive(false);
            }

            for (int n = 0; n < uiCargo.Length; n++)
            {
                uiCargo[n].SetActive(false);
            }

            bool hasPoor = poor > 0;
            uiPoor[0].SetActive(hasPoor);
            uiPoorText.gameObject.SetActive(hasPoor);
            uiPoorText.text = totalPoor.ToString("N0");

            bool hasRich = rich > 0;
            uiRich[0].SetActive(hasRich);
            uiRichText.gameObject.SetActive(hasRich);
            uiRichText.text = totalRich.ToString("N0");

            bool hasCargo = cargo > 0;
            uiCargo[0].SetActive(hasCargo);
            uiCargoText.gameObject.SetActive(hasCargo);
            uiCargoText.text = totalCargo.ToString("N0");
        }
        PostInit();
    }

    protected override void Initialize()
    {
        Player player = WorldView.Instance.Player;
        player.OnRailsUnlocked += UnlockRail;
        player.OnAirUnlocked += UnlockAir;

        foreach (ConnectionView connectionView in WorldView.Instance.ConnectionViews)
        {
            // A connection counts only if it has exactly two stations and they are this pair, in
            // either order. If several connections of one travel type match, the last one found is
            // kept.
            if (connectionView.Connection.Stations.Count == 2
                && ((connectionView.Connection.Stations[0] == StationFrom && connectionView.Connection.Stations[1] == StationTo) || (connectionView.Connection.Stations[0] == StationTo && connectionView.Connection.Stations[1] == StationFrom)))
            {
                switch (connectionView.Connection.TravelType)
                {
                    case TravelType.Road:
                        roadConnection = connectionView;
                        break;
                    case TravelType.Rail:
                        railConnection = connectionView;
                        break;
                    case TravelType.Air:
                        airConnection = connectionView;
                        break;
                }
            }
        }

        uiSelectRoadConnection.gameObject.SetActive(roadConnection != null);
        uiSelectRailConnection.gameObject.SetActive(railConnection != null);
        uiSelectAirConnection.gameObject.SetActive(airConnection != null);
        uiCreateRoadConnection.gameObject.SetActive(roadConnection == null);
        uiCreateRailConnection.gameObject.SetActive(railConnection == null);
        uiCreateAirConnection.gameObject.SetActive(airConnection == null);
        // Creating a connection needs both stations to support that mode. Road and rail also need
        // a non-negative result from the distance lookup between the stations' global indexes,
        // while air has no distance check. Rail and air also need the player to have unlocked
        // them.
        uiCreateRoadConnection.interactable = StationFrom.HasRoads && StationTo.HasRoads && Map.CityDistance(Map.cityRoadDistances, StationFrom.GlobalStationIndex, StationTo.GlobalStationIndex) >= 0f;
        uiCreateRailConnection.interactable = player.UnlockedRails && StationFrom.HasRails && StationTo.HasRails && Map.CityDistance(Map.cityRailDistances, StationFrom.GlobalStationIndex, StationTo.GlobalStationIndex) >= 0f;
        uiCreateAirConnection.interactable = player.UnlockedAir && StationFrom.HasAirport && StationTo.HasAirport;

        World.Instance.OnConnectionAdded += ConnectionsAdded;
        World.Instance.OnConnectionRemoved += ConnectionsRemoved;
    }

    protected override void Shutdown()
    {
        Player player = WorldView.Instance.Player;
        player.OnRailsUnlocked -= UnlockRail;
        player.OnAirUnlocked -= UnlockAir;

        World.Instance.OnConnectionAdded -= ConnectionsAdded;
        World.Instance.OnConnectionRemoved -= ConnectionsRemoved;
    }

    private void ConnectionsAdded(Connection connection, bool isNew)
    {
        // Uses the same two-station, either-order match as Initialize. The view for the added
        // connection is fetched from WorldView and stored, so the select button has a target.
        if (connection.Stations.Count == 2 && ((connection.Stations[0] == StationFrom && connection.Stations[1] == StationTo) || (connection.Stations[0] == StationTo && connection.Stations[1] == StationFrom)))
        {
            switch (connection.TravelType)
            {
                case TravelType.Road:
                    roadConnection = WorldView.Instance.ConnectionView(connection);
                    uiCreateRoadConnection.gameObject.SetActive(false);
                    uiSelectRoadConnection.gameObject.SetActive(true);
                    break;
                case TravelType.Rail:
                    railConnection = WorldView.Instance.ConnectionView(connection);
                    uiCreateRailConnection.gameObject.SetActive(false);
                    uiSelectRailConnection.gameObject.SetActive(true);
                    break;
                case TravelType.Air:
                    airConnection = WorldView.Instance.ConnectionView(connection);
                    uiCreateAirConnection.gameObject.SetActive(false);
                    uiSelectAirConnection.gameObject.SetActive(true);
                    break;
            }
        }
    }

    private void ConnectionsRemoved(Connection connection)
    {
        // Removing a mode's connection clears its view and brings back the create button. Whether
        // that button can be pressed is worked out again by the same rules Initialize uses,
        // reading the current station and unlock values.
        if (connection.Stations.Count == 2 && ((connection.Stations[0] == StationFrom && connection.Stations[1] == StationTo) || (connection.Stations[0] == StationTo && connection.Stations[1] == StationFrom)))
        {
            switch (connection.TravelType)
            {
                case TravelType.Road:
                    roadConnection = null;
                    uiSelectRoadConnection.gameObject.SetActive(false);
                    uiCreateRoadConnection.gameObject.SetActive(true);
                    uiCreateRoadConnection.interactable = StationFrom.HasRoads && StationTo.HasRoads && Map.CityDistance(Map.cityRoadDistances, StationFrom.GlobalStationIndex, StationTo.GlobalStationIndex) >= 0f;
                    break;
                case TravelType.Rail:
                    railConnection = null;
                    uiSelectRailConnection.gameObject.SetActive(false);
                    uiCreateRailConnection.gameObject.SetActive(true);
                    uiCreateRailConnection.interactable = WorldView.Instance.Player.UnlockedRails && StationFrom.HasRails && StationTo.HasRails && Map.CityDistance(Map.cityRailDistances, StationFrom.GlobalStationIndex, StationTo.GlobalStationIndex) >= 0f;
                    break;
                case TravelType.Air:
                    airConnection = null;
                    uiSelectAirConnection.gameObject.SetActive(false);
                    uiCreateAirConnection.gameObject.SetActive(true);
                    uiCreateAirConnection.interactable = WorldView.Instance.Player.UnlockedAir && StationFrom.HasAirport && StationTo.HasAirport;
                    break;
            }
        }
    }

    private void UnlockRail()
    {
        // Subscribed to the rail unlock, so the player's unlock flag is not checked again here.
        // Only the station facilities and the route distance decide whether the create button is
        // enabled.
        uiSelectRailConnection.gameObject.SetActive(railConnection != null);
        uiCreateRailConnection.gameObject.SetActive(railConnection == null);
        uiCreateRailConnection.interactable = StationFrom.HasRails && StationTo.HasRails && Map.CityDistance(Map.cityRailDistances, StationFrom.GlobalStationIndex, StationTo.GlobalStationIndex) >= 0f;
    }

    private void UnlockAir()
    {
        // Subscribed to the air unlock, so only the airports at both stations decide whether the
        // create button is enabled.
        uiSelectAirConnection.gameObject.SetActive(airConnection != null);
        uiCreateAirConnection.gameObject.SetActive(airConnection == null);
        uiCreateAirConnection.interactable = StationFrom.HasAirport && StationTo.HasAirport;
    }

    public void CreateRoadConnection()
    {
        // Builds the two-station array and asks the world to create the road connection for the
        // player. No button changes here; they switch only when OnConnectionAdded reports a
        // matching connection.
        Station[] stations = new Station[2]
        {
            StationFrom,
            StationTo
        };
        World.Instance.CreateConnection(stations, TravelType.Road, WorldView.Instance.Player);
    }

    public void SelectRoadConnection()
    {
        // Passes the stored view, which is null when there is no road connection, but the select
        // button is hidden in that case.
        WorldView.Instance.SelectConnection(roadConnection, false);
    }

    public void CreateRailConnection()
    {
        // Same as the road version, but with the Rail travel type.
        Station[] stations = new Station[2]
        {
            StationFrom,
            StationTo
        };
        World.Instance.CreateConnection(stations, TravelType.Rail, WorldView.Instance.Player);
    }

    public void SelectRailConnection()
    {
        WorldView.Instance.SelectConnection(railConnection, false);
    }

    public void CreateAirConnection()
    {
        // Same as the road version, but with the Air travel type.
        Station[] stations = new Station[2]
        {
            StationFrom,
            StationTo
        };
        World.Instance.CreateConnection(stations, TravelType.Air, WorldView.Instance.Player);
    }

    public void SelectAirConnection()
    {
        WorldView.Instance.SelectConnection(airConnection, false);
    }
}
