// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] TutorialPages = new[] { "Welcome", "Tutorial10", "Tutorial11", "TutorialChangePrice", "TutorialCountryLicence", "TutorialDrivers1",
        "TutorialDrivers2", "TutorialFeedback", "TutorialManagers", "TutorialOverhaul", "TutorialOverhaulOpenDepot", "TutorialSelectVehicleForPriceChange" }
        .Concat(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 12, 13, 14, 15, 16 }.SelectMany(n => Enumerable.Range(0, 4).Select(i => "Tutorial" + n + "_" + i))).ToArray();

    /// The features a mission may allow, each shown as a reward (Resources/Rewards/<name>) in the first mission that allows it.
    static readonly (string name, System.Func<MissionData, bool> allowed)[] Features = new (string, System.Func<MissionData, bool>)[]
    {
        ("Rich", m => m.allowedRich), ("Survey", m => m.allowedSurvey), ("Trains", m => m.allowedTrains), ("Cargo", m => m.allowedCargo),
        ("Managers", m => m.allowedManagers), ("Countries", m => m.allowedCountries), ("Planes", m => m.allowedPlanes), ("Loans", m => m.allowedLoans),
        ("Drivers", m => m.allowedDrivers), ("Hubs", m => m.allowedHubs), ("Subsidiaries", m => m.allowedSubsidiaries), ("BuyingCompanies", m => m.allowedBuyingCompanies),
    };

    static void Menu(string scene)
    {
        if (scene == "MainMenu")
        {
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            foreach (string hidden in new[] { "uiFreeModeDialog", "uiGlobalRaceModeDialog", "uiFreeModeSettings", "uiGlobalModeSettings", "uiCareerMissionList",
                "uiCareerDifficultyScreen", "uiCareerDifficultyChange", "uiResetCareerMessageBox", "uiLoading" })
                ((GameObject)Get(menu, hidden)).SetActive(false);
            SoundManager sound = Object.FindObjectOfType<SoundManager>();
            ((Scroll)Get(menu, "uiSoundVolume")).OnValueChanged.AddListener(sound.SetSoundVolume);
            ((Scroll)Get(menu, "uiMusicVolume")).OnValueChanged.AddListener(sound.SetMusicVolume);

            var panel = new GameObject("KeyBindingsPanel");
            panel.SetActive(false);
            KeyBindingsPanel bindings = Engine.AddFilled<KeyBindingsPanel>(panel);
            ((ToggleGroup)Get(bindings, "uiGroup")).allowSwitchOff = true;
            var row = (KeyBinding)Get(bindings, "uiKeyBindingPrototype");
            Object.DestroyImmediate(((Component)Get(row, "uiSet")).gameObject);
            Set(row, "uiSet", row.gameObject.AddComponent<IconToggle>());
            var open = Child(Get(menu, "uiMainMenu"), "KeyBindings", typeof(Toggle)).GetComponent<Toggle>();
            open.onValueChanged.AddListener(on => panel.SetActive(on));
        }
        if (scene == "Game")
        {
            HUD hud = Object.FindObjectOfType<HUD>();
            var tutorial = ((GameObject)Get(hud, "uiTutorial")).GetComponent<Tutorial>();
            ((GameObject)Get(tutorial, "uiOk")).AddComponent<IconButton>();
            foreach (string page in TutorialPages)
            {
                GameObject item = Child(Get(tutorial, "uiContent"), page, typeof(Text));
                item.GetComponent<Text>().text = page;
                item.SetActive(false);
            }

            var station = (StationView)Get(Object.FindObjectOfType<WorldView>(), "stationPrototype");
            foreach (string highlight in new[] { "uiInvalidDemandErrorHighlight", "uiInvalidDemandPass1ErrorHighlight", "uiInvalidDemandPass2ErrorHighlight",
                "uiInvalidDemandPass3ErrorHighlight", "uiDemandHighlightNumeric" })
                if (((GameObject)Get(station, highlight)).GetComponent<ErrorHighlight>() == null)
                    Engine.AddFilled<ErrorHighlight>((GameObject)Get(station, highlight));

            TextDatabase.Load();
            WorldView world = Object.FindObjectOfType<WorldView>();
            MissionData[] missions = ((GameData)Get(world, "gameData")).Missions;
            for (int i = 0; i < missions.Length; i++)
                MissionScreen(missions, i);
            var epilog = (GameObject)Get(Get(world, "finalScreen"), "uiEpilog");
            epilog.SetActive(false);
            CutScene(Engine.AddFilled<Epilogue>(epilog));

            GameSettings settings = WorldView.GameSettings;
            if (settings != null && settings.mode == GameSettings.Mode.Career && WorldView.LoadFilename == null && settings.missionIndex < missions.Length)
                hud.StartCoroutine(SetupUnlockScreen(missions, settings.missionIndex));
        }
    }

    static List<RewardItemData> Rewards(MissionData[] missions, int index) => index == 0 ? new List<RewardItemData>()
        : Features.Where(f => f.allowed(missions[index]) && !missions.Take(index).Any(f.allowed))
            .Select(f => Resources.Load<RewardItemData>("Rewards/" + f.name)).Where(r => r != null).ToList();

    /// The mission's screen prototype: its mission or unlock screen (when the mission allows something new), under the chapter's cut-scene.
    static void MissionScreen(MissionData[] missions, int index)
    {
        MissionData mission = missions[index];
        GameObject screen = mission.screenPrototype;
        if (screen.GetComponent<MissionScreen>() != null || screen.GetComponent<UnlockScreen>() != null)
            return;
        if (Rewards(missions, index).Count > 0)
            Engine.AddFilled<UnlockScreen>(screen);
        else
        {
            MissionScreen missionScreen = Engine.AddFilled<MissionScreen>(screen);
            ((Text)Get(missionScreen, "uiMissionConditionsText")).text = TextDatabase.Translate(mission.victoryCondition.targetText)
                .Replace("{current}", "0").Replace("{target}", mission.victoryCondition.GetTarget());
            ((Text)Get(missionScreen, "uiMissionInfoText")).text = TextDatabase.Translate(mission.MissionName);
        }

        GameObject cutScene = Child(screen, "CutScene");
        if (index == 0)
        {
            Prolog prolog = CutScene(Engine.AddFilled<Prolog>(cutScene));
            var chapterOne = (Chapter)Get(prolog, "chapterOnePrototype");
            GameObject template = chapterOne.gameObject;
            Object.DestroyImmediate(chapterOne);
            Set(prolog, "chapterOnePrototype", CutScene(Engine.AddFilled<ChapterTwoTxtTwoImg>(template)));
        }
        else if (index == 3)
            CutScene(Engine.AddFilled<ChapterFour>(cutScene));
        else
            CutScene(Engine.AddFilled<ChapterTwoTxtTwoImg>(cutScene));
    }

    /// The cut-scene's sounds, found by name.
    static T CutScene<T>(T chapter) where T : Chapter
    {
        var data = (ChapterData)Get(chapter, "data");
        var sounds = (CutsceneSounds)Get(chapter, "cutsceneSounds");
        foreach (string name in new[] { "anim_cutscene_appear", "anim_text_appear", "anim_ns_possitive" }.Concat(data.ambientSound).Concat(data.moodSound).Concat(data.soundEffect).Distinct())
            if (sounds.transform.Find(name) == null)
                Child(sounds, name, typeof(AudioSource));
        return chapter;
    }

    /// The unlock screen lists the rewards of its mission once the HUD has shown it.
    static IEnumerator SetupUnlockScreen(MissionData[] missions, int index)
    {
        for (int frame = 0; frame < 3; frame++)
        {
            yield return null;
            UnlockScreen unlock = Object.FindObjectOfType<UnlockScreen>();
            if (unlock != null)
            {
                unlock.Setup(Rewards(missions, index), missions[index].MissionName, "chapter." + (index + 1), index == 2);
                yield break;
            }
        }
    }
}
