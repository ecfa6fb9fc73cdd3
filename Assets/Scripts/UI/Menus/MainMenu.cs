/*
 * Drives the game's main menu: it restores saved career progress and menu preferences, builds map
 * and mission buttons, and turns the player's choices into a GameSettings that is handed to
 * WorldView before the "Game" scene loads. Career progress lives in static fields, so it survives
 * scene reloads; it is written to a small binary file by SaveProgress and read back once per
 * process by LoadProgress during the first Awake. Free play and global race choices go to
 * PlayerPrefs when a game starts and are read back into the widgets in Awake. Career, free play
 * and global race each have their own panel; ModeNext opens the one for the chosen mode, and
 * StartGame or StartMission finishes the flow.
 */
using Steamworks;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Text;
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.EventSystems;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Mission indices compared against maxUnlockedMission; free play unlocks once the highest
    /// unlocked index exceeds 3, so reaching index 4 unlocks it.
    /// </summary>
    private const int UnlockFreePlayMission = 3;
    /// <summary>
    /// Global race unlocks once the highest unlocked index exceeds 7, i.e. reaches 8.
    /// </summary>
    private const int UnlockGlobalRaceMission = 7;

    [SerializeField]
    private GameObject uiMissionPrototype;
    [SerializeField]
    private Image uiMapCheckmarkPrototype;
    [SerializeField]
    private Credits uiCreditsPrototype;
    [SerializeField]
    private GameData gameData;
    [SerializeField]
    private InputField uiPlayerCompanyName;
    [SerializeField]
    private EnumBox uiDifficulty;
    [SerializeField]
    private Dropdown uiDifficulty2;
    [SerializeField]
    private Dropdown uiVehicleLimitFreePlay;
    [SerializeField]
    private GameObject uiVehicleLimitWarningFreePlay;
    [SerializeField]
    private Dropdown uiVehicleLimitGlobalRace;
    [SerializeField]
    private GameObject uiVehicleLimitWarningGlobalRace;
    [SerializeField]
    private Dropdown uiCaptureCityCountGlobalRace;
    [SerializeField]
    private Toggle uiLastManStanding;
    [SerializeField]
    private Toggle uiBecomeBillionaire;
    [SerializeField]
    private InputField uiEarn;
    [SerializeField]
    private Toggle uiMasterTransporter;
    [SerializeField]
    private InputField uiTransport;
    [SerializeField]
    private ImageEnumBox uiVehileTypes;
    [SerializeField]
    private Toggle uiAllowedCargo;
    [SerializeField]
    private InputField uiOpponentCount;
    [SerializeField]
    private InputField uiOpponentCountGlobalRace;
    [SerializeField]
    private Scroll uiSoundVolume;
    [SerializeField]
    private Scroll uiMusicVolume;

    [SerializeField]
    private GameObject uiMainMenu;
    [SerializeField]
    private GameObject uiSelectMode;
    [SerializeField]
    private GameObject uiCareerMissionList;
    [SerializeField]
    private GameObject uiGlobalModeSettings;
    [SerializeField]
    private GameObject uiFreeModeSettings;
    [SerializeField]
    private GameObject uiContinue;

    [SerializeField]
    private GameObject uiCareerDifficultyChange;
    [SerializeField]
    private GameObject uiCareerDifficultyScreen;
    [SerializeField]
    private IconToggle uiCareerInitialEasy;
    [SerializeField]
    private IconToggle uiCareerInitialNormal;
    [SerializeField]
    private IconToggle uiCareerInitialHard;
    [SerializeField]
    private IconToggle uiCareerInitialExpert;
    [SerializeField]
    private IconToggle uiCareerChangeEasy;
    [SerializeField]
    private IconToggle uiCareerChangeNormal;
    [SerializeField]
    private IconToggle uiCareerChangeHard;
    [SerializeField]
    private IconToggle uiCareerChangeExpert;
    [SerializeField]
    private IconToggle uiFreePlayModeToggle;
    [SerializeField]
    private IconToggle uiGlobalRaceModeToggle;
    [SerializeField]
    private InputField uiPlayerCompanyNameCareer;
    [SerializeField]
    private EnumBox uiDifficultyCareer;
    [SerializeField]
    private ScrollRect uiMissionScrollRect;
    [SerializeField]
    private Transform uiMissionList;
    [SerializeField]
    private InputField uiPlayerCompanyNameGlobal;
    [SerializeField]
    private EnumBox uiDifficultyGlobal;
    [SerializeField]
    private Dropdown uiDifficultyGlobal2;
    [SerializeField]
    private GameObject uiResetCareerMessageBox;
    
    [SerializeField]
    private GameObject uiListUSA;
    [SerializeField]
    private GameObject uiContentUSA;
    [SerializeField]
    private GameObject uiMapUSA;
    [SerializeField]
    private GameObject uiListEurope;
    [SerializeField]
    private GameObject uiContentEurope;
    [SerializeField]
    private GameObject uiMapEurope;
    [SerializeField]
    private GameObject uiListRussia;
    [SerializeField]
    private GameObject uiContentRussia;
    [SerializeField]
    private GameObject uiMapRussia;
    [SerializeField]
    private GameObject uiListChina;
    [SerializeField]
    private GameObject uiContentChina;
    [SerializeField]
    private GameObject uiMapChina;
    [SerializeField]
    private GameObject uiListAustralia;
    [SerializeField]
    private GameObject uiContentAustralia;
    [SerializeField]
    private GameObject uiMapAustralia;

    [SerializeField]
    private GameObject uiGlobalContentNorthAmerica;
    [SerializeField]
    private GameObject uiGlobalMapNorthAmerica;

    [SerializeField]
    private GameObject uiGlobalContentSouthAmerica;
    [SerializeField]
    private GameObject uiGlobalMapSouthAmerica;

    [SerializeField]
    private GameObject uiGlobalContentAfrica;
    [SerializeField]
    private GameObject uiGlobalMapAfrica;

    [SerializeField]
    private GameObject uiGlobalContentEurope;
    [SerializeField]
    private GameObject uiGlobalMapEurope;

    [SerializeField]
    private GameObject uiGlobalContentAsia;
    [SerializeField]
    private GameObject uiGlobalMapAsia;

    [SerializeField]
    private GameObject uiGlobalContentAustralia;
    [SerializeField]
    private GameObject uiGlobalMapAustralia;

    [SerializeField]
    private Text uiMapName;
    [SerializeField]
    private Text uiMapPopulation;
    [SerializeField]
    private Text uiRegion;
    [SerializeField]
    private Text uiCapital;
    [SerializeField]
    private Text uiRegionPopulation;

    [SerializeField]
    private Text uiRegionGlobal;
    [SerializeField]
    private Text uiCapitalGlobal;
    [SerializeField]
    private Text uiRegionPopulationGlobal;

    [SerializeField]
    private Text uiVersion;

    [SerializeField]
    private GameObject uiLoading;
    [SerializeField]
    private Image uiLoadingBar;

    [SerializeField]
    private RegionInfo regionInfo;
    [SerializeField]
    private RegionInfo globalRegionInfo;

    [SerializeField]
    private CompoundRegion CompoundRegion;
    [SerializeField]
    private CompoundRegion CompoundRegionGlobalRace;

    [SerializeField]
    private Text uiCareerDifficultyText;

    [SerializeField]
    private GameObject uiFreeModeDialog;
    [SerializeField]
    private GameObject uiGlobalRaceModeDialog;

    [SerializeField]
    private AudioSource selectModeSound;

    /// <summary>
    /// True until the first Awake has loaded text, progress and key bindings; being static, it
    /// stays false across later loads of this scene, so that loading runs once per process.
    /// </summary>
    static bool boot = true;
    /// <summary>
    /// Cleared when a saved language exists or once the Steam language has been applied, so Update
    /// copies the Steam language at most once.
    /// </summary>
    static bool setSteamLang = true;

    /// <summary>
    /// Index of the furthest mission the player may start; mission list entries above this index
    /// are hidden and saving writes it to the progress file.
    /// </summary>
    static int maxUnlockedMission = 0;
    static string careerCompanyName = "Transport Inc";
    static GameSettings.Difficulty careerDifficulty = GameSettings.Difficulty.Normal;
    static bool unlockedFreePlay = false;
    static bool unlockedGlobalRace = false;
    /// <summary>
    /// One entry per mission index holding the best difficulty that mission was completed at;
    /// indices not yet completed are padded with Easy.
    /// </summary>
    static List<GameSettings.Difficulty> completedMissions = new List<GameSettings.Difficulty>();

    private GameSettings gameSettings = new GameSettings();
    /// <summary>
    /// Set while code flips the career difficulty toggles so their change callbacks ignore those
    /// flips; it starts true, so those callbacks do nothing until one of the Update methods has
    /// run.
    /// </summary>
    private bool prgUpdate = true;

    /// <summary>
    /// Map file used by free play; SelectRegion and SetMap replace it.
    /// </summary>
    private string map = "europe.map";
    private string startRegion = "France";
    private string currentRegion = "usa";
    /// <summary>
    /// Vehicle limits and city target are plain counts picked from dropdowns; a vehicle limit of 0
    /// is what the "unlimited" option stores.
    /// </summary>
    private int vehicleLimitFreePlay = 25;
    private int vehicleLimitGlobalRace = 25;
    private int captureCityCount = 25;

    private string globalStartRegion = "France";

    public static int MaxUnlockedMission { get { return maxUnlockedMission; } }
    public static List<GameSettings.Difficulty> CompletedMissions { get { return completedMissions; } }

    /// <summary>
    /// Records that a mission was finished, keeps the best difficulty per mission, unlocks the next
    /// mission and the free play and global race modes, and writes progress. Example with 10
    /// missions, finishing index 3 on Hard while maxUnlockedMission is 3: the list is padded to 4
    /// entries, entry 3 becomes Hard if it was lower, the next index 4 becomes maxUnlockedMission,
    /// 4 &gt; 3 sets unlockedFreePlay, and the file is saved.
    /// </summary>
    public static void MissionCompleted(int missionIndex, GameSettings.Difficulty difficulty)
    {
        // Pads with Easy so the index is valid even when missions are finished out of order.
        while (missionIndex >= completedMissions.Count)
            completedMissions.Add(GameSettings.Difficulty.Easy);
        // Keeps the highest difficulty only, so replaying on a lower setting never lowers the
        // record.
        if (difficulty > completedMissions[missionIndex])
            completedMissions[missionIndex] = difficulty;

        // Once the list is as long as the mission table, the campaign achievement check runs on
        // every later completion too.
        if (completedMissions.Count >= GameData.Data.Missions.Length)
            Achievements.CheckCampaign();

        // From here missionIndex means the mission after the finished one; the bound against the
        // table length keeps the last mission from unlocking a nonexistent one.
        missionIndex++;
        if (missionIndex > maxUnlockedMission && missionIndex < GameData.Data.Missions.Length)
        {
            maxUnlockedMission = missionIndex;

            if (maxUnlockedMission > UnlockFreePlayMission)
                unlockedFreePlay = true;

            if (maxUnlockedMission > UnlockGlobalRaceMission)
                unlockedGlobalRace = true;
        }
        SaveProgress();
    }

    /// <summary>
    /// Writes career progress in this order: format number 5, max unlocked mission, company name
    /// (BinaryWriter's length-prefixed string), difficulty as int, the two unlock flags, then the
    /// count and each completed-mission difficulty as int. LoadProgress reads fields in the same
    /// order, so the two must change together.
    /// </summary>
    private static void SaveProgress()
    {
        // Creates the save folder if absent, so the first save on a new machine can open the file.
        Directory.CreateDirectory(Serializer.SavePath);
        string filename = Serializer.SavePath + "/Progress.prg";

        FileStream file;
        if (File.Exists(filename))
            file = File.OpenWrite(filename);
        else
            file = File.Create(filename);
        BinaryWriter writer = new BinaryWriter(file);

        writer.Write(5);

        writer.Write(maxUnlockedMission);
        writer.Write(careerCompanyName);
        writer.Write((int)careerDifficulty);
        writer.Write(unlockedFreePlay);
        writer.Write(unlockedGlobalRace);
        writer.Write(completedMissions.Count);
        foreach (GameSettings.Difficulty difficulty in completedMissions)
            writer.Write((int)difficulty);

        file.Close();
    }

    /// <summary>
    /// Reads the progress file written by SaveProgress into the static career fields. Only files
    /// whose format number is exactly 5 are read; any other number returns with the defaults or the
    /// values already in memory kept. Any exception, such as a missing or short file, is caught and
    /// ignored, leaving whatever fields had been read before the failure.
    /// </summary>
    private static void LoadProgress()
    {
        string filename = Serializer.SavePath + "/Progress.prg";
        try
        {
            FileStream file = File.OpenRead(filename);
            BinaryReader reader = new BinaryReader(file);

            int version = reader.ReadInt32();
            if (version < 5 || version > 5)
            {
                file.Close();
                return;
            }

            // Clamped to the last mission so a file written with more missions cannot point past
            // the current table; with 12 missions a stored 15 becomes 11.
            maxUnlockedMission = reader.ReadInt32();
            if (maxUnlockedMission >= GameData.Data.Missions.Length)
                maxUnlockedMission = GameData.Data.Missions.Length - 1;

            if (version >= 1)
                careerCompanyName = reader.ReadString();

            if (version >= 2)
                careerDifficulty = (GameSettings.Difficulty)reader.ReadInt32();

            if (version >= 3)
            {
                unlockedFreePlay = reader.ReadBoolean();
                unlockedGlobalRace = reader.ReadBoolean();
            }
            else
            {
                unlockedFreePlay = maxUnlockedMission > UnlockFreePlayMission;
                unlockedGlobalRace = maxUnlockedMission > UnlockGlobalRaceMission;
            }

            if (version >= 4)
            {
                // The static list is padded up to the stored count and then overwritten entry by
                // entry; entries beyond the stored count are left as they were.
                int completedMissionsCount = reader.ReadInt32();

                while (completedMissions.Count < completedMissionsCount)
                    completedMissions.Add(GameSettings.Difficulty.Easy);

                for (int i = 0; i < completedMissionsCount; i++)
                    completedMissions[i] = (GameSettings.Difficulty)reader.ReadInt32();
            }

            file.Close();
        }
        catch (System.Exception)
        {
            // progress file missing or corrupted
        }
    }

    /// <summary>
    /// The running scene load; Update copies its progress into the loading bar while it is set.
    /// </summary>
    AsyncOperation loading;
    private GameObject currentMap;
    private GameObject currentMapGlobal;
    /// <summary>
    /// Mission chosen in the career list; StartMission reads it as an index into
    /// GameData.Data.Missions.
    /// </summary>
    private int missionIndex;

    /// <summary>
    /// Sets up the whole menu each time the scene loads. It must assign GameData.Data first because
    /// LoadProgress and MissionCompleted read missions through it.
    /// </summary>
    public void Awake()
    {
        GameData.Data = gameData;

        if (boot)
        {
            TextDatabase.Load();

            // A stored language takes precedence, so the Steam language is not applied over it
            // later in Update.
            if (TextDatabase.LoadCurrentLanguage())
                setSteamLang = false;

            LoadProgress();
            KeyBindings.Load();

            // The custom game cursor defaults to on when no preference was saved.
            HUD.GameCursor = PlayerPrefs.GetInt("game_cursor", 1) != 0;

            boot = false;
        }

        uiPlayerCompanyNameCareer.text = careerCompanyName;
        uiDifficultyCareer.CurrentChoise = (int)careerDifficulty;
        
        // Set version number
        uiVersion.text = World.Version;

        // Gives every map marker a checkmark image and a click handler that selects the matching
        // entry in that map's region list.
        GenerateMapButtons(uiMapUSA, uiContentUSA);
        GenerateMapButtons(uiMapEurope, uiContentEurope);
        GenerateMapButtons(uiMapRussia, uiContentRussia);
        GenerateMapButtons(uiMapChina, uiContentChina);
        GenerateMapButtons(uiMapAustralia, uiContentAustralia);

        GenerateGlobalMapButtons(uiGlobalMapNorthAmerica, uiGlobalContentNorthAmerica);
        GenerateGlobalMapButtons(uiGlobalMapSouthAmerica, uiGlobalContentSouthAmerica);
        GenerateGlobalMapButtons(uiGlobalMapAfrica, uiGlobalContentAfrica);
        GenerateGlobalMapButtons(uiGlobalMapEurope, uiGlobalContentEurope);
        GenerateGlobalMapButtons(uiGlobalMapAsia, uiGlobalContentAsia);
        GenerateGlobalMapButtons(uiGlobalMapAustralia, uiGlobalContentAustralia);

        // The free play panel starts on the USA map with Alabama as the start region;
        // SetStartRegion runs after SelectRegion so it overrides whatever start region the list's
        // active toggle set.
        map = "us.map";
        currentMap = uiMapUSA;
        SelectRegion("usa");
        SetStartRegion("Alabama");

        currentMapGlobal = uiGlobalMapNorthAmerica;
        SelectContinentGlobalRace("NorthAmerica");
        SetStartRegionGlobalRace("Canada");

        // Logs in only when no session exists yet, so reloading the menu does not log in again.
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
            {
                PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
            }
            LoginWithCustomIDRequest request = new LoginWithCustomIDRequest();
            // With Steam running the Steam ID is the custom ID; otherwise every client logs in
            // under the same fixed custom ID. CreateAccount makes the call also register that ID
            // when it is new, and both outcomes are only logged by the callbacks.
            if (SteamManager.Initialized)
            {
                CSteamID steamID = SteamUser.GetSteamID();
                request.CustomId = steamID.ToString();
                request.CreateAccount = true;
                PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnLoginFailure);
            }
            else
            {
                request.CustomId = "anonym";
                request.CreateAccount = true;
                PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnLoginFailure);
            }
        }
            

        // Builds one list entry per mission, in mission order, so child i of uiMissionList is
        // mission i; UpdateTexts, UpdateMissionListUnlock and SetCareerDifficulty all rely on that
        // order.
        for (int i = 0; i < gameData.Missions.Length; i++)
        {
            MissionData mission = gameData.Missions[i];

            GameObject item = Instantiate(uiMissionPrototype, uiMissionList);
            item.GetComponent<Image>().sprite = mission.image;
            item.transform.Find("Chapter").GetComponent<Text>().text = string.Format("CHAPTER {0}", i + 1);
            item.transform.Find("Name").GetComponent<Text>().text = TextDatabase.Translate(mission.MissionName);
            item.transform.Find("Checkmark").GetComponent<Image>().sprite = mission.imageSelected;

            var toggle = item.GetComponent<Toggle>();
            toggle.spriteState = new SpriteState
            {
                highlightedSprite = mission.imageHighlight,
                pressedSprite = mission.imageClick,
                selectedSprite = mission.imageSelected,
            };
            // All entries share one ToggleGroup, so turning one on turns the previous one off.
            toggle.group = uiMissionList.GetComponent<ToggleGroup>();

            // Copies the loop counter so each listener keeps its own mission index instead of
            // sharing the loop variable.
            int index = i;
            toggle.onValueChanged.AddListener(delegate (bool b)
            {
                // Only the on transition counts: picking an entry both selects that mission and
                // starts it at once.
                if (b)
                {
                    SetMission(index);
                    StartMission();
                }
            });
        }

        // Game data goals are written here and then overwritten by the PlayerPrefs values further
        // down, whose defaults apply when nothing was saved.
        uiEarn.text = GameData.Data.FreePlayGetRichGoal.ToString();
        uiTransport.text = GameData.Data.FreePlayMasterTransporter.ToString();

        gameSettings.mode = GameSettings.Mode.Career;
        UpdateMissionListUnlock();
        
        // One-shot static request from elsewhere to reopen straight on the mission list; it is
        // cleared first so the next load of the menu behaves normally.
        if (goToMissionScreen)
        {
            goToMissionScreen = false;

            uiMainMenu.SetActive(false);
            uiCareerMissionList.SetActive(true);
            uiMissionScrollRect.horizontalNormalizedPosition = 1;
            missionIndex = maxUnlockedMission;
            // Turning the furthest unlocked entry on raises its listener when it was off, which
            // starts that mission through StartMission.
            uiMissionList.GetChild(maxUnlockedMission).GetComponent<Toggle>().isOn = true;
            gameSettings.mode = GameSettings.Mode.Career;
        }

        // Continue is offered only after the player has progressed past the first mission.
        uiContinue.SetActive(maxUnlockedMission != 0);
        UpdateDifficultyTexts();
        UpdateVehicleLimitTexts();

        // Paired with the removal in OnDestroy so a destroyed menu is not called on later language
        // changes.
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;

        // free play
        uiPlayerCompanyName.text = PlayerPrefs.GetString("free_play_company_name", "TransportInc");
        uiDifficulty2.value = PlayerPrefs.GetInt("free_play_difficulty", (int)GameSettings.Difficulty.Normal);
        uiLastManStanding.isOn = PlayerPrefs.GetInt("free_play_last_man_standing", 1) == 1;
        uiBecomeBillionaire.isOn = PlayerPrefs.GetInt("free_play_get_rich", 1) == 1;
        uiEarn.text = PlayerPrefs.GetString("free_play_get_rich_amount", "1000000000");
        uiMasterTransporter.isOn = PlayerPrefs.GetInt("free_play_master_transporter", 1) == 1;
        uiTransport.text = PlayerPrefs.GetString("free_play_master_transporter_amount", "1000000");
        uiVehileTypes.CurrentChoise = PlayerPrefs.GetInt("free_play_vehicle_types", 2);
        uiAllowedCargo.isOn = PlayerPrefs.GetInt("free_play_include_cargo", 1) == 1;

        // Maps a saved vehicle limit onto the nearest dropdown option at or above it; options are
        // 10, 15, 20, 25, 30, 50, 75, 100, 200 and unlimited. A saved 40 falls into the "<= 50"
        // branch and selects index 5.
        int value = PlayerPrefs.GetInt("free_play_vehicle_limit", 25);

        if (value <= 10)
        {
            uiVehicleLimitFreePlay.value = 0;
        }
        else if (value <= 15)
        {
            uiVehicleLimitFreePlay.value = 1;
        }
        else if (value <= 20)
        {
            uiVehicleLimitFreePlay.value = 2;
        }
        else if (value <= 25)
        {
            uiVehicleLimitFreePlay.value = 3;
        }
        else if (value <= 30)
        {
            uiVehicleLimitFreePlay.value = 4;
        }
        else if (value <= 50)
        {
            uiVehicleLimitFreePlay.value = 5;
        }
        else if (value <= 75)
        {
            uiVehicleLimitFreePlay.value = 6;
        }
        else if (value <= 100)
        {
            uiVehicleLimitFreePlay.value = 7;
        }
        else if (value <= 200)
        {
            uiVehicleLimitFreePlay.value = 8;
        }
        else
        {
            uiVehicleLimitFreePlay.value = 9;
        }

        uiOpponentCount.text = PlayerPrefs.GetInt("free_play_opponent_count", 6).ToString();

        // global race
        uiPlayerCompanyNameGlobal.text = PlayerPrefs.GetString("global_race_company_name", "TransportInc");
        // Dropdown index 0, 1 and 2 stand for easy, normal and hard; the default 1 is normal.
        uiDifficultyGlobal2.value = PlayerPrefs.GetInt("global_race_difficulty", 1);

        value = PlayerPrefs.GetInt("global_race_vehicle_limit", 25);

        if (value <= 10)
        {
            uiVehicleLimitGlobalRace.value = 0;
        }
        else if (value <= 15)
        {
            uiVehicleLimitGlobalRace.value = 1;
        }
        else if (value <= 20)
        {
            uiVehicleLimitGlobalRace.value = 2;
        }
        else if (value <= 25)
        {
            uiVehicleLimitGlobalRace.value = 3;
        }
        else if (value <= 30)
        {
            uiVehicleLimitGlobalRace.value = 4;
        }
        else if (value <= 50)
        {
            uiVehicleLimitGlobalRace.value = 5;
        }
        else if (value <= 75)
        {
            uiVehicleLimitGlobalRace.value = 6;
        }
        else if (value <= 100)
        {
            uiVehicleLimitGlobalRace.value = 7;
        }
        else if (value <= 200)
        {
            uiVehicleLimitGlobalRace.value = 8;
        }
        else
        {
            uiVehicleLimitGlobalRace.value = 9;
        }

        uiOpponentCountGlobalRace.text = PlayerPrefs.GetInt("global_race_opponent_count", 6).ToString();

        // Same bucketing for the city target, with nine options whose last index 8 stands for 125
        // in SetCaptureCityCount; a saved 60 selects index 6.
        int cityCount = PlayerPrefs.GetInt("global_race_capture_city_count", 25);

        if (cityCount <= 10)
        {
            uiCaptureCityCountGlobalRace.value = 0;
        }
        else if (cityCount <= 15)
        {
            uiCaptureCityCountGlobalRace.value = 1;
        }
        else if (cityCount <= 20)
        {
            uiCaptureCityCountGlobalRace.value = 2;
        }
        else if (cityCount <= 25)
        {
            uiCaptureCityCountGlobalRace.value = 3;
        }
        else if (cityCount <= 30)
        {
            uiCaptureCityCountGlobalRace.value = 4;
        }
        else if (cityCount <= 50)
        {
            uiCaptureCityCountGlobalRace.value = 5;
        }
        else if (cityCount <= 75)
        {
            uiCaptureCityCountGlobalRace.value = 6;
        }
        else if (cityCount <= 100)
        {
            uiCaptureCityCountGlobalRace.value = 7;
        }
        else
        {
            uiCaptureCityCountGlobalRace.value = 8;
        }
        
        // The menu needs a free cursor; the cursor image then follows the saved preference.
        Cursor.lockState = CursorLockMode.None;
        UpdateCursor(HUD.GameCursor);
    }

    /// <summary>
    /// Sets the game language from the name the Steam client reports and saves it, so later runs
    /// find a stored language. Names not listed keep the current language but it is still saved.
    /// </summary>
    void SetLangFromSteam()
    {
        string steamLang = SteamApps.GetCurrentGameLanguage();
        switch (steamLang)
        {
            case "english":
                TextDatabase.CurrentLanguage = TextDatabase.Language.English;
                break;
            case "french":
                TextDatabase.CurrentLanguage = TextDatabase.Language.French;
                break;
            case "german":
                TextDatabase.CurrentLanguage = TextDatabase.Language.German;
                break;
            case "polish":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Polish;
                break;
            case "russian":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Russian;
                break;
            case "spanish":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Spanish;
                break;
            case "schinese":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Chinese;
                break;
            case "czech":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Czech;
                break;
            case "slovak":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Slovak;
                break;
            case "portuguese":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Portuguese;
                break;
            case "italian":
                TextDatabase.CurrentLanguage = TextDatabase.Language.Italian;
                break;
        }
        TextDatabase.SaveCurrentLanguage();
    }

    void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    /// <summary>
    /// For each marker under a region map, adds a checkmark image copying the marker's sprite and a
    /// click handler. The handler turns on the list toggle with the same object name and scrolls
    /// the list so that entry sits near the middle of the viewport. The list must be two levels
    /// under the ScrollRect and must hold a child named like every marker.
    /// </summary>
    void GenerateMapButtons(GameObject map, GameObject list)
    {
        int childCount = map.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = map.transform.GetChild(i);

            Image img = Instantiate(uiMapCheckmarkPrototype, child);
            img.sprite = child.GetComponent<Image>().sprite;

            string name = child.gameObject.name;
            child.GetComponent<Button>().onClick.AddListener(delegate
            {
                RectTransform target = list.transform.Find(name) as RectTransform;
                target.GetComponent<Toggle>().isOn = true;

                ScrollRect scrollRect = list.transform.parent.parent.GetComponent<ScrollRect>();
                RectTransform listRect = list.transform as RectTransform;

                float viewportHeight = (scrollRect.transform as RectTransform).rect.height;
                // Converts the entry's depth into a 0..1 scroll fraction, then flips it because a
                // vertical normalized position of 1 is the top. Example: entry at y = -500,
                // viewport 400 high, content 1400 high: (500 - 200) / (1400 - 400) = 0.3, so the
                // position is 0.7.
                float pos = (-target.anchoredPosition.y - viewportHeight / 2) / (listRect.sizeDelta.y - viewportHeight);
                pos = Mathf.Clamp01(1 - pos);

                scrollRect.verticalNormalizedPosition = pos;
            });

        }
    }

    /// <summary>
    /// Same marker setup as GenerateMapButtons for the global race continents, but clicking only
    /// turns the matching list toggle on and does not scroll.
    /// </summary>
    void GenerateGlobalMapButtons(GameObject map, GameObject list)
    {
        int childCount = map.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = map.transform.GetChild(i);

            Image img = Instantiate(uiMapCheckmarkPrototype, child);
            img.sprite = child.GetComponent<Image>().sprite;

            string name = child.gameObject.name;
            child.GetComponent<Button>().onClick.AddListener(delegate
            {
                RectTransform target = list.transform.Find(name) as RectTransform;
                target.GetComponent<Toggle>().isOn = true;
            });

        }
    }

    /// <summary>
    /// Reapplies every translated label after a language change. Mission entries are matched to
    /// missions by child index, and re-running SelectRegion and SetStartRegion refreshes the map
    /// name, population and region details in the new language.
    /// </summary>
    void UpdateTexts()
    {
        for (int i = 0; i < gameData.Missions.Length; i++)
        {
            MissionData mission = gameData.Missions[i];

            GameObject item = uiMissionList.GetChild(i).gameObject;
            item.transform.Find("Chapter").GetComponent<Text>().text = TextDatabase.Translate("chapter_number").Replace("{number}", (i + 1).ToString());
            item.transform.Find("Name").GetComponent<Text>().text = TextDatabase.Translate(mission.MissionName);
        }

        UpdateDifficultyTexts();
        UpdateVehicleLimitTexts();
        SelectRegion(currentRegion);
        SetStartRegion(startRegion);
    }

    /// <summary>
    /// Each dropdown must have at least three options. The caption is set by hand because changing
    /// option text does not refresh the label already shown.
    /// </summary>
    void UpdateDifficultyTexts()
    {
        uiDifficulty2.options[0].text = TextDatabase.Translate("game_difficulty.easy");
        uiDifficulty2.options[1].text = TextDatabase.Translate("game_difficulty.normal");
        uiDifficulty2.options[2].text = TextDatabase.Translate("game_difficulty.hard");
        uiDifficulty2.captionText.text = uiDifficulty2.options[uiDifficulty2.value].text;

        uiDifficultyGlobal2.options[0].text = TextDatabase.Translate("game_difficulty.easy");
        uiDifficultyGlobal2.options[1].text = TextDatabase.Translate("game_difficulty.normal");
        uiDifficultyGlobal2.options[2].text = TextDatabase.Translate("game_difficulty.hard");
        uiDifficultyGlobal2.captionText.text = uiDifficultyGlobal2.options[uiDifficultyGlobal2.value].text;
    }

    void UpdateVehicleLimitTexts()
    {
        // Only the last option, the unlimited one, is translated; the numeric options need no
        // translation.
        uiVehicleLimitFreePlay.options[uiVehicleLimitFreePlay.options.Count - 1].text = TextDatabase.Translate("menu.free_play.vehicle_limit.unlimited");
        uiVehicleLimitFreePlay.captionText.text = uiVehicleLimitFreePlay.options[uiVehicleLimitFreePlay.value].text;
    }

    private void OnLoginSuccess(LoginResult l)
    {
        Debug.Log("Success login");
    }
    private void OnLoginFailure(PlayFabError e)
    {
        Debug.Log("Fail login " + e.ToString());
    }

    /// <summary>
    /// Shows the list and map for one free play region, hides the others, and sets the map file,
    /// name and population text. The region must be one of the five keys in the switch, since the
    /// chosen list is used right after it. The start region then follows whichever toggle is on in
    /// that list, so switching maps keeps the list's own selection.
    /// </summary>
    public void SelectRegion(string region)
    {
        currentRegion = region;

        uiListUSA.SetActive(region == "usa");
        uiMapUSA.SetActive(region == "usa");

        uiListEurope.SetActive(region == "europe");
        uiMapEurope.SetActive(region == "europe");

        uiListRussia.SetActive(region == "russia");
        uiMapRussia.SetActive(region == "russia");

        uiListChina.SetActive(region == "china");
        uiMapChina.SetActive(region == "china");

        uiListAustralia.SetActive(region == "australia");
        uiMapAustralia.SetActive(region == "australia");

        GameObject activeList = null;

        switch (region)
        {
            case "usa":
                map = "us.map";
                currentMap = uiMapUSA;
                activeList = uiListUSA;                
                uiMapName.text = TextDatabase.Translate("USA");
                // Population figures are fixed numbers formatted with group separators ("N0") and
                // put into the translated template.
                uiMapPopulation.text = TextDatabase.Translate("menu.free_play.map_population").Replace("{population}", 328200000.ToString("N0"));
                break;

            case "europe":
                map = "europe.map";
                currentMap = uiMapEurope;
                activeList = uiListEurope;                
                uiMapName.text = TextDatabase.Translate("Europe");
                uiMapPopulation.text = TextDatabase.Translate("menu.free_play.map_population").Replace("{population}", 741400000.ToString("N0"));
                break;

            case "russia":
                map = "russia.map";
                currentMap = uiMapRussia;
                activeList = uiListRussia;
                uiMapName.text = TextDatabase.Translate("Russia");
                uiMapPopulation.text = TextDatabase.Translate("menu.free_play.map_population").Replace("{population}", 144500000.ToString("N0"));
                break;

            case "china":
                map = "china.map";
                currentMap = uiMapChina;
                activeList = uiListChina;
                uiMapName.text = TextDatabase.Translate("China");
                uiMapPopulation.text = TextDatabase.Translate("menu.free_play.map_population").Replace("{population}", 1393000000.ToString("N0"));
                break;

            case "australia":
                map = "australia.map";
                currentMap = uiMapAustralia;
                activeList = uiListAustralia;
                uiMapName.text = TextDatabase.Translate("Australia");
                uiMapPopulation.text = TextDatabase.Translate("menu.free_play.map_population").Replace("{population}", 24990000.ToString("N0"));
                break;
        }

        // If more than one toggle were on, the last one handled would decide the start region;
        // with none on, the start region is unchanged.
        var enabledToggles = activeList.gameObject.GetComponent<ToggleGroup>().ActiveToggles();
        foreach (Toggle toggle in enabledToggles)
        {
            SetStartRegion(toggle.transform.Find("Text").GetComponent<AutoTranslate>().TextID);
        }
    }

    /// <summary>
    /// Picks the map and country list for a global race continent and takes the start region from
    /// the list's child whose toggle is on. The region must match a case, since the chosen list is
    /// read afterwards; with no toggle on, globalStartRegion is kept.
    /// </summary>
    public void SelectContinentGlobalRace(string region)
    {
        GameObject activeList = null;

        switch (region)
        {
            case "NorthAmerica":
                currentMapGlobal = uiGlobalMapNorthAmerica;
                activeList = uiGlobalContentNorthAmerica;
                break;

            case "SouthAmerica":
                currentMapGlobal = uiGlobalMapSouthAmerica;
                activeList = uiGlobalContentSouthAmerica;
                break;

            case "Africa":
                currentMapGlobal = uiGlobalMapAfrica;
                activeList = uiGlobalContentAfrica;
                break;

            case "Europe":
                currentMapGlobal = uiGlobalMapEurope;
                activeList = uiGlobalContentEurope;
                break;

            case "Asia":
                currentMapGlobal = uiGlobalMapAsia;
                activeList = uiGlobalContentAsia;
                break;

            case "Australia":
                currentMapGlobal = uiGlobalMapAustralia;
                activeList = uiGlobalContentAustralia;
                break;
        }

        int childCount = activeList.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = activeList.transform.GetChild(i);

            if (child.GetComponent<Toggle>().isOn )
            {
                SetStartRegionGlobalRace(child.name);
            }
        }
    }

    /// <summary>
    /// An unreadable entry parses as 0, as does an empty one, so the last-man-standing option is
    /// enabled only for a positive opponent count.
    /// </summary>
    public void SetOpponentCountFreePlay(string value)
    {
        int count = 0;
        int.TryParse(value, out count);
        uiLastManStandingGroup.SetEnabled(count > 0);
    }

    /// <summary>
    /// Runs every frame: applies the Steam language once Steam is ready, mirrors the 0..1 sound and
    /// music volumes onto 0..100 sliders (0.5 shows as 50), ticks achievements and advances the
    /// loading bar.
    /// </summary>
    void Update()
    {
        if (setSteamLang && SteamManager.Initialized)
        {
            SetLangFromSteam();
            setSteamLang = false;
        }

        uiSoundVolume.CurrentValue = SoundManager.soundVolume * 100.0f;
        uiMusicVolume.CurrentValue = SoundManager.musicVolume * 100.0f;

        Achievements.Tick();

        if (loading != null)
            uiLoadingBar.fillAmount = loading.progress;
    }

    /// <summary>
    /// Builds GameSettings for a global race or free play game from the panel widgets, saves those
    /// choices to PlayerPrefs, and loads the game scene. The opponent count field must hold an
    /// integer, as int.Parse is used, and that number sizes the opponents array. Career games start
    /// through StartMission instead.
    /// </summary>
    public void StartGame()
    {
        int difficulty = 0;
        gameSettings.missionIndex = 0;
        switch (gameSettings.mode)
        {
            case GameSettings.Mode.Global:
                difficulty = uiDifficultyGlobal2.value;

                gameSettings.money = GameData.Data.GlobalMoney;
                gameSettings.maxVehicleCount = vehicleLimitGlobalRace;

                // A fresh condition copies the global mode template and only replaces the city
                // target chosen in the menu.
                CaptureCitiesVictoryCondition condition = new CaptureCitiesVictoryCondition
                {
                    targetCount = captureCityCount,
                    itemGoalName = GameData.Data.GlobalModeVictoryCondition.itemGoalName,
                    iconName = GameData.Data.GlobalModeVictoryCondition.iconName,
                    targetText = GameData.Data.GlobalModeVictoryCondition.targetText,
                    allPlayers = GameData.Data.GlobalModeVictoryCondition.allPlayers,
                };

                gameSettings.victoryCondition = condition;

                gameSettings.allowedTrains = true;
                gameSettings.allowedPlanes = true;
                gameSettings.allowedRich = true;
                gameSettings.allowedCargo = true;
                gameSettings.allowedDrivers = true;
                gameSettings.allowedCompanyBuying = false;
                gameSettings.allowedCountries = true;
                gameSettings.allowedVehicleUpgrades = true;
                gameSettings.allowedDepotUpgrades = true;
                gameSettings.allowedSurvey = true;
                gameSettings.opponents = new GameSettings.Opponent[int.Parse(uiOpponentCountGlobalRace.text)];

                WorldView.PlayerCompanyName = uiPlayerCompanyNameGlobal.text;

                WorldView.MapName = "world.map";

                // The start region comes first, followed by the extra regions of every matching
                // compound entry, so one choice can give the player several starting areas.
                List<string> startingRegionsGlobalRace = new List<string>();
                startingRegionsGlobalRace.Add(globalStartRegion);

                foreach (var region in CompoundRegionGlobalRace.region)
                {
                    if (region.region == globalStartRegion)
                    {
                        startingRegionsGlobalRace.AddRange(region.AdditionalRegions);
                    }
                }

                WorldView.StartingState = startingRegionsGlobalRace.ToArray();

                Analytics.StartGlobalRace(uiDifficulty.choises[uiDifficulty.CurrentChoise], gameSettings.opponents.Length, WorldView.MapName, globalStartRegion);

                PlayerPrefs.SetString("global_race_company_name", uiPlayerCompanyNameGlobal.text);
                PlayerPrefs.SetInt("global_race_difficulty", difficulty);
                PlayerPrefs.SetInt("global_race_vehicle_limit", vehicleLimitGlobalRace);
                PlayerPrefs.SetInt("global_race_opponent_count", int.Parse(uiOpponentCountGlobalRace.text));
                PlayerPrefs.SetInt("global_race_capture_city_count", captureCityCount);
                break;

            case GameSettings.Mode.Free:
                // Only ticked goals are added, and the compound condition of type Any is met as
                // soon as one of them is; when none are ticked the array is empty.
                List<VictoryCondition> conditions = new List<VictoryCondition>();

                if (uiLastManStanding.isOn) {
                    var lastManStanding = ScriptableObject.CreateInstance<LastManStandingVictoryCondition>();
                    lastManStanding.itemGoalName = "ItemGoalFreePlayLastManStanding";
                    conditions.Add(lastManStanding);
                }

                if (uiBecomeBillionaire.isOn) {
                    var networth = ScriptableObject.CreateInstance<NetworthVictoryCondition>();
                    networth.itemGoalName = "ItemGoalFreePlayGetRich";
                    networth.iconName = "money";
                    // The goal fields must hold whole numbers that fit in a long, as long.Parse is
                    // used.
                    networth.amount = long.Parse(uiEarn.text);
                    conditions.Add(networth);
                }

                if (uiMasterTransporter.isOn) {
                    var transport = ScriptableObject.CreateInstance<TransportVictoryCondition>();
                    transport.itemGoalName = "ItemGoalFreePlayTransportMaster";
                    transport.iconName = "economy_class";
                    transport.amount = long.Parse(uiTransport.text);
                    transport.poor = true;
                    transport.rich = true;
                    transport.cargo = true;
                    conditions.Add(transport);
                }

                var condition2 = ScriptableObject.CreateInstance<CompoundVictoryCondition>();
                condition2.type = CompoundVictoryCondition.Type.Any;
                condition2.conditions = conditions.ToArray();

                difficulty = uiDifficulty2.value;
                gameSettings.money = GameData.Data.Money;
                gameSettings.maxVehicleCount = vehicleLimitFreePlay;
                gameSettings.victoryCondition = condition2;
                // Choice 0 allows neither trains nor planes, 1 allows trains only, 2 allows both.
                gameSettings.allowedTrains = uiVehileTypes.CurrentChoise >= 1;
                gameSettings.allowedPlanes = uiVehileTypes.CurrentChoise == 2;
                gameSettings.allowedRich = true;
                gameSettings.allowedCargo = uiAllowedCargo.isOn;
                gameSettings.allowedDrivers = true;
                gameSettings.allowedCompanyBuying = true;
                gameSettings.allowedCountries = true;
                gameSettings.allowedVehicleUpgrades = true;
                gameSettings.allowedDepotUpgrades = true;
                gameSettings.allowedSurvey = true;
                gameSettings.opponents = new GameSettings.Opponent[int.Parse(uiOpponentCount.text)];

                WorldView.PlayerCompanyName = uiPlayerCompanyName.text;

                WorldView.MapName = map;

                List<string> startingRegions = new List<string>();
                startingRegions.Add(startRegion);

                foreach (var region in CompoundRegion.region)
                {
                    if (region.region == startRegion)
                    {
                        startingRegions.AddRange(region.AdditionalRegions);
                    }                   
                }

                WorldView.StartingState = startingRegions.ToArray();

                Analytics.StartFreePlay(((GameSettings.Difficulty)difficulty).ToString(), condition2, gameSettings.allowedTrains, gameSettings.allowedPlanes, gameSettings.allowedCargo, gameSettings.opponents.Length, WorldView.MapName, startRegion);

                PlayerPrefs.SetString("free_play_company_name", uiPlayerCompanyName.text);
                PlayerPrefs.SetInt("free_play_difficulty", difficulty);
                PlayerPrefs.SetInt("free_play_last_man_standing", uiLastManStanding.isOn ? 1 : 0);
                PlayerPrefs.SetInt("free_play_get_rich", uiBecomeBillionaire.isOn ? 1 : 0);
                PlayerPrefs.SetString("free_play_get_rich_amount", uiEarn.text);
                PlayerPrefs.SetInt("free_play_master_transporter", uiMasterTransporter.isOn ? 1 : 0);
                PlayerPrefs.SetString("free_play_master_transporter_amount", uiTransport.text);
                PlayerPrefs.SetInt("free_play_vehicle_types", uiVehileTypes.CurrentChoise);
                PlayerPrefs.SetInt("free_play_include_cargo", uiAllowedCargo.isOn ? 1 : 0);
                PlayerPrefs.SetInt("free_play_vehicle_limit", vehicleLimitFreePlay);
                PlayerPrefs.SetInt("free_play_opponent_count", int.Parse(uiOpponentCount.text));
                break;
        }
        // Dropdown indices 0, 1 and 2 become Easy, Normal and Hard; other values leave the
        // difficulty already in gameSettings except for 10, which sets Expert.
        switch (difficulty)
        {
            case 0:
                gameSettings.difficulty = GameSettings.Difficulty.Easy;
                break;
            case 1:
                gameSettings.difficulty = GameSettings.Difficulty.Normal;
                break;
            case 2:
                gameSettings.difficulty = GameSettings.Difficulty.Hard;
                break;
            default:
                if (difficulty == 10)
                {
                    gameSettings.difficulty = GameSettings.Difficulty.Expert;
                }
                break;
        }
        WorldView.GameSettings = gameSettings;
        // A null load filename makes this a new game and not a saved one.
        WorldView.LoadFilename = null;

        uiLoading.SetActive(true);
        // Progress is shown by Update until the scene switches.
        loading = SceneManager.LoadSceneAsync("Game");
        loading.allowSceneActivation = true;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetCareerMode(bool b)
    {
        if (b)
        {
            gameSettings.mode = GameSettings.Mode.Career;
            selectModeSound.Play();
            ModeNext();
        }
    }
    
    /// <summary>
    /// Same as SetCareerMode but without the selection sound.
    /// </summary>
    public void SetCareerMode2(bool b)
    {
        if (b)
        {
            gameSettings.mode = GameSettings.Mode.Career;
            ModeNext();
        }
    }

    /// <summary>
    /// A locked mode opens its unlock dialog instead of going on; the Force variant is what
    /// proceeds, either straight away when unlocked or from elsewhere.
    /// </summary>
    public void SetGlobalMode(bool b)
    {
        if (b)
        {
            if (!unlockedGlobalRace)
            {
                uiGlobalRaceModeDialog.SetActive(true);
            }
            else
            {
                SetGlobalRaceModeForce();
            }
        }
    }

    public void SetFreeMode(bool b)
    {
        if (b)
        {
            if (!unlockedFreePlay)
            {
                uiFreeModeDialog.SetActive(true);
            }
            else
            {
                SetFreeModeForce();
            }           
        }
    }

    /// <summary>
    /// Enters free play settings regardless of the unlock state.
    /// </summary>
    public void SetFreeModeForce()
    {
        gameSettings.mode = GameSettings.Mode.Free;
        selectModeSound.Play();
        ModeNext();
    }

    public void SetGlobalRaceModeForce()
    {
        gameSettings.mode = GameSettings.Mode.Global;
        selectModeSound.Play();
        ModeNext();
    }

    public void SetMap(string map)
    {
        this.map = map;
    }

    /// <summary>
    /// Stores the free play start region, hides every marker's first child on the current map, then
    /// shows it for the region and for each additional region listed for it in CompoundRegion.
    /// Afterwards it fills the region, capital and population labels from regionInfo; if the region
    /// has no entry there, the capital and population labels keep their previous text.
    /// </summary>
    public void SetStartRegion(string region)
    {
        startRegion = region;

        foreach (Transform mapMarker in currentMap.transform)
        {
            mapMarker.GetChild(0).gameObject.SetActive(false);
        }

        var main = currentMap.transform.Find(region);

        // A name with no marker on the map still updates the labels below.
        if (main != null)
        {
            main.GetChild(0).gameObject.SetActive(true);

            foreach (var compoundRegion in CompoundRegion.region)
            {
                if (compoundRegion.region == region)
                {
                    foreach (string regionName in compoundRegion.AdditionalRegions)
                    {
                        main = currentMap.transform.Find(regionName);
                        if (main != null)
                        {
                            main.GetChild(0).gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        uiRegion.text = TextDatabase.Translate(region);
        foreach (RegionInfo.Info info in regionInfo.info)
        {
            if (info.name == region)
            {
                uiCapital.text = TextDatabase.Translate("menu.free_play.capital").Replace("{capital}", TextDatabase.Translate(info.capital));
                uiRegionPopulation.text = TextDatabase.Translate("menu.free_play.region_population").Replace("{population}", info.population.ToString("N0"));
                break;
            }
        }
    }

    /// <summary>
    /// Global race counterpart of SetStartRegion. The region label is shown untranslated, and
    /// details are looked up in the global region table first, then in the free play table when the
    /// region is not there.
    /// </summary>
    public void SetStartRegionGlobalRace(string region)
    {
        globalStartRegion = region;
        foreach (Transform mapMarker in currentMapGlobal.transform)
        {
            mapMarker.GetChild(0).gameObject.SetActive(false);
        }

        var main = currentMapGlobal.transform.Find(region);

        if (main != null)
        {
            main.GetChild(0).gameObject.SetActive(true);

            foreach (var compoundRegion in CompoundRegionGlobalRace.region)
            {
                if (compoundRegion.region == region)
                {
                    foreach (string regionName in compoundRegion.AdditionalRegions)
                    {
                        main = currentMapGlobal.transform.Find(regionName);
                        if (main != null)
                        {
                            main.GetChild(0).gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        uiRegionGlobal.text = region;
        bool found = false;
        foreach (RegionInfo.Info info in globalRegionInfo.info)
        {
            if (info.name == region)
            {
                uiCapitalGlobal.text = TextDatabase.Translate("menu.global_race.capital").Replace("{capital}", info.capital);
                uiRegionPopulationGlobal.text = TextDatabase.Translate("menu.global_race.region_population").Replace("{population}", info.population.ToString("N0"));
                found = true;
                break;
            }
        }

        if (!found)
        {
            foreach (RegionInfo.Info info in regionInfo.info)
            {
                if (info.name == region)
                {
                    uiCapitalGlobal.text = TextDatabase.Translate("menu.global_race.capital").Replace("{capital}", info.capital);
                    uiRegionPopulationGlobal.text = TextDatabase.Translate("menu.global_race.region_population").Replace("{population}", info.population.ToString("N0"));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Hides the mode picker and opens the chosen mode's panel. In career mode both sets of
    /// difficulty toggles are synced first; a player who has not progressed past the first mission
    /// picks a difficulty, while one who has goes to the mission list with the saved difficulty.
    /// </summary>
    public void ModeNext()
    {
        uiSelectMode.SetActive(false);

        switch (gameSettings.mode)
        {
            case GameSettings.Mode.Career:
                UpdateCareerDifficultyInitial();
                UpdateCareerDifficultyChange();
                if (maxUnlockedMission == 0)
                {
                    uiCareerDifficultyScreen.SetActive(true);
                }
                else
                {
                    uiCareerMissionList.SetActive(true);
                    SetCareerDifficulty(careerDifficulty);
                }
                break;

            case GameSettings.Mode.Global:
                uiGlobalModeSettings.SetActive(true);
                break;

            case GameSettings.Mode.Free:
                uiFreeModeSettings.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Back goes to the difficulty screen for a new career, otherwise to the mode picker, matching
    /// where ModeNext came from.
    /// </summary>
    public void MissionListBack()
    {
        uiCareerMissionList.gameObject.SetActive(false);
        if (maxUnlockedMission == 0)
        {
            uiCareerDifficultyScreen.gameObject.SetActive(true);
        }
        else
        {
            uiSelectMode.SetActive(true);
        }
    }

    /// <summary>
    /// Syncs the first-time difficulty toggles and label to careerDifficulty. All four are cleared
    /// before one is set, and prgUpdate is held for the whole change so the SetCareer callbacks
    /// ignore these programmatic flips.
    /// </summary>
    void UpdateCareerDifficultyInitial()
    {
        prgUpdate = true;
        uiCareerInitialEasy.isOn = false;
        uiCareerInitialNormal.isOn = false;
        uiCareerInitialHard.isOn = false;
        uiCareerInitialExpert.isOn = false;
        switch (careerDifficulty)
        {
            case GameSettings.Difficulty.Easy:
                uiCareerInitialEasy.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.easy");
                break;

            case GameSettings.Difficulty.Normal:
                uiCareerInitialNormal.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.normal");
                break;

            case GameSettings.Difficulty.Hard:
                uiCareerInitialHard.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.hard");
                break;

            case GameSettings.Difficulty.Expert:
                uiCareerInitialExpert.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.expert");
                break;
        }
        prgUpdate = false;
    }

    /// <summary>
    /// Same sync for the difficulty toggles on the change panel.
    /// </summary>
    void UpdateCareerDifficultyChange()
    {
        prgUpdate = true;
        uiCareerChangeEasy.isOn = false;
        uiCareerChangeNormal.isOn = false;
        uiCareerChangeHard.isOn = false;
        uiCareerChangeExpert.isOn = false;
        switch (careerDifficulty)
        {
            case GameSettings.Difficulty.Easy:
                uiCareerChangeEasy.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.easy");
                break;

            case GameSettings.Difficulty.Normal:
                uiCareerChangeNormal.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.normal");
                break;

            case GameSettings.Difficulty.Hard:
                uiCareerChangeHard.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.hard");
                break;

            case GameSettings.Difficulty.Expert:
                uiCareerChangeExpert.isOn = true;
                uiCareerDifficultyText.text = TextDatabase.Translate("game_difficulty.expert");
                break;
        }
        prgUpdate = false;
    }
    
    /// <summary>
    /// Toggle callbacks for the first-time difficulty screen; they act only when turned on by the
    /// player.
    /// </summary>
    public void SetCareerEasy(bool b)
    {
        if (b && !prgUpdate)
            SetCareerDifficulty(GameSettings.Difficulty.Easy);
    }

    public void SetCareerNormal(bool b)
    {
        if (b && !prgUpdate)
            SetCareerDifficulty(GameSettings.Difficulty.Normal);
    }

    public void SetCareerHard(bool b)
    {
        if (b && !prgUpdate)
            SetCareerDifficulty(GameSettings.Difficulty.Hard);
    }

    public void SetCareerExpert(bool b)
    {
        if (b && !prgUpdate)
            SetCareerDifficulty(GameSettings.Difficulty.Expert);
    }


    /// <summary>
    /// Change-panel callbacks: they store the new difficulty, resync the first-time toggles, and
    /// return to the mission list. The value reaches the progress file at the next save, for
    /// example when a mission starts.
    /// </summary>
    public void ChangeCareerEasy(bool b)
    {
        if (b && !prgUpdate)
        {
            careerDifficulty = GameSettings.Difficulty.Easy;
            UpdateCareerDifficultyInitial();
            uiCareerDifficultyChange.SetActive(false);
            uiCareerMissionList.SetActive(true);
        }
    }

    public void ChangeCareerNormal(bool b)
    {
        if (b && !prgUpdate)
        {
            careerDifficulty = GameSettings.Difficulty.Normal;
            UpdateCareerDifficultyInitial();
            uiCareerDifficultyChange.SetActive(false);
            uiCareerMissionList.SetActive(true);
        }
    }

    public void ChangeCareerHard(bool b)
    {
        if (b && !prgUpdate)
        {
            careerDifficulty = GameSettings.Difficulty.Hard;
            UpdateCareerDifficultyInitial();
            uiCareerDifficultyChange.SetActive(false);
            uiCareerMissionList.SetActive(true);
        }
    }

    public void ChangeCareerExpert(bool b)
    {
        if (b && !prgUpdate)
        {
            careerDifficulty = GameSettings.Difficulty.Expert;
            UpdateCareerDifficultyInitial();
            uiCareerDifficultyChange.SetActive(false);
            uiCareerMissionList.SetActive(true);
        }
    }

    /// <summary>
    /// Stores the difficulty, closes the difficulty screen and opens the mission list scrolled to
    /// the right end. Turning on the furthest unlocked mission's entry raises its listener when it
    /// was off, which starts that mission.
    /// </summary>
    void SetCareerDifficulty(GameSettings.Difficulty difficulty)
    {
        careerDifficulty = difficulty;
        UpdateCareerDifficultyChange();
        uiCareerDifficultyScreen.SetActive(false);
        uiCareerMissionList.SetActive(true);
        uiMissionScrollRect.horizontalNormalizedPosition = 1;
        missionIndex = maxUnlockedMission;
        uiMissionList.GetChild(maxUnlockedMission).GetComponent<Toggle>().isOn = true;
    }

    public void SetMission(int mission)
    {
        missionIndex = mission;
    }

    /// <summary>
    /// Maps a dropdown index to a vehicle limit; index 9 stores 0 for unlimited and shows the
    /// warning, which every other choice hides. Indices outside 0 to 9 keep the previous limit.
    /// </summary>
    public void SetVehicleLimitFreePlay(int option)
    {
        uiVehicleLimitWarningFreePlay.SetActive(false);

        switch (option)
        {
            case 0:
                // 10
                vehicleLimitFreePlay = 10;
                break;

            case 1:
                // 15
                vehicleLimitFreePlay = 15;
                break;

            case 2:
                // 20
                vehicleLimitFreePlay = 20;
                break;

            case 3:
                // 25
                vehicleLimitFreePlay = 25;
                break;

            case 4:
                // 30
                vehicleLimitFreePlay = 30;
                break;

            case 5:
                // 50
                vehicleLimitFreePlay = 50;
                break;

            case 6:
                // 75
                vehicleLimitFreePlay = 75;
                break;

            case 7:
                // 100
                vehicleLimitFreePlay = 100;
                break;

            case 8:
                // 200
                vehicleLimitFreePlay = 200;
                break;

            case 9:
                // unlimited
                vehicleLimitFreePlay = 0;
                uiVehicleLimitWarningFreePlay.SetActive(true);
                break;
        }
    }    

    public void SetVehicleLimitGlobalRace(int option)
    {
        uiVehicleLimitWarningGlobalRace.SetActive(false);

        switch (option)
        {
            case 0:
                // 10
                vehicleLimitGlobalRace = 10;
                break;

            case 1:
                // 15
                vehicleLimitGlobalRace = 15;
                break;

            case 2:
                // 20
                vehicleLimitGlobalRace = 20;
                break;

            case 3:
                // 25
                vehicleLimitGlobalRace = 25;
                break;

            case 4:
                // 30
                vehicleLimitGlobalRace = 30;
                break;

            case 5:
                // 50
                vehicleLimitGlobalRace = 50;
                break;

            case 6:
                // 75
                vehicleLimitGlobalRace = 75;
                break;

            case 7:
                // 100
                vehicleLimitGlobalRace = 100;
                break;

            case 8:
                // 200
                vehicleLimitGlobalRace = 200;
                break;

            case 9:
                // unlimited
                vehicleLimitGlobalRace = 0;
                uiVehicleLimitWarningGlobalRace.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Maps a dropdown index to the number of cities to capture; indices outside 0 to 8 keep the
    /// previous value.
    /// </summary>
    public void SetCaptureCityCount(int option)
    {
        switch (option)
        {
            case 0:
                // 10
                captureCityCount = 10;
                break;

            case 1:
                // 15
                captureCityCount = 15;
                break;

            case 2:
                // 20
                captureCityCount = 20;
                break;

            case 3:
                // 25
                captureCityCount = 25;
                break;

            case 4:
                // 30
                captureCityCount = 30;
                break;

            case 5:
                // 50
                captureCityCount = 50;
                break;

            case 6:
                // 75
                captureCityCount = 75;
                break;

            case 7:
                // 100
                captureCityCount = 100;
                break;

            case 8:
                // 125
                captureCityCount = 125;
                break;
        }
    }

    /// <summary>
    /// Copies the selected mission's data into GameSettings at the career difficulty, with a
    /// vehicle limit of 0, and starts the game scene. The company name is stored and progress saved
    /// first, so the name and difficulty persist even if the mission is never finished.
    /// </summary>
    public void StartMission()
    {
        MissionData data = GameData.Data.Missions[missionIndex];

        gameSettings.difficulty = careerDifficulty;
        gameSettings.missionIndex = missionIndex;

        gameSettings.money = data.money;
        gameSettings.maxVehicleCount = 0;
        gameSettings.victoryCondition = data.victoryCondition;
        gameSettings.allowedTrains = data.allowedTrains;
        gameSettings.allowedPlanes = data.allowedPlanes;
        gameSettings.allowedRich = data.allowedRich;
        gameSettings.allowedCargo = data.allowedCargo;
        gameSettings.allowedDrivers = data.allowedDrivers;
        gameSettings.allowedCompanyBuying = data.allowedBuyingCompanies;
        gameSettings.allowedCountries = data.allowedCountries;
        gameSettings.allowedVehicleUpgrades = data.allowedVehicleUpgrades;
        gameSettings.allowedDepotUpgrades = data.allowedDepotUpgrades;
        gameSettings.allowedSurvey = data.allowedSurvey;
        gameSettings.opponents = data.Opponents;

        WorldView.MapName = data.mapName;
        // Career missions start in the single region named by the mission data, with no compound
        // regions added.
        WorldView.StartingState = new string[1] { data.startingRegion };
        WorldView.PlayerCompanyName = uiPlayerCompanyNameCareer.text;
        WorldView.GameSettings = gameSettings;
        WorldView.LoadFilename = null;
        careerCompanyName = uiPlayerCompanyNameCareer.text;
        SaveProgress();

        Analytics.MissionStart(missionIndex, gameSettings.difficulty);

        uiLoading.SetActive(true);
        loading = SceneManager.LoadSceneAsync("Game");
        loading.allowSceneActivation = true;
    }

    /// <summary>
    /// Shows list entries only up to maxUnlockedMission and scrolls to the right end, where the
    /// newest unlocked entry sits.
    /// </summary>
    void UpdateMissionListUnlock()
    {
        for (int i = 0, n = uiMissionList.childCount; i < n; i++)
            uiMissionList.GetChild(i).gameObject.SetActive(i <= maxUnlockedMission);
        uiMissionScrollRect.horizontalNormalizedPosition = 1;
    }

    public void ResetCareerMessageBox()
    {
        uiResetCareerMessageBox.SetActive(true);
    }

    /// <summary>
    /// Only the unlocked mission index is reset and saved; the unlock flags and completed-mission
    /// records are left as they are.
    /// </summary>
    public void ResetCareer()
    {
        maxUnlockedMission = 0;
        SaveProgress();
        UpdateMissionListUnlock();
    }

    /// <summary>
    /// Unlocks every mission for this session only, since nothing is saved here.
    /// </summary>
    public void UnlockAll()
    {
        maxUnlockedMission = GameData.Data.Missions.Length - 1;
        UpdateMissionListUnlock();
    }

    public void Credits()
    {
        Instantiate(uiCreditsPrototype, transform);
    }

    /// <summary>
    /// Stores the preference and applies it: on uses the custom texture drawn in software with its
    /// hotspot at the top-left corner, off restores the system cursor.
    /// </summary>
    public void UpdateCursor(bool b)
    {
        HUD.GameCursor = b;
        PlayerPrefs.SetInt("game_cursor", b ? 1 : 0);
        if (b)
            Cursor.SetCursor(cursorNormal, Vector2.zero, CursorMode.ForceSoftware);
        else
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    
    [SerializeField]
    private LastManStanding uiLastManStandingGroup;
    [SerializeField]
    private Texture2D cursorNormal;

    /// <summary>
    /// Set by other code before this scene loads to make Awake open the mission list directly;
    /// Awake clears it after use.
    /// </summary>
    public static bool goToMissionScreen = false;
}
