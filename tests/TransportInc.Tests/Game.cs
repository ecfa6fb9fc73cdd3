using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the program as the host does, in a fresh data folder, and drives it with the host's commands.
static class Game
{
    public static string Start()
    {
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "TransportIncTests", Guid.NewGuid().ToString("N"));
        Engine.Reset();
        Host.Start();
        return Engine.PersistentDataPath;
    }

    public static string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));
}
