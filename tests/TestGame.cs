using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using SuperRover;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the mods once per run (the other mod first, as a player's mod list might), and starts games.</summary>
public static class TestGame
{
    /// <summary>
    /// config.json and srdebug.flag live beside the mod's assembly.
    /// </summary>
    public static readonly string ModDir = Path.GetDirectoryName(typeof(SuperRoverMod).Assembly.Location);

    static TestGame()
    {
        // CrittersShedFurOnBrush loads first. The ranching test reads its log line.
        GameHost.LoadMod(typeof(CrittersShedFurOnBrush.Mod), "CrittersShedFurOnBrush");
        GameHost.LoadMod(typeof(SuperRoverMod), "SuperRover");
    }

    /// <summary>Starts a new session and game with the given config.json (null: none) and the debug flag off.</summary>
    public static void Start(string configJson = null, bool spacedOut = true)
    {
        string config = Path.Combine(ModDir, "config.json");
        // The file is written or removed before Config.Reset, so each game reads only this test's
        // config.
        if (configJson == null) File.Delete(config); else File.WriteAllText(config, configJson);
        File.Delete(Path.Combine(ModDir, "srdebug.flag"));
        // These static fields outlive a single game. Resetting them, and running tests one at a
        // time, keeps tests from affecting each other.
        Traverse.Create(typeof(RoverDiagnostics)).Field("diagState").SetValue(-1);
        Config.Reset();
        Traverse.Create(typeof(ModUtil_Registration)).Field("sessionRegistered").SetValue(false);
        GameHost.activeDlcs.Clear();
        if (spacedOut) GameHost.activeDlcs.Add(DlcManager.EXPANSION1_ID);
        GameHost.StartGame();
    }

    /// <summary>
    /// Rovers and duplicants stand at y = 5, like the kits.
    /// </summary>
    public static GameObject Rover(float x = 10f) { return GameHost.Spawn("ScoutRover", new Vector3(x, 5f, 0f)); }
    public static GameObject Dupe(float x = 12f) { return GameHost.Spawn(MinionConfig.ID, new Vector3(x, 5f, 0f)); }

    /// <summary>Log lines written since the mark.</summary>
    public static List<string> LogSince(int mark) { return GameHost.log.GetRange(mark, GameHost.log.Count - mark); }
}
