/*
 * Runs the main map screen of a transport game. It builds the world, either new or from a save,
 * and creates station and country views, views for the player's connections, and views for every
 * vehicle. World and player events then keep those views in step with the simulation. Each frame,
 * Update previews any connection being drawn, handles panning and zoom keys, advances
 * World.Instance by a clamped step, checks victory conditions and triggers autosaves. Pointer
 * handlers turn clicks, drags, drops and scrolls into selection, camera moves and purchases,
 * checking the exclusive editing modes (new connection, add-station window, hub connection,
 * subsidiary regions) in a fixed order. Selection lives in one SelectedObject field whose setter
 * notifies listeners, and every camera change must be followed by UpdateStationPositions so that
 * screen-space markers follow the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A single instance is expected: Awake stores itself in the static Instance, and other code
/// reaches the view through it. The pointer interfaces mean clicks, drags, scrolls and drops that
/// land on this object's own collider or graphic reach the handlers below. UI elements drawn on top
/// of it receive those events instead.
/// </summary>
public class WorldView : MonoBehaviour, IPointerClickHandler, IDragHandler, IScrollHandler, IDropHandler
{
    #region Variables

    #region Static Variables
    
    /// <summary>
    /// Assigned in Awake, so after a scene load it points to the newest view.
    /// </summary>
    public static WorldView Instance;
    /// <summary>
    /// MapName, StartingState, PlayerCompanyName and GameSettings are filled in before the scene
    /// loads and read in Awake. When MapName is still null, Awake builds a sandbox setup of its
    /// own.
    /// </summary>
    public static string MapName;
    public static string[] StartingState;
    public static string PlayerCompanyName;
    /// <summary>
    /// When not null, Awake loads this save instead of creating a new world, then resets it to
    /// null. A later scene load therefore starts a new game unless it is set again.
    /// </summary>
    public static string LoadFilename;
    public static GameSettings GameSettings;
    private const float ConnectionHitTestTolerance = 20.0f;  // Pixel tolerance when clicking on a route (radius of circle area)
    /// <summary>
    /// Before each autosave, files in the save folder whose names start with "autosave" are
    /// deleted, oldest write time first, until fewer than this many remain. The new save then
    /// brings the count back to five.
    /// </summary>
    private const int AutoSaveMaxCount = 5;
    
    #endregion
    
    #region Serialized Variables
    
    [SerializeField] private Sprite DealIcon;
    [SerializeField] private Sprite NoDealIcon;
    
    [SerializeField] private StationView stationPrototype;
    [SerializeField] private ConnectionView roadConnectionPrototype;
    [SerializeField] private ConnectionView railConnectionPrototype;
    [SerializeField] private ConnectionView airConnectionPrototype;
    [SerializeField] private VehicleView vehiclePrototype;
    [SerializeField] private CompetitionView competitionPrototype;
    [SerializeField] private Bill billPrototype;
    [SerializeField] private WayRenderer closedRoadRendererPrototype;
    [SerializeField] private WayRenderer repairingRoadRendererPrototype;
    [SerializeField] private MapEventView mapEventViewPrototype;
    [SerializeField] private CountryView countryPrototype;
    [SerializeField] private GameObject connectionTutorialArrowPrototype;
    [SerializeField] private GameObject countryTutorialArrowPrototype;

    [SerializeField] private MapRenderer mapRenderer;
    [SerializeField] private WayRenderer newConnectionRenderer;
    [SerializeField] private WayRenderer newConnectionRenderer2;
    [SerializeField] private WayRenderer competitionConnectionRenderer;
    [SerializeField] private WayRenderer newHubConnectionRenderer;
    [SerializeField] private Material newConnectionMaterialRoad;
    [SerializeField] private Material newConnectionMaterialRail;
    [SerializeField] private Material newConnectionMaterialAir;

    [SerializeField] private Canvas worldCanvas;
    [SerializeField] private Canvas opponentsCanvas;
    [SerializeField] private Canvas vehicleCanvas;
    [SerializeField] private Canvas eventsCanvas;
    [SerializeField] private FinalScreen finalScreen;

    [SerializeField] private GameData gameData;

    [SerializeField] private GameObject uiDepotArrow;
    [SerializeField] private GameObject uiConnectionArrow;
    [SerializeField] private GameObject uiShopArrow;

    [SerializeField] private AudioSource clickOnStation;
    [SerializeField] private AudioSource createRoadRoute;
    [SerializeField] private AudioSource createRailRoute;
    [SerializeField] private AudioSource createAirRoute;
    [SerializeField] private AudioSource deleteRoadRoute;
    [SerializeField] private AudioSource deleteRailRoute;
    [SerializeField] private AudioSource deleteAirRoute;
    [SerializeField] private AudioSource invalidStation;
    [SerializeField] private AudioSource vehicleStart;
    [SerializeField] private AudioSource trainStart;
    [SerializeField] private AudioSource planeStart;
    [SerializeField] private AudioSource buyVehicle;
    [SerializeField] private AudioSource buyTrain;
    [SerializeField] private AudioSource buyPlane;
    [SerializeField] private AudioSource buyLicence;
    [SerializeField] private AudioSource moneyChangePositive;
    [SerializeField] private AudioSource moneyChangeNegative;

    [SerializeField] private Text uiAutosaveSucceed;
    [SerializeField] private Text uiAutosaveFailed;

    [SerializeField] Sprite iconRoad;
    [SerializeField] Sprite iconRail;
    [SerializeField] Sprite iconAir;
    [SerializeField] Sprite iconTravelImmediately;
    [SerializeField] Sprite iconFinishOldRoute;
    
    [SerializeField] private Advisor advisor;
    
    #endregion

    #region Private Variables
    
    /// <summary>
    /// Views exist only for connections owned by the local Player; CreateConnectionView ignores
    /// rival connections.
    /// </summary>
    private List<ConnectionView> connectionViews = new List<ConnectionView>();
    /// <summary>
    /// Each entry pairs an arrow object on the world canvas with the country it points at;
    /// UpdateStationPositions moves the arrow to that country's screen position.
    /// </summary>
    private List<(GameObject, CountryView)> countryTutorialArrows = new List<(GameObject, CountryView)>();

    /// <summary>
    /// While true, Update checks win and loss every frame and autosaves are allowed. It is set
    /// false once the final or bankruptcy screen is shown, which stops both.
    /// </summary>
    private bool checkVictoryConditions = true;
    /// <summary>
    /// Handle returned by HUD.SetCursor while the route cursor is shown over a connection, or -1
    /// when this view has no custom cursor active. The handle must be passed back to ResetCursor.
    /// </summary>
    private int connectionHoverCursor = -1;

    private CountryView[] countryViews;
    /// <summary>
    /// Country view currently lit by mouse hover in OnMouseOver; it is cleared whenever the pointer
    /// leaves the map or moves onto a connection.
    /// </summary>
    private CountryView highligtedCountry;
    private List<VehicleView> vehicleViews = new List<VehicleView>();
    private List<CompetitionView> competitionViews = new List<CompetitionView>();
    private List<MapEventView> mapEventViews = new List<MapEventView>();
    /// <summary>
    /// Arrows on connections, shared by the drop and select tutorial highlights; switching either
    /// highlight off destroys all of them.
    /// </summary>
    private List<(GameObject, ConnectionView)> connectionTutorialArrows = new List<(GameObject, ConnectionView)>();
    /// <summary>
    /// Created in World.Stations order and placed at the matching Map.cities entry. Code below
    /// indexes it by GlobalStationIndex and by loop position interchangeably.
    /// </summary>
    private StationView[] stationViews;
    private bool tutorial2ArrowShowed = false;
    /// <summary>
    /// Ctrl-held transparency and drag transparency are kept separately. A vehicle view is
    /// transparent while either flag is set or a new connection is being drawn.
    /// </summary>
    private bool transparentVehicles = false;
    private bool transparentVehiclesDrag = false;
    private bool vehicleTutorialFrameVisible = false;

    /// <summary>
    /// Recomputed on every CheckVictoryConditions pass as the highest progress value returned for
    /// any opponent that was checked.
    /// </summary>
    private float bestOpponentAccomplished;  // Used when player loses
    private bool connectionTutorialDropHighlight = false;
    private bool connectionTutorialSelectHighlight = false;

    /// <summary>
    /// Camera bounds in world units; SetCameraPosition, ClampCameraPosition and Zoom keep the
    /// visible rectangle inside them, and they are written to and read back from the save.
    /// </summary>
    private int minX;
    private int minY;
    private int maxX;
    private int maxY;
    /// <summary>
    /// Closure renderers keyed by way index; a fire can add several entries and removal deletes the
    /// first entry with a matching index.
    /// </summary>
    private List<(int, WayRenderer)> closedRoads = new List<(int, WayRenderer)>();
    private List<(int, WayRenderer)> closedRails = new List<(int, WayRenderer)>();
    /// <summary>
    /// Repair renderers keyed by slow segment; removal matches only on the segment's WayIndex.
    /// </summary>
    private List<(Map.SlowSegment, WayRenderer)> repairingRoads = new List<(Map.SlowSegment, WayRenderer)>();
    private List<(Map.SlowSegment, WayRenderer)> repairingRails = new List<(Map.SlowSegment, WayRenderer)>();
    /// <summary>
    /// World time of the last autosave, or of loading a save; the next autosave is due
    /// AutosaveInterval minutes of world time later.
    /// </summary>
    private float lastSaveTime;

    // Keep track of the currently selected object
    private MonoBehaviour selectedObject;

    /// <summary>
    /// Selection gates checked by the Select methods and station clicks, letting other code forbid
    /// whole kinds of selection; CreateConnectionView briefly overrides SelectConnectionAllowed for
    /// new routes.
    /// </summary>
    public bool SelectCityAllowed = true;
    public bool SelectCountryAllowed = true;
    public bool SelectConnectionAllowed = true;
    public bool SelectVehicleAllowed = true;
    public bool SelectCompetitionAllowed = true;

    // New connection being made
    private List<Station> newConnectionStations;
    /// <summary>
    /// Travel type of the connection being drawn; it decides which cities qualify and the line
    /// style of both preview renderers.
    /// </summary>
    private TravelType newConnectionTravelType;
    /// <summary>
    /// Polyline of the legs already confirmed, drawn by newConnectionRenderer2. Meanwhile
    /// newConnectionRenderer shows only the live leg from the last station to the cursor.
    /// </summary>
    private List<Vector2> newConnectionPath;
    /// <summary>
    /// Window currently in add-station mode; while it is set, left clicks on stations are forwarded
    /// to it instead of selecting them.
    /// </summary>
    private ConnectionWindow addStationWindow;

    // New hub connection being made
    private List<Station> newHubConnectionStations;
    /// <summary>
    /// When not null, clicks and SelectStation can select only this station.
    /// </summary>
    public Station AllowedCityToSelect;
    
    /// <summary>
    /// Requested full or simple view for player and rival vehicles, and whether the current zoom
    /// permits full view. Vehicle views get requested &amp;&amp; allowed, so zooming back in
    /// restores the requested mode.
    /// </summary>
    private bool competitionFullView = true;
    private bool competitionFullViewAllowed = true;
    private bool playerFullView = true;
    private bool playerFullViewAllowed = true;
    /// <summary>
    /// Hub the pending hub connection belongs to; its own station cannot be picked as an endpoint.
    /// </summary>
    private Hub currentHub;
    /// <summary>
    /// Seconds left for the autosave message; a negative value means no message is showing.
    /// </summary>
    private float autosaveTextTimer = -1.0f;

    /// <summary>
    /// Pan and edge speeds and autosave settings, loaded from PlayerPrefs in Awake;
    /// AutosaveInterval counts minutes of world time.
    /// </summary>
    public static float EdgeSpeed = 10f;
    public static float PanSpeed = 10f;
    public static bool AutosaveEnabled = true;
    public static int AutosaveInterval = 2;
    
    #endregion
    
    #region Public Variables

    public Subsidiary SelectedSubsidiary { get; private set; }
    /// <summary>
    /// Subsidiary whose countries are being edited. While set, left clicks on the map toggle
    /// country membership instead of selecting, and station views are made non-interactable.
    /// </summary>
    public Subsidiary EditedSubsidiary { get; private set; }
    public Player Player { get; private set; }
    public StationView[] StationViews => stationViews;
    public CountryView[] CountryViews => countryViews;
    public IReadOnlyList<(GameObject, CountryView)> CountryTutorialArrows => countryTutorialArrows;
    public IReadOnlyList<ConnectionView> ConnectionViews => connectionViews;
    public IReadOnlyList<VehicleView> VehicleViews => vehicleViews;
    public Advisor Advisor => advisor;
    public Camera MainCamera { get; private set; }

    /// <summary>
    /// The setter raises OnSelectionChanged on every assignment, even with an unchanged value. Code
    /// here therefore assigns it only after Deselect has undone the old object's highlight.
    /// </summary>
    public MonoBehaviour SelectedObject
    {
        get => selectedObject;
        private set
        {
            selectedObject = value;
            OnSelectionChanged?.Invoke(value);
        }
    }
    
    #endregion
    
    #region Gamespeed

    /// <summary>
    /// Multiplies frame time for the simulation only; 0 pauses World.Tick while panning, zoom and
    /// view updates keep using unscaled time.
    /// </summary>
    private float gameSpeed = 1.0f;  // Scale of game speed
    public float BestOpponentAccomplished => bestOpponentAccomplished;
    public float GameSpeed => gameSpeed;
    public event Action<float> OnGameSpeedChange;

    #endregion

    #region Events
    
    public event Action<Depot> OnDepotFull;
    public event Action<Subsidiary> OnSelectedSubsidiaryChanged;
    public event Action<Subsidiary> OnSubsidiaryEditEnded;

    // Called when the selected object changes via WorldView.SelectedObject
    public event Action<MonoBehaviour> OnSelectionChanged;

    // Called when the creation of a new connection ends, whether it succeeds or fails
    public event Action OnNewConnectionEnd;
    
    #endregion

    #endregion

    /// <summary>
    /// Builds the scene in a fixed order: settings and shared databases, then the world, then
    /// camera bounds, event subscriptions, station and country views, views for pre-existing
    /// connections and vehicles, and finally camera position and zoom. World events are subscribed
    /// before views for existing objects are made by hand with isNew false, so loaded connections
    /// are neither selected nor announced with sounds.
    /// </summary>
    void Awake()
    {
        Instance = this;

        MainCamera = Camera.main;

        // Load settings
        float scrollSpeed = PlayerPrefs.GetFloat("scroll_speed", 10.0f);
        EdgeSpeed = PlayerPrefs.GetFloat("edge_speed", scrollSpeed);
        PanSpeed = PlayerPrefs.GetFloat("pan_speed", scrollSpeed);

        AutosaveInterval = PlayerPrefs.GetInt("autosave_interval", 2);
        AutosaveEnabled = (PlayerPrefs.GetInt("autosave_enabled", 1) != 0);

        // Restart any objects that might be stuck in a weird state since last time the game was played
        Window.Restart();
        DragItem.Restart();

        // A PlayFab login is attempted only when no client session is active; its callbacks just
        // write to the log, so startup does not wait for it.
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
            {
                PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
            }

            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "customID", CreateAccount = true }, x => { Debug.Log("Success"); }, delegate(PlayFabError e) { Debug.Log("FailLogin");}); 
        }
        GameData.Data = gameData;
        TextDatabase.Load();
        KeyBindings.Load();
        DriverFaceDatabase.Load();

        // With no map chosen, a sandbox game on a fixed map and starting state is set up with
        // every feature allowed, hard difficulty, six default opponent entries and a networth
        // target of long.MaxValue.
        if (MapName == null)
        {
            // From debug, load the map here
            GameSettings = new GameSettings();
            GameSettings.mode = GameSettings.Mode.Sandbox;
            GameSettings.money = 150000000;
            GameSettings.maxVehicleCount = 10;
            GameSettings.victoryCondition = ScriptableObject.CreateInstance<NetworthVictoryCondition>();
            ((NetworthVictoryCondition) GameSettings.victoryCondition).amount = long.MaxValue;
            GameSettings.allowedTrains = true;
            GameSettings.allowedPlanes = true;
            GameSettings.allowedRich = true;
            GameSettings.allowedCargo = true;
            GameSettings.allowedDrivers = true;
            GameSettings.allowedCompanyBuying = true;
            GameSettings.allowedCountries = true;
            GameSettings.allowedVehicleUpgrades = true;
            GameSettings.allowedDepotUpgrades = true;
            GameSettings.allowedSurvey = true;
            GameSettings.difficulty = GameSettings.Difficulty.Hard;
            GameSettings.opponents = new GameSettings.Opponent[6];

            MapName = "australia.map";
            StartingState = new[] { "New South Wales" };
        }

        World world;
        Vector2 position;

        if (LoadFilename != null)
        {
            byte[] extraData = null;
            // World.Load fills extraData with the bytes SaveExtraData wrote, and World.Instance is
            // the loaded world afterwards; game settings, map and starting state are taken back
            // from it.
            World.Load(LoadFilename, ref extraData);
            LoadFilename = null;

            world = World.Instance;
            GameSettings = world.GameSettings;
            MapName = world.MapName;
            StartingState = world.UnlockedCountryName;
            PlayerCompanyName = world.Players[0].Name;

            var stream = new MemoryStream(extraData);
            var reader = new BinaryReader(stream);

            // Read in exactly the order SaveExtraData writes them: version, zoom, camera x and y,
            // two flags, the four bounds, then a flag telling whether tutorial data follows.
            var version = reader.ReadInt32();
            MainCamera.orthographicSize = reader.ReadSingle();
            position = new Vector2();
            position.x = reader.ReadSingle();
            position.y = reader.ReadSingle();
            checkVictoryConditions = reader.ReadBoolean();
            tutorial2ArrowShowed = reader.ReadBoolean();
            minX = reader.ReadInt32();
            minY = reader.ReadInt32();
            maxX = reader.ReadInt32();
            maxY = reader.ReadInt32();
            // The tutorial is handed the rest of the stream, so its data must stay the last block
            // written by SaveExtraData.
            if (reader.ReadBoolean())
            {
                Tutorial.SetLoadStream(stream);
            }
            // A loaded game starts paused, and autosave timing counts from the loaded world time
            // rather than saving straight away.
            lastSaveTime = World.Instance.Time;
            gameSpeed = 0f;
        }
        else
        {
            // Germany and "Player" are used as starting country and company name when none were
            // set.
            world = new World(MapName, StartingState ?? new[] { "Germany" }, PlayerCompanyName ?? "Player", GameSettings);

            if (GameSettings.mode == GameSettings.Mode.Global)
            {
                // The default zoom is clamped into the zoom range of the current mode, so data
                // with a default outside the range still starts valid.
                MainCamera.orthographicSize = Mathf.Clamp(GameData.Data.GlobalZoomDefault, GameData.Data.GlobalZoomMin, GameData.Data.GlobalZoomMax);
            }
            else
            {
                MainCamera.orthographicSize = Mathf.Clamp(GameData.Data.ZoomDefault, GameData.Data.ZoomMin, GameData.Data.ZoomMax);
            }
            // The camera starts over the first default unlocked country, or at the origin when the
            // world reports none.
            position = world.DefaultUnlockedCountry?[0].Position ?? new Vector2(0f, 0f);

            // Determine min and max coordinates
            if (GameSettings.mode == GameSettings.Mode.Global)
            {
                // Global mode lets the camera cover the whole map bounding box, whose components
                // are read as (minX, minY, maxX, maxY).
                minX = (int) Map.boundingBox.x;
                minY = (int) Map.boundingBox.y;
                maxX = (int) Map.boundingBox.z;
                maxY = (int) Map.boundingBox.w;
            }
            else
            {
                // Inverted extremes, so the first counted city sets all four bounds.
                minX = int.MaxValue;
                minY = int.MaxValue;
                maxX = int.MinValue;
                maxY = int.MinValue;

                foreach (var city in Map.cities)
                {
                    // When countries cannot be unlocked, only cities of the starting countries
                    // count; otherwise every city on the map widens the bounds.
                    if (GameSettings.allowedCountries || Array.IndexOf(StartingState ?? new[] { "Germany" }, Map.countries[city.areaIndex].name) != -1)
                    {
                        if (city.position.x < minX)
                            minX = (int) city.position.x;
                        if (city.position.y < minY)
                            minY = (int) city.position.y;
                        if (city.position.x > maxX)
                            maxX = (int) city.position.x;
                        if (city.position.y > maxY)
                            maxY = (int) city.position.y;
                    }
                }

                // Pad by 1000 world units and keep inside the map box. For example, cities
                // spanning x from 2000 to 5000 give minX 1000 and maxX 6000 if the map box reaches
                // that far.
                int border = 1000;
                minX = Mathf.Clamp(minX - border, (int) Map.boundingBox.x, (int) Map.boundingBox.z);
                minY = Mathf.Clamp(minY - border, (int) Map.boundingBox.y, (int) Map.boundingBox.w);
                maxX = Mathf.Clamp(maxX + border, (int) Map.boundingBox.x, (int) Map.boundingBox.z);
                maxY = Mathf.Clamp(maxY + border, (int) Map.boundingBox.y, (int) Map.boundingBox.w);
            }
        }

        // The local player is always Players[0]; the company name of a loaded game is also read
        // from that entry.
        Player = world.Players[0];
        Player.OnMoneyChange += ShowBill;
        Player.OnCountryUnlocked += ChangeUiColorStations;
        Player.OnOfferResolved += OfferResolutionMessage;

        // From here on, views follow the world through these events; objects that already exist
        // are handled further down.
        world.OnConnectionAdded += CreateConnectionView;
        world.OnConnectionRemoved += DestroyConnectionView;
        world.OnVehicleAdded += CreateVehicleView;
        world.OnVehicleRemoved += DestroyVehicleView;
        world.OnDepotAdded += ShowNewDepotWindow;

        // Initialize views for stations
        stationViews = new StationView[world.Stations.Length];
        // The loop index is used both for World.Stations and for Map.cities, so the two arrays
        // must list the same cities in the same order.
        for (int i = 0; i < world.Stations.Length; i++)
        {
            stationViews[i] = Instantiate(stationPrototype, worldCanvas.transform, false);
            stationViews[i].Init(world.Stations[i]);

            // Set the position of the station
            stationViews[i].transform.position = Map.cities[i].position;
        }

        mapRenderer.Init();

        countryViews = new CountryView[World.Instance.Countries.Length];
        for (int i = 0; i < countryViews.Length; i++)
        {
            countryViews[i] = Instantiate(countryPrototype, transform, false);
            countryViews[i].Init(World.Instance.Countries[i]);

            // Countries the player already owns, from a save or the starting state, are shown
            // unlocked from the start.
            if (Player.IsCountryUnlocked(World.Instance.Countries[i]))
            {
                countryViews[i].Unlocked = true;
            }
        }

        // Second handler on OnCountryUnlocked; ChangeUiColorStations was added first, so station
        // icon colors update before the country view does.
        Player.OnCountryUnlocked += UpdateUnlockedCountry;

        Player.OnTransportedPoor += CheckTransportedAchievement;
        Player.OnTransportedRich += CheckTransportedAchievement;
        Player.OnTransportedCargo += CheckTransportedAchievement;

        Player.OnNetWorthChanged += CheckNetworthAchievement;

        Player.OnSubsidiaryAdded += SubsidiaryAdded;
        Player.OnSubsidiaryRemoved += SubsidiaryRemoved;

        newConnectionRenderer.gameObject.SetActive(false);
        newConnectionRenderer2.gameObject.SetActive(false);

        // Removed again in OnDestroy; DragItem's event outlives this view.
        DragItem.draggingEvent.AddListener(Dragging);

        // Events that already exist get their map markers now; later ones arrive through
        // OnEventCreate.
        foreach (var gameEvent in GameEvent.Events)
        {
            AddEvent(gameEvent);
        }

        // Static events, so OnDestroy must unsubscribe or a destroyed view would still be called.
        GameEvent.OnEventCreate += AddEvent;
        GameEvent.OnEventDestroy += RemoveEvent;

        // Initialize views for those already created
        foreach (var conn in world.Connections)
        {
            // isNew false skips selection, tutorial hooks, achievements and creation sounds for
            // connections that already existed.
            CreateConnectionView(conn, false);
        }
        foreach (var vehicle in world.Vehicles)
        {
            CreateVehicleView(vehicle);
        }

        // Set the zoom level
        SetCameraPosition(position);
        // Passing the current size sets station scale, text alpha and the zoom-dependent full-view
        // flags for the starting zoom.
        UpdateStationZoom(MainCamera.orthographicSize);
        // Zoom with delta 0 keeps the size but applies the world-bound clamps and refreshes map
        // scale and marker positions.
        Zoom(0.0f);

        checkVictoryConditions = true;

        // In career mission 1 the connection arrow is shown until the first connection exists, and
        // the depot arrow is hidden once the player builds a depot.
        if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
        {
            if (connectionViews.Count == 0)
                uiConnectionArrow.SetActive(true);
            Player.OnDepotAdded += (depot) => uiDepotArrow.SetActive(false);
        }

        // The advisor stays off in career mode until CutSceneClosed turns it back on outside
        // tutorials.
        if (World.Instance.CareerMode)
        {
            advisor.Enabled = false;
        }

        // Confining the cursor in fullscreen keeps it on screen for HandleInput's edge scrolling,
        // which reacts within 4 pixels of an edge.
        if (Screen.fullScreen)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    /// <summary>
    /// Runs after every Awake in the scene, so station clipping is refreshed once all views exist.
    /// A career game whose world time is at most 1 second starts paused.
    /// </summary>
    private void Start()
    {
        // Ensure that station views are in the correct clipping group
        UpdateStationPositions();

        if (World.Instance.CareerMode && World.Instance.Time <= 1f)
        {
            SetGameSpeed(0f);
        }
    }

    /// <summary>
    /// Only static or shared event sources need unsubscribing here; the world and player objects
    /// are created for this scene.
    /// </summary>
    private void OnDestroy()
    {
        DragItem.draggingEvent.RemoveListener(Dragging);
        GameEvent.OnEventCreate -= AddEvent;
        GameEvent.OnEventDestroy -= RemoveEvent;
    }

    /// <summary>
    /// Per frame: show demands for a selected station, preview connections being drawn, handle
    /// keys, advance the simulation, tick views and tutorial, check victory, autosave, tick
    /// achievements and fade the autosave message. Input and view updates use unscaled time so they
    /// keep working while paused.
    /// </summary>
    private void Update()
    {
        float nonScaledDeltaTime = Time.deltaTime;
        float deltaTime = nonScaledDeltaTime * gameSpeed;

        // Show the demands of the selected station
        if (SelectedObject is StationView)
        {
            StationView selectedStation = SelectedObject as StationView;
            // Each other station shows its demand to and from the selected one. Stations in locked
            // countries are skipped unless countries can be unlocked; then they are shown with the
            // locked flag set.
            for (int i = 0; i < stationViews.Length; i++)
            {
                StationView other = stationViews[i];
                bool locked = !Player.IsCountryUnlocked(other.Station.Country);
                if (World.Instance.GameSettings.allowedCountries || !locked)
                {
                    Demand poorTo = Demand.DemandPoor(selectedStation.Station, other.Station);
                    Demand poorFrom = Demand.DemandPoor(other.Station, selectedStation.Station);
                    Demand richTo = Demand.DemandRich(selectedStation.Station, other.Station);
                    Demand richFrom = Demand.DemandRich(other.Station, selectedStation.Station);
                    Demand cargoTo = Demand.DemandCargo(selectedStation.Station, other.Station);
                    Demand cargoFrom = Demand.DemandCargo(other.Station, selectedStation.Station);
                    other.ShowDemands(selectedStation.Station, poorTo, poorFrom, richTo, richFrom, cargoTo, cargoFrom, locked);
                }
            }
        }

        // Preview the next part of the connection being created
        if (newConnectionStations != null)
        {
            // Setting z to the camera's distance makes ScreenToWorldPoint land on the map plane.
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = -MainCamera.transform.position.z;
            mousePos = MainCamera.ScreenToWorldPoint(mousePos);

            // Find the closest suitable city
            int closestCity = -1;
            float closestDistance = float.MaxValue;
            // Find the nearest city in an unlocked country that supports the travel type;
            // distances are squared to avoid a square root.
            for (int i = 0, count = Map.cities.Length; i < count; i++)
            {
                var station = World.Instance.Stations[i];
                if (!Player.IsCountryUnlocked(station.Country))
                    continue;

                switch (newConnectionTravelType)
                {
                    case TravelType.Road:
                        if (!station.HasRoads)
                            continue;
                        break;
                    case TravelType.Rail:
                        if (!station.HasRails)
                            continue;
                        break;
                    case TravelType.Air:
                        if (!station.HasAirport)
                            continue;
                        break;
                }

                Vector3 cityPos = Map.cities[i].position;
                float distance = (cityPos.x - mousePos.x) * (cityPos.x - mousePos.x) + (cityPos.y - mousePos.y) * (cityPos.y - mousePos.y);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestCity = i;
                }
            }

            var lastStation = newConnectionStations[newConnectionStations.Count - 1];
            List<Vector2> path = null;
            // 1600 is a squared distance, so the preview snaps only to a city within 40 world
            // units, and never to the station the route already ends at.
            if (closestDistance < 1600f && lastStation.GlobalStationIndex != closestCity)
            {
                // FindPathCity gives null when the two cities are not linked for this travel type,
                // which falls back to a straight line to the cursor.
                path = Map.FindPathCity(newConnectionTravelType, lastStation.GlobalStationIndex, closestCity, false)?.Positions;
            }

            if (path == null)
            {
                // No path to snap to, draw a straight line to the cursor
                path = new List<Vector2>();
                path.Add(lastStation.Position);
                path.Add(mousePos);
            }

            // Road previews are plain, rail previews get cross marks and air previews are dashed,
            // matching the confirmed legs drawn in OnStationClick.
            switch (newConnectionTravelType)
            {
                case TravelType.Road:
                    newConnectionRenderer.Setup(path);
                    break;
                case TravelType.Rail:
                    newConnectionRenderer.SetupWithCross(path);
                    break;
                case TravelType.Air:
                    newConnectionRenderer.SetupDashed(path);
                    break;
            }
        }

        // Preview the hub connection being created
        if (newHubConnectionStations != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = -MainCamera.transform.position.z;
            mousePos = MainCamera.ScreenToWorldPoint(mousePos);

            // Nothing is drawn until the first station of the pair has been chosen.
            if (newHubConnectionStations.Count > 0)
            {
                // Snap to the closest city with demand to the first station
                int closestCity = -1;
                // Starting at 1600 (40 units squared) limits snapping to nearby cities. Only
                // cities with any demand, in either direction, to the first chosen station
                // qualify, whatever the travel type.
                float closestDistance = 1600f;
                for (int i = 0, count = Map.cities.Length; i < count; i++)
                {
                    if (Player.IsCountryUnlocked(World.Instance.Stations[i].Country))
                    {
                        Vector3 cityPos = Map.cities[i].position;
                        float distance = (cityPos.x - mousePos.x) * (cityPos.x - mousePos.x) + (cityPos.y - mousePos.y) * (cityPos.y - mousePos.y);
                        if (distance < closestDistance)
                        {
                            int station0 = newHubConnectionStations[0].GlobalStationIndex;
                            int station1 = i;
                            if (Demand.PoorDemand(station0, station1) != null
                                || Demand.RichDemand(station0, station1) != null
                                || Demand.CargoDemand(station0, station1) != null
                                || Demand.PoorDemand(station1, station0) != null
                                || Demand.RichDemand(station1, station0) != null
                                || Demand.CargoDemand(station1, station0) != null)
                            {
                                closestDistance = distance;
                                closestCity = i;
                            }
                        }
                    }
                }

                var path = new List<Vector2>();
                path.Add(newHubConnectionStations[0].Position);
                if (closestCity != -1)
                {
                    path.Add(Map.cities[closestCity].position);
                }
                else
                {
                    path.Add(mousePos);
                }
                newHubConnectionRenderer.Setup(path);
            }

            // Called every frame in hub mode so vehicle and station transparency follow the picks
            // made so far.
            UpdateCreateConnectionTransparency();
        }

        HandleInput(nonScaledDeltaTime);

        // Limit the simulation step
        float tickTime = Mathf.Min(deltaTime, 0.3f);
        // A slow frame advances the world by at most 0.3 seconds; a 0.1 second frame at speed 4
        // gives 0.3 instead of 0.4. A paused game (speed 0) skips Tick entirely.
        if (tickTime > 0f)
        {
            World.Instance.Tick(tickTime);
        }

        // Vehicle views refresh every frame even while paused; competition views get unscaled
        // time.
        foreach (var v in vehicleViews)
        {
            v.Tick();
        }

        foreach (var v in competitionViews)
        {
            v.Tick(nonScaledDeltaTime);
        }

        int time = (int)World.Instance.Time;
        // Whole world seconds split into hours, minutes and seconds without padding; 3725 shows as
        // 1:2:5.
        HUD.Instance.uiDebugText2.text = string.Format("Time: {0}:{1}:{2}", time / 3600, time / 60 % 60, time % 60);

        // In career mission 0 the tutorial is told to ask for a repair once any vehicle is at or
        // below 30% of its full HP; the break limits this to one call per frame.
        if (World.Instance.CareerMode && World.Instance.MissionIndex == 0)
        {
            foreach (var v in vehicleViews)
            {
                if (v.Vehicle.CurrentHP / v.Vehicle.MaxFullHP <= 0.3f)
                {
                    Tutorial.Instance?.VehicleNeedRepair();
                    break;
                }
            }
        }

        Tutorial.Instance?.Tick();

        if (checkVictoryConditions)
        {
            CheckVictoryConditions();
        }

        // Autosaves also stop once the game has ended. Because world time does not advance while
        // paused, no autosave falls due during a pause.
        if (checkVictoryConditions && AutosaveEnabled && World.Instance.Time >= lastSaveTime + AutosaveInterval * 60)
        {
            AutoSave();
        }

        Achievements.Tick();

        // Fade out the autosave message
        if (autosaveTextTimer >= 0f)
        {
            // The timer starts at 5, and alpha is the remaining seconds clamped to 0..1. The
            // message is therefore fully visible for four seconds, fades during the last one, and
            // is hidden once the timer goes negative.
            autosaveTextTimer -= nonScaledDeltaTime;
            if (autosaveTextTimer < 0f)
            {
                uiAutosaveSucceed.gameObject.SetActive(false);
                uiAutosaveFailed.gameObject.SetActive(false);
            }

            Color color = uiAutosaveSucceed.color;
            color.a = Mathf.Clamp01(autosaveTextTimer);
            uiAutosaveSucceed.color = color;
            color = uiAutosaveFailed.color;
            color.a = Mathf.Clamp01(autosaveTextTimer);
            uiAutosaveFailed.color = color;
        }
    }

    /// <summary>
    /// Asks the victory condition about each playing player: only the local player, unless the
    /// condition applies to all. The first decisive result ends the pass. Bankruptcy is tested only
    /// when no win or loss returned earlier.
    /// </summary>
    private void CheckVictoryConditions()
    {
        // Reset on every pass, so it holds the best opponent progress of the latest check only.
        bestOpponentAccomplished = 0f;
        for (int i = 0; i < World.Instance.Players.Length; i++)
        {
            Player player = World.Instance.Players[i];
            if (!player.IsPlaying)
                continue;

            if (GameSettings.victoryCondition.allPlayers || player == Player)
            {
                // Check returns the result, the condition that was met, and a progress figure used
                // for the best-opponent value.
                var (result, condition, accomplished) = GameSettings.victoryCondition.Check(player);
                if (player != Player && accomplished > bestOpponentAccomplished)
                {
                    bestOpponentAccomplished = accomplished;
                }

                switch (result)
                {
                    case VictoryCondition.CheckResultType.None:
                        break;
                    // A local loss pauses the game, shows the loss screen and stops all further
                    // checks. A rival's loss removes that rival through PlayerLoss and ends this
                    // pass, so the remaining players are checked next frame.
                    case VictoryCondition.CheckResultType.Loss:
                        if (player == Player)
                        {
                            SetGameSpeed(0f);
                            finalScreen.gameObject.SetActive(true);
                            finalScreen.Setup(GameSettings.victoryCondition, player == Player, false, i);
                            checkVictoryConditions = false;
                            return;
                        }
                        World.Instance.PlayerLoss(player);
                        return;
                    // A win by any checked player ends the game, and Setup is told whether the
                    // winner is the local player. Career completion and the global-hard
                    // achievement are granted only for a local win.
                    case VictoryCondition.CheckResultType.Win:
                        SetGameSpeed(0f);
                        finalScreen.gameObject.SetActive(true);
                        finalScreen.Setup(condition, player == Player, true, i);
                        checkVictoryConditions = false;
                        if (player == Player && World.Instance.CareerMode)
                        {
                            MainMenu.MissionCompleted(World.Instance.MissionIndex, World.Instance.GameSettings.difficulty);
                        }
                        if (player == Player && World.Instance.GlobalMode && GameSettings.difficulty >= GameSettings.Difficulty.Hard)
                        {
                            Achievements.OneToRuleThemAll();
                        }
                        return;
                }
            }
        }

        // Bankruptcy
        if (Player.NetWorth <= 0)
        {
            // Zero or negative net worth ends the game with the bankruptcy screen and stops later
            // checks.
            SetGameSpeed(0f);
            finalScreen.gameObject.SetActive(true);
            finalScreen.SetupBackruptcy();
            checkVictoryConditions = false;
        }
    }

    /// <summary>
    /// Prunes old autosaves, then writes a new one named from the local time and shows a success or
    /// failure message for five seconds. Errors from listing, deleting or saving are caught here
    /// and never propagate.
    /// </summary>
    private void AutoSave()
    {
        // Set first, so even a failed save waits a full interval before the next attempt.
        lastSaveTime = World.Instance.Time;

        string[] files;
        try
        {
            // A missing or unreadable save folder counts as having no files.
            files = Directory.GetFiles(Serializer.SavePath, "*.sav");
        }
        catch (Exception)
        {
            files = new string[0];
        }

        var autosaves = new List<string>();
        // The +1 also strips the path separator, leaving bare file names to test for the
        // "autosave" prefix.
        int pathLength = Serializer.SavePath.Length + 1;
        foreach (string file in files)
        {
            string name = file.Remove(0, pathLength);
            if (name.StartsWith("autosave"))
            {
                autosaves.Add(name);
            }
        }

        // Remove the oldest autosaves until there is room for a new one
        while (autosaves.Count >= AutoSaveMaxCount)
        {
            // Each pass finds and deletes the file with the oldest write time. With five autosaves
            // present, one is removed, leaving room for the new one.
            DateTime oldestTime = File.GetLastWriteTime(Serializer.SavePath + "/" + autosaves[0]);
            int oldest = 0;
            for (int i = 1; i < autosaves.Count; i++)
            {
                DateTime writeTime = File.GetLastWriteTime(Serializer.SavePath + "/" + autosaves[i]);
                if (writeTime < oldestTime)
                {
                    oldestTime = writeTime;
                    oldest = i;
                }
            }

            try
            {
                File.Delete(Serializer.SavePath + "/" + autosaves[oldest]);
            }
            catch (Exception)
            {
            }
            // Dropped from the list even when deletion failed, so the loop always ends.
            autosaves.RemoveAt(oldest);
        }

        DateTime now = DateTime.Now;
        try
        {
            // The name uses month, day, year, hour, minute and second, so two autosaves within the
            // same second would share a name.
            Save(string.Format("autosave{0}-{1}-{2}-{3}-{4}-{5}", now.Month, now.Day, now.Year, now.Hour, now.Minute, now.Second) + ".sav");
            uiAutosaveSucceed.gameObject.SetActive(true);
            uiAutosaveFailed.gameObject.SetActive(false);
            autosaveTextTimer = 5f;
        }
        catch (Exception)
        {
            uiAutosaveSucceed.gameObject.SetActive(false);
            uiAutosaveFailed.gameObject.SetActive(true);
            autosaveTextTimer = 5f;
        }
    }

    // Extra data stored by this object in the save file
    private byte[] SaveExtraData()
    {
        // The layout must mirror the reads in Awake. New fields belong before the tutorial block,
        // because the tutorial is handed the remainder of the stream when loading.
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(1);  // Version
        writer.Write(MainCamera.orthographicSize);
        writer.Write(MainCamera.transform.position.x);
        writer.Write(MainCamera.transform.position.y);
        writer.Write(checkVictoryConditions);
        writer.Write(tutorial2ArrowShowed);
        writer.Write(minX);
        writer.Write(minY);
        writer.Write(maxX);
        writer.Write(maxY);
        writer.Write(Tutorial.Instance != null);
        Tutorial.Instance?.Save(writer);
        return stream.GetBuffer();
    }

    /// <summary>
    /// Both overloads store the world together with this view's camera, bounds and tutorial data.
    /// </summary>
    public void Save(string filename)
    {
        World.Save(filename, SaveExtraData());
    }

    public void Save(Stream stream)
    {
        World.Save(stream, SaveExtraData());
    }

    /// <summary>
    /// Pausing from this class goes through here so OnGameSpeedChange listeners see it. The load
    /// path in Awake assigns gameSpeed directly, which raises no event.
    /// </summary>
    public void SetGameSpeed(float speed)
    {
        gameSpeed = speed;
        OnGameSpeedChange?.Invoke(speed);
    }

    /// Sets a new camera position, clamped to the world
    public void SetCameraPosition(Vector2 position)
    {
        Vector3 pos = MainCamera.transform.position;
        // The half-extents of the view keep the visible rectangle inside the bounds. At
        // orthographic size 300 and aspect 16:9, xLimit is about 533, so the camera centre stays
        // between minX + 533 and maxX - 533.
        float xLimit = MainCamera.orthographicSize * MainCamera.aspect;
        float yLimit = MainCamera.orthographicSize;
        pos.x = Mathf.Clamp(position.x, minX + xLimit, maxX - xLimit);
        pos.y = Mathf.Clamp(position.y, minY + yLimit, maxY - yLimit);
        MainCamera.transform.position = pos;

        // Markers on the screen-space canvases must follow every camera change.
        UpdateStationPositions();
    }
    
    #region Clamping the world
    
    /// <summary>
    /// Same clamp as SetCameraPosition but applied to the current position. Callers run
    /// UpdateStationPositions themselves afterwards.
    /// </summary>
    private void ClampCameraPosition()
    {
        Vector3 pos = MainCamera.transform.position;
        float xLimit = MainCamera.orthographicSize * MainCamera.aspect;
        float yLimit = MainCamera.orthographicSize;
        pos.x = Mathf.Clamp(pos.x, minX + xLimit, maxX - xLimit);
        pos.y = Mathf.Clamp(pos.y, minY + yLimit, maxY - yLimit);
        MainCamera.transform.position = pos;
    }

    /// <summary>
    /// The bottom-left and top-right screen corners mapped into the world, packed as (minX, minY,
    /// maxX, maxY) for the station clippers.
    /// </summary>
    private Vector4 ScreenRectInWorldSpace()
    {
        // Determine the rectangular area visible on screen (in world space)
        Vector3 uv1 = MainCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 uv2 = MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        return new Vector4(uv1.x, uv1.y, uv2.x, uv2.y);
    }


    
    #endregion

    // Update the clipping region of the station views
    private void UpdateStationPositions()
    {
        // Besides refreshing station clipping, moves every screen-space marker (map event views
        // and both kinds of tutorial arrow) to the screen point of its world position. This must
        // run after each pan or zoom, or markers drift from the map.
        var rect = ScreenRectInWorldSpace();

        for (int i = 0; i < stationViews.Length; i++)
        {
            stationViews[i].UpdateClipper(rect);
        }

        for (int i = 0; i < mapEventViews.Count; i++)
        {
            var pos = MainCamera.WorldToScreenPoint(mapEventViews[i].GameEvent.Position.Value);
            mapEventViews[i].transform.position = pos;
        }

        for (int i = 0; i < connectionTutorialArrows.Count; i++)
        {
            var pos = MainCamera.WorldToScreenPoint(connectionTutorialArrows[i].Item2.Connection.Position);
            connectionTutorialArrows[i].Item1.transform.position = pos;
        }

        foreach (var v in countryTutorialArrows)
        {
            // Country arrows sit 80 world units right and 20 up from the country's position.
            var pos = MainCamera.WorldToScreenPoint(v.Item2.Country.Position + new Vector2(80f, 20.0f));
            v.Item1.transform.position = pos;
        }
    }

    /// <summary>
    /// Receives the new orthographic size and derives station scale, text alpha, route line width,
    /// and whether the zoom permits full vehicle views.
    /// </summary>
    private void UpdateStationZoom(float s)
    {
        bool globalMode = GameSettings.mode == GameSettings.Mode.Global;
        // Update the scale of the station views
        float cityAbbreviationAlpha1 = Math.Min(1.0f, (globalMode ? GameData.Data.GlobalZoomLockDistance : GameData.Data.ZoomLockDistance) / s);
        float cityAbbreviationAlpha2 = Math.Min(2.0f, (globalMode ? GameData.Data.GlobalZoomLockDistance2 : GameData.Data.ZoomLockDistance2) / s);
        float r = 0.5f;
        // With lock distances of 600 and 1200 and s of 300, the two factors are min(1, 2) = 1 and
        // min(2, 4) = 2. The larger one gives a scale of 2 × 0.5 × (300 / 300) = 1, and the scale
        // grows with the zoom.
        float scale = (float)(Math.Max(cityAbbreviationAlpha1, cityAbbreviationAlpha2) * r * (MainCamera.orthographicSize / 300.0f));

        float alpha;
        if (globalMode)
        {
            // Text fades linearly between the start and end distances; with a start of 1000, an
            // end of 2000 and s of 1500, alpha is 0.5. Closer than the start it is 1, beyond the
            // end 0.
            alpha = 1.0f - Mathf.Clamp((s - GameData.Data.GlobalZoomTextFadeDistanceStart) / (GameData.Data.GlobalZoomTextFadeDistanceEnd - GameData.Data.GlobalZoomTextFadeDistanceStart), 0.0f, 1.0f);
        }
        else
        {
            alpha = 1.0f - Mathf.Clamp((s - GameData.Data.ZoomTextFadeDistanceStart) / (GameData.Data.ZoomTextFadeDistanceEnd - GameData.Data.ZoomTextFadeDistanceStart), 0.0f, 1.0f);
        }

        var rect = ScreenRectInWorldSpace();

        for (int i = 0; i < stationViews.Length; i++)
        {
            stationViews[i].transform.localScale = new Vector3(scale, scale, scale);
			stationViews[i].SetTextAlpha(alpha);
            stationViews[i].UpdateClipper(rect);
        }

        foreach (var c in connectionViews)
        {
            // Line width grows once zoomed past 500: s of 1000 gives factor 2, and anything up to
            // 500 stays at 1. CreateConnectionView uses the same formula.
            c.LineWidthFactor = Mathf.Max(1.0f, s / 500.0f);
        }

        // The allowed flags change only when the zoom crosses a threshold, and only then are all
        // vehicle views refreshed, keeping the requested mode.
        if (s > GameData.Data.PlayerSimpleViewZoomDistance)
        {
            if (playerFullViewAllowed)
            {
                playerFullViewAllowed = false;
                SetPlayerFullView(playerFullView);
            }
        }
        else
        {
            if (!playerFullViewAllowed)
            {
                playerFullViewAllowed = true;
                SetPlayerFullView(playerFullView);
            }
        }

        if (s > GameData.Data.CompetitionSimpleViewZoomDistance)
        {
            if (competitionFullViewAllowed)
            {
                competitionFullViewAllowed = false;
                SetCompetitionFullView(competitionFullView);
            }
        }
        else
        {
            if (!competitionFullViewAllowed)
            {
                competitionFullViewAllowed = true;
                SetCompetitionFullView(competitionFullView);
            }
        }
    }

    #region Tutorial
    
    public void HideStationTutorialArrow()
    {
        foreach (StationView v in stationViews)
            v.SetTutorialArrowVisible(false);
    }

    public void SetConnectionTutorialDropHighlight(bool v)
    {
        // Repeated calls with the same value return early, so arrows are not created twice.
        if (v == connectionTutorialDropHighlight)
            return;
        connectionTutorialDropHighlight = v;
        if (v)
        {
            foreach (var c in connectionViews)
            {
                c.TutorialGlow = true;
                // Arrows point only at connections that have no vehicles yet, while every
                // connection glows.
                if (c.Connection.Vehicles.Count == 0)
                {
                    GameObject arrow = Instantiate(connectionTutorialArrowPrototype, worldCanvas.transform);
                    connectionTutorialArrows.Add((arrow, c));
                }
            }

            UpdateStationPositions();  // To move arrow into correct place
        }
        else
        {
            foreach (var c in connectionViews)
            {
                c.TutorialGlow = false;
            }

            // Both highlight modes share connectionTutorialArrows, so turning either off destroys
            // every arrow.
            foreach (var obj in connectionTutorialArrows)
            {
                Destroy(obj.Item1);
            }
            connectionTutorialArrows.Clear();
        }
    }

    public void SetConnectionTutorialSelectHighlight(bool v)
    {
        if (v == connectionTutorialSelectHighlight)
            return;
        connectionTutorialSelectHighlight = v;
        if (v)
        {
            foreach (var c in connectionViews)
            {
                c.TutorialGlow = true;
                // Unlike the drop highlight, every connection gets an arrow here.
                GameObject arrow = Instantiate(connectionTutorialArrowPrototype, worldCanvas.transform);
                connectionTutorialArrows.Add((arrow, c));
            }

            UpdateStationPositions();  // To move arrow into correct place
        }
        else
        {
            foreach (var c in connectionViews)
            {
                c.TutorialGlow = false;
            }

            foreach (var obj in connectionTutorialArrows)
            {
                Destroy(obj.Item1);
            }
            connectionTutorialArrows.Clear();
        }
    }

    public void SetStationTutorialFramesVisible(bool v)
    {
        foreach (var stationView in stationViews)
        {
            stationView.SetTutorialFrameVisible(v);
        }
    }

    public void SetStationTutorialDepotVisible(bool v)
    {
        if (v)
        {
            foreach (var stationView in stationViews)
            {
                // Only stations whose road depot belongs to the local player get the arrow;
                // turning it off clears all stations.
                if (stationView.Station.RoadDepot != null && stationView.Station.RoadDepot.Player == Player)
                {
                    stationView.SetTutorialDepotArrowVisible(true);
                }
            }
        }
        else
        {
            foreach (var stationView in stationViews)
            {
                stationView.SetTutorialDepotArrowVisible(false);
            }
        }
    }

    public void SetPlayerVehicleTutorialFrameVisible(bool v)
    {
        // Remembered so that vehicle views created later also show the frame.
        vehicleTutorialFrameVisible = v;
        foreach (var vehicleView in vehicleViews)
        {
            vehicleView.SetTutorialFrameVisible(v);
        }
    }

    public void SetCompetitionTutorialFrameVisible(bool v)
    {
        foreach (var vehicleView in competitionViews)
        {
            vehicleView.SetTutorialFrameVisible(v);
        }
    }
    
    #endregion

    #region Player actions

    /// <summary>
    /// Rejects the purchase when the depot is full or the player has reached the vehicle limit.
    /// Sounds and analytics follow only when World.BuyVehicle returns a vehicle; a null result
    /// shows nothing in this overload.
    /// </summary>
    public void BuyVehicle(VehicleType vehicleType, Depot depot)
    {
        if (depot.Vehicles.Count == depot.Capacity)
        {
            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.depot_full"));
            return;
        }

        if (!Player.CanBuyAdditionalVehicle)
        {
            HUD.Instance.ShowVehicleLimitError();
            return;
        }

        if (World.Instance.BuyVehicle(vehicleType, Player, depot) != null)
        {
            switch (vehicleType.TravelType)
            {
                case TravelType.Road:
                    buyVehicle.Play();
                    break;
                case TravelType.Rail:
                    buyTrain.Play();
                    break;
                case TravelType.Air:
                    buyPlane.Play();
                    break;
            }

            Analytics.VehicleBought(vehicleType.Name, vehicleType.TravelType, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
        }
    }

    /// <summary>
    /// Buys a vehicle straight onto a route. Purchase and start sounds play together on success,
    /// and a failed purchase is reported as lack of money.
    /// </summary>
    public void BuyVehicle(VehicleType vehicleType, Connection connection)
    {
        if (!Player.CanBuyAdditionalVehicle)
        {
            HUD.Instance.ShowVehicleLimitError();
            return;
        }

        if (World.Instance.BuyVehicle(vehicleType, connection) != null)
        {
            switch (vehicleType.TravelType)
            {
                case TravelType.Road:
                    buyVehicle.Play();
                    vehicleStart.Play();
                    break;
                case TravelType.Rail:
                    buyTrain.Play();
                    trainStart.Play();
                    break;
                case TravelType.Air:
                    buyPlane.Play();
                    planeStart.Play();
                    break;
            }

            Tutorial.Instance?.VehicleDroppedOnConnection();
            Analytics.VehicleBought(vehicleType.Name, vehicleType.TravelType, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
        }
        else
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public bool BuyVehicleUpgrade(Vehicle vehicle, int upgradeIndex)
    {
        return World.Instance.BuyVehicleUpgrade(vehicle, upgradeIndex);
    }

    /// <summary>
    /// Sends a vehicle to the depot of its travel type with the shortest route from its current
    /// position. A vehicle without a position does nothing, a missing or unreachable depot shows an
    /// error, and a full nearest depot raises OnDepotFull.
    /// </summary>
    public void SendVehicleToNearestDepot(Vehicle vehicle)
    {
        if (vehicle == null)
            return;

        Route.Position position = vehicle.CurrentPosition;
        if (position == null)
            return;

        // Look for the depot with the shortest route
        Depot nearestDepot = null;
        float nearestLength = float.MaxValue;
        foreach (var depot in Player.Depots)
        {
            if (depot.TravelType == vehicle.TravelType)
            {
                // Reroute is asked for a path to the depot's station; null results are skipped and
                // the shortest length wins.
                Route.Position route = position.Reroute(depot.Station.GlobalStationIndex, false);
                if (route != null && route.Length < nearestLength)
                {
                    nearestLength = route.Length;
                    nearestDepot = depot;
                }
            }
        }

        if (nearestDepot == null)
        {
            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.no_depot_found"));
            return;
        }

        if (!nearestDepot.ParkingSpotAvailable)
        {
            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.depot_full"));
            OnDepotFull?.Invoke(nearestDepot);
            return;
        }

        // Sent immediately (true) without the finish-route choice SendVehicleToDepot offers for
        // vehicles locked on a route.
        World.Instance.SendVehicleToDepot(vehicle, nearestDepot, true);
    }

    /// <summary>
    /// The three demand-detail purchases report any refusal from the world as lack of money.
    /// </summary>
    public void BuyDemandDetailPoor(Station station1, Station station2, Vector2 position)
    {
        if (!World.Instance.BuyDemandDetailPoor(station1, station2, Player, position))
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public void BuyDemandDetailRich(Station station1, Station station2, Vector2 position)
    {
        if (!World.Instance.BuyDemandDetailRich(station1, station2, Player, position))
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public void BuyDemandDetailCargo(Station station1, Station station2, Vector2 position)
    {
        if (!World.Instance.BuyDemandDetailCargo(station1, station2, Player, position))
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public void BuyManagerOffice(TravelType travelType)
    {
        if (!World.Instance.BuyManagerOffice(Player, travelType))
        {
            HUD.Instance.ShowNoMoneyError();
        }
    }

    public void AssignVehicleToManager(Manager manager, Vehicle vehicle)
    {
        World.Instance.AssignVehicleToManager(manager, vehicle);
    }

    public void ReleaseVehicleFromManager(Vehicle vehicle)
    {
        World.Instance.ReleaseVehicleFromManager(vehicle);
    }

    public void SetVehicleRepairThreshold(Vehicle vehicle, float threshold)
    {
        World.Instance.SetVehicleRepairThreshold(vehicle, threshold);
    }

    public void SetVehicleOverhaulThreshold(Vehicle vehicle, float threshold)
    {
        World.Instance.SetVehicleOverhaulThreshold(vehicle, threshold);
    }

    public void SetVehicleAutomaticOverhaul(Vehicle vehicle, bool autoOverhaul)
    {
        World.Instance.SetVehicleAutomaticOverhaul(vehicle, autoOverhaul);
    }

    /// <summary>
    /// These debug-style actions pass the local Player to the world as the one responsible.
    /// </summary>
    public void DamageVehicle(Vehicle vehicle)
    {
        World.Instance.DamageVehicle(vehicle, Player);
    }

    public void CrashVehicle(Vehicle vehicle)
    {
        World.Instance.CrashVehicle(vehicle, Player);
    }

    public void CloseRoad(Vehicle vehicle)
    {
        World.Instance.CloseRoad(vehicle, Player);
    }

    public void DamageDepot(Depot depot)
    {
        World.Instance.DamageDepot(depot, Player);
    }

    #endregion

    #region Map events

    /// <summary>
    /// Builds the closure polyline as start node, the way's midpoints in index order, then end
    /// node. A way with midpoints 10 to 12 gives node0, p10, p11, p12, node1; with an empty
    /// midpoint range only the two nodes remain.
    /// </summary>
    private void AddClosedRoad(int wayIndex)
    {
        WayRenderer wayRenderer = Instantiate(closedRoadRendererPrototype, transform);
        Map.Way way = Map.roads.ways[wayIndex];
        var positions = new List<Vector2>();
        positions.Add(Map.roads.positions[way.node0Index]);
        for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; i++)
        {
            positions.Add(Map.roads.positions[i]);
        }
        positions.Add(Map.roads.positions[way.node1Index]);
        wayRenderer.Setup(positions);
        // Registered by way index so RemoveClosedRoad can find and destroy the renderer.
        closedRoads.Add((wayIndex, wayRenderer));
    }

    /// <summary>
    /// Destroys only the first renderer for the way, so a way closed twice needs two removals.
    /// </summary>
    private void RemoveClosedRoad(int wayIndex)
    {
        for (int i = 0; i < closedRoads.Count; i++)
        {
            if (closedRoads[i].Item1 == wayIndex)
            {
                Destroy(closedRoads[i].Item2.gameObject);
                closedRoads.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Same as AddClosedRoad but reads positions from the rail network and records into
    /// closedRails.
    /// </summary>
    private void AddClosedRail(int wayIndex)
    {
        WayRenderer wayRenderer = Instantiate(closedRoadRendererPrototype, transform);
        Map.Way way = Map.rails.ways[wayIndex];
        var positions = new List<Vector2>();
        positions.Add(Map.rails.positions[way.node0Index]);
        for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; i++)
        {
            positions.Add(Map.rails.positions[i]);
        }
        positions.Add(Map.rails.positions[way.node1Index]);
        wayRenderer.Setup(positions);
        closedRails.Add((wayIndex, wayRenderer));
    }

    private void RemoveClosedRail(int wayIndex)
    {
        for (int i = 0; i < closedRails.Count; i++)
        {
            if (closedRails[i].Item1 == wayIndex)
            {
                Destroy(closedRails[i].Item2.gameObject);
                closedRails.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// A repair segment is a contiguous run of road positions from NodeIndex0 to NodeIndex1
    /// inclusive.
    /// </summary>
    private void AddRepairingRoad(Map.SlowSegment s)
    {
        WayRenderer wayRenderer = Instantiate(repairingRoadRendererPrototype, transform);
        var positions = new List<Vector2>();
        for (int i = s.NodeIndex0; i <= s.NodeIndex1; i++)
        {
            positions.Add(Map.roads.positions[i]);
        }
        wayRenderer.Setup(positions);
        repairingRoads.Add((s, wayRenderer));
    }

    /// <summary>
    /// Matches on WayIndex only and removes the first such entry.
    /// </summary>
    private void RemoveRepairingRoad(Map.SlowSegment s)
    {
        for (int i = 0; i < repairingRoads.Count; i++)
        {
            if (repairingRoads[i].Item1.WayIndex == s.WayIndex)
            {
                Destroy(repairingRoads[i].Item2.gameObject);
                repairingRoads.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Rail version of AddRepairingRoad, reading rail positions.
    /// </summary>
    private void AddRepairingRail(Map.SlowSegment s)
    {
        WayRenderer wayRenderer = Instantiate(repairingRoadRendererPrototype, transform);
        var positions = new List<Vector2>();
        for (int i = s.NodeIndex0; i <= s.NodeIndex1; i++)
        {
            positions.Add(Map.rails.positions[i]);
        }
        wayRenderer.Setup(positions);
        repairingRails.Add((s, wayRenderer));
    }

    private void RemoveRepairingRail(Map.SlowSegment s)
    {
        for (int i = 0; i < repairingRails.Count; i++)
        {
            if (repairingRails[i].Item1.WayIndex == s.WayIndex)
            {
                Destroy(repairingRails[i].Item2.gameObject);
                repairingRails.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// The event's Position must have a value here, because Nullable.Value throws otherwise. The
    /// marker is placed in screen space and moved later by UpdateStationPositions.
    /// </summary>
    private void ShowMapEvent(GameEvent gameEvent)
    {
        MapEventView view = Instantiate(mapEventViewPrototype, eventsCanvas.transform);
        Vector3 pos = MainCamera.WorldToScreenPoint(gameEvent.Position.Value);
        view.transform.position = pos;
        view.Setup(gameEvent, gameEvent.Position.Value);
        mapEventViews.Add(view);
    }

    /// <summary>
    /// Only road closures, road repairs and fires get a map marker and way renderers, and a driver
    /// strike only notifies the tutorial. Every other event type, listed or not, is ignored by this
    /// view.
    /// </summary>
    private void AddEvent(GameEvent e)
    {
        switch (e)
        {
            case GameEvent.Holidays _:
            case GameEvent.Semester _:
            case GameEvent.Sport _:
            case GameEvent.Concert _:
            case GameEvent.VehicleCrash _:
            case GameEvent.VehicleDamage _:
                break;
            case GameEvent.RoadClosure roadClosure:
                ShowMapEvent(e);
                if (roadClosure.Rail)
                {
                    AddClosedRail(roadClosure.WayIndex);
                }
                else
                {
                    AddClosedRoad(roadClosure.WayIndex);
                }
                break;
            case GameEvent.RoadRepair roadRepair:
                ShowMapEvent(e);
                if (roadRepair.Rail)
                {
                    AddRepairingRail(roadRepair.SlowSegment);
                }
                else
                {
                    AddRepairingRoad(roadRepair.SlowSegment);
                }
                break;
            case GameEvent.Riot _:
            case GameEvent.NaturalDisaster _:
            case GameEvent.Disease _:
            case GameEvent.FuelPriceChange _:
            case GameEvent.ClosedAirport _:
                break;
            case GameEvent.Fire fire:
                ShowMapEvent(e);
                foreach (int road in fire.Roads)
                {
                    AddClosedRoad(road);
                }
                foreach (int rail in fire.Rails)
                {
                    AddClosedRail(rail);
                }
                break;
            case Vehicle.BrokenVehicleEvent _:
            case Vehicle.CrashVehicleEvent _:
                break;
            case Drivers.DriverStrike _:
                Tutorial.Instance?.DriversStrike();
                break;
        }
    }

    /// <summary>
    /// Mirrors AddEvent: destroys the first marker for the event, then removes the renderers its
    /// closure, repair or fire added.
    /// </summary>
    private void RemoveEvent(GameEvent gameEvent)
    {
        for (int i = 0; i < mapEventViews.Count; i++)
        {
            if (mapEventViews[i].GameEvent == gameEvent)
            {
                Destroy(mapEventViews[i].gameObject);
                mapEventViews.RemoveAt(i);
                break;
            }
        }

        if (gameEvent is GameEvent.RoadClosure)
        {
            var roadClosure = gameEvent as GameEvent.RoadClosure;
            if (roadClosure.Rail)
            {
                RemoveClosedRail(roadClosure.WayIndex);
            }
            else
            {
                RemoveClosedRoad(roadClosure.WayIndex);
            }
        }
        else if (gameEvent is GameEvent.RoadRepair)
        {
            var roadRepair = gameEvent as GameEvent.RoadRepair;
            if (roadRepair.Rail)
            {
                RemoveRepairingRail(roadRepair.SlowSegment);
            }
            else
            {
                RemoveRepairingRoad(roadRepair.SlowSegment);
            }
        }
        else if (gameEvent is GameEvent.Fire)
        {
            var fire = gameEvent as GameEvent.Fire;
            foreach (int road in fire.Roads)
            {
                RemoveClosedRoad(road);
            }
            foreach (int rail in fire.Rails)
            {
                RemoveClosedRail(rail);
            }
        }
    }

    #endregion

    #region Player callbacks

    /// <summary>
    /// The amount is ignored; the achievements check the player's running totals, passengers poor
    /// plus rich and cargo separately.
    /// </summary>
    private void CheckTransportedAchievement(long amount)
    {
        Achievements.CheckTransporter(Player.TransportedPoor + Player.TransportedRich);
        Achievements.CheckDeliverer(Player.TransportedCargo);
    }

    private void CheckNetworthAchievement(long amount)
    {
        Achievements.CheckTycoon(Player);
    }

    /// <summary>
    /// Paired with SubsidiaryRemoved, so a subsidiary's country changes refresh highlights only
    /// while the player owns it.
    /// </summary>
    private void SubsidiaryAdded(Subsidiary subsidiary)
    {
        subsidiary.onCountryAdded += UpdateSubsidiaryRegions;
        subsidiary.onCountryRemoved += UpdateSubsidiaryRegions;
    }

    private void SubsidiaryRemoved(Subsidiary subsidiary)
    {
        subsidiary.onCountryAdded -= UpdateSubsidiaryRegions;
        subsidiary.onCountryRemoved -= UpdateSubsidiaryRegions;
    }

    /// <summary>
    /// Refreshes only the country that changed. The selected subsidiary takes precedence over the
    /// edited one, and with neither set nothing changes.
    /// </summary>
    private void UpdateSubsidiaryRegions(Country country)
    {
        if (SelectedSubsidiary != null)
        {
            CountryView(country).HighlightOwned = SelectedSubsidiary.Countries.Contains(country);
        }
        else if (EditedSubsidiary != null)
        {
            CountryView(country).HighlightOwned = EditedSubsidiary.Countries.Contains(country);
        }
    }

    /// <summary>
    /// Marks the view unlocked, plays the licence sound, notifies the tutorial, and deselects the
    /// country if it was the selected object.
    /// </summary>
    private void UpdateUnlockedCountry(Country country)
    {
        foreach (var v in countryViews)
        {
            if (v.Country == country)
            {
                v.Unlocked = true;
                buyLicence.Play();
                Tutorial.Instance?.CountryLicenceBought();

                if (SelectedObject == v)
                {
                    Deselect();
                }
            }
        }
    }

    #endregion

    #region Add Connection Mode
    
    // Toggle add station mode on/off based on the specified window
    public void AddStationMode(ConnectionWindow window)
    {
        // Passing the window already active does nothing. Otherwise only the first active mode
        // found (connection drawing, another add-station window, or hub connection) is cancelled,
        // and a connection being drawn is discarded rather than created.
        if (window == addStationWindow)
            return;  // Don't do anything

        // Cancel currently active connection, if any
        if (newConnectionStations != null)
        {
            newConnectionStations = null;
            newConnectionPath = null;
            newConnectionRenderer.gameObject.SetActive(false);
            newConnectionRenderer2.gameObject.SetActive(false);
            OnNewConnectionEnd?.Invoke();
        }
        else if (addStationWindow)
        {
            // The field is cleared before the old window is told, so if that window calls back
            // into this view it finds no active window.
            var prevWindow = addStationWindow;
            addStationWindow = null;
            prevWindow.AddStationMode(false);
        }
        else if (newHubConnectionStations != null)
        {
            newHubConnectionStations = null;
            newHubConnectionRenderer.gameObject.SetActive(false);
        }

        // Ready to add new station (so don't set to null here)
        addStationWindow = window;
    }
    
    #endregion

    #region Dragging

    /// <summary>
    /// While a vehicle is dragged, connections of its travel type are lit as drop targets; any
    /// other drag value clears both drop highlights on every connection.
    /// </summary>
    private void Dragging(object obj)
    {
        if (obj is Vehicle)
        {
            Vehicle vehicle = obj as Vehicle;
            // Highlight all connections
            foreach (var c in connectionViews)
            {
                c.DropHighlight = (c.Connection.TravelType == vehicle.TravelType);
            }
        }
        else
        {
            foreach (var c in connectionViews)
            {
                c.DropHighlight = false;
                c.DropHighlight2 = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Left clicks act only when no connection, add-station or hub mode is active. Subsidiary
    /// editing toggles the clicked unlocked country. Otherwise a connection under the cursor is
    /// selected, or a locked country is selected when no connection is hit. Right clicks cancel the
    /// first active mode in priority order, or deselect.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && newConnectionStations == null && addStationWindow == null && newHubConnectionStations == null)
        {
            if (EditedSubsidiary != null)
            {
                // Currently editing a subsidiary
                RaycastHit hit;
                // Countries are found with a physics ray from the camera, so country views need
                // colliders.
                if (Physics.Raycast(MainCamera.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform != null)
                {
                    var countryView = hit.transform.GetComponent<CountryView>();
                    if (countryView != null && Player.IsCountryUnlocked(countryView.Country))
                    {
                        if (EditedSubsidiary.Countries.Contains(countryView.Country))
                        {
                            World.Instance.RemoveSubsidiaryCountry(EditedSubsidiary, countryView.Country);
                        }
                        else
                        {
                            World.Instance.AddSubsidiaryCountry(EditedSubsidiary, countryView.Country);
                        }
                    }
                }
            }
            else
            {
                Vector3 mousePos = eventData.position;
                mousePos.z = -MainCamera.transform.position.z;
                mousePos = MainCamera.ScreenToWorldPoint(mousePos);

                // Hit test the routes
                var hitConnections = new List<ConnectionView>();
                foreach (var c in connectionViews)
                {
                    // Every player connection within the hit tolerance counts, so overlapping
                    // routes are all collected.
                    if (c.Connection.HitTest(mousePos, ConnectionHitTestTolerance))
                    {
                        hitConnections.Add(c);
                    }
                }

                // Look for object hit by mouse cursor
                if (hitConnections.Count > 0)
                {
                    // Which one to show? Show popup if more than one
                    if (hitConnections.Count == 1)
                    {
                        SelectConnection(hitConnections[0]);
                        // A double click on a single route also opens its window.
                        if (eventData.clickCount == 2)
                        {
                            HUD.Instance.ShowConnectionWindow(hitConnections[0].Connection);
                        }
                    }
                    else
                    {
                        var popup = HUD.Instance.ShowPopup();
                        foreach (var c in hitConnections)
                        {
                            // The foreach variable is a new variable on each iteration, so each
                            // popup entry selects its own connection.
                            popup.Add(GetConnectionTypeIcon(c.Connection), c.name,
                                () => { SelectConnection(c); });
                        }
                    }
                }
                else
                {
                    RaycastHit hit;
                    if (Physics.Raycast(MainCamera.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform != null)
                    {
                        var countryView = hit.transform.GetComponent<CountryView>();
                        // Clicking the map can select only locked countries; unlocked ones are
                        // left alone.
                        if (countryView != null && !Player.IsCountryUnlocked(countryView.Country))
                        {
                            SelectCountry(hit.transform.GetComponent<CountryView>());
                        }
                    }
                }
            }
        }
        else
        {
            // Right click cancels connection drawing, or the add-station window, first, then
            // subsidiary editing, then hub drawing, and deselects only when none is active.
            if (eventData.button == PointerEventData.InputButton.Right && (newConnectionStations != null || addStationWindow))
            {
                // Finish editing only if not using drag/drop!
                CancelEditConnection();
            }
            else if (eventData.button == PointerEventData.InputButton.Right && EditedSubsidiary != null)
            {
                CancelEditSubsidiaryRegions(EditedSubsidiary);
            }
            else if (eventData.button == PointerEventData.InputButton.Right && newHubConnectionStations != null)
            {
                CancelNewHubConnection();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                Deselect();
            }
        }
    }

    /// <summary>
    /// True when a player connection has the same travel type and the same stations in the same or
    /// reversed order. A-B-C matches C-B-A but not A-C-B or A-B.
    /// </summary>
    private bool ConnectionExists(IReadOnlyList<Station> list, TravelType travelType)
    {
        // Check if connection already exists
        foreach (var v in connectionViews)
        {
            var conn = v.Connection;
            if (conn.TravelType == travelType && conn.Stations.Count == list.Count)
            {
                bool same = true;
                for (int i = 0; i < conn.Stations.Count; i++)
                {
                    if (conn.Stations[i] != list[i])
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    return true;
                }

                // Check if reversed
                same = true;
                for (int i = 0; i < conn.Stations.Count; i++)
                {
                    if (conn.Stations[i] != list[conn.Stations.Count - i - 1])
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Finishes connection drawing. With two or more stations the connection is created if it is
    /// not a duplicate and the demand rules pass; with fewer it is cancelled. Either way the
    /// drawing state is cleared and OnNewConnectionEnd fires. If only an add-station window is
    /// active, that mode is switched off instead.
    /// </summary>
    public void CancelEditConnection()
    {
        if (newConnectionStations != null)
        {
            if (newConnectionStations.Count >= 2)
            {
                if (!ConnectionExists(newConnectionStations, newConnectionTravelType))
                {
                    // Tutorials allow only two-station routes with poor demand in at least one
                    // direction.
                    if (World.Instance.IsTutorial)
                    {
                        if (newConnectionStations.Count > 2)
                        {
                            HUD.Instance.ShowCustomErrorText(
                                TextDatabase.Translate("error_message.route_too_many_cities"));
                            Tutorial.Instance?.InvalidConnection();
                        }
                        else
                        {
                            int station0 = newConnectionStations[0].GlobalStationIndex;
                            int station1 = newConnectionStations[1].GlobalStationIndex;
                            if (Demand.PoorDemand(station0, station1) != null
                                || Demand.PoorDemand(station1, station0) != null)
                            {
                                World.Instance.CreateConnection(newConnectionStations.ToArray(),
                                    newConnectionTravelType, Player);
                                Analytics.LineCreated(connectionViews.Count, newConnectionStations.Count, true, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
                            }
                            else
                            {
                                HUD.Instance.ShowCustomErrorText(
                                    TextDatabase.Translate("error_message.route_no_demand"));
                                Tutorial.Instance?.InvalidConnection();
                            }
                        }
                    }
                    else
                    {
                        bool hasDem = false;
                        // Every pair of stations is tested, not only neighbours, and any demand
                        // type in either direction counts; the loops stop at the first hit.
                        for (int i = 0; i < newConnectionStations.Count - 1; i++)
                        {
                            for (int j = i + 1; j < newConnectionStations.Count; j++)
                            {
                                int station0 = newConnectionStations[i].GlobalStationIndex;
                                int station1 = newConnectionStations[j].GlobalStationIndex;
                                if (Demand.PoorDemand(station0, station1) != null
                                    || Demand.RichDemand(station0, station1) != null
                                    || Demand.CargoDemand(station0, station1) != null
                                    || Demand.PoorDemand(station1, station0) != null
                                    || Demand.RichDemand(station1, station0) != null
                                    || Demand.CargoDemand(station1, station0) != null)
                                {
                                    hasDem = true;
                                    break;
                                }
                            }

                            if (hasDem)
                            {
                                break;
                            }
                        }

                        // A route with no demand is refused only on Normal difficulty or easier,
                        // and holding Shift overrides that. Harder games create it anyway, with
                        // hasDem false in the analytics.
                        if (!hasDem && World.Instance.GameSettings.difficulty <= GameSettings.Difficulty.Normal
                            && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                        {
                            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.route_no_demand"));
                            advisor.RouteWithNoDemand();
                        }
                        else
                        {
                            World.Instance.CreateConnection(newConnectionStations.ToArray(), newConnectionTravelType, Player);
                            Analytics.LineCreated(connectionViews.Count, newConnectionStations.Count, hasDem, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
                        }
                    }
                }
                else
                {
                    HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.route_duplicate"));
                }
            }
            else
            {
                Tutorial.Instance?.ConnectionCreationCancelled();
            }

            // Reached on success and failure alike, so the previews are always hidden afterwards.
            newConnectionStations = null;
            newConnectionPath = null;
            newConnectionRenderer.gameObject.SetActive(false);
            newConnectionRenderer2.gameObject.SetActive(false);
            OnNewConnectionEnd?.Invoke();
            
            UpdateCreateConnectionTransparency();
        }
        else if (addStationWindow)
        {
            addStationWindow.AddStationMode(false);
            addStationWindow = null;
        }
    }

    /// <summary>
    /// Discards a pending hub connection and its hub without creating anything.
    /// </summary>
    public void CancelNewHubConnection()
    {
        if (newHubConnectionStations != null)
        {
            newHubConnectionStations = null;
            newHubConnectionRenderer.gameObject.SetActive(false);
            currentHub = null;

            UpdateCreateConnectionTransparency();
        }
    }

    /// <summary>
    /// Converts screen pixels to world units from the view height. At orthographic size 500 on a
    /// 1000-pixel-high view one pixel is one unit, and the camera moves against the drag so the map
    /// follows the cursor.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        float pixelsToObjects = (2.0f * MainCamera.orthographicSize) / MainCamera.pixelHeight;
        MainCamera.transform.Translate(eventData.delta * -pixelsToObjects);
        ClampCameraPosition();
        Tutorial.Instance?.MapMoved();

        UpdateStationPositions();

        // Marks the event as used so no other handler acts on it.
        eventData.Use();
    }
    
    /// <summary>
    /// Handles hovering over the map. While a vehicle or vehicle type is dragged, matching
    /// connections under the cursor get the second drop highlight. Otherwise the route cursor and
    /// country hover highlight are kept up to date. Both paths act only when the first EventSystem
    /// raycast hit is this object, so UI on top blocks them.
    /// </summary>
    private void OnMouseOver()
    {
        if (DragItem.CurrentDragObject != null)
        {
            if (DragItem.CurrentDragObject is Vehicle)
            {
                Vehicle vehicle = DragItem.CurrentDragObject as Vehicle;
                Vector2 mousePosition = MainCamera.ScreenToWorldPoint(Input.mousePosition);

                PointerEventData pointer = new PointerEventData(EventSystem.current);
                pointer.position = Input.mousePosition;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointer, raycastResults);
                if (raycastResults.Count > 0)
                {
                    RaycastResult firstResult = raycastResults[0];
                    if (firstResult.gameObject == gameObject)
                    {
                        foreach (var c in connectionViews)
                        {
                            // Highlight all connections
                            if (c.Connection.TravelType == vehicle.TravelType)
                            {
                                // Only connections of the matching type are updated; others keep
                                // their current DropHighlight2 value.
                                c.DropHighlight2 = c.Connection.HitTest(mousePosition, ConnectionHitTestTolerance);
                            }
                        }
                    }
                    else
                    {
                        foreach (var c in connectionViews)
                        {
                            c.DropHighlight2 = false;
                        }
                    }
                }
                else
                {
                    foreach (var c in connectionViews)
                    {
                        c.DropHighlight2 = false;
                    }
                }
            }
            else if (DragItem.CurrentDragObject is VehicleType)
            {
                VehicleType vehicleType = DragItem.CurrentDragObject as VehicleType;
                Vector2 mousePosition = MainCamera.ScreenToWorldPoint(Input.mousePosition);

                PointerEventData pointer = new PointerEventData(EventSystem.current);
                pointer.position = Input.mousePosition;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointer, raycastResults);
                if (raycastResults.Count > 0)
                {
                    RaycastResult firstResult = raycastResults[0];
                    if (firstResult.gameObject == gameObject)
                    {
                        foreach (var c in connectionViews)
                        {
                            // Highlight all connections
                            if (c.Connection.TravelType == vehicleType.TravelType)
                            {
                                c.DropHighlight2 = c.Connection.HitTest(mousePosition, ConnectionHitTestTolerance);
                            }
                        }
                    }
                    else
                    {
                        foreach (var c in connectionViews)
                        {
                            c.DropHighlight2 = false;
                        }
                    }
                }
                else
                {
                    foreach (var c in connectionViews)
                    {
                        c.DropHighlight2 = false;
                    }
                }
            }
        }
        else
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);
            
            if (raycastResults.Count > 0)
            {
                RaycastResult firstResult = raycastResults[0];
                if (firstResult.gameObject == gameObject)
                {
                    Vector2 mousePosition = MainCamera.ScreenToWorldPoint(Input.mousePosition);
                    Vector3 mousePos3D = mousePosition;
                    mousePos3D.z = -MainCamera.transform.position.z;
                    mousePos3D = MainCamera.ScreenToWorldPoint(mousePos3D);
                    
                    bool hovering = false;
                    foreach (var c in connectionViews)
                    {
                        if (c.Connection.HitTest(mousePosition, ConnectionHitTestTolerance))
                        {
                            hovering = true;
                            break;
                        }
                    }

                    if (hovering)
                    {
                        // The custom cursor is requested once and its handle kept until the
                        // pointer leaves a connection.
                        if (connectionHoverCursor == -1)
                        {
                            connectionHoverCursor = HUD.Instance.SetCursor(HUD.CursorType.Route, 12);
                        }
                    }
                    else
                    {
                        if (connectionHoverCursor != -1)
                        {
                            HUD.Instance.ResetCursor(connectionHoverCursor);
                            connectionHoverCursor = -1;
                        }
                        
                        Ray ray = MainCamera.ScreenPointToRay(Input.mousePosition);
                        RaycastHit hit;
                        // A country is lit only when country selection and unlocking are allowed
                        // and the physics ray hits something.
                        if (SelectCountryAllowed && World.Instance.GameSettings.allowedCountries && Physics.Raycast(ray, out hit))
                        {
                            if (highligtedCountry != null)
                            {
                                highligtedCountry.Highlighted = false;
                            }
                            highligtedCountry = hit.transform.GetComponent<CountryView>();
                            highligtedCountry.Highlighted = true;
                        }
                        else
                        {
                            if (highligtedCountry != null)
                            {
                                highligtedCountry.Highlighted = false;
                            }
                            highligtedCountry = null;
                        }
                    }
                }
                else
                {
                    if (connectionHoverCursor != -1)
                    {
                        HUD.Instance.ResetCursor(connectionHoverCursor);
                        connectionHoverCursor = -1;
                    }
                    if (highligtedCountry != null)
                    {
                        highligtedCountry.Highlighted = false;
                    }
                    highligtedCountry = null;
                }
            }
            else
            {
                if (connectionHoverCursor != -1)
                {
                    HUD.Instance.ResetCursor(connectionHoverCursor);
                    connectionHoverCursor = -1;
                }
                if (highligtedCountry != null)
                {
                    highligtedCountry.Highlighted = false;
                }
                highligtedCountry = null;
            }
        }
    }

    /// <summary>
    /// Leaving the map clears secondary drop highlights and restores the cursor; the country hover
    /// highlight is left as it is.
    /// </summary>
    private void OnMouseExit()
    {
        foreach (var c in connectionViews)
        {
            c.DropHighlight2 = false;
        }

        if (connectionHoverCursor != -1)
        {
            HUD.Instance.ResetCursor(connectionHoverCursor);
            connectionHoverCursor = -1;
        }
    }

    /// <summary>
    /// A dropped vehicle is sent to a matching route under the cursor, and a dropped vehicle type
    /// is bought onto one. A popup asks which route when several match; drops away from any
    /// matching route do nothing.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        var dragObj = DragItem.CurrentDragObject;
        if (dragObj == null)
            return;
        if (dragObj is Vehicle)
        {
            Vehicle vehicle = dragObj as Vehicle;
            // Check the mouse position, see if the drop happened over a route
            Vector3 mousePos = eventData.position;
            mousePos.z = -MainCamera.transform.position.z;
            mousePos = MainCamera.ScreenToWorldPoint(mousePos);

            // Search for connections with the same type as vehicle,
            // and later see if any is hit with a hit test
            var hitConnections = new List<ConnectionView>();
            foreach (var c in connectionViews)
            {
                if (c.Connection.TravelType == vehicle.TravelType)
                {
                    if (c.Connection.HitTest(mousePos, ConnectionHitTestTolerance))
                    {
                        hitConnections.Add(c);
                    }
                }
            }

            if (hitConnections.Count > 0)
            {
                // Which one to show? Show popup if more than one
                if (hitConnections.Count == 1)
                {
                    SendVehicleToConnection(vehicle, hitConnections[0].Connection);
                }
                else
                {
                    var popup = HUD.Instance.ShowPopup();
                    foreach (var c in hitConnections)
                    {
                        popup.Add(GetConnectionTypeIcon(c.Connection), c.name,
                            () =>
                            {
                                SendVehicleToConnection(vehicle, c.Connection);
                            });
                    }
                }
            }
        }
        else if (dragObj is VehicleType)
        {
            VehicleType vehicleType = dragObj as VehicleType;
            // Check the mouse position, see if the drop happened over a route
            Vector3 mousePos = eventData.position;
            mousePos.z = -MainCamera.transform.position.z;
            mousePos = MainCamera.ScreenToWorldPoint(mousePos);

            // Search for connections with the same type as vehicle,
            // and later see if any is hit with a hit test
            var hitConnections = new List<ConnectionView>();
            foreach (var c in connectionViews)
            {
                if (c.Connection.TravelType == vehicleType.TravelType)
                {
                    if (c.Connection.HitTest(mousePos, ConnectionHitTestTolerance))
                    {
                        hitConnections.Add(c);
                    }
                }
            }

            if (hitConnections.Count > 0)
            {
                // Which one to show? Show popup if more than one
                if (hitConnections.Count == 1)
                {
                    BuyVehicle(vehicleType, hitConnections[0].Connection);
                    // The tutorial is notified here whether or not the purchase succeeded, on top
                    // of the notice BuyVehicle gives on success.
                    Tutorial.Instance?.VehicleDroppedOnConnection();
                }
                else
                {
                    var popup = HUD.Instance.ShowPopup();
                    foreach (var c in hitConnections)
                    {
                        popup.Add(GetConnectionTypeIcon(c.Connection), c.name,
                            () =>
                            {
                                BuyVehicle(vehicleType, c.Connection);
                                Tutorial.Instance?.VehicleDroppedOnConnection();
                            });
                    }
                }
            }
        }
    }

    /// <summary>
    /// A vehicle locked on its route gets a popup choosing between leaving at once and finishing
    /// the current route; otherwise it finishes the old route first (immediate false).
    /// </summary>
    public void SendVehicleToConnection(Vehicle vehicle, Connection connection)
    {
        if (vehicle.IsLockedOnConnection)
        {
            var popup = HUD.Instance.ShowPopup();
            popup.Add(
                iconTravelImmediately,
                TextDatabase.Translate("vehicle_popup.travel_immediately"),
                () => { SendVehicleToConnection(vehicle, connection, true); });
            popup.Add(
                iconFinishOldRoute,
                TextDatabase.Translate("vehicle_popup.finish_old_route"),
                () => { SendVehicleToConnection(vehicle, connection, false); });
        }
        else
        {
            SendVehicleToConnection(vehicle, connection, false);
        }
    }

    // Send a vehicle using the specified connection
    private void SendVehicleToConnection(Vehicle vehicle, Connection connection, bool immediate)
    {
        // The start sound plays only when the world accepts the new route.
        if (World.Instance.SendVehicleToConnection(vehicle, connection, immediate))
        {
            switch (vehicle.TravelType)
            {
                default:
                    break;
                case TravelType.Road:
                    vehicleStart.Play();
                    break;
                case TravelType.Rail:
                    trainStart.Play();
                    break;
                case TravelType.Air:
                    planeStart.Play();
                    break;
            }
        }
    }

    /// <summary>
    /// A full depot is refused with an error and OnDepotFull. Otherwise the vehicle is sent, with
    /// the same immediate-or-finish choice for vehicles locked on a route; analytics are logged
    /// only when the world reports success in Item1.
    /// </summary>
    public void SendVehicleToDepot(Vehicle vehicle, Depot depot)
    {
        if (depot.Vehicles.Count == depot.Capacity)
        {
            HUD.Instance.ShowCustomErrorText(TextDatabase.Translate("error_message.depot_full"));
            OnDepotFull?.Invoke(depot);
            return;
        }

        if (vehicle.IsLockedOnConnection)
        {
            var popup = HUD.Instance.ShowPopup();
            popup.Add(
                iconTravelImmediately,
                TextDatabase.Translate("vehicle_popup.travel_immediately"),
                () =>
                {
                    if (World.Instance.SendVehicleToDepot(vehicle, depot, true).Item1)
                    {
                        Analytics.VehicleSentToDepot(vehicle.VehicleType.Name, vehicle.VehicleType.TravelType, vehicle.CurrentHP, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
                    }
                });
            popup.Add(
                iconFinishOldRoute,
                TextDatabase.Translate("vehicle_popup.finish_old_route"),
                () =>
                {
                    if (World.Instance.SendVehicleToDepot(vehicle, depot, false).Item1)
                    {
                        Analytics.VehicleSentToDepot(vehicle.VehicleType.Name, vehicle.VehicleType.TravelType, vehicle.CurrentHP, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
                    }
                });
        }
        else
        {
            if (World.Instance.SendVehicleToDepot(vehicle, depot, false).Item1)
            {
                Analytics.VehicleSentToDepot(vehicle.VehicleType.Name, vehicle.VehicleType.TravelType, vehicle.CurrentHP, GameSettings.mode, World.Instance.Time, GameSettings.missionIndex);
            }
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        Zoom(eventData.scrollDelta.y);
        Tutorial.Instance?.MapZoomed();
    }

    /// <summary>
    /// Scales the view around the cursor: the world point under the mouse is measured before and
    /// after resizing, and the camera is shifted by the difference so that point stays put. The
    /// size is then clamped to the mode's range and to the world bounds.
    /// </summary>
    public void Zoom(float delta)
    {
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = -MainCamera.transform.position.z;
        mousePos = MainCamera.ScreenToWorldPoint(mousePos);
        Vector2 pointToZoomOn = mousePos - MainCamera.transform.position;

        // Zoom in or out
        float size = MainCamera.orthographicSize;
        // Each scroll step changes the size by 10%: delta 1 multiplies by 0.9 (zoom in), delta -1
        // by 1.1.
        size *= (1f - delta * 0.1f);
        if (GameSettings.mode == GameSettings.Mode.Global)
        {
            size = Mathf.Clamp(size, GameData.Data.GlobalZoomMin, GameData.Data.GlobalZoomMax);
        }
        else
        {
            size = Mathf.Clamp(size, GameData.Data.ZoomMin, GameData.Data.ZoomMax);
        }

        // In case world size is smaller than the above limits, clamp size here as well
        float maxSizeX = (maxX - minX) / MainCamera.aspect / 2;
        float maxSizeY = (maxY - minY) / 2;
        if (size > maxSizeX)
        {
            size = maxSizeX;
        }
        if (size > maxSizeY)
        {
            size = maxSizeY;
        }

        MainCamera.orthographicSize = size;

        mousePos = Input.mousePosition;
        mousePos.z = -MainCamera.transform.position.z;
        mousePos = MainCamera.ScreenToWorldPoint(mousePos);
        Vector2 newPointToZoomOn = mousePos - MainCamera.transform.position;

        Vector3 pos = MainCamera.transform.position;
        // Shifting by the change in offset keeps the world point under the cursor fixed.
        pos.x -= newPointToZoomOn.x - pointToZoomOn.x;
        pos.y -= newPointToZoomOn.y - pointToZoomOn.y;
        MainCamera.transform.position = pos;

        ClampCameraPosition();

        // Map scale, station scale and marker positions all depend on the new size, so all three
        // are refreshed.
        mapRenderer.SetScale(size);
        UpdateStationZoom(size);
        UpdateStationPositions();
    }

    public bool IsEditingConnection()
    {
        return newConnectionStations != null || addStationWindow != null;
    }

    public bool IsEditingHubConnection()
    {
        return newHubConnectionStations != null;
    }

    /// <summary>
    /// Left clicks feed whichever mode is active: connection drawing, an add-station window, hub
    /// drawing, or else plain selection of an unlocked station. Right clicks cancel connection or
    /// hub drawing, or deselect.
    /// </summary>
    public void OnStationClick(StationView station, PointerEventData.InputButton button)
    {        
        if (button == PointerEventData.InputButton.Left)
        {
            if (newConnectionStations != null)
            {
                // A station is accepted only if it differs from the current end of the route, lies
                // in an unlocked country, supports the travel type, and can be reached from the
                // last station; every rejection plays the invalid sound.
                if (station.Station != newConnectionStations[newConnectionStations.Count - 1] && Player.IsCountryUnlocked(station.Station.Country))
                {
                    bool correctType = false;
                    switch (newConnectionTravelType)
                    {
                        case TravelType.Road:
                            correctType = station.Station.HasRoads;
                            break;
                        case TravelType.Rail:
                            correctType = station.Station.HasRails;
                            break;
                        case TravelType.Air:
                            correctType = station.Station.HasAirport;
                            break;
                    }
                    
                    if (correctType)
                    {
                        // Ensure connectivity
                        var lastStation = newConnectionStations[newConnectionStations.Count - 1];
                        var path = Map.FindPathCity(newConnectionTravelType, lastStation.GlobalStationIndex, station.Station.GlobalStationIndex, false)?.Positions;

                        if (path != null)
                        {
                            // All good, add city
                            newConnectionStations.Add(station.Station);

                            // Draw path where the new connection goes
                            if (newConnectionPath != null)
                            {
                                // Each leg's path starts at the previous end point, so its first
                                // point is skipped. Legs [a, x, b] and [b, y, c] join as [a, x, b,
                                // y, c].
                                newConnectionPath.AddRange(path.GetRange(1, path.Count - 1));
                            }
                            else
                            {
                                newConnectionPath = path;
                            }

                            switch (newConnectionTravelType)
                            {
                                case TravelType.Road:
                                    newConnectionRenderer2.Setup(newConnectionPath);
                                    break;
                                case TravelType.Rail:
                                    newConnectionRenderer2.SetupWithCross(newConnectionPath);
                                    break;
                                case TravelType.Air:
                                    newConnectionRenderer2.SetupDashed(newConnectionPath);
                                    break;
                                default :
                                    break;
                            }

                            newConnectionRenderer2.gameObject.SetActive(true);
                            Tutorial.Instance?.CityAddedToConnection();

                            // Without Shift, the first added station completes the route at once;
                            // holding Shift keeps adding stations.
                            if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                            {
                                CancelEditConnection();
                            }
                        }
                        else
                        {
                            invalidStation.Play();
                        }
                    }
                    else
                    {
                        invalidStation.Play();
                    }
                }
                else
                {
                    invalidStation.Play();
                }

                UpdateCreateConnectionTransparency();
            }
            else if (addStationWindow)
            {
                addStationWindow.AddStation(station.Station);
            }
            else if (newHubConnectionStations != null)
            {
                // Hub endpoints must be new, in an unlocked country and not the hub's own station.
                // The first pick starts the preview and selects that station; the second completes
                // the connection.
                if (!newHubConnectionStations.Contains(station.Station) && Player.IsCountryUnlocked(station.Station.Country) && station.Station != currentHub.Station)
                {
                    if (newHubConnectionStations.Count == 0)
                    {
                        newHubConnectionStations.Add(station.Station);

                        newHubConnectionRenderer.gameObject.SetActive(true);

                        SelectStation(station);
                    }
                    else
                    {
                        // Completed!
                        newHubConnectionStations.Add(station.Station);
                        
                        World.Instance.AddHubConnection(currentHub, newHubConnectionStations[0], newHubConnectionStations[1]);
                        
                        CancelNewHubConnection();
                    }
                }
                else
                {
                    invalidStation.Play();
                }
            }
            else if (selectedObject != station && SelectCityAllowed && (AllowedCityToSelect == null || AllowedCityToSelect == station.Station))
            {
                if (Player.IsCountryUnlocked(station.Station.Country))
                {
                    Deselect(selectedObject);
                    SelectedObject = station;
                    station.SetSelected(true);

                    clickOnStation.Play();

                    HUD.Instance.UpdateStationWindow(station.Station);
                    
                    Tutorial.Instance?.CitySelected();
                }
            }
        }
        else if (button == PointerEventData.InputButton.Right)
        {
            if (IsEditingConnection())
            {
                CancelEditConnection();
            }
            else if (IsEditingHubConnection())
            {
                CancelNewHubConnection();
            }
            else
            {
                Deselect();
            }
        }
    }

    // Select and highlight the given connection
    public void SelectConnection(Connection c)
    {
        // Finds the player's view for a model connection; rival connections have none, so nothing
        // happens for them.
        foreach (var v in ConnectionViews)
        {
            if (v.Connection == c)
            {
                SelectConnection(v);
                break;
            }
        }
    }

    // Select and highlight the given connection
    public void SelectConnection(ConnectionView c, bool moveCamera = false)
    {
        // Re-selecting the current connection or a disallowed selection does nothing; otherwise
        // the old selection is undone before the new one is highlighted.
        if (selectedObject == c || !SelectConnectionAllowed)
            return;

        Deselect(selectedObject);

        SelectedObject = c;
        c.Highlight = true;

        HUD.Instance.UpdateConnectionWindow(c.Connection);

        Tutorial.Instance?.ConnectionSelected();
        
        if (moveCamera)
        {
            SetCameraPosition(c.Connection.Position);
        }
    }

    // Select and highlight the given vehicle
    public void SelectVehicle(VehicleView v, bool moveCamera = false)
    {
        // The tutorial is told before the guard, so it is notified even when the vehicle is
        // already selected or selection is disallowed.
        Tutorial.Instance?.VehicleSelected();
        
        if (selectedObject == v || !SelectVehicleAllowed)
            return;

        Deselect(selectedObject);

        SelectedObject = v;
        v.Highlight = true;

        HUD.Instance.UpdateVehicleWindow(v.Vehicle);
        
        if (moveCamera)
        {
            SetCameraPosition(v.Vehicle.Position);
        }
    }

    // Select and highlight the given station
    public void SelectStation(StationView s, bool moveCamera = false)
    {
        // Skips the current selection, disallowed selection, and any station other than
        // AllowedCityToSelect when that is set.
        if (selectedObject == s || !SelectCityAllowed || (AllowedCityToSelect != null && s.Station != AllowedCityToSelect))
            return;

        Deselect(selectedObject);

        SelectedObject = s;
        s.SetSelected(true);

        HUD.Instance.UpdateStationWindow(s.Station);
        
        Tutorial.Instance?.CitySelected();

        if (moveCamera)
        {
            SetCameraPosition(s.Station.Position);
        }
    }

    public void SelectCountry(CountryView v)
    {
        // Countries can be selected only when the game allows unlocking countries.
        if (selectedObject == v || !SelectCountryAllowed || World.Instance.GameSettings.allowedCountries == false)
            return;

        Deselect(selectedObject);
        
        SelectedObject = v;
        v.Selected = true;
        
        Tutorial.Instance?.CountrySelected();
    }

    // Select the given competitor vehicle
    public void SelectCompetition(CompetitionView compet)
    {
        // Selecting a rival vehicle draws its route in its owner's color and lights the stations
        // it serves.
        if (selectedObject == compet || !SelectCompetitionAllowed)
            return;

        Deselect(selectedObject);

        SelectedObject = compet;

        HUD.Instance.UpdateCompetitionVehicleWindow(compet.Vehicle);

        ShowCompetitionConnections(compet.Vehicle);
    }

    // Deselect whatever is currently selected
    public void Deselect()
    {
        // Does nothing when nothing is selected.
        if (selectedObject != null)
        {
            Deselect(selectedObject);
        }
    }

    // Deselect the given object if it's selected
    public void Deselect(MonoBehaviour obj)
    {
        // Only the current selection can be deselected; each view type has its own highlight
        // undone, and station deselection also hides every station's demand display.
        if (obj != selectedObject)
            return;

        if (selectedObject is StationView)
        {
            (selectedObject as StationView).SetSelected(false);
            foreach (var v in stationViews)
            {
                v.HideDemands();
            }
        }
        else if (selectedObject is ConnectionView)
        {
            (selectedObject as ConnectionView).Highlight = false;
        }
        else if (selectedObject is VehicleView)
        {
            (selectedObject as VehicleView).Highlight = false;
        }
        else if (selectedObject is CountryView)
        {
            (selectedObject as CountryView).Selected = false;
        }
        else if (selectedObject is CompetitionView)
        {
            HideCompetitionConnections(selectedObject as CompetitionView);
        }

        SelectedObject = null;
    }

    // Deselect the given object, could bas station/connection/vehicle
    public void DeselectObject(object obj)
    {
        // Matches a model station, connection or vehicle against the selected view's model;
        // selected countries and rival vehicles are never matched here.
        if (selectedObject is StationView)
        {
            if ((selectedObject as StationView).Station == obj)
            {
                Deselect(selectedObject);
            }
        }
        else if (selectedObject is ConnectionView)
        {
            if ((selectedObject as ConnectionView).Connection == obj)
            {
                Deselect(selectedObject);
            }
        }
        else if (selectedObject is VehicleView)
        {
            if ((selectedObject as VehicleView).Vehicle == obj)
            {
                Deselect(selectedObject);
            }
        }
    }

    // Look for the view for a given vehicle object
    public VehicleView VehicleView(Vehicle vehicle)
    {
        // Linear search, returning null when the vehicle has no player view, for example a rival's
        // vehicle.
        foreach (var v in vehicleViews)
        {
            if (v.Vehicle == vehicle)
            {
                return v;
            }
        }

        return null;
    }

    // Look for the view for a given connection object
    public ConnectionView ConnectionView(Connection connection)
    {
        foreach (var c in connectionViews)
        {
            if (c.Connection == connection)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear search over country views, returning null when none matches.
    /// </summary>
    public CountryView CountryView(Country country)
    {
        foreach (var v in countryViews)
        {
            if (v.Country == country)
            {
                return v;
            }
        }

        return null;
    }

    public void AddCountryTutorialArrow(CountryView countryView)
    {
        GameObject obj = Instantiate(countryTutorialArrowPrototype, worldCanvas.transform);
        obj.SetActive(true);
        countryTutorialArrows.Add((obj, countryView));

        // The new arrow is placed straight away by the marker update.
        UpdateStationPositions();   // To move arrow into correct place
    }

    public void RemoveCountryTutorialArrow(CountryView countryView)
    {
        for (int i = 0; i < countryTutorialArrows.Count; i++)
        {
            if (countryTutorialArrows[i].Item2 == countryView)
            {
                Destroy(countryTutorialArrows[i].Item1);
                countryTutorialArrows.RemoveAt(i);
                // Stepping back after a removal rechecks the same index, so every arrow for the
                // view is removed.
                i--;
            }
        }
    }

    // Show the routes of the given competition vehicle
    private void ShowCompetitionConnections(Vehicle competVehicle)
    {
        // Combine all subconnection paths into one polyline
        Connection connection = competVehicle.GetConnection;
        // A local list separate from the field of the same name; each subconnection's points are
        // appended in order, endpoints included.
        var newConnectionPath = new List<Vector2>();

        if (connection != null)
        {
            foreach (var sub in connection.Subconnections)
            {
                foreach (Vector2 v in sub.Positions)
                {
                    newConnectionPath.Add(v);
                }
            }

            // Show the path in the player's color
            Color color = PlayerColors.GetColor(Array.IndexOf(World.Instance.Players, competVehicle.Player));
            competitionConnectionRenderer.Setup(newConnectionPath);
            competitionConnectionRenderer.GetComponent<MeshRenderer>().material.color = color;
            competitionConnectionRenderer.gameObject.SetActive(true);

            // Also highlight cities along the route
            foreach (Station s in connection.Stations)
            {
                stationViews[s.GlobalStationIndex].ShowRouteHighlight(color);
            }
        }
    }

    // Hide the routes that were shown for the given competition vehicle
    private void HideCompetitionConnections(CompetitionView compet)
    {
        // Hides the rival route and clears route highlights on all stations, whichever rival was
        // shown.
        competitionConnectionRenderer.gameObject.SetActive(false);
        foreach (StationView s in stationViews)
        {
            s.HideRouteHighlight();
        }
    }

    /// <summary>
    /// The requested mode is remembered even when the zoom forbids full view, so zooming back in
    /// restores it.
    /// </summary>
    public void SetPlayerFullView(bool fullView)
    {
        playerFullView = fullView;
        foreach (var v in vehicleViews)
        {
            v.SetFullView(fullView && playerFullViewAllowed);
        }
    }

    public void SetCompetitionFullView(bool fullView)
    {
        competitionFullView = fullView;
        foreach (var v in competitionViews)
        {
            v.SetFullView(fullView && competitionFullViewAllowed);
        }
    }
    
    // Enter mode where the user adds stations to a new connection
    public void NewConnection(TravelType travelType, Station fromStation)
    {
        // Starts drawing a route from a station. Any previous drawing or add-station mode is
        // cancelled first, without raising OnNewConnectionEnd. A station without the needed road,
        // rail or airport returns before drawing starts, leaving those earlier modes cancelled.
        if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
        {
             uiConnectionArrow.SetActive(false);
        }
        
        if (newConnectionStations != null)
        {
            newConnectionStations = null;
            newConnectionPath = null;
            newConnectionRenderer.gameObject.SetActive(false);
            newConnectionRenderer2.gameObject.SetActive(false);
        }
        
        if (addStationWindow)
        {
            addStationWindow.AddStationMode(false);
            addStationWindow = null;
        }

        // The view is found by the station's position in World.Stations, which matches the order
        // of stationViews.
        var fromStationView = stationViews[Array.IndexOf(World.Instance.Stations, fromStation)];
        switch (travelType)
        {
            case TravelType.Road:
                if (!fromStationView.Station.HasRoads)
                    return;
                break;
            case TravelType.Rail:
                if (!fromStationView.Station.HasRails)
                    return;
                break;
            case TravelType.Air:
                if (!fromStationView.Station.HasAirport)
                    return;
                break;
        }

        // The start station becomes the selection without the usual highlight or window update
        // that SelectStation gives.
        if (selectedObject != fromStationView)
        {
            Deselect(selectedObject);
            SelectedObject = fromStationView;
        }

        // The route list always starts with the start station, so the previews and demand checks
        // have an end point from the first frame.
        this.newConnectionStations = new List<Station>() {fromStation};
        this.newConnectionTravelType = travelType;

        newConnectionRenderer.gameObject.SetActive(true);
        switch (travelType)
        {
            case TravelType.Road:
                newConnectionRenderer.GetComponent<MeshRenderer>().material = newConnectionMaterialRoad;
                newConnectionRenderer2.GetComponent<MeshRenderer>().material = newConnectionMaterialRoad;
                break;
            case TravelType.Rail:
                newConnectionRenderer.GetComponent<MeshRenderer>().material = newConnectionMaterialRail;
                newConnectionRenderer2.GetComponent<MeshRenderer>().material = newConnectionMaterialRail;
                break;
            case TravelType.Air:
                newConnectionRenderer.GetComponent<MeshRenderer>().material = newConnectionMaterialAir;
                newConnectionRenderer2.GetComponent<MeshRenderer>().material = newConnectionMaterialAir;
                break;
        }

        UpdateCreateConnectionTransparency();

        foreach (var v in stationViews)
        {
            v.StartConnectionEditing();
        }
        
        Tutorial.Instance?.ConnectionCreatingStarted();
    }

    /// <summary>
    /// Cancels other editing modes and starts hub drawing with an empty station list; the preview
    /// stays hidden until the first station is picked.
    /// </summary>
    public void NewHubConnection(Hub hub)
    {
        // Cancel old editing tasks
        if (newConnectionStations != null)
        {
            newConnectionStations = null;
            newConnectionPath = null;
            newConnectionRenderer.gameObject.SetActive(false);
            newConnectionRenderer2.gameObject.SetActive(false);
        }

        if (addStationWindow)
        {
            addStationWindow.AddStationMode(false);
            addStationWindow = null;
        }
        
        // Cancel old hub if it exists
        if (newHubConnectionStations != null)
        {
            newHubConnectionStations = null;
            newHubConnectionRenderer.gameObject.SetActive(false);
            currentHub = null;
        }
        
        // Start new hub connection mode
        newHubConnectionStations = new List<Station>();
        newHubConnectionRenderer.gameObject.SetActive(false);
        currentHub = hub;
    }

    /// <summary>
    /// Re-selecting the same subsidiary does nothing. Otherwise any region editing is cancelled,
    /// listeners are told, and its countries are lit as owned. Countries of the player's other
    /// subsidiaries with the same travel type are marked blocked.
    /// </summary>
    public void SelectSubsidiary(Subsidiary subsidiary)
    {
        if (subsidiary == SelectedSubsidiary)
        {
            return;
        }

        if (EditedSubsidiary != null)
        {
            // Cancel edit mode first!
            CancelEditSubsidiaryRegions(EditedSubsidiary);
        }

        SelectedSubsidiary = subsidiary;
        OnSelectedSubsidiaryChanged?.Invoke(SelectedSubsidiary);

        // Highlight regions of the selected subsidiary, including blocked regions
        // where other subsidiaries of the same type are present
        foreach (var country in subsidiary.Countries)
        {
            CountryView(country).HighlightOwned = true;
        }

        foreach (var s in subsidiary.Player.Subsidiaries)
        {
            if (s.TravelType == subsidiary.TravelType && s != subsidiary)
            {
                foreach (var country in s.Countries)
                {
                    CountryView(country).HighlightBlocked = true;
                }
            }
        }

        // The subsidiary's vehicle views refresh their display for the new selection.
        foreach (var vehicle in subsidiary.Vehicles)
        {
            VehicleView(vehicle).UpdateSubsidiaryFullView();
        }
    }

    /// <summary>
    /// Clears owned and blocked marks on every country, tells listeners with null, and refreshes
    /// the vehicle views of the former subsidiary, skipping vehicles without a view.
    /// </summary>
    public void DeselectSubsidiary()
    {
        if (SelectedSubsidiary == null)
        {
            return;
        }

        if (EditedSubsidiary == SelectedSubsidiary)
        {
            // Cancel edit mode first!
            CancelEditSubsidiaryRegions(EditedSubsidiary);
        }

        foreach (var countryView in countryViews)
        {
            countryView.HighlightOwned = false;
            countryView.HighlightBlocked = false;
        }

        var s = SelectedSubsidiary;
        SelectedSubsidiary = null;
        OnSelectedSubsidiaryChanged?.Invoke(null);

        if (s != null)
        {
            foreach (var vehicle in s.Vehicles)
            {
                VehicleView(vehicle)?.UpdateSubsidiaryFullView();
            }
        }
    }

    /// <summary>
    /// Starts region editing: stations stop taking input so clicks reach countries, and owned and
    /// blocked countries are lit as in SelectSubsidiary.
    /// </summary>
    public void EditSubsidiaryRegions(Subsidiary subsidiary)
    {
        // Selection switches to this subsidiary only when some subsidiary is already selected;
        // with none selected, editing starts without a selection.
        if (SelectedSubsidiary != null)
        {
            // Select subsidiary first, if not done already
            SelectSubsidiary(subsidiary);
        }

        EditedSubsidiary = subsidiary;

        foreach (var v in stationViews)
        {
            v.Interactable = false;
        }

        foreach (var country in subsidiary.Countries)
        {
            CountryView(country).HighlightOwned = true;
        }

        foreach (var s in subsidiary.Player.Subsidiaries)
        {
            if (s.TravelType == subsidiary.TravelType && s != subsidiary)
            {
                foreach (var country in s.Countries)
                {
                    CountryView(country).HighlightBlocked = true;
                }
            }
        }
    }

    /// <summary>
    /// Ends editing only for the subsidiary being edited. The country marks stay while a subsidiary
    /// is still selected, since they show its regions.
    /// </summary>
    public void CancelEditSubsidiaryRegions(Subsidiary subsidiary)
    {
        if (subsidiary == null)
        {
            return;
        }
        
        if (subsidiary == EditedSubsidiary)
        {
            EditedSubsidiary = null;

            foreach (var v in stationViews)
            {
                v.Interactable = true;
            }

            if (SelectedSubsidiary == null)
            {
                // Also cancel red/white highlights
                foreach (var countryView in countryViews)
                {
                    countryView.HighlightOwned = false;
                    countryView.HighlightBlocked = false;
                }
            }
            
            OnSubsidiaryEditEnded?.Invoke(subsidiary);
        }
    }

    /// <summary>
    /// Vehicles turn transparent during connection or hub drawing or when either transparency flag
    /// is set. While drawing a connection, stations stay opaque only if they support the travel
    /// type, are reachable from the first station, lie in an unlocked country and have demand with
    /// a station already chosen. In hub drawing only the demand test applies once the first station
    /// is picked.
    /// </summary>
    private void UpdateCreateConnectionTransparency()
    {
        bool newConnectionPossible = newConnectionStations != null || (newHubConnectionStations != null && newHubConnectionStations.Count > 0);

        foreach (var v in vehicleViews)
        {
            v.SetTransparent(newConnectionPossible || transparentVehicles || transparentVehiclesDrag);
        }

        foreach (var v in competitionViews)
        {
            v.SetTransparent(newConnectionPossible || transparentVehicles || transparentVehiclesDrag);
        }

        if (newConnectionStations != null)
        {
            // Make station views not matching selection transparent
            foreach (var v in stationViews)
            {
                // Correct transport type?
                bool correctType = false;
                switch (newConnectionTravelType)
                {
                    case TravelType.Road:
                        correctType = v.Station.HasRoads;
                        break;
                    case TravelType.Rail:
                        correctType = v.Station.HasRails;
                        break;
                    case TravelType.Air:
                        correctType = v.Station.HasAirport;
                        break;
                }

                // Connected?
                if (Map.CityDistance(newConnectionTravelType, v.Station.GlobalStationIndex, newConnectionStations[0].GlobalStationIndex) < 0.0f)
                    correctType = false;
                
                bool hasDemand = false;
                if (Player.IsCountryUnlocked(v.Station.Country))
                {
                    foreach (var s in newConnectionStations)
                    {
                        if (Demand.DemandPoor(s, v.Station) != null || Demand.DemandPoor(v.Station, s) != null
                            || Demand.DemandRich(s, v.Station) != null || Demand.DemandRich(v.Station, s) != null
                            || Demand.DemandCargo(s, v.Station) != null || Demand.DemandCargo(v.Station, s) != null)
                        {
                            hasDemand = true;
                            break;
                        }
                    }
                }
                
                v.SetTransparent(!hasDemand || !correctType);
            }
        }
        else if (newHubConnectionStations != null)
        {
            if (newHubConnectionStations.Count > 0)
            {
                foreach (var v in stationViews)
                {
                    bool hasDemand = false;
                    if (Player.IsCountryUnlocked(v.Station.Country))
                    {
                        foreach (var s in newHubConnectionStations)
                        {
                            if (Demand.DemandPoor(s, v.Station) != null || Demand.DemandPoor(v.Station, s) != null
                                || Demand.DemandRich(s, v.Station) != null || Demand.DemandRich(v.Station, s) != null
                                || Demand.DemandCargo(s, v.Station) != null || Demand.DemandCargo(v.Station, s) != null)
                            {
                                hasDemand = true;
                                break;
                            }
                        }
                    }
                    
                    v.SetTransparent(!hasDemand);
                }
            }
            else
            {
                foreach (var v in stationViews)
                {
                    v.SetTransparent(false);
                }
            }
        }
        else
        {
            foreach (var v in stationViews)
            {
                v.SetTransparent(false);
            }
        }
    }

    /// <summary>
    /// Discards a route being drawn without creating it and without raising OnNewConnectionEnd.
    /// </summary>
    public void CancelNewConnection()
    {
        if (newConnectionStations != null)
        {
            newConnectionStations = null;
            newConnectionPath = null;
            newConnectionRenderer.gameObject.SetActive(false);
            newConnectionRenderer2.gameObject.SetActive(false);

            UpdateCreateConnectionTransparency();
        }
    }

    /// <summary>
    /// Builds a view for the local player's connections only, choosing the prototype by travel type
    /// and road for unknown types. New connections are also selected and announced with tutorial
    /// hooks, achievements and a creation sound.
    /// </summary>
    private void CreateConnectionView(Connection connection, bool isNew)
    {
        if (connection.Player == Player)
        {
            ConnectionView prototype;
            switch (connection.TravelType)
            {
                default:
                case TravelType.Road:
                    prototype = roadConnectionPrototype;
                    break;
                case TravelType.Rail:
                    prototype = railConnectionPrototype;
                    break;
                case TravelType.Air:
                    prototype = airConnectionPrototype;
                    break;
            }
            var c = Instantiate(prototype);
            c.Setup(connection);
            connectionViews.Add(c);
            // Same width formula as UpdateStationZoom, so a route added while zoomed out matches
            // the others.
            c.LineWidthFactor = Mathf.Max(1.0f, MainCamera.orthographicSize / 500.0f);

            if (isNew)
            {
                // Select it, but allow the selection even if it's been disallowed
                bool tmp = SelectConnectionAllowed;
                SelectConnectionAllowed = true;
                SelectConnection(c);
                SelectConnectionAllowed = tmp;

                Tutorial.Instance?.ConnectionCreated();
                if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
                {
                    // In career mission 1 the shop arrow appears when the first connection view
                    // exists.
                    if (connectionViews.Count == 1)
                        uiShopArrow.SetActive(true);
                }
                Achievements.CheckGlobeTrotter(connection);
                switch (connection.TravelType)
                {
                    default:
                        break;
                    case TravelType.Road:
                        createRoadRoute.Play();
                        break;
                    case TravelType.Rail:
                        createRailRoute.Play();
                        break;
                    case TravelType.Air:
                        createAirRoute.Play();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The view is deselected before it is destroyed so SelectedObject never refers to a destroyed
    /// view.
    /// </summary>
    private void DestroyConnectionView(Connection connection)
    {
        if (connection.Player == Player)
        {
            for (int i = 0; i < connectionViews.Count; i++)
            {
                var c = connectionViews[i];
                if (c.Connection == connection)
                {
                    c.VehicleHighlight = false;
                    Deselect(c);
                    connectionViews.Remove(c);
                    Destroy(c.gameObject);

                    switch (connection.TravelType)
                    {
                        default:
                            break;
                        case TravelType.Road:
                            deleteRoadRoute.Play();
                            break;
                        case TravelType.Rail:
                            deleteRailRoute.Play();
                            break;
                        case TravelType.Air:
                            deleteAirRoute.Play();
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Player vehicles get a vehicle view on the vehicle canvas and rival vehicles a competition
    /// view on the opponents canvas. Both start with the current full-view and transparency state.
    /// </summary>
    private void CreateVehicleView(Vehicle vehicle)
    {
        if (vehicle.Player == Player)
        {
            Tutorial.Instance?.VehicleBought();

            var v = Instantiate(vehiclePrototype);
            v.transform.SetParent(vehicleCanvas.transform, false);
            v.Init(vehicle, playerFullView && playerFullViewAllowed);
            if (newConnectionStations != null || transparentVehicles || transparentVehiclesDrag)
            {
                v.SetTransparent(true);
            }
            vehicleViews.Add(v);

            if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
            {
                // In career mission 1 state changes feed the tutorial checks; DestroyVehicleView
                // removes the handler again.
                vehicle.OnStateChanged += CheckTutorial;
            }

            if (vehicleTutorialFrameVisible)
            {
                v.SetTutorialFrameVisible(true);
            }
            
            Achievements.CheckCarrier(Player.Vehicles.Count);
            Achievements.CheckVariedFleet(Player);
        }
        else
        {
            var v = Instantiate(competitionPrototype);
            v.transform.SetParent(opponentsCanvas.transform, false);
            v.Setup(vehicle, competitionFullView && competitionFullViewAllowed);
            if (newConnectionStations != null || transparentVehicles || transparentVehiclesDrag)
            {
                v.SetTransparent(true);
            }
            competitionViews.Add(v);

            Tutorial.Instance?.CompetitionAppeared();
        }
    }

    /// <summary>
    /// Removes the matching view from the player or rival list, deselecting it first; the loop
    /// stops at the first match.
    /// </summary>
    private void DestroyVehicleView(Vehicle vehicle)
    {
        if (vehicle.Player == Player)
        {
            for (int i = 0; i < vehicleViews.Count; i++)
            {
                var v = vehicleViews[i];
                if (v.Vehicle == vehicle)
                {
                    Deselect(v);
                    vehicleViews.RemoveAt(i);
                    Destroy(v.gameObject);
                    break;
                }
            }

            if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
            {
                vehicle.OnStateChanged -= CheckTutorial;
            }
        }
        else
        {
            for (int i = 0; i < competitionViews.Count; i++)
            {
                var v = competitionViews[i];
                if (v.Vehicle == vehicle)
                {
                    Deselect(v);
                    competitionViews.RemoveAt(i);
                    Destroy(v.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A broken vehicle with no player depot shows the depot arrow. A vehicle in a depot with full
    /// HP at or below 75% of its maximum asks the tutorial for an overhaul.
    /// </summary>
    private void CheckTutorial(BaseVehicle.State state)
    {
        if (state is Vehicle.BrokenState)
        {
            if (Player.Depots.Count == 0)
            {
                uiDepotArrow.SetActive(true);
            }
        }
        else if (state is Vehicle.DepotState)
        {
            Vehicle vehicle = state.Vehicle;
            if (vehicle.CurrentFullHP / vehicle.MaxFullHP <= 0.75f)
            {
                Tutorial.Instance.VehicleNeedOverhaul();
            }
        }
    }

    /// <summary>
    /// Only notifies the tutorial about new depots of the local player.
    /// </summary>
    private void ShowNewDepotWindow(Depot depot, bool isNew)
    {
        if (depot.Player == Player)
        {
            if (isNew)
            {
                Tutorial.Instance?.DepotCreated();
            }
        }
    }

    /// <summary>
    /// Plays a positive or negative sound by the sign of the change, none for zero. A floating bill
    /// is shown only when the change has a position, raised 30 units.
    /// </summary>
    private void ShowBill(long total, long change, Vector2? position)
    {
        if (change > 0)
        {
             moneyChangePositive.Play();
        }
        else if (change < 0)
        {
            moneyChangeNegative.Play();
        }
        
        if (!position.HasValue)
            return;

        var bill = Instantiate(billPrototype);
        bill.transform.SetParent(eventsCanvas.transform, false);
        bill.Init(change, new Vector2(position.Value.x, position.Value.y + 30)); // + 30 To move up the icon near the depot and not behind
    }

    /// <summary>
    /// Returns null for any travel type other than road, rail and air.
    /// </summary>
    public Sprite GetConnectionTypeIcon(Connection connection)
    {
        switch (connection.TravelType)
        {
            case TravelType.Road:
                return iconRoad;
            case TravelType.Rail:
                return iconRail;
            case TravelType.Air:
                return iconAir;
        }

        return null;
    }

    private void ChangeUiColorStations(Country country)
    {
        foreach (var v in stationViews)
        {
            if (v.Station.Country == country)
                v.UpdateUiIconColor(true);
        }
    }

    /// <summary>
    /// Shows an accepted or rejected message with matching icon and sound, then re-checks the
    /// monopolist achievement for the local player.
    /// </summary>
    private void OfferResolutionMessage(Player player, long offset, bool success)
    {
        HUD.Instance.EventMessagePanel
            .NewMessage(success ? DealIcon : NoDealIcon, TextDatabase.Translate(success ? "Message.offer_accepted" : "message.offer_rejected"), null,
                success ? EventMessagePanel.SoundType.Positive : EventMessagePanel.SoundType.Negative); 
        
        Achievements.CheckMonopolist(this.Player);
    }

    // Set all stations/vehicles transparent or non-transparent
    private void SetVehiclesTransparent(bool transparent)
    {
        // Ctrl transparency combines with drag transparency and connection drawing, so releasing
        // Ctrl leaves vehicles transparent while either of the others holds.
        transparentVehicles = transparent;

        foreach (var v in vehicleViews)
        {
            v.SetTransparent(transparent || transparentVehiclesDrag || newConnectionStations != null);
        }

        foreach (var v in competitionViews)
        {
            v.SetTransparent(transparent || transparentVehiclesDrag || newConnectionStations != null);
        }
    }

    /// <summary>
    /// Drag transparency follows the same combination as SetVehiclesTransparent.
    /// </summary>
    public void SetVehiclesTransparentDrag(bool transparent)
    {
        transparentVehiclesDrag = transparent;

        foreach (var v in vehicleViews)
        {
            v.SetTransparent(transparentVehicles || transparentVehiclesDrag || newConnectionStations != null);
        }

        foreach (var v in competitionViews)
        {
            v.SetTransparent(transparentVehicles || transparentVehiclesDrag || newConnectionStations != null);
        }
    }

    /// <summary>
    /// Turns the advisor back on after a cut scene, except in tutorials.
    /// </summary>
    public void CutSceneClosed()
    {
        if (!World.Instance.IsTutorial)
        {
            advisor.Enabled = true;
        }
    }

    /// <summary>
    /// True while the win, loss or bankruptcy screen is showing.
    /// </summary>
    public bool IsFinalScreen()
    {
        return finalScreen.gameObject.activeSelf;
    }

    /// <summary>
    /// Keyboard and edge panning, Ctrl transparency and key zoom. Nothing runs while a text field
    /// has focus, a message box or in-game menu is open, or the final screen is up.
    /// </summary>
    private void HandleInput(float nonScaledDeltaTime)
    {
        // Disable input if a menu is open
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.TryGetComponent<InputField>(out InputField f)
            || HUD.Instance.IsMessageBox || HUD.Instance.IsIngameMenu || finalScreen.gameObject.activeSelf)
            return;
        
        // Transparent vehicles on ctrl
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if(!transparentVehicles)
                SetVehiclesTransparent(true);
        }
        else
        {
            if(transparentVehicles)
                SetVehiclesTransparent(false);
        }
        
        if (Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus))
        {
            Zoom(nonScaledDeltaTime * (GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.GlobalZoomSpeed : GameData.Data.ZoomSpeed));
        }
        if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Minus))
        {
            Zoom(-nonScaledDeltaTime * (GameSettings.mode == GameSettings.Mode.Global ? GameData.Data.GlobalZoomSpeed : GameData.Data.ZoomSpeed));
        }
        
        // Pan steps scale with the zoom. At orthographic size 1000 the factor is 0.05, twice the
        // step at 500, so panning feels the same at every zoom.
        float frustumHeightFactor = 0.00005f;
        if (Input.GetKey(KeyBindings.MapPanLeft))
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(-nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * PanSpeed * frustrumHeight, 0.0f, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Input.GetKey(KeyBindings.MapPanRight))
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * PanSpeed* frustrumHeight, 0.0f, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Input.GetKey(KeyBindings.MapPanUp))
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(0.0f, nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * PanSpeed * frustrumHeight, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Input.GetKey(KeyBindings.MapPanDown))
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(0.0f, -nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * PanSpeed * frustrumHeight, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        // Edge scrolling works only in fullscreen, when the cursor is within 4 pixels of a screen
        // edge, and uses EdgeSpeed instead of PanSpeed.
        if (Screen.fullScreen && Input.mousePosition.x >= 0.0f && Input.mousePosition.x < 4)
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(-nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * EdgeSpeed * frustrumHeight, 0.0f, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Screen.fullScreen && Input.mousePosition.x < Screen.width && Input.mousePosition.x > Screen.width - 4)
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * EdgeSpeed * frustrumHeight, 0.0f, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Screen.fullScreen && Input.mousePosition.y < Screen.height && Input.mousePosition.y > Screen.height - 4)
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(0.0f, nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * EdgeSpeed * frustrumHeight, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }

        if (Screen.fullScreen && Input.mousePosition.y >= 0.0f && Input.mousePosition.y < 4)
        {
            float frustrumHeight = MainCamera.orthographicSize * frustumHeightFactor;
            MainCamera.transform.Translate(new Vector3(0.0f, -nonScaledDeltaTime * GameData.Data.ArrowMoveSpeed * EdgeSpeed * frustrumHeight, 0.0f));
            ClampCameraPosition();
            UpdateStationPositions();
        }
    }
}
