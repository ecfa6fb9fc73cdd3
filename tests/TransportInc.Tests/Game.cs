using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the program as the host does, in a fresh data folder, and drives it with the host's commands.
static class Game
{
    /// The exceptions logged since the last start.
    public static readonly List<string> Exceptions = new List<string>();

    /// Starts as a new run of the program would: the menu's and achievements' statics as a new process holds them, in a fresh data folder unless one is given.
    public static string Start(string data = null)
    {
        // Every test runs in one process, so these statics would otherwise carry unlocks, progress
        // and the difficulty choice from one test into the next. This resets them to what a new
        // process holds, and test parallelization is off for the same reason.
        foreach (var (name, value) in new (string, object)[] { ("boot", true), ("setSteamLang", true), ("maxUnlockedMission", 0),
            ("unlockedFreePlay", false), ("unlockedGlobalRace", false), ("careerDifficulty", GameSettings.Difficulty.Normal) })
            typeof(MainMenu).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        MainMenu.CompletedMissions.Clear();
        // The binding is static too. A key rebound in one test would otherwise still be bound in
        // the next.
        KeyBindings.PausePlay = KeyBindings.DefaultPausePlay;
        foreach (string name in new[] { "initialized", "requestSent" })
            typeof(Achievements).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // With no folder given, each start gets its own folder, so no saves from other tests are
        // read. Passing a folder from an earlier start acts as a restart that keeps its saves.
        Engine.PersistentDataPath = data ?? Path.Combine(Path.GetTempPath(), "TransportIncTests", Guid.NewGuid().ToString("N"));
        Engine.Reset();
        Exceptions.Clear();
        // The handler is removed before it is added, so it stays subscribed once however often
        // Start runs. Otherwise each exception would be recorded once per start.
        Application.logMessageReceived -= Logged;
        Application.logMessageReceived += Logged;
        Host.Start();
        return Engine.PersistentDataPath;
    }

    /// Starts a free-play game on europe.map in the region, as the README's session does; returns the data folder.
    public static string StartFreePlay(string region = "Germany")
    {
        string data = Start();
        Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion " + region, "call MainMenu StartGame", "frames 5");
        return data;
    }

    static void Logged(string text, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
            Exceptions.Add(text);
    }

    public static Station City(string name) => World.Instance.Stations.First(s => s.Name == name);

    /// <summary>
    /// The commands run in order, and their outputs are joined in that order.
    /// </summary>
    public static string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));
}
