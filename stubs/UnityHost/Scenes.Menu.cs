// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] TutorialPages = new[] { "Welcome", "Tutorial10", "Tutorial11", "TutorialChangePrice", "TutorialCountryLicence", "TutorialDrivers1",
        "TutorialDrivers2", "TutorialFeedback", "TutorialManagers", "TutorialOverhaul", "TutorialOverhaulOpenDepot", "TutorialSelectVehicleForPriceChange" }
        .Concat(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 12, 13, 14, 15, 16 }.SelectMany(n => Enumerable.Range(0, 4).Select(i => "Tutorial" + n + "_" + i))).ToArray();

    static void Menu(string scene)
    {
        if (scene == "MainMenu")
        {
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            Hide(menu, "uiFreeModeDialog", "uiGlobalRaceModeDialog", "uiFreeModeSettings", "uiGlobalModeSettings", "uiCareerMissionList",
                "uiCareerDifficultyScreen", "uiCareerDifficultyChange", "uiResetCareerMessageBox", "uiLoading");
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
            UnityEventTools.AddPersistentListener(((GameObject)Get(tutorial, "uiOk")).AddComponent<IconButton>().onClick, tutorial.Ok);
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

            WorldView world = Object.FindObjectOfType<WorldView>();
            MissionData[] missions = ((GameData)Get(world, "gameData")).Missions;
            for (int i = 0; i < missions.Length; i++)
                MissionScreen(missions, i);
            var epilog = (GameObject)Get(Get(world, "finalScreen"), "uiEpilog");
            epilog.SetActive(false);
            CutScene(Engine.AddFilled<Epilogue>(epilog));
        }
    }

    /// The mission's screen prototype: its mission or unlock screen (when the mission allows something new), under the chapter's cut-scene.
    static void MissionScreen(MissionData[] missions, int index)
    {
        MissionData mission = missions[index];
        GameObject screen = mission.screenPrototype;
        if (screen.GetComponent<MissionScreen>() != null || screen.GetComponent<UnlockScreen>() != null)
            return;
        if (mission.rewards.Count > 0)
        {
            UnlockScreen unlock = Engine.AddFilled<UnlockScreen>(screen);
            var reward = (RewardItem)Get(unlock, "rewardItemPrototype");
            UnityEventTools.AddPersistentListener(reward.gameObject.AddComponent<Button>().onClick, reward.ItemSelected);
            UnityEventTools.AddPersistentListener(Child(screen, "Continue", typeof(Button)).GetComponent<Button>().onClick, unlock.ContinueCarreer);
        }
        else
        {
            MissionScreen missionScreen = Engine.AddFilled<MissionScreen>(screen);
            Hide(missionScreen, "uiNextButton");
            Wire(missionScreen, "uiNextButton", "LaunchGameFromMission");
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
}
