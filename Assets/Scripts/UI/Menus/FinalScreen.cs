/*
 * Fills the end-of-game screen. One of three setup methods picks the background sprite, headline
 * texts, win or loss backdrop and whether Continue or Restart is shown. SetupGraphs then copies
 * each player's stat histories into six graphs and adds a row per player whose toggle shows or
 * hides that player's line in all of them. ContinueGame loads the next career mission, shows the
 * epilog, or hides the screen and resumes at speed 1. Scene loads are asynchronous, and Update
 * mirrors their progress on a loading bar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class FinalScreen: MonoBehaviour
{
    public enum VictoryType
    {
        GetRich,
        TransportMaster,
        LastManStanding,
        FinishedTutorial,
        GlobalMode
    }

    [SerializeField] private ItemStatPlayer uiItemStatPlayer;
    [SerializeField] private Image uiBackgroundWin;
    [SerializeField] private Image uiBackgroundLoss;
    [SerializeField] private Image uiBackgroundImage;
    [SerializeField] private Text uiText1;
    [SerializeField] private Text uiText2;
    [SerializeField] private Text uiText3;
    [SerializeField] private GameObject uiContinue;
    [SerializeField] private GameObject uiRestart;
    [SerializeField] private Graph transportedGraph;
    [SerializeField] private Graph vehicleGraph;
    [SerializeField] private Graph networthGraph;
    [SerializeField] private Graph incomeGraph;
    [SerializeField] private Graph expensesGraph;
    [SerializeField] private Graph netIncomeGraph;
    [SerializeField] private RectTransform uiPlayerList;
    [SerializeField] private GameObject uiEpilog;
    [SerializeField] private GameObject uiLoading;
    [SerializeField] private Image uiLoadingBar;
    /// <summary>
    /// Set when a Game scene load starts; Update reads its progress while it is non-null.
    /// </summary>
    private AsyncOperation loading = null;

    [SerializeField] private Sprite bankruptcy;
    [SerializeField] private Sprite getRichVictory;
    [SerializeField] private Sprite getRichDefeat;
    [SerializeField] private Sprite lastManStandingVictory;
    [SerializeField] private Sprite lastManStandingDefeat;
    [SerializeField] private Sprite masterTransporterVictory;
    [SerializeField] private Sprite masterTransporterDefeat;
    [SerializeField] private Sprite globalRaceVictory;
    [SerializeField] private Sprite globalRaceDefeat;
    [SerializeField] private Sprite chapterVictory;
    [SerializeField] private Sprite chapterDefeat;

    /// <summary>
    /// Id returned by HUD.SetCursor in OnEnable and passed back to ResetCursor in OnDisable.
    /// </summary>
    private int cursorId;

    internal void SetupBackruptcy()
    {
        uiBackgroundImage.sprite = bankruptcy;
        uiText1.text = TextDatabase.Translate("final_screen.defeat");
        uiText2.text = TextDatabase.Translate("final_screen.bankruptcy");

        uiText3.gameObject.SetActive(false);
        uiBackgroundWin.gameObject.SetActive(false);
        uiBackgroundLoss.gameObject.SetActive(true);

        SetupGraphs();

        Analytics.EndGameLogAnalytics("bankruptcy", Analytics.EndGameType.Loss);

        // Bankruptcy always counts as a loss, so only Restart is shown; the Continue label is
        // still translated.
        uiContinue.SetActive(false);
        uiRestart.SetActive(true);

        uiContinue.GetComponentInChildren<Text>().text = TextDatabase.Translate("final_screen.continue");
    }

    internal void Setup(VictoryCondition victoryCondition, bool localPlayer, bool win, int playerIndex)
    {
        // Career and global modes take precedence over the victory condition type when choosing
        // the sprite and second text.
        if (World.Instance.CareerMode)
        {
            uiBackgroundImage.sprite = localPlayer && win ? chapterVictory : chapterDefeat;
            uiText2.text = TextDatabase.Translate(localPlayer && win ? "final_screen.chapter.win" : "final_screen.chapter.loss");
            int newLevelIndex = WorldView.GameSettings.missionIndex + 1;
            // When the finished mission was the last one, the button reads end story instead, and
            // ContinueGame then shows the epilog.
            uiContinue.GetComponentInChildren<Text>().text = newLevelIndex < GameData.Data.Missions.Length ? TextDatabase.Translate("final_screen.continue") : TextDatabase.Translate("final_screen.end_story");
        }
        else if (World.Instance.GlobalMode)
        {
            uiBackgroundImage.sprite = localPlayer && win ? globalRaceVictory : globalRaceDefeat;
            uiText2.text = TextDatabase.Translate("final_screen.global_race");
        }
        else
        {
            // These checks are independent; if the condition matches none of the three types, the
            // sprite and second text are left as they were.
            if (victoryCondition is LastManStandingVictoryCondition)
            {
                uiBackgroundImage.sprite = localPlayer && win ? lastManStandingVictory : lastManStandingDefeat;
                uiText2.text = TextDatabase.Translate("final_screen.last_man_standing");
            }

            if (victoryCondition is NetworthVictoryCondition)
            {
                uiBackgroundImage.sprite = localPlayer && win ? getRichVictory : getRichDefeat;
                uiText2.text = TextDatabase.Translate("final_screen.get_rich");
            }

            if (victoryCondition is TransportVictoryCondition)
            {
                uiBackgroundImage.sprite = localPlayer && win ? masterTransporterVictory : masterTransporterDefeat;
                uiText2.text = TextDatabase.Translate("final_screen.master_transporter");
            }
        }

        // A result counts as a victory only when both localPlayer and win are true; e.g. win true
        // with localPlayer false means another player won, and that player's name is shown in the
        // third text.
        uiText1.text = TextDatabase.Translate(localPlayer && win ? "final_screen.victory" : "final_screen.defeat");

        uiBackgroundWin.gameObject.SetActive(localPlayer && win);
        uiBackgroundLoss.gameObject.SetActive(!(localPlayer && win)); ;

        uiText3.text = World.Instance.Players[playerIndex].Name;
        uiText3.gameObject.SetActive(win && !localPlayer);

        uiContinue.SetActive(localPlayer && win);
        uiRestart.SetActive(!(localPlayer && win));

        SetupGraphs();

        // The victory condition's name is logged as the end reason.
        Analytics.EndGameLogAnalytics(victoryCondition.name, win && localPlayer ? Analytics.EndGameType.Win : Analytics.EndGameType.Loss);
    }

    internal void SetupGlobalMode(bool localPlayer, int playerIndex)
    {
        // Here localPlayer alone decides the outcome: true means the local player won the global
        // race.
        uiBackgroundImage.sprite = localPlayer ? globalRaceVictory : globalRaceDefeat;
        uiText1.text = TextDatabase.Translate(localPlayer ? "final_screen.victory" : "final_screen.defeat");
        uiText2.text = TextDatabase.Translate("final_screen.global_race");

        uiText3.text = World.Instance.Players[playerIndex].Name;
        uiText3.gameObject.SetActive(!localPlayer);

        uiBackgroundWin.gameObject.SetActive(localPlayer);
        uiBackgroundLoss.gameObject.SetActive(!localPlayer); ;

        uiContinue.SetActive(localPlayer);
        uiRestart.SetActive(!localPlayer);

        uiContinue.GetComponentInChildren<Text>().text = TextDatabase.Translate("final_screen.continue");

        SetupGraphs();

        Analytics.EndGameLogAnalytics("global_race", localPlayer ? Analytics.EndGameType.Win : Analytics.EndGameType.Loss);
    }

    public void ContinueGame()
    {
        if (World.Instance.CareerMode)
        {
            GameSettings gameSettings = WorldView.GameSettings;
            int newLevelIndex = gameSettings.missionIndex + 1;
            // E.g. with 5 missions, finishing index 3 loads index 4, while finishing index 4 shows
            // the epilog.
            if (newLevelIndex < GameData.Data.Missions.Length)
            {
                MissionData mission = GameData.Data.Missions[newLevelIndex];
                // Overwrites the shared GameSettings with the next mission's money, victory
                // condition, opponents and allowed features before the Game scene is loaded.
                gameSettings.missionIndex = newLevelIndex;
                gameSettings.money = mission.money;
                gameSettings.victoryCondition = mission.victoryCondition;
                gameSettings.allowedTrains = mission.allowedTrains;
                gameSettings.allowedPlanes = mission.allowedPlanes;
                gameSettings.allowedRich = mission.allowedRich;
                gameSettings.allowedCargo = mission.allowedCargo;
                gameSettings.allowedDrivers = mission.allowedDrivers;
                gameSettings.allowedCompanyBuying = mission.allowedBuyingCompanies;
                gameSettings.allowedCountries = mission.allowedCountries;
                gameSettings.allowedVehicleUpgrades = mission.allowedVehicleUpgrades;
                gameSettings.allowedDepotUpgrades = mission.allowedDepotUpgrades;
                gameSettings.allowedSurvey = mission.allowedSurvey;
                gameSettings.opponents = mission.Opponents;

                WorldView.MapName = mission.mapName;
                WorldView.StartingState = new string[] { mission.startingRegion };
                // LoadFilename is cleared before the scene load, as in RestartGame.
                WorldView.LoadFilename = null;

                Analytics.MissionStart(newLevelIndex, gameSettings.difficulty);

                //loader
                uiLoading.SetActive(true);
                loading = SceneManager.LoadSceneAsync("Game");
            }
            else
            {
                uiEpilog.SetActive(true);
            }
        }
        else
        {
            // Outside career mode, continuing just hides this screen and sets the game speed to 1
            // in the same scene.
            gameObject.SetActive(false);
            WorldView.Instance.SetGameSpeed(1f);
        }
    }

    public void RestartGame()
    {
        WorldView.LoadFilename = null;
        //loader
        uiLoading.SetActive(true);
        loading = SceneManager.LoadSceneAsync("Game");
    }

    public void QuitGame()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void EndCareer()
    {
        // Sets MainMenu.goToMissionScreen before switching scenes, unlike QuitGame.
        MainMenu.goToMissionScreen = true;
        SceneManager.LoadScene("MainMenu");
    }

    private void SetupGraphs()
    {
        int num = World.Instance.Players.Length;

        var transported = new IReadOnlyList<long>[num];
        var vehicleCount = new IReadOnlyList<int>[num];
        var networths = new IReadOnlyList<long>[num];
        var income = new IReadOnlyList<long>[num];
        var expenses = new IReadOnlyList<long>[num];
        var netIncome = new IReadOnlyList<long>[num];
        for(int i=0;i<num;++i)
        {
            // Each player's ForceStatSnapshot runs before its histories are read, at the moment
            // the screen is set up.
            World.Instance.Players[i].ForceStatSnapshot();
            transported[i] = World.Instance.Players[i].TransportedHistory;
            vehicleCount[i] = World.Instance.Players[i].VehicleCountHistory;
            networths[i] = World.Instance.Players[i].NetworthHistory;
            income[i] = World.Instance.Players[i].IncomeHistory;
            expenses[i] = World.Instance.Players[i].ExpensesHistory;
            netIncome[i] = World.Instance.Players[i].NetIncomeHistory;
        }

        // Each graph gets an array indexed by player, matching the index passed to the
        // ItemStatPlayer rows and SetGraphVisible.
        transportedGraph.Setup(transported);
        vehicleGraph.Setup(vehicleCount);
        networthGraph.Setup(networths);
        incomeGraph.Setup(income);
        expensesGraph.Setup(expenses);
        netIncomeGraph.Setup(netIncome);

        // Starts at the current child count, so repeat setups only add missing rows: with 2 rows
        // and 4 players, rows for indices 2 and 3 are created.
        for (int i = uiPlayerList.childCount; i < num; ++i)
            Instantiate(uiItemStatPlayer, uiPlayerList).Setup(i, SetGraphVisible);
    }

    private void SetGraphVisible(int playerIndex, bool b)
    {
        // One toggle hides or shows the same player index in all six graphs.
        transportedGraph.SetVisible(playerIndex, b);
        vehicleGraph.SetVisible(playerIndex, b);
        networthGraph.SetVisible(playerIndex, b);
        incomeGraph.SetVisible(playerIndex, b);
        expensesGraph.SetVisible(playerIndex, b);
        netIncomeGraph.SetVisible(playerIndex, b);
    }

    private void OnEnable()
    {
        if (HUD.Instance)
            cursorId = HUD.Instance.SetCursor(HUD.CursorType.Normal, 100);
    }

    private void OnDisable()
    {
        HUD.Instance.ResetCursor(cursorId);
    }

    private void Update()
    {
        // Progress is copied to the fill each frame while a scene load is pending.
        if (loading != null)
            uiLoadingBar.fillAmount = loading.progress;
    }
}
