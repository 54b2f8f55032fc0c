// The host's part, as the game does it: load the mod, start a game, spawn a Scout Rover, run the clock.
using System;
using HarmonyLib;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        new SuperRover.SuperRoverMod().OnLoad(new Harmony("SuperRover"));
        GameHost.StartGame();
        GameObject rover = GameHost.Spawn("ScoutRover", new Vector3(10f, 5f, 0f));
        GameHost.Run(5f);
        Console.WriteLine("Spawned " + rover.GetProperName() + "; " + GameHost.log.Count + " log lines.");
    }
}
