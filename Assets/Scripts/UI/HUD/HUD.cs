/*
 * Builds and runs the in-game HUD: it instantiates the side-panel drawers and wires their toggles,
 * opens detail windows and confirmation boxes under one shared window parent, and keeps the speed
 * buttons, cursor, error text and button highlights in step with the world. Awake clones the
 * drawer prefabs and subscribes to game events, and Start, which runs after it, syncs the speed
 * toggles and shows or locks features for the current mode and mission. Each frame, Update fades
 * the error text, handles keyboard shortcuts and animates the cursor. Other code reaches it
 * through the static Instance, and the cursor depends on a prioritised list that callers add to
 * and remove from by id.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is only usable after this component has woken; the GameCursor
    /// setter checks it for that reason.
    /// </summary>
    public static HUD Instance { get; private set; }

    public EventMessagePanel EventMessagePanel { get { return uiEventMessagePanel; } }
    /// <summary>
    /// After Awake uiVehicles refers to the live drawer instance, so this returns the Vehicles
    /// component of the instance and not of the prefab.
    /// </summary>
    public Vehicles VehiclePanel { get { return uiVehicles?.GetComponent<Vehicles>(); } }

    /// <summary>
    /// Window prototypes that the Show*Window methods clone under windowParent only when no window
    /// of that type can be reused.
    /// </summary>
    [SerializeField] StationWindow stationWindowPrototype = default;
    [SerializeField] DepotWindow depotWindowPrototype = default;
    [SerializeField] HubWindow hubWindowPrototype = default;
    [SerializeField] CompetitionDepotWindow competitionDepotWindowPrototype = default;
    [SerializeField] ConnectionWindow connectionWindowPrototype = default;
    [SerializeField] VehicleWindow vehicleWindowPrototype = default;
    [SerializeField] CompetitionVehicleWindow competitionVehicleWindowPrototype = default;
    [SerializeField] SubsidiaryWindow subsidiaryWindowPrototype = default;
    /// <summary>
    /// Shared parent for detail windows and message boxes; its child order is the stacking order,
    /// and both IsMessageBox and the Escape handling read it from the last child backwards.
    /// </summary>
    [SerializeField] Transform windowParent = default;

    /// <summary>
    /// Message box prototypes; each Show*MessageBox call clones a fresh one, so repeated calls
    /// stack boxes rather than reuse one.
    /// </summary>
    [SerializeField] BuyDepotMessageBox buyDepotMessageBoxPrototype = default;
    [SerializeField] BuyCountryLicenseMessageBox buyCountryLicenseMessageBoxPrototype = default;
    [SerializeField] SellDepotMessageBox sellDepotMessageBoxPrototype = default;
    [SerializeField] SellVehicleMessageBox sellVehicleMessageBoxPrototype = default;
    [SerializeField] BuySubsidiaryMessageBox buySubsidiaryMessageBoxPrototype = default;
    [SerializeField] RenameVehicleMessageBox renameVehicleMessageBoxPrototype = default;
    [SerializeField] RenameCompanyMessageBox renameCompanyMessageBoxPrototype = default;
    [SerializeField] BuyHubMessageBox buyHubMessageBoxPrototype = default;
    [SerializeField] SellHubMessageBox sellHubMessageBoxPrototype = default;
    /// <summary>
    /// Popups go under uiPopupCanvas instead of windowParent, so the Escape loop and IsMessageBox
    /// never see them.
    /// </summary>
    [SerializeField] PopupWindow popupWindowPrototype = default;
    [SerializeField] RectTransform uiPopupCanvas = default;
    [SerializeField] RectTransform uiDragCanvas = default;
    /// <summary>
    /// Speed toggles; their listeners only act when switched on, and UpdateGameSpeedToggles turns
    /// the matching one on when the speed changes elsewhere.
    /// </summary>
    [SerializeField] IconToggle uiPause = default;
    [SerializeField] IconToggle uiPlayHalfx = default;
    [SerializeField] IconToggle uiPlay1x = default;
    [SerializeField] IconToggle uiPlay2x = default;
    [SerializeField] IconToggle uiPlay4x = default;

    [SerializeField] GameObject uiCompetitionPanel = default;
    [SerializeField] GameObject uiEventSidePanel = default;

    /// <summary>
    /// Parent under which Awake creates every drawer instance.
    /// </summary>
    [SerializeField] Transform uiPanels = default;
    [SerializeField] IconToggle uiMenuToggle = default;
    [SerializeField] IconToggle uiShopToggle = default;
    /// <summary>
    /// Holds the prefab in the inspector; Awake overwrites each drawer field with its instance, so
    /// all later code talks to the live copy.
    /// </summary>
    [SerializeField] Drawer uiShop = default;
    [SerializeField] IconToggle uiDepotToggle = default;
    [SerializeField] Drawer uiDepot = default;
    [SerializeField] IconToggle uiDriversToggle = default;
    [SerializeField] Drawer uiDrivers = default;
    [SerializeField] IconToggle uiManagersToggle = default;
    [SerializeField] Drawer uiManagers = default;
    [SerializeField] IconToggle uiSubsidiariesToggle = default;
    [SerializeField] Drawer uiSubsidiaries = default;
    [SerializeField] IconToggle uiLoansToggle = default;
    [SerializeField] Drawer uiLoans = default;
    [SerializeField] IconToggle uiTransactionLogToggle = default;
    [SerializeField] Drawer uiTransactionLog = default;
    [SerializeField] IconToggle uiCompaniesToggle = default;
    [SerializeField] Drawer uiCompanies = default;
    [SerializeField] IconToggle uiGoalsToggle = default;
    [SerializeField] Drawer uiGoals = default;
    [SerializeField] IconToggle uiVehiclesToggle = default;
    [SerializeField] Drawer uiVehicles = default;
    [SerializeField] IconToggle uiConnectionsToggle = default;
    [SerializeField] Drawer uiConnections = default;
    [SerializeField] IconToggle uiStatisticsToggle = default;
    [SerializeField] Drawer uiStatistics = default;
    [SerializeField] IconToggle uiWikiToggle = default;
    [SerializeField] Drawer uiWiki = default;

    /// <summary>
    /// Read by IsIngameMenu, which blocks keyboard shortcuts while it is active, and driven by the
    /// Escape chain through uiMenuToggle.
    /// </summary>
    [SerializeField] IngameMenu uiIngameMenu = default;

    public Text uiDebugText = default;
    public Text uiDebugText2 = default;

    /// <summary>
    /// Textures picked by UpdateCursor according to the winning CursorType.
    /// </summary>
    [SerializeField] Texture2D cursorNormal = default;
    [SerializeField] Texture2D cursorDraggable = default;
    [SerializeField] Texture2D cursorDragging = default;
    [SerializeField] Texture2D cursorRightButton1 = default;
    [SerializeField] Texture2D cursorRightButton2 = default;
    [SerializeField] Texture2D cursorAdd = default;
    [SerializeField] Texture2D cursorRoute = default;
    [SerializeField] Texture2D cursorInvalid = default;
    [SerializeField] Texture2D cursorSlider = default;

    /// <summary>
    /// Cursor kinds callers can request through SetCursor; RightButton is the only one animated
    /// every frame.
    /// </summary>
    public enum CursorType { Normal, Draggable, Dragging, RightButton, Add, Route, Invalid, Slider }
    /// <summary>
    /// Static, so the choice between game and system cursor outlives any single HUD instance.
    /// </summary>
    static bool gameCursor = true;
    /// <summary>
    /// Setting this applies the change at once when a HUD exists; otherwise Start applies it
    /// through UpdateCursor.
    /// </summary>
    public static bool GameCursor {
        get { return gameCursor; }
        set {
            gameCursor = value;
            if (HUD.Instance)
                Instance.UpdateCursor();
        }
    }

    [SerializeField] GameObject uiPlayerFullView = default;
    [SerializeField] GameObject uiCompetitionFullView = default;

    /// <summary>
    /// Volume scrolls are written from SoundManager on every frame, so they follow volume changes
    /// made anywhere.
    /// </summary>
    [SerializeField] Scroll uiSoundVolume = default;
    [SerializeField] Scroll uiMusicVolume = default;
    [SerializeField] Text uiErrorText = default;

    [SerializeField] EventMessagePanel uiEventMessagePanel = default;

    [SerializeField] Canvas uiMissionCanvas = default;
    [SerializeField] GameObject uiGoalPanel = default;
    [SerializeField] GameObject uiGoalPanelHighlight = default;
    [SerializeField] GameObject uiTutorial = default;
    /// <summary>
    /// Group of the drawer toggles; Escape switches all of them off before it closes any window.
    /// </summary>
    [SerializeField] ToggleGroup uiPanelGroup = default;
    [SerializeField] GameObject uiShopArrow = default;

    [SerializeField] Text uiPauseHintText = default;
    [SerializeField] Text uiPlayHalfHintText = default;
    [SerializeField] Text uiPlay1xHintText = default;
    [SerializeField] Text uiPlay2xHintText = default;
    [SerializeField] Text uiPlay4xHintText = default;
    /// <summary>
    /// Tutorial arrows beside the speed buttons; the 2x and 4x listeners hide the 2x arrow whenever
    /// those toggles change.
    /// </summary>
    [SerializeField] GameObject uiPlay2xTutorialArrow = default;
    [SerializeField] GameObject uiPlay4xTutorialArrow = default;

    // Sounds
    [SerializeField] AudioSource soundWindowPopup = default;
    [SerializeField] AudioSource noMoneySound = default;
    [SerializeField] AudioSource errorSound = default;

    Transform currentHintParent = null;
    GameObject currentHint = null;

    /// <summary>
    /// Seconds the error text stays visible; 0 or less means nothing to fade, and each error call
    /// resets it to 5.
    /// </summary>
    float errorTextTimeLeft = 0f;
    /// <summary>
    /// Last cursor type applied, kept so Update can keep animating RightButton without searching
    /// the list again.
    /// </summary>
    CursorType currentCursor;

    /// <summary>
    /// Must run before other code uses HUD.Instance; it replaces the drawer prefabs with instances,
    /// replays existing events, and subscribes to the static event sources that OnDestroy later
    /// removes.
    /// </summary>
    private void Awake()
    {
        HUD.Instance = this;

        // Each Instantiate result replaces the prefab reference, and the listener below closes
        // over the field, so it acts on the instance.
        uiShop = Instantiate(uiShop, uiPanels);
        // Opening the shop tells the tutorial and, in mission index 1 of career mode, hides the
        // shop arrow for good; closing only tells the tutorial.
        uiShopToggle.onValueChanged.AddListener((bool b) => {
            uiShop.Change(b);
            if (b)
            {
                uiShop.gameObject.SetActive(true);
                Tutorial.Instance?.ShopOpen();
                if (World.Instance.CareerMode && World.Instance.MissionIndex == 1)
                {
                    uiShopArrow.SetActive(false);
                }
            }
            else
            {
                Tutorial.Instance?.ShopClosed();
            }
        });

        uiDepot = Instantiate(uiDepot, uiPanels);
        uiDepotToggle.onValueChanged.AddListener((bool b) => {
            uiDepot.Change(b);
            if (b)
                uiDepot.gameObject.SetActive(true);
        });

        // The drivers and managers drawers also notify the tutorial when opened; the other drawers
        // only pass the state to Change and activate on open.
        uiDrivers = Instantiate(uiDrivers, uiPanels);
        uiDriversToggle.onValueChanged.AddListener((bool b) => {
            uiDrivers.Change(b);
            if (b)
            {
                uiDrivers.gameObject.SetActive(true);
                Tutorial.Instance?.DriversPanelOpened();
            }
        });

        uiManagers = Instantiate(uiManagers, uiPanels);
        uiManagersToggle.onValueChanged.AddListener((bool b) => {
            uiManagers.Change(b);
            if (b)
            {
                uiManagers.gameObject.SetActive(true);
                Tutorial.Instance?.ManagersOpened();
            }
        });

        uiSubsidiaries = Instantiate(uiSubsidiaries, uiPanels);
        uiSubsidiariesToggle.onValueChanged.AddListener((bool b) => {
            uiSubsidiaries.Change(b);
            if (b)
                uiSubsidiaries.gameObject.SetActive(true);
        });

        uiLoans = Instantiate(uiLoans, uiPanels);
        uiLoansToggle.onValueChanged.AddListener((bool b) => {
            uiLoans.Change(b);
            if (b)
                uiLoans.gameObject.SetActive(true);
        });

        uiTransactionLog = Instantiate(uiTransactionLog, uiPanels);
        uiTransactionLogToggle.onValueChanged.AddListener((bool b) => {
            uiTransactionLog.Change(b);
            if (b)
                uiTransactionLog.gameObject.SetActive(true);
        });

        uiCompanies = Instantiate(uiCompanies, uiPanels);
        uiCompaniesToggle.onValueChanged.AddListener((bool b) => {
            uiCompanies.Change(b);
            if (b)
                uiCompanies.gameObject.SetActive(true);
        });

        uiGoals = Instantiate(uiGoals, uiPanels);
        uiGoalsToggle.onValueChanged.AddListener((bool b) => {
            uiGoals.Change(b);
            if (b)
                uiGoals.gameObject.SetActive(true);
        });

        uiVehicles = Instantiate(uiVehicles, uiPanels);
        uiVehiclesToggle.onValueChanged.AddListener((bool b) => {
            uiVehicles.Change(b);
            if (b)
                uiVehicles.gameObject.SetActive(true);
        });

        uiConnections = Instantiate(uiConnections, uiPanels);
        uiConnectionsToggle.onValueChanged.AddListener((bool b) => {
            uiConnections.Change(b);
            if (b)
                uiConnections.gameObject.SetActive(true);
        });

        uiStatistics = Instantiate(uiStatistics, uiPanels);
        uiStatisticsToggle.onValueChanged.AddListener((bool b) => {
            uiStatistics.Change(b);
            if (b)
                uiStatistics.gameObject.SetActive(true);
        });

        uiWiki = Instantiate(uiWiki, uiPanels);
        uiWikiToggle.onValueChanged.AddListener((bool b) => {
            uiWiki.Change(b);
            if (b)
                uiWiki.gameObject.SetActive(true);
        });

        // Scrolls use 0 to 100 while SoundManager stores 0 to 1, so a stored 0.75 shows as 75.
        uiSoundVolume.CurrentValue = SoundManager.soundVolume * 100f;
        uiMusicVolume.CurrentValue = SoundManager.musicVolume * 100f;

        // Fills the speed hints once now; the subscriptions at the end of Awake refresh them after
        // a language or key binding change.
        UpdateSpeedHints();

        uiErrorText.gameObject.SetActive(false);

        // Events that existed before Awake are fed through AddEvent first, so highlights match
        // them, and new events then arrive through OnEventCreate.
        foreach (var e in GameEvent.Events)
            AddEvent(e);
        GameEvent.OnEventCreate += AddEvent;
        GameEvent.OnEventDestroy += RemoveEvent;

        // Mood and salary changes both refresh the drivers button; the salary arguments are
        // ignored.
        WorldView.Instance.Player.OnDriversMoodChanged += UpdateDriversButton;
        WorldView.Instance.Player.OnNextSalaryChanged += (int salary, TravelType TravelType) => { UpdateDriversButton(); };

        // The goal panel shows in career missions after the first, that is for MissionIndex 1 and
        // above.
        uiGoalPanel.SetActive(World.Instance.CareerMode && World.Instance.MissionIndex > 0);
        // The tutorial object starts active only for career mission indices 0, 1, 3 and 4.
        if (World.Instance.CareerMode && ( World.Instance.MissionIndex == 0 || World.Instance.MissionIndex == 1 || World.Instance.MissionIndex == 3 || World.Instance.MissionIndex == 4))
        {
            uiTutorial.SetActive(true);
        }
        UpdateDriversButton();

        // Both sources feed the hint text, since each hint holds a translated label followed by
        // the bound key in parentheses.
        TextDatabase.OnCurrentLanguageChanged += UpdateSpeedHints;
        KeyBindings.OnBindingsChanged += UpdateSpeedHints;
    }

    /// <summary>
    /// Runs after Awake, so world settings and the player are set up; it wires the speed toggles
    /// and decides which HUD features are visible, hidden or locked.
    /// </summary>
    void Start()
    {
        // Syncs the toggles to the current speed before the listeners are added, so this first
        // sync cannot call SetGameSpeed.
        UpdateGameSpeedToggles(WorldView.Instance.GameSpeed);
        WorldView.Instance.OnGameSpeedChange += UpdateGameSpeedToggles;

        // Switching a toggle off fires the listener with false, which is ignored here; only the
        // toggle being turned on changes the speed.
        uiPause.onValueChanged.AddListener((bool b) => {
            if (!b)
                return;
            PauseGame(true);
        });
        uiPlayHalfx.onValueChanged.AddListener((bool b) => {
            if (!b)
                return;
            WorldView.Instance.SetGameSpeed(0.5f);
        });
        uiPlay1x.onValueChanged.AddListener((bool b) => {
            if (!b)
                return;
            WorldView.Instance.SetGameSpeed(1f);
        });
        // The 2x tutorial arrow is hidden on any change of this toggle, on or off.
        uiPlay2x.onValueChanged.AddListener((bool b) => {
            if (b)
                WorldView.Instance.SetGameSpeed(2f);
            uiPlay2xTutorialArrow.SetActive(false);
        });
        // The 4x listener also hides the 2x tutorial arrow and not the 4x one.
        uiPlay4x.onValueChanged.AddListener((bool b) => {
            if (b)
                WorldView.Instance.SetGameSpeed(4f);
            uiPlay2xTutorialArrow.SetActive(false);
        });

        // Applies GameCursor and any requested cursor now that the textures are in place.
        UpdateCursor();

        // In the tutorial the depot, vehicle and connection buttons are hidden entirely, with no
        // lock shown.
        bool isTutorial = World.Instance.IsTutorial;
        uiDepotToggle.gameObject.SetActive(!isTutorial);
        uiVehiclesToggle.gameObject.SetActive(!isTutorial);
        uiConnectionsToggle.gameObject.SetActive(!isTutorial);
        uiDriversToggle.gameObject.SetActive(World.Instance.GameSettings.allowedDrivers);
        // Each feature button has a child named Lock that is shown when the feature is
        // unavailable; Transform.Find returns null if that child is missing, and the following
        // .gameObject then throws.
        uiDriversToggle.transform.Find("Lock").gameObject.SetActive(!World.Instance.GameSettings.allowedDrivers);
        // The transaction log button stays hidden in every mode, and its lock follows the tutorial
        // flag only.
        uiTransactionLogToggle.gameObject.SetActive(false);
        uiTransactionLogToggle.transform.Find("Lock").gameObject.SetActive(isTutorial);
        uiCompaniesToggle.gameObject.SetActive(World.Instance.GameSettings.allowedCompanyBuying);
        uiCompaniesToggle.transform.Find("Lock").gameObject.SetActive(!World.Instance.GameSettings.allowedCompanyBuying);
        // Goals have their own button only outside the tutorial and outside career mode; career
        // missions use uiGoalPanel instead.
        uiGoalsToggle.gameObject.SetActive(!isTutorial && !World.Instance.CareerMode);
        uiGoalsToggle.transform.Find("Lock").gameObject.SetActive(isTutorial);
        uiStatisticsToggle.gameObject.SetActive(!isTutorial);
        uiStatisticsToggle.transform.Find("Lock").gameObject.SetActive(isTutorial);

        // A feature is on outside career mode or when the mission allows it, and never in the
        // tutorial; for example, a career mission with allowedLoans false hides the loans button
        // and shows its lock.
        bool loanEnabled = (!World.Instance.CareerMode || World.Instance.Mission.allowedLoans) && !World.Instance.IsTutorial;
        bool managerEnabled = (!World.Instance.CareerMode || World.Instance.Mission.allowedManagers) && !World.Instance.IsTutorial;
        bool subsidiaryEnabled = (!World.Instance.CareerMode || World.Instance.Mission.allowedSubsidiaries) && !World.Instance.IsTutorial;

        uiLoansToggle.gameObject.SetActive(loanEnabled);
        uiLoansToggle.transform.Find("Lock").gameObject.SetActive(!loanEnabled);
        uiManagersToggle.gameObject.SetActive(managerEnabled);
        uiManagersToggle.transform.Find("Lock").gameObject.SetActive(!managerEnabled);
        uiSubsidiariesToggle.gameObject.SetActive(subsidiaryEnabled);
        uiSubsidiariesToggle.transform.Find("Lock").gameObject.SetActive(!subsidiaryEnabled);

        uiPlayerFullView.SetActive(!isTutorial);
        uiCompetitionFullView.SetActive(!isTutorial);
        // The competition panel appears only when the world has more than one player.
        uiCompetitionPanel.SetActive(World.Instance.Players.Length > 1);
        uiEventSidePanel.SetActive(!isTutorial);

        // Time of 1 or less marks the start of a career mission, so the intro screen appears on a
        // fresh start and not after time has passed. A prototype with MissionScreen gets the
        // conditions; otherwise it must carry UnlockScreen, which gets the rewards and a chapter
        // key of MissionIndex plus 1, so index 2 gives "chapter.3". A prototype with neither
        // component throws.
        if (World.Instance.CareerMode && World.Instance.Time <= 1f)
        {
            MissionData mission = World.Instance.Mission;
            GameObject screen = Instantiate(mission.screenPrototype, uiMissionCanvas.transform);
            MissionScreen missionScreen = screen.GetComponent<MissionScreen>();
            if (missionScreen != null)
                missionScreen.Setup(mission.MissionConditions, mission.MissionName);
            else
                screen.GetComponent<UnlockScreen>().Setup(mission.rewards, mission.MissionName, "chapter." + (World.Instance.MissionIndex + 1), uiTutorial.activeSelf);
        }

        // Owning or losing a vehicle changes which travel types count for the drivers button, so
        // both refresh it.
        WorldView.Instance.Player.OnVehicleAdded += (Vehicle vehicle) => { UpdateDriversButton(); };
        WorldView.Instance.Player.OnVehicleRemoved += (Vehicle vehicle) => { UpdateDriversButton(); };
    }

    /// <summary>
    /// Removes this instance from the static event sources it joined, so a destroyed HUD no longer
    /// receives their calls.
    /// </summary>
    private void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateSpeedHints;
        KeyBindings.OnBindingsChanged -= UpdateSpeedHints;
        GameEvent.OnEventCreate -= AddEvent;
        GameEvent.OnEventDestroy -= RemoveEvent;
    }

    public RectTransform DragCanvas {
        get { return uiDragCanvas; }
    }

    /// <summary>
    /// Last non-zero speed saved by PauseGame and restored when unpausing; it starts at 1, so
    /// resuming without a prior pause gives 1x.
    /// </summary>
    float oldSpeed = 1f;
    /// <summary>
    /// Called at Start and on each speed change; it turns on the toggle for an exact match to 0,
    /// 0.5, 1, 2 or 4, and any other speed leaves the toggles as they are. The isOn checks mean a
    /// toggle that is already on is not set again, which keeps its listener from calling
    /// SetGameSpeed once more.
    /// </summary>
    private void UpdateGameSpeedToggles(float speed)
    {
        switch (speed)
        {
            case 0f:
                if (!uiPause.isOn)
                    uiPause.isOn = true;
                break;
            case 0.5f:
                if (!uiPlayHalfx.isOn)
                    uiPlayHalfx.isOn = true;
                break;
            case 1f:
                if (!uiPlay1x.isOn)
                    uiPlay1x.isOn = true;
                break;
            case 2f:
                if (!uiPlay2x.isOn)
                    uiPlay2x.isOn = true;
                break;
            case 4f:
                if (!uiPlay4x.isOn)
                    uiPlay4x.isOn = true;
                break;
        }
    }

    /// <summary>
    /// Each hint reads as the translated label plus the current key in parentheses, so it must be
    /// rebuilt whenever the language or the bindings change.
    /// </summary>
    void UpdateSpeedHints()
    {
        uiPauseHintText.text = TextDatabase.Translate("hud.pause") + " (" + KeyBindings.ToString(KeyBindings.PausePlay) + ")";
        uiPlayHalfHintText.text = TextDatabase.Translate("hud.play_half") + " (" + KeyBindings.ToString(KeyBindings.PlayHalf) + ")";
        uiPlay1xHintText.text = TextDatabase.Translate("hud.play_1x") + " (" + KeyBindings.ToString(KeyBindings.Play1x) + ")";
        uiPlay2xHintText.text = TextDatabase.Translate("hud.play_2x") + " (" + KeyBindings.ToString(KeyBindings.Play2x) + ")";
        uiPlay4xHintText.text = TextDatabase.Translate("hud.play_4x") + " (" + KeyBindings.ToString(KeyBindings.Play4x) + ")";
    }

    /// <summary>
    /// Looks for a window already showing this station and brings it to the front, because a higher
    /// sibling index draws on top. Failing that, it re-points the first unpinned station window
    /// found in Window.Windows, and only then clones a new one. Example: window A is pinned on S1
    /// and window B shows S2; asking for S3 re-uses B, while asking for S1 just raises A.
    /// </summary>
    public StationWindow ShowStationWindow(Station station)
    {
        foreach (var w in Window.Windows)
        {
            StationWindow ssw = w.GetComponent<StationWindow>();
            if (ssw != null && ssw.Station == station)
            {
                w.transform.SetAsLastSibling();
                return ssw;
            }
        }

        // Pinned windows keep their content, so only unpinned ones may be re-pointed at another
        // station.
        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            StationWindow sw = w.GetComponent<StationWindow>();
            if (sw != null)
            {
                sw.Setup(station);
                return sw;
            }
        }

        // The tutorial hears WindowOpened only when a new window is created, not on reuse.
        StationWindow wnd = Instantiate(stationWindowPrototype, windowParent, false);
        wnd.Setup(station);
        Tutorial.Instance?.WindowOpened();

        return wnd;
    }

    /// <summary>
    /// Same search as ShowStationWindow but never creates a window; returns null when no station
    /// window exists or all are pinned to other stations.
    /// </summary>
    public StationWindow UpdateStationWindow(Station station)
    {
        foreach (var w in Window.Windows)
        {
            StationWindow ssw = w.GetComponent<StationWindow>();
            if (ssw != null && ssw.Station == station)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            StationWindow sw = w.GetComponent<StationWindow>();
            if (sw != null)
            {
                sw.Setup(station);
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike the station version, every path here tells the tutorial that a depot was opened,
    /// reuse included.
    /// </summary>
    public DepotWindow ShowDepotWindow(Depot depot)
    {
        foreach (var w in Window.Windows)
        {
            DepotWindow ssw = w.GetComponent<DepotWindow>();
            if (ssw != null && ssw.Depot == depot)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.DepotOpened();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            DepotWindow sw = w.GetComponent<DepotWindow>();
            if (sw != null)
            {
                sw.Setup(depot);
                Tutorial.Instance?.DepotOpened();
                return sw;
            }
        }

        DepotWindow wnd = Instantiate(depotWindowPrototype, windowParent, false);
        wnd.Setup(depot);
        Tutorial.Instance?.DepotOpened();
        return wnd;
    }

    /// <summary>
    /// Returns null when no depot window can show this depot; the tutorial is notified on both
    /// found paths.
    /// </summary>
    public DepotWindow UpdateDepotWindow(Depot depot)
    {
        foreach (var w in Window.Windows)
        {
            DepotWindow ssw = w.GetComponent<DepotWindow>();
            if (ssw != null && ssw.Depot == depot)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.DepotOpened();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            DepotWindow sw = w.GetComponent<DepotWindow>();
            if (sw != null)
            {
                sw.Setup(depot);
                Tutorial.Instance?.DepotOpened();
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup order as the station window: exact match, then first unpinned hub window, then a
    /// new clone; no tutorial calls.
    /// </summary>
    public HubWindow ShowHubWindow(Hub hub)
    {
        foreach (var w in Window.Windows)
        {
            HubWindow ssw = w.GetComponent<HubWindow>();
            if (ssw != null && ssw.Hub == hub)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            HubWindow sw = w.GetComponent<HubWindow>();
            if (sw != null)
            {
                sw.Setup(hub);
                return sw;
            }
        }

        HubWindow wnd = Instantiate(hubWindowPrototype, windowParent, false);
        wnd.Setup(hub);
        return wnd;
    }

    /// <summary>
    /// Same as ShowHubWindow without the creation step; null means no usable hub window exists.
    /// </summary>
    public HubWindow UpdateHubWindow(Hub hub)
    {
        foreach (var w in Window.Windows)
        {
            HubWindow ssw = w.GetComponent<HubWindow>();
            if (ssw != null && ssw.Hub == hub)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            HubWindow sw = w.GetComponent<HubWindow>();
            if (sw != null)
            {
                sw.Setup(hub);
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Kept apart from DepotWindow, so a player depot window and a competition depot window never
    /// replace each other.
    /// </summary>
    public CompetitionDepotWindow ShowCompetitionDepotWindow(Depot depot)
    {
        foreach (var w in Window.Windows)
        {
            CompetitionDepotWindow ssw = w.GetComponent<CompetitionDepotWindow>();
            if (ssw != null && ssw.Depot == depot)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            CompetitionDepotWindow sw = w.GetComponent<CompetitionDepotWindow>();
            if (sw != null)
            {
                sw.Setup(depot);
                return sw;
            }
        }

        CompetitionDepotWindow wnd = Instantiate(competitionDepotWindowPrototype, windowParent, false);
        wnd.Setup(depot);
        return wnd;
    }

    /// <summary>
    /// Returns null when no competition depot window is free or already showing this depot.
    /// </summary>
    public CompetitionDepotWindow UpdateCompetitionDepotWindow(Depot depot)
    {
        foreach (var w in Window.Windows)
        {
            CompetitionDepotWindow ssw = w.GetComponent<CompetitionDepotWindow>();
            if (ssw != null && ssw.Depot == depot)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            CompetitionDepotWindow sw = w.GetComponent<CompetitionDepotWindow>();
            if (sw != null)
            {
                sw.Setup(depot);
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Every path sends WindowOpened to the tutorial, including raising an existing window.
    /// </summary>
    public ConnectionWindow ShowConnectionWindow(Connection connection)
    {
        foreach (var w in Window.Windows)
        {
            ConnectionWindow ssw = w.GetComponent<ConnectionWindow>();
            if (ssw != null && ssw.Connection == connection)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.WindowOpened();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            ConnectionWindow sw = w.GetComponent<ConnectionWindow>();
            if (sw != null)
            {
                sw.Setup(connection);
                Tutorial.Instance?.WindowOpened();
                return sw;
            }
        }

        ConnectionWindow wnd = Instantiate(connectionWindowPrototype, windowParent, false);
        wnd.Setup(connection);
        Tutorial.Instance?.WindowOpened();
        return wnd;
    }

    /// <summary>
    /// Same as ShowConnectionWindow without creating a window; it also sends WindowOpened on both
    /// found paths.
    /// </summary>
    public ConnectionWindow UpdateConnectionWindow(Connection connection)
    {
        foreach (var w in Window.Windows)
        {
            ConnectionWindow ssw = w.GetComponent<ConnectionWindow>();
            if (ssw != null && ssw.Connection == connection)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.WindowOpened();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            ConnectionWindow sw = w.GetComponent<ConnectionWindow>();
            if (sw != null)
            {
                sw.Setup(connection);
                Tutorial.Instance?.WindowOpened();
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Every path sends OpenVehicleWindow to the tutorial; only a new window also sends
    /// WindowOpened.
    /// </summary>
    public VehicleWindow ShowVehicleWindow(Vehicle vehicle)
    {
        foreach (var w in Window.Windows)
        {
            VehicleWindow ssw = w.GetComponent<VehicleWindow>();
            if (ssw != null && ssw.Vehicle == vehicle)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.OpenVehicleWindow();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            VehicleWindow sw = w.GetComponent<VehicleWindow>();
            if (sw != null)
            {
                sw.Setup(vehicle);
                Tutorial.Instance?.OpenVehicleWindow();
                return sw;
            }
        }

        // A fresh window sends both notifications: WindowOpened first, then OpenVehicleWindow.
        VehicleWindow wnd = Instantiate(vehicleWindowPrototype, windowParent, false);
        wnd.Setup(vehicle);
        Tutorial.Instance?.WindowOpened();
        Tutorial.Instance?.OpenVehicleWindow();
        return wnd;
    }

    /// <summary>
    /// Returns null when no vehicle window exists or all are pinned to other vehicles; found paths
    /// still notify the tutorial.
    /// </summary>
    public VehicleWindow UpdateVehicleWindow(Vehicle vehicle)
    {
        foreach (var w in Window.Windows)
        {
            VehicleWindow ssw = w.GetComponent<VehicleWindow>();
            if (ssw != null && ssw.Vehicle == vehicle)
            {
                ssw.transform.SetAsLastSibling();
                Tutorial.Instance?.OpenVehicleWindow();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            VehicleWindow sw = w.GetComponent<VehicleWindow>();
            if (sw != null)
            {
                sw.Setup(vehicle);
                Tutorial.Instance?.OpenVehicleWindow();
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Only creating a new window notifies the tutorial; raising or reusing one is silent.
    /// </summary>
    public CompetitionVehicleWindow ShowCompetitionVehicleWindow(Vehicle vehicle)
    {
        foreach (var w in Window.Windows)
        {
            CompetitionVehicleWindow ssw = w.GetComponent<CompetitionVehicleWindow>();
            if (ssw != null && ssw.Vehicle == vehicle)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            CompetitionVehicleWindow sw = w.GetComponent<CompetitionVehicleWindow>();
            if (sw != null)
            {
                sw.Setup(vehicle);
                return sw;
            }
        }

        CompetitionVehicleWindow wnd = Instantiate(competitionVehicleWindowPrototype, windowParent, false);
        wnd.Setup(vehicle);
        Tutorial.Instance?.WindowOpened();
        return wnd;
    }

    /// <summary>
    /// Returns null when no competition vehicle window can take this vehicle.
    /// </summary>
    public CompetitionVehicleWindow UpdateCompetitionVehicleWindow(Vehicle vehicle)
    {
        foreach (var w in Window.Windows)
        {
            CompetitionVehicleWindow ssw = w.GetComponent<CompetitionVehicleWindow>();
            if (ssw != null && ssw.Vehicle == vehicle)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            CompetitionVehicleWindow sw = w.GetComponent<CompetitionVehicleWindow>();
            if (sw != null)
            {
                sw.Setup(vehicle);
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// The tutorial hears WindowOpened only when a new subsidiary window is created.
    /// </summary>
    public SubsidiaryWindow ShowSubsidiaryWindow(Subsidiary subsidiary)
    {
        foreach (var w in Window.Windows)
        {
            SubsidiaryWindow ssw = w.GetComponent<SubsidiaryWindow>();
            if (ssw != null && ssw.Subsidiary == subsidiary)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            SubsidiaryWindow sw = w.GetComponent<SubsidiaryWindow>();
            if (sw != null)
            {
                sw.Setup(subsidiary);
                return sw;
            }
        }

        SubsidiaryWindow wnd = Instantiate(subsidiaryWindowPrototype, windowParent, false);
        wnd.Setup(subsidiary);
        Tutorial.Instance?.WindowOpened();
        return wnd;
    }

    /// <summary>
    /// Same search as ShowSubsidiaryWindow; null when nothing is free to reuse.
    /// </summary>
    public SubsidiaryWindow UpdateSubsidiaryWindow(Subsidiary subsidiary)
    {
        foreach (var w in Window.Windows)
        {
            SubsidiaryWindow ssw = w.GetComponent<SubsidiaryWindow>();
            if (ssw != null && ssw.Subsidiary == subsidiary)
            {
                ssw.transform.SetAsLastSibling();
                return ssw;
            }
        }

        foreach (var w in Window.Windows)
        {
            if (w.Pinned)
                continue;

            SubsidiaryWindow sw = w.GetComponent<SubsidiaryWindow>();
            if (sw != null)
            {
                sw.Setup(subsidiary);
                return sw;
            }
        }

        return null;
    }

    /// <summary>
    /// Clones into windowParent, which makes the box the last child and so the one IsMessageBox and
    /// Escape look at first.
    /// </summary>
    public void ShowBuyDepotMessageBox(TravelType travelType, Station station)
    {
        BuyDepotMessageBox b = Instantiate(buyDepotMessageBoxPrototype, windowParent);
        b.Setup(station, travelType);
    }

    public void ShowBuyCountryLicenseMessageBox(Country country)
    {
        BuyCountryLicenseMessageBox b = Instantiate(buyCountryLicenseMessageBoxPrototype, windowParent);
        b.Setup(country);
    }

    public void ShowSellDepotMessageBox(Depot depot)
    {
        SellDepotMessageBox b = Instantiate(sellDepotMessageBoxPrototype, windowParent);
        b.Setup(depot);
    }

    public void ShowSellVehicleMessageBox(Vehicle vehicle)
    {
        SellVehicleMessageBox b = Instantiate(sellVehicleMessageBoxPrototype, windowParent);
        b.Setup(vehicle);
    }

    public void ShowBuySubsidiaryMessageBox(TravelType travelType, Country country)
    {
        BuySubsidiaryMessageBox b = Instantiate(buySubsidiaryMessageBoxPrototype, windowParent);
        b.Setup(travelType, country);
    }

    public void ShowRenameVehicleMessageBox(Vehicle vehicle)
    {
        RenameVehicleMessageBox b = Instantiate(renameVehicleMessageBoxPrototype, windowParent);
        b.Setup(vehicle);
    }

    /// <summary>
    /// The only message box set up without an argument.
    /// </summary>
    public void ShowRenameCompanyMessageBox()
    {
        RenameCompanyMessageBox b = Instantiate(renameCompanyMessageBoxPrototype, windowParent);
        b.Setup();
    }

    public void ShowBuyHubMessageBox(Station station)
    {
        BuyHubMessageBox b = Instantiate(buyHubMessageBoxPrototype, windowParent);
        b.Setup(station);
    }

    public void ShowSellHubMessageBox(Hub hub)
    {
        SellHubMessageBox b = Instantiate(sellHubMessageBoxPrototype, windowParent);
        b.Setup(hub);
    }

    /// <summary>
    /// Places the popup at the current mouse position in screen pixels and plays the popup sound;
    /// the caller fills in the returned window.
    /// </summary>
    public PopupWindow ShowPopup()
    {
        PopupWindow wnd = Instantiate(popupWindowPrototype, uiPopupCanvas);
        wnd.SetPosition(Input.mousePosition);
        soundWindowPopup.Play();
        return wnd;
    }

    /// <summary>
    /// Only one hint is shown at a time: a previous hint is deactivated before the new one is
    /// activated. Passing the hint that is already shown deactivates it and then shows it again.
    /// </summary>
    public void ShowHint(GameObject hint)
    {
        if (currentHint != null)
        {
            HideHint(false);
        }

        currentHint = hint;
        this.currentHint.SetActive(true);
    }

    /// <summary>
    /// Deactivates and forgets the current hint, if any; the argument does not change what happens.
    /// </summary>
    public void HideHint(bool isDestroying)
    {
        if (currentHint != null)
        {
            currentHint.SetActive(false);
            currentHint = null;
        }
    }

    /// <summary>
    /// The null check matters: with no hint shown currentHint is null, and a null argument would
    /// otherwise compare equal and return true.
    /// </summary>
    public bool IsHintShown(GameObject hint)
    {
        if (hint == null)
            return false;

        return hint == currentHint;
    }

    /// <summary>
    /// The type is set before activation, so the menu already holds it when it becomes active.
    /// </summary>
    public void ShowIngameMenu(IngameMenu.Type type)
    {
        uiIngameMenu.SetType(type);
        uiIngameMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Active cursor requests as (id, type, priority); UpdateCursor picks the winner from this
    /// list.
    /// </summary>
    List<(int, CursorType, int)> cursorList = new List<(int, CursorType, int)>();
    /// <summary>
    /// Ids start at 1 and only grow, so an id is never handed out twice within this HUD.
    /// </summary>
    int nextCursorId = 1;

    /// <summary>
    /// Adds a request and applies it at once; the caller keeps the returned id to pass to
    /// ResetCursor later.
    /// </summary>
    public int SetCursor(CursorType cursorType, int priority)
    {
        int id = nextCursorId++;
        cursorList.Add((id, cursorType, priority));
        UpdateCursor();

        return id;
    }

    /// <summary>
    /// Removes the first entry with this id and re-applies the cursor; an unknown or already
    /// removed id does nothing.
    /// </summary>
    public void ResetCursor(int id)
    {
        for (int i = 0; i < cursorList.Count; i++)
        {
            if (cursorList[i].Item1 == id)
            {
                cursorList.RemoveAt(i);
                UpdateCursor();

                break;
            }
        }
    }

    /// <summary>
    /// With GameCursor off it falls back to the system cursor. Otherwise the entry with the highest
    /// priority wins, and Normal is used when the list is empty.
    /// </summary>
    void UpdateCursor()
    {
        if (!gameCursor)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            return;
        }

        CursorType cursorType = CursorType.Normal;
        int priority = 0;
        // The comparison is strict and starts at 0, so priorities of 0 or less never win, and on a
        // tie the earlier entry stays. Example: Draggable at 1, Invalid at 5 and Add at 5 gives
        // Invalid.
        foreach (var c in cursorList)
        {
            if (c.Item3 > priority)
            {
                cursorType = c.Item2;
                priority = c.Item3;
            }
        }
        // Stored so Update can keep animating the RightButton cursor between list changes.
        currentCursor = cursorType;

        switch (cursorType)
        {
            case CursorType.Normal:
                Cursor.SetCursor(cursorNormal, Vector2.zero, CursorMode.ForceSoftware);
                break;
            case CursorType.Draggable:
                // The hotspot sits 5 pixels left of the texture centre, using integer division; a
                // 32 by 32 texture gives (11, 16). Dragging uses the Draggable texture's size for
                // its hotspot.
                Cursor.SetCursor(cursorDraggable, new Vector2(cursorDraggable.width / 2 - 5, cursorDraggable.height / 2), CursorMode.ForceSoftware);
                break;
            case CursorType.Dragging:
                Cursor.SetCursor(cursorDragging, new Vector2(cursorDraggable.width / 2 - 5, cursorDraggable.height / 2), CursorMode.ForceSoftware);
                break;
            case CursorType.RightButton:
                // Time.time times 4, truncated, flips parity every 0.25 seconds, so the two frames
                // alternate four times a second; Update repeats this check each frame.
                if ((int)(Time.time * 4f) % 2 == 0) Cursor.SetCursor(cursorRightButton1, Vector2.zero, CursorMode.ForceSoftware);
                else Cursor.SetCursor(cursorRightButton2, Vector2.zero, CursorMode.ForceSoftware);
                break;
            case CursorType.Add:
                Cursor.SetCursor(cursorAdd, Vector2.zero, CursorMode.ForceSoftware);
                break;
            case CursorType.Route:
                Cursor.SetCursor(cursorRoute, Vector2.zero, CursorMode.ForceSoftware);
                break;
            case CursorType.Invalid:
                Cursor.SetCursor(cursorInvalid, Vector2.zero, CursorMode.ForceSoftware);
                break;
            case CursorType.Slider:
                Cursor.SetCursor(cursorSlider, Vector2.zero, CursorMode.ForceSoftware);
                break;
        }
    }

    /// <summary>
    /// Works on the live drawer instance created in Awake.
    /// </summary>
    public void SetShopTutorialArrowVisible(bool visible)
    {
        uiShop.GetComponent<Shop>().SetTutorialArrowVisible(visible);
    }

    public void SetManagerBuyOfficeTutorialArrowVisible(bool visible)
    {
        // Depends on the managers drawer having a Content child holding Tab1 with a ManagersPanel;
        // a missing child makes Find return null and the chain throw.
        uiManagers.transform.Find("Content").Find("Tab1").GetComponent<ManagersPanel>().SetBuyOfficeTutorialArrowVisible(visible);
    }

    public void SetBusDriversTutorialArrowVisible(bool visible)
    {
        uiDrivers.GetComponent<DriversPanel>().ShowBusDriversTutorialArrow(visible);
    }

    public void SetTrainDriversTutorialArrowVisible(bool visible)
    {
        uiDrivers.GetComponent<DriversPanel>().ShowTrainDriversTutorialArrow(visible);
    }

    /// <summary>
    /// Disabling also switches the toggle off, which runs the shop listener's closing branch if the
    /// toggle was on.
    /// </summary>
    public void SetShopEnabled(bool enabled)
    {
        uiShopToggle.interactable = enabled;
        if (!enabled)
            uiShopToggle.isOn = false;
    }

    /// <summary>
    /// Sets alpha back to 1 and restarts the 5 second timer, so a new error replaces any message
    /// still fading; it plays the general error sound.
    /// </summary>
    public void ShowCustomErrorText(string text)
    {
        uiErrorText.text = text;
        Color color = uiErrorText.color;
        color.a = 1f;
        uiErrorText.color = color;
        uiErrorText.gameObject.SetActive(true);
        errorTextTimeLeft = 5f;
        errorSound.Play();
    }

    /// <summary>
    /// Same display as ShowCustomErrorText with the translated text, plus a blink of the money
    /// overlay and the no-money sound.
    /// </summary>
    public void ShowNoMoneyError()
    {
        uiErrorText.text = TextDatabase.Translate("error_message.not_enough_money");
        Color color = uiErrorText.color;
        color.a = 1f;
        uiErrorText.color = color;
        uiErrorText.gameObject.SetActive(true);
        errorTextTimeLeft = 5f;

        MoneyPanel.BlinkOverlay();
        noMoneySound.Play();
    }

    /// <summary>
    /// Blinks the vehicle overlay instead of the money one, but uses the same no-money sound.
    /// </summary>
    public void ShowVehicleLimitError()
    {
        uiErrorText.text = TextDatabase.Translate("error_message.vehicle_limit");
        Color color = uiErrorText.color;
        color.a = 1f;
        uiErrorText.color = color;
        uiErrorText.gameObject.SetActive(true);
        errorTextTimeLeft = 5f;

        MoneyPanel.BlinkVehicleOverlay();
        noMoneySound.Play();
    }

    /// <summary>
    /// Pausing records the current speed only when it is not already 0, so pausing twice keeps the
    /// real speed. Example: at 2x pause stores 2 and sets 0, and unpausing restores 2x.
    /// </summary>
    public void PauseGame(bool pause)
    {
        if (pause)
        {
            if (WorldView.Instance.GameSpeed != 0f)
            {
                oldSpeed = WorldView.Instance.GameSpeed;
            }
            WorldView.Instance.SetGameSpeed(0f);
        }
        else
        {
            WorldView.Instance.SetGameSpeed(oldSpeed);
        }
    }

    /// <summary>
    /// Pauses without recording oldSpeed, and false does nothing, so a later unpause through
    /// PauseGame returns to the speed PauseGame last saved.
    /// </summary>
    public void MenuPauseGame(bool pause)
    {
        if (pause)
        {
            WorldView.Instance.SetGameSpeed(0f);
        }
    }

    /// <summary>
    /// Adds 100000000 to the player this view shows, through World.
    /// </summary>
    public void CheatMoney()
    {
        World.Instance.CheatAddMoney(WorldView.Instance.Player, 100000000);
    }

    /// <summary>
    /// Reacts only to events that change a HUD button: a broken vehicle lights the vehicles
    /// highlight and a driver strike refreshes the drivers button. The world event types in the
    /// first branch and crash events fall into empty branches and change nothing here.
    /// </summary>
    void AddEvent(GameEvent e)
    {
        if (e is GameEvent.Holidays || e is GameEvent.Semester || e is GameEvent.Sport || e is GameEvent.Concert
            || e is GameEvent.VehicleCrash || e is GameEvent.VehicleDamage || e is GameEvent.RoadClosure
            || e is GameEvent.RoadRepair || e is GameEvent.Riot || e is GameEvent.NaturalDisaster
            || e is GameEvent.Disease || e is GameEvent.FuelPriceChange || e is GameEvent.ClosedAirport || e is GameEvent.Fire)
        {
        }
        else if (e is Vehicle.BrokenVehicleEvent)
        {
            // Only the viewing player's own vehicles that belong to no subsidiary light the
            // highlight, and only while the vehicles button is interactable.
            if ((e as Vehicle.BrokenVehicleEvent).Vehicle.Player == WorldView.Instance.Player && (e as Vehicle.BrokenVehicleEvent).Vehicle.Subsidiary == null)
            {
                if (uiVehiclesToggle.interactable)
                {
                    Transform hl = uiVehiclesToggle.transform.Find("Highlight");
                    if (hl != null)
                    {
                        hl.gameObject.SetActive(true);
                    }
                }
            }
        }
        else if (e is Vehicle.CrashVehicleEvent)
        {
            
        }
        else if (e is Drivers.DriverStrike)
        {
            // A strike by another player is ignored, as is any strike while the drivers button is
            // not interactable.
            if ((e as Drivers.DriverStrike).Player == WorldView.Instance.Player && uiDriversToggle.interactable)
            {
                UpdateDriversButton();
            }
        }
    }

    /// <summary>
    /// Clears HUD state that a removed event may have caused: the vehicles highlight for broken
    /// vehicles and the drivers button for strikes.
    /// </summary>
    void RemoveEvent(GameEvent gameEvent)
    {
        if (gameEvent is Vehicle.BrokenVehicleEvent)
        {
            if ((gameEvent as Vehicle.BrokenVehicleEvent).Vehicle.Player == WorldView.Instance.Player)
            {
                // The highlight goes off only when no broken-vehicle event remains for the viewing
                // player's non-subsidiary vehicles, so one repair does not clear the alert while
                // another vehicle is still broken.
                bool found = false;
                foreach (var e in GameEvent.Events)
                {
                    if (e is Vehicle.BrokenVehicleEvent && (e as Vehicle.BrokenVehicleEvent).Vehicle.Subsidiary == null && (e as Vehicle.BrokenVehicleEvent).Vehicle.Player == WorldView.Instance.Player)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Transform hl = uiVehiclesToggle.transform.Find("Highlight");
                    if (hl != null)
                    {
                        hl.gameObject.SetActive(false);
                    }
                }
            }
        }
        else if (gameEvent is Drivers.DriverStrike)
        {
            if ((gameEvent as Drivers.DriverStrike).Player == WorldView.Instance.Player && uiDriversToggle.interactable)
            {
                UpdateDriversButton();
            }
        }
    }

    /// <summary>
    /// Shows Highlight when the viewing player has a strike on a travel type it owns vehicles for.
    /// Otherwise it shows HighlightOrange when driver mood is below 1 for any owned type among
    /// Road, Rail and Air. A button that is not interactable is left untouched.
    /// </summary>
    void UpdateDriversButton()
    {
        if (!uiDriversToggle.interactable)
            return;

        bool shouldEnable = false;
        // A strike counts only when it matches a travel type the player owns; a Rail strike for a
        // player with only Road vehicles lights nothing.
        foreach (var e in GameEvent.Events)
        {
            if (e is Drivers.DriverStrike && (e as Drivers.DriverStrike).Player == WorldView.Instance.Player)
            {
                TravelType tt = (e as Drivers.DriverStrike).TravelType;
                foreach (Vehicle v in WorldView.Instance.Player.Vehicles)
                {
                    if (v.TravelType == tt)
                    {
                        shouldEnable = true;
                        break;
                    }
                }

                if (shouldEnable)
                    break;
            }
        }

        // Needs a child named Highlight on the drivers button.
        uiDriversToggle.transform.Find("Highlight").gameObject.SetActive(shouldEnable);

        // While the strike highlight is on, HighlightOrange keeps whatever state it had before.
        if (!shouldEnable)
        {
            bool hasAnyBus = false;
            bool hasAnyRail = false;
            bool hasAnyShip = false;
            foreach (var v in WorldView.Instance.Player.Vehicles)
            {
                switch (v.TravelType)
                {
                    case TravelType.Road:
                        hasAnyBus = true;
                        break;
                    case TravelType.Rail:
                        hasAnyRail = true;
                        break;
                    case TravelType.Air:
                        hasAnyShip = true;
                        break;
                }
            }

            // Each type counts only if owned and its mood is below 1; for example, low Rail mood
            // with no rail vehicles leaves the orange highlight off.
            bool any = hasAnyBus && WorldView.Instance.Player.DriversMood(TravelType.Road) < 1;
            any |= hasAnyRail && WorldView.Instance.Player.DriversMood(TravelType.Rail) < 1;
            any |= hasAnyShip && WorldView.Instance.Player.DriversMood(TravelType.Air) < 1;

            uiDriversToggle.transform.Find("HighlightOrange").gameObject.SetActive(any);
        }
    }

    /// <summary>
    /// Per-frame work: volume sync, error fade, shortcuts, then cursor animation.
    /// </summary>
    void Update()
    {
        // Copied every frame so the scrolls follow volume changes made from any source.
        uiSoundVolume.CurrentValue = SoundManager.soundVolume * 100f;
        uiMusicVolume.CurrentValue = SoundManager.musicVolume * 100f;

        // Counts down only while the timer is positive, so once hidden this does no more work
        // until the next error call.
        if (errorTextTimeLeft > 0f)
        {
            errorTextTimeLeft -= Time.deltaTime;
            if (errorTextTimeLeft <= 0f)
            {
                uiErrorText.gameObject.SetActive(false);
            }
            else
            {
                Color color = uiErrorText.color;
                // Alpha equals the seconds left, clamped to 0 to 1, so the text stays opaque for 4
                // seconds and fades over the last one; 0.4 seconds left gives alpha 0.4.
                color.a = Mathf.Clamp01(errorTextTimeLeft);
                uiErrorText.color = color;
            }
        }

        // Runs before the cursor animation.
        HandleInput();

        // Only RightButton needs a refresh every frame; the other cursors are static until
        // UpdateCursor runs again.
        switch (currentCursor)
        {
            case CursorType.RightButton:
                if ((int)(Time.time * 4f) % 2 == 0) Cursor.SetCursor(cursorRightButton1, Vector2.zero, CursorMode.ForceSoftware);
                else Cursor.SetCursor(cursorRightButton2, Vector2.zero, CursorMode.ForceSoftware);
                break;
        }
    }

    /// <summary>
    /// Maps key bindings to speed changes and drawer toggles, and Escape to a chain of close
    /// actions.
    /// </summary>
    void HandleInput()
    {
        // It is not allowed to click with shortcuts if a input field is selected!
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.TryGetComponent<InputField>(out _))
            return;

        // Shortcuts are also off while a confirmation box is on top, the in-game menu is active,
        // or the final screen is showing.
        if (IsMessageBox || IsIngameMenu || WorldView.Instance.IsFinalScreen())
            return;

        if (Input.GetKeyDown(KeyBindings.PausePlay))
        {
            // The same key toggles: at speed 0 it resumes to oldSpeed, otherwise it pauses and
            // saves the speed.
            PauseGame((WorldView.Instance.GameSpeed == 0f) ? false : true);
        }
        if (Input.GetKeyDown(KeyBindings.PlayHalf))
        {
            // These keys call the toggle listener directly, which changes the speed; the toggle
            // itself is switched on afterwards by UpdateGameSpeedToggles through
            // OnGameSpeedChange.
            uiPlayHalfx.onValueChanged?.Invoke(true);
        }
        if (Input.GetKeyDown(KeyBindings.Play1x))
        {
            uiPlay1x.onValueChanged?.Invoke(true);
        }
        if (Input.GetKeyDown(KeyBindings.Play2x))
        {
            uiPlay2x.onValueChanged?.Invoke(true);
        }
        if (Input.GetKeyDown(KeyBindings.Play4x))
        {
            // The 4x key sets the toggle instead and relies on its listener to change the speed.
            uiPlay4x.isOn = true;
        }
        // Panel keys flip their toggle, so pressing a key opens the drawer and pressing it again
        // closes it, through the same listeners as a click.
        if (Input.GetKeyDown(KeyBindings.ShopPanel))
        {
            uiShopToggle.isOn = !uiShopToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.DepotsPanel))
        {
            uiDepotToggle.isOn = !uiDepotToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.VehiclesPanel))
        {
            uiVehiclesToggle.isOn = !uiVehiclesToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.ConnectionsPanel))
        {
            uiConnectionsToggle.isOn = !uiConnectionsToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.DriversPanel))
        {
            uiDriversToggle.isOn = !uiDriversToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.ManagersPanel))
        {
            uiManagersToggle.isOn = !uiManagersToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.SubsidiariesPanel))
        {
            uiSubsidiariesToggle.isOn = !uiSubsidiariesToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.BankPanel))
        {
            uiLoansToggle.isOn = !uiLoansToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.CompetitionPanel))
        {
            uiCompaniesToggle.isOn = !uiCompaniesToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.GoalsPanel))
        {
            uiGoalsToggle.isOn = !uiGoalsToggle.isOn;
        }
        if (Input.GetKeyDown(KeyBindings.StatisticsPanel))
        {
            uiStatisticsToggle.isOn = !uiStatisticsToggle.isOn;
        }
        // Escape runs the first matching step only: close the menu's exit box, close the menu,
        // cancel a connection edit, cancel a hub connection edit, close all open drawers, close
        // the topmost window or box, and finally open the menu when nothing else was closed.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (uiMenuToggle.isOn)
            {
                if (uiIngameMenu.IsMessageBoxActive)
                {
                    uiIngameMenu.CloseExitMessageBox();
                }
                else
                {
                    uiMenuToggle.isOn = false;
                }
            }
            else if (WorldView.Instance.IsEditingConnection())
            {
                WorldView.Instance.CancelEditConnection();
            }
            else if (WorldView.Instance.IsEditingHubConnection())
            {
                WorldView.Instance.CancelNewHubConnection();
            }
            else if (uiPanelGroup.ActiveToggles().Count() > 0)
            {
                // Passing true makes the group send value changes, so each drawer's listener runs
                // its closing branch.
                uiPanelGroup.SetAllTogglesOff(true);
            }
            else
            {
                bool closed = false;

                // Walks from the last child down, so the window or box drawn on top is closed
                // first, and only one per key press.
                for (int i = windowParent.transform.childCount - 1; i >= 0; i--)
                {
                    Transform child = windowParent.GetChild(i);
                    // A window carrying a Tutorial component is skipped; if it matches none of the
                    // message box types, the loop moves on to the child below it.
                    if (child.TryGetComponent(out Window w) && w.gameObject.GetComponent<Tutorial>() == null)
                    {
                        w.Close();
                        closed = true;
                        break;
                    }
                    else if (child.TryGetComponent(out BuyDepotMessageBox bdmb))
                    {
                        bdmb.Close();
                        closed = true;
                        break;
                    }
                    else if (child.TryGetComponent(out BuyCountryLicenseMessageBox bclmb))
                    {
                        bclmb.Close();
                        closed = true;
                        break;
                    }
                    else if (child.TryGetComponent(out SellDepotMessageBox sdmb))
                    {
                        sdmb.Close();
                        closed = true;
                        break;
                    }
                    else if (child.TryGetComponent(out SellVehicleMessageBox svmb))
                    {
                        svmb.Close();
                        closed = true;
                        break;
                    }
                }

                // Escape with nothing left to close opens the in-game menu.
                if (!closed)
                {
                    uiMenuToggle.isOn = true;
                }
            }
        }
    }

    /// <summary>
    /// Activates the goal panel even when Awake hid it, and turns on its highlight.
    /// </summary>
    public void ShowGoalPanel()
    {
        uiGoalPanel.SetActive(true);
        uiGoalPanel.GetComponent<GoalPanel>().Highlight = true;
    }

    /// <summary>
    /// Checks only the topmost child of windowParent and only the four buy or sell box types; a
    /// rename box or a buy subsidiary or buy hub box on top returns false.
    /// </summary>
    public bool IsMessageBox
    {
        get
        {
            // An empty window parent means no box is shown.
            if (windowParent.transform.childCount > 0)
            {
                Transform child = windowParent.GetChild(windowParent.transform.childCount - 1);
                if (child.TryGetComponent(out BuyDepotMessageBox bdmb))
                {
                    return true;
                }
                else if (child.TryGetComponent(out BuyCountryLicenseMessageBox bclmb))
                {
                    return true;
                }
                else if (child.TryGetComponent(out SellDepotMessageBox sdmb))
                {
                    return true;
                }
                else if (child.TryGetComponent(out SellVehicleMessageBox svmb))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Uses activeInHierarchy, so it is false when the menu or any parent of it is inactive.
    /// </summary>
    public bool IsIngameMenu { get { return uiIngameMenu.gameObject.activeInHierarchy; } }

    /// <summary>
    /// The arrow shows only while 2x is not selected, and the 2x toggle listener hides it again on
    /// the next change.
    /// </summary>
    public void ShowPlay2xTutorialArrow()
    {
        if (!uiPlay2x.isOn)
            uiPlay2xTutorialArrow.SetActive(true);
    }
}
