/*
 * Checks the main menu and career flow end to end: locking and starting free play and global race,
 * career missions with their saved progress, both tutorials, the unlock screen, settings kept
 * between starts, key bindings and credits. Boot stands in for a new process start. Passing it the
 * data folder an earlier Boot returned reads back what that run saved, which is how these tests
 * check persistence. Most steps go through host commands (call, get, screen, find, click, drag,
 * key, frames, seconds) and compare their printed text. Some steps call MainMenu statics directly
 * to set career progress quickly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// Starts the program as a new process would: the menu's progress not yet read, in the given data folder or a fresh one.
    static string Boot(string data = null) => Game.Start(data);

    /// <summary>
    /// Reads a private instance field by name from the target's runtime type; the tutorial test
    /// uses it to find which station or vehicle has its tutorial arrow shown.
    /// </summary>
    static object Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

    [Fact]
    public void MainMenuOpensWithItsMissionList()
    {
        Game.Start();
        string screen = Game.Run("screen MainMenu");
        Assert.Contains("CHAPTER 1", screen);
    }

    [Fact]
    public void FreePlayIsLockedThenStartsOnTheChosenMapWithItsSettings()
    {
        Boot();
        // While free play is locked, SetFreeMode shows the locked dialog instead of the settings.
        Assert.Equal("True", Game.Run("call MainMenu SetFreeMode true", "get MainMenu uiFreeModeDialog.activeSelf").Trim());
        Assert.Equal("False", Game.Run("get MainMenu uiFreeModeSettings.activeSelf").Trim());
        // SetFreeModeForce bypasses the lock. The vehicle limit choice 1 and the opponent count 2
        // are entered before StartGame.
        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion Germany",
            "call MainMenu SetVehicleLimitFreePlay 1", "call InputField@uiOpponentCount set_text 2", "call MainMenu StartGame", "frames 3");
        Assert.Equal("europe.map", World.Instance.MapName);
        Assert.Equal(3, World.Instance.Players.Length);
        // The player plus two opponents makes three players, and limit choice 1 gives 15 vehicles.
        Assert.Equal(15, World.Instance.GameSettings.maxVehicleCount);
        Assert.True(WorldView.Instance.Player.IsCountryUnlocked(World.Instance.Countries.First(c => c.Name == "Germany")));
        // The opponent count is stored in PlayerPrefs for the next free-play game.
        Assert.Equal("2", PlayerPrefs.GetInt("free_play_opponent_count", 0).ToString());
        Assert.Contains(((CompoundVictoryCondition)World.Instance.GameSettings.victoryCondition).conditions, c => c is LastManStandingVictoryCondition);
    }

    [Fact]
    public void FreePlayWithoutOpponentsRunsWithoutTheLastManStandingGoal()
    {
        Boot();
        // With the count typed as 0, the compound condition lacks the last-man-standing goal, and
        // the game is still running after five seconds.
        Game.Run("call MainMenu SetFreeModeForce", "type uiOpponentCount 0", "call MainMenu StartGame", "seconds 5");
        Assert.DoesNotContain(((CompoundVictoryCondition)World.Instance.GameSettings.victoryCondition).conditions, c => c is LastManStandingVictoryCondition);
        Assert.False(WorldView.Instance.IsFinalScreen());
    }

    [Fact]
    public void GlobalRaceIsLockedThenRunsOnTheWorldMap()
    {
        Boot();
        Assert.Equal("True", Game.Run("call MainMenu SetGlobalMode true", "get MainMenu uiGlobalRaceModeDialog.activeSelf").Trim());
        // Capture choice 0 must give a target of 10 cities on the world map.
        Game.Run("call MainMenu SetGlobalRaceModeForce", "call MainMenu SelectContinentGlobalRace Europe", "call MainMenu SetStartRegionGlobalRace Germany",
            "call MainMenu SetCaptureCityCount 0", "call InputField@uiOpponentCountGlobalRace set_text 2", "call MainMenu StartGame", "seconds 5");
        Assert.Equal("world.map", World.Instance.MapName);
        Assert.Equal(10, ((CaptureCitiesVictoryCondition)World.Instance.GameSettings.victoryCondition).targetCount);
        Assert.Equal(3, World.Instance.Players.Length);
        Assert.False(WorldView.Instance.IsFinalScreen());
    }

    [Fact]
    public void GlobalRaceCaptureCountOf125IsOfferedAndKept()
    {
        string data = Boot();
        // Choosing dropdown index 8 must set the capture target to 125.
        Game.Run("call MainMenu SetGlobalRaceModeForce", "call Dropdown@uiCaptureCityCountGlobalRace set_value 8", "call MainMenu StartGame", "frames 3");
        Assert.Equal(125, ((CaptureCitiesVictoryCondition)World.Instance.GameSettings.victoryCondition).targetCount);
        // After a reboot on the same data, the dropdown still shows 125, and starting without
        // touching it keeps that target, so the choice was saved.
        Boot(data);
        Assert.Contains("<125>", Game.Run("screen MainMenu/uiCaptureCityCountGlobalRace"));
        Game.Run("call MainMenu SetGlobalRaceModeForce", "call MainMenu StartGame", "frames 3");
        Assert.Equal(125, ((CaptureCitiesVictoryCondition)World.Instance.GameSettings.victoryCondition).targetCount);
    }

    [Fact]
    public void CareerMissionGetsItsSettingsAndProgressIsReadBack()
    {
        string data = Boot();
        // Career mode first opens the difficulty screen, and picking Hard there starts the first
        // mission directly.
        Assert.Equal("True", Game.Run("call MainMenu SetCareerMode true", "get MainMenu uiCareerDifficultyScreen.activeSelf").Trim());
        Game.Run("call MainMenu SetCareerHard true", "frames 3");
        MissionData mission = GameData.Data.Missions[0];
        Assert.Same(mission, World.Instance.Mission);
        Assert.Equal(mission.mapName, World.Instance.MapName);
        Assert.Equal(GameSettings.Difficulty.Hard, World.Instance.GameSettings.difficulty);
        // The first mission runs with trains disallowed and the mission's money, and it starts
        // paused at speed 0.
        Assert.False(World.Instance.GameSettings.allowedTrains);
        Assert.Equal(mission.money, WorldView.Instance.Player.Money);
        Assert.Equal(0f, WorldView.Instance.GameSpeed);
        // Progress.prg is written as soon as the mission starts; the reboot below reads the Hard
        // choice back as choice index 2.
        Assert.True(File.Exists(Path.Combine(data, "saves", "Progress.prg")));

        Boot(data);
        Assert.Equal("2", Game.Run("get MainMenu uiDifficultyCareer.CurrentChoise").Trim());
    }

    [Fact]
    public void WinningAMissionUnlocksTheNextAndContinuesThere()
    {
        string data = Boot();
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetCareerEasy true", "frames 3");
        // A money condition of 1 replaces the mission's goal so that the starting money meets it
        // on the first frames at speed 1.
        var win = ScriptableObject.CreateInstance<MoneyVictoryCondition>();
        win.amount = 1;
        WorldView.GameSettings.victoryCondition = win;
        Game.Run("call WorldView SetGameSpeed 1", "frames 3");
        Assert.True(WorldView.Instance.IsFinalScreen());
        Assert.Equal(1, MainMenu.MaxUnlockedMission);
        Game.Run("call FinalScreen ContinueGame", "frames 3");
        // ContinueGame loads the unlocked mission, index 1.
        Assert.Equal(1, World.Instance.MissionIndex);

        Boot(data);
        Assert.Equal(1, MainMenu.MaxUnlockedMission);
        // After reboot the unlock is read back, and the mission list prints exactly two lines
        // ending in "(off)".
        Assert.Equal(2, Game.Run("screen MainMenu/uiMissionList").Split('\n').Count(l => l.EndsWith("(off)")));
    }

    [Fact]
    public void MissionsThreeAndSevenUnlockFreePlayAndGlobalRaceAndResetKeepsThem()
    {
        Boot();
        // Completing mission index 2 still leaves free play locked; completing index 3 unlocks it,
        // as the reboot shows.
        MainMenu.MissionCompleted(2, GameSettings.Difficulty.Normal);
        Assert.Equal("True", Game.Run("call MainMenu SetFreeMode true", "get MainMenu uiFreeModeDialog.activeSelf").Trim());
        MainMenu.MissionCompleted(3, GameSettings.Difficulty.Normal);
        Boot(Engine.PersistentDataPath);
        Assert.Equal("False|True", Game.Run("call MainMenu SetFreeMode true", "get MainMenu uiFreeModeDialog.activeSelf").Trim() + "|" + Game.Run("get MainMenu uiFreeModeSettings.activeSelf").Trim());
        Assert.Equal("True", Game.Run("call MainMenu SetGlobalMode true", "get MainMenu uiGlobalRaceModeDialog.activeSelf").Trim());
        MainMenu.MissionCompleted(7, GameSettings.Difficulty.Hard);
        MainMenu.MissionCompleted(9, GameSettings.Difficulty.Hard);
        // Completing index 9 leaves the highest unlocked mission at 8, the value completing index
        // 7 set. Each completion is stored with its difficulty.
        Assert.Equal(8, MainMenu.MaxUnlockedMission);
        Assert.Equal(GameSettings.Difficulty.Hard, MainMenu.CompletedMissions[7]);

        // ResetCareer drops the unlock to 0 at once and on disk, so after a reboot global race is
        // locked again.
        Game.Run("call MainMenu ResetCareer");
        Assert.Equal(0, MainMenu.MaxUnlockedMission);
        Boot(Engine.PersistentDataPath);
        Assert.Equal(0, MainMenu.MaxUnlockedMission);
        Assert.Equal("False", Game.Run("call MainMenu SetGlobalMode true", "get MainMenu uiGlobalRaceModeDialog.activeSelf").Trim());
    }

    [Fact]
    public void FirstMissionPlaysItsCutScenesThenTheTutorialFollowsThePlayerToItsEnd()
    {
        Boot();
        // Two seconds let the prolog appear before its texts are checked page by page.
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetCareerNormal true", "seconds 2");
        Assert.Contains("uiMissionConditionsText: Transport 2,000 poor passengers.", Game.Run("screen HUD/uiMissionCanvas"));
        Game.Run("call Prolog NextButtonPressed");
        Assert.Contains("CutScene/uiSecondText: Time to turn them into a transport company.", Game.Run("screen HUD/uiMissionCanvas"));
        Assert.Contains("chapterOnePrototype(Clone)/uiFirstText: The company grows", Game.Run("call Prolog NextButtonPressed", "seconds 4", "screen HUD/uiMissionCanvas"));
        // The last chapter page's next button unpauses the game to speed 1 and removes the
        // cut-scene screens.
        Game.Run("call ChapterTwoTxtTwoImg NextButtonPressed", "call ChapterTwoTxtTwoImg NextButtonPressed", "click Button@uiNextButton");
        Assert.Equal(1f, WorldView.Instance.GameSpeed);
        Assert.DoesNotContain("screenPrototype", Game.Run("screen HUD/uiMissionCanvas"));

        WorldView world = WorldView.Instance;
        // Gives the exact line the tutorial panel prints for a page, or nothing when null means no
        // page is shown.
        string Page(string page) => page == null ? "" : $"Tutorial/uiContent/{page}: {page}\n";
        // Runs the commands, then compares the whole tutorial panel, so exactly one page, the
        // expected one, may be showing.
        void Shows(string page, params string[] commands) => Assert.Equal(Page(page), Game.Run(commands.Append("screen Tutorial/uiContent").ToArray()));
        // Moves the camera to the city, then left-clicks its station view as a player would.
        void ClickCity(Station city)
        {
            world.SetCameraPosition(city.Position);
            world.OnStationClick(world.StationViews.First(s => s.Station == city), PointerEventData.InputButton.Left);
        }
        // Where a drop leaves a choice (routes that meet there: the newest is last; how a bus leaves its route), the player takes the last.
        void Drop(string dragged, string target)
        {
            Game.Run($"drag {dragged} {target}");
            // If the drop opens a choice popup, the index of the last popup item among the listed
            // buttons is used as its Button# number.
            int item = Array.FindLastIndex(Game.Run("find Button").Split('\n'), path => path.EndsWith("itemPopupPrototype(Clone)"));
            // FindLastIndex gives -1 when no popup appeared, and then nothing is clicked.
            if (item >= 0)
                Game.Run("click Button#" + item);
        }
        Shows("Welcome");
        // Three rounds each build a route and buy a bus on it. In the third round the intermediate
        // pages 4, 6 and 7 are not shown, which Shows checks as an empty panel.
        for (int n = 1; n <= 3; n++)
        {
            Shows($"Tutorial2_{n}", "click IconButton@uiOk");
            ClickCity(world.AllowedCityToSelect);
            Shows($"Tutorial3_{n}", "frames 1");
            Shows(n < 3 ? $"Tutorial4_{n}" : null, "key Q");
            Station second = world.AllowedCityToSelect;
            ClickCity(second);
            Shows(n < 3 ? $"Tutorial6_{n}" : null, "frames 1");
            Shows(n < 3 ? $"Tutorial7_{n}" : null, "click IconToggle@uiShopToggle");
            // Dragging the first shop item onto the second city's station view buys the bus for
            // that route.
            Drop("ItemShop#0", "StationView@" + second.Name);
            Shows($"Tutorial9_{n}");
            Assert.Equal(n, world.Player.Vehicles.Count);
        }
        // The buses run until each has worn a little, so that the one the tutorial picks needs a repair.
        Game.Run("call WorldView SetGameSpeed 4");
        // Runs at most 30 seconds, stopping as soon as no bus is at full HP.
        for (int i = 0; i < 30 && world.Player.Vehicles.Any(v => v.CurrentHP == v.CurrentFullHP); i++)
            Game.Run("seconds 1");
        Shows("Tutorial10", "click IconButton@uiOk");
        // The depot city is the station whose private tutorial arrow is active.
        StationView depot = world.StationViews.First(s => ((GameObject)Field(s, "uiTutorialArrow")).activeSelf);
        ClickCity(depot.Station);
        Shows("Tutorial11", "frames 1");
        Shows("Tutorial12_1", "key R", "call BuyDepotMessageBox Buy");
        VehicleView bus = world.VehicleViews.First(v => ((GameObject)Field(v, "uiTutorialArrow")).activeSelf);
        world.SetCameraPosition(bus.Vehicle.Position);
        Game.Run("frames 1");
        // Among the first three vehicle views, this picks the host index whose lookup returns the
        // marked bus and drags it onto the station bottom panel.
        Drop("VehicleView#" + Enumerable.Range(0, 3).First(i => Host.Find("VehicleView#" + i) == bus), "StationBottomPanel");
        Shows("Tutorial14_1");
        // Waits up to 60 seconds while page 14_1 is still showing.
        for (int i = 0; i < 60 && Game.Run("screen Tutorial/uiContent") == Page("Tutorial14_1"); i++)
            Game.Run("seconds 1");
        Shows("Tutorial15_1");
        Shows("Tutorial16_1", "key R", "frames 1");
        Shows(null, "click IconButton@uiReturnToConnection");
        Assert.True(Tutorial.Instance.IsFinished);
        // The whole tutorial must run without any exception being logged.
        Assert.Empty(Game.Exceptions);
    }

    [Fact]
    public void SecondMissionTutorialLeadsThroughTheVehicleWindowToThePassengersFeedback()
    {
        Boot();
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetMission 1", "call MainMenu StartMission", "frames 5");
        World world = World.Instance;
        // Two stations in unlocked countries give the bus a route the player may build.
        Station[] cities = world.Stations.Where(s => WorldView.Instance.Player.IsCountryUnlocked(s.Country)).Take(2).ToArray();
        world.BuyVehicle(GameData.Data.Vehicles.Vehicles.First(v => v.Name == "CityBus"), world.CreateConnection(cities, TravelType.Road, WorldView.Instance.Player));
        // The tutorial's feedback part starts on day 84.
        typeof(World).GetField("time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(world, 84 * GameData.Data.RealSecsPerGameDay);
        Game.Run("call WorldView SetGameSpeed 1", "frames 2");
        VehicleView bus = WorldView.Instance.VehicleViews.First(v => v.Vehicle.Player == WorldView.Instance.Player);
        WorldView.Instance.SelectVehicle(bus);
        // Opening the bus's info tab and then its feedback tab must bring up the TutorialFeedback
        // page.
        Game.Run("call VehicleBottomPanel OpenInfoTab", "call VehicleWindow ShowFeedbackTab", "frames 1");
        Assert.Equal("Tutorial/uiContent/TutorialFeedback: TutorialFeedback\n", Game.Run("screen Tutorial/uiContent"));
    }

    [Fact]
    public void UnlockScreenListsTheRewardsOfItsMission()
    {
        Boot();
        // Mission index 1 is marked completed before mission 2 is selected and started.
        MainMenu.MissionCompleted(1, GameSettings.Difficulty.Normal);
        Game.Run("call MainMenu SetCareerMode true", "call MainMenu SetMission 2", "call MainMenu StartMission", "frames 3",
            "call ChapterTwoTxtTwoImg NextButtonPressed", "call ChapterTwoTxtTwoImg NextButtonPressed");
        string screen = Game.Run("screen HUD/uiMissionCanvas");
        Assert.Contains("uiChapterCountText: CHAPTER 3", screen);
        Assert.Contains("uiDescriptionText: Unlocked: trains", screen);
        // The unlock screen lists two rewards, and clicking the second changes the description to
        // cargo.
        Assert.Equal(2, Game.Run("find RewardItem").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains("uiDescriptionText: Unlocked: cargo", Game.Run("click RewardItem#1", "screen HUD/uiMissionCanvas"));
        Game.Run("click Button@Continue");
        Assert.Equal(1f, WorldView.Instance.GameSpeed);
    }

    [Fact]
    public void VolumesCursorAndSteamLanguageAreKeptForTheNextStart()
    {
        string data = Boot();
        Game.Run("call SoundManager SetSoundVolume 40", "call SoundManager SetMusicVolume 70", "call MainMenu UpdateCursor false", "frames 2");
        Assert.Equal("40", Game.Run("get MainMenu uiSoundVolume.CurrentValue").Trim());
        // Language.lng holds an Int32 followed by a length-prefixed string, read here as 0 and
        // "English".
        using (var reader = new BinaryReader(File.OpenRead(Path.Combine(data, "saves", "Language.lng"))))
            Assert.Equal((0, "English"), (reader.ReadInt32(), reader.ReadString()));

        // GameCursor is set to true before the reboot, so reading false afterwards shows the value
        // came from the saved settings.
        HUD.GameCursor = true;
        Boot(data);
        // Volumes are kept as fractions, so 40 and 70 come back as 0.4 and 0.7.
        Assert.Equal((0.4f, 0.7f, false), (SoundManager.soundVolume, SoundManager.musicVolume, HUD.GameCursor));
        // Game.Start does not reset HUD.GameCursor, so the cursor is turned back on for later
        // tests.
        Game.Run("call MainMenu UpdateCursor true");
    }

    [Fact]
    public void KeyBindingsAreListedReboundSavedUsedInGameAndReset()
    {
        string data = Boot();
        Game.Run("call Toggle@KeyBindings set_isOn true");
        Assert.Contains("KeyBindingsPanel/uiList/PausePlay/uiKey: Space", Game.Run("screen KeyBindingsPanel"));
        Assert.Contains("uiList/StatisticsPanel/uiName: Statistics panel", Game.Run("screen KeyBindingsPanel"));
        // Escape cancels the rebinding, so the A that follows is not bound and PausePlay stays on
        // Space.
        Game.Run("call IconToggle@PausePlay set_isOn true", "key Escape", "key A");
        Assert.Equal(KeyCode.Space, KeyBindings.PausePlay);
        Game.Run("call IconToggle@PausePlay set_isOn true", "key P");
        Assert.Contains("PausePlay/uiKey: P", Game.Run("screen KeyBindingsPanel"));

        // Setting Space and then calling Load must bring P back, which shows the new binding was
        // saved.
        KeyBindings.PausePlay = KeyCode.Space;
        KeyBindings.Load();
        Assert.Equal(KeyCode.P, KeyBindings.PausePlay);
        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu StartGame", "frames 3", "key P");
        // In game, the rebound P pauses play.
        Assert.Equal(0f, WorldView.Instance.GameSpeed);

        Boot(data);
        // SetDefault restores Space and saves it, so Load after setting P returns Space.
        Game.Run("call Toggle@KeyBindings set_isOn true", "call KeyBindingsPanel SetDefault", "frames 1");
        Assert.Contains("PausePlay/uiKey: Space", Game.Run("screen KeyBindingsPanel"));
        KeyBindings.PausePlay = KeyCode.P;
        KeyBindings.Load();
        Assert.Equal(KeyCode.Space, KeyBindings.PausePlay);
    }

    [Fact]
    public void CreditsPageThroughTheBackersAndCloseWithBackOrEscape()
    {
        Boot();
        string first = Game.Run("call MainMenu Credits", "call Credits FillBackers", "screen MainMenu");
        Assert.Contains("uiBackers1: Anna Novak | Ben Carter | Chiara Rossi | David Kowalski", first);
        // Each FillBackers call shows the next page of backers, and the third call closes the
        // credits.
        Assert.Contains("uiBackers1: Maya Patel | Nils Jansen | Olga Petrova", Game.Run("call Credits FillBackers", "screen MainMenu"));
        Assert.Equal("", Game.Run("call Credits FillBackers", "find Credits"));
        // Escape also closes the credits once they are open.
        Assert.Equal("", Game.Run("call MainMenu Credits", "key Escape", "find Credits"));
    }
}
