/*
 * Starts a game and checks how the mod loads. The mod's loading line must be logged, no log line
 * may mention CRITICAL or "not hooked", and Harmony must report each listed target method as
 * patched.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadingPatchesEveryTargetWithoutCriticalError()
    {
        TestGame.Start();
        Assert.Contains(GameHost.log, l => l.Contains("[SuperRover] Mod Loading (B82, 2026-10-13)."));
        Assert.DoesNotContain(GameHost.log, l => l.Contains("CRITICAL") || l.Contains("not hooked"));
        // Each patched method is keyed as its declaring type's short name, a dot, and the method
        // name. A nested type therefore matches by its own name, as in Context.DoPreconditions,
        // and a constructor appears as .ctor.
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        foreach (string target in new[] { "Game.OnPrefabInit", "Db.Initialize", "ChorePreconditions..ctor", "Navigator.SimEveryTick",
            "TableScreen.RefreshRows", "TableScreen.SortRows", "Workable.CompleteWork", "Artable.OnCompleteWork",
            "RocketControlStationLaunchWorkable.OnStartWork", "RocketControlStationIdleWorkable.OnStartWork",
            "StatesInstance.SetPilotSpeedMult", "<>c.<ConfigureBuildingTemplate>b__0_0", "States.<InitializeStates>b__2_0",
            "<>c.<Postfix>b__0_0", "Def.GetUISprite", "Assets.GetSprite", "ComplexRecipe.GetUIIcon", "ChoreDriver.CanPreemptCB",
            "Context.DoPreconditions", "AccessControl.GetStatus", "SeedProducer.CropPicked",
            "ClusterTelescopeIdentifyMeteorWorkable.OnWorkableEvent", "ClusterTelescopeWorkable.OnWorkableEvent",
            "FaceGraph.ApplyShape", "NavTeleporter.IsEntitled", "Clustercraft.RequestLaunch", "RequireAssignedPilot.EvaluateCondition",
            "TubeTransitionLayer.BeginTransition", "TubeTransitionLayer.EndTransition", "NavTeleportTransitionLayer.BeginTransition",
            "NavTeleportTransitionLayer.EndTransition", "DoorTransitionLayer.BeginTransition", "DoorTransitionLayer.EndTransition" })
            Assert.Contains(target, patched);
    }
}
