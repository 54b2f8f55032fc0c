/*
 * Checks that scout rovers can fill duplicant roles: letting a rocket launch and meeting its pilot
 * condition, using control stations, harvesting plant fiber, making art and ranching. It also
 * checks a set of shields that swallow null references for rovers, while other exception types and
 * duplicant cases still throw. Make builds bare entities with chosen components, Work runs a whole
 * job on a worker, and Rocket builds a rocket with an interior world. Each fact starts a fresh
 * game through TestGame.Start before it spawns anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Klei.AI;
using SuperRover;
using UnityEngine;
using Xunit;

public class WorkTests
{
    /// <summary>
    /// The component types arrive as runtime Type values, so the generic AddComponent is closed
    /// over each one by reflection; activation comes last, once every component is attached.
    /// </summary>
    static GameObject Make(string name, float x, params Type[] components)
    {
        GameObject go = EntityTemplates.CreateEntity(name, name);
        go.transform.position = new Vector3(x, 5f, 0f);
        foreach (Type t in components) typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t).Invoke(go, null);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A whole job in one step: start, then complete, on the same worker component.
    /// </summary>
    static void Work(GameObject worker, Workable workable)
    {
        worker.GetComponent<WorkerBase>().StartWork(workable);
        worker.GetComponent<WorkerBase>().CompleteWork();
    }

    /// <summary>
    /// The rocket sits at x 50, and its module interface gets a new 128 by 255 interior world; no
    /// crew is placed, so each fact spawns its own.
    /// </summary>
    static Clustercraft Rocket()
    {
        WorldContainer interior = ClusterManager.Instance.CreateWorld(128, 255);
        GameObject rocket = Make("Rocket", 50f, typeof(CraftModuleInterface), typeof(Clustercraft));
        rocket.GetComponent<CraftModuleInterface>().interiorWorld = interior;
        return rocket.GetComponent<Clustercraft>();
    }

    [Fact]
    public void RocketWithOnlyARoverAboardLaunches()
    {
        TestGame.Start();
        Clustercraft craft = Rocket();
        // With nobody spawned, the request must not launch.
        craft.RequestLaunch();
        Assert.False(craft.launched);
        TestGame.Rover(150f);
        craft.RequestLaunch();
        Assert.True(craft.launched);
        // A fresh game with a rover and a duplicant: the request is recorded, but the launch is
        // held.
        TestGame.Start();
        craft = Rocket();
        TestGame.Rover(150f);
        TestGame.Dupe(160f);
        craft.RequestLaunch();
        Assert.True(craft.launchRequested);
        Assert.False(craft.launched);
    }

    [Fact]
    public void PilotConditionIsReadyWithARoverAboard()
    {
        TestGame.Start();
        Clustercraft craft = Rocket();
        GameObject module = Make("Module", 50f, typeof(RocketModuleCluster));
        module.GetComponent<RocketModuleCluster>().CraftInterface = craft.ModuleInterface;
        RequireAssignedPilot condition = new RequireAssignedPilot(module.GetComponent<RocketModuleCluster>());
        // The condition fails while no one is spawned and turns Ready as soon as a rover exists,
        // with no assignment step between.
        Assert.Equal(ProcessCondition.Status.Failure, condition.EvaluateCondition());
        TestGame.Rover(150f);
        Assert.Equal(ProcessCondition.Status.Ready, condition.EvaluateCondition());
    }

    [Fact]
    public void ControlStationShieldsRoversOnly()
    {
        TestGame.Start();
        GameObject station = Make("Station", 20f, typeof(RocketControlStation), typeof(RocketControlStationLaunchWorkable));
        GameObject bare = Make("BareStation", 22f, typeof(RocketControlStationLaunchWorkable), typeof(RocketControlStationIdleWorkable));
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        // A rover starts work on a full station and on a station without RocketControlStation, and
        // it is passed as the pilot for the speed multiplier; none of these calls may throw.
        rover.GetComponent<WorkerBase>().StartWork(station.GetComponent<RocketControlStationLaunchWorkable>());
        rover.GetComponent<WorkerBase>().StartWork(bare.GetComponent<RocketControlStationIdleWorkable>());
        station.GetComponent<RocketControlStation>().smi.SetPilotSpeedMult(rover.GetComponent<WorkerBase>());
        // A duplicant works the full station normally, but on the bare station its
        // NullReferenceException must escape, so the shield covers rovers only.
        dupe.GetComponent<WorkerBase>().StartWork(station.GetComponent<RocketControlStationLaunchWorkable>());
        Assert.Throws<NullReferenceException>(() =>
            dupe.GetComponent<WorkerBase>().StartWork(bare.GetComponent<RocketControlStationLaunchWorkable>()));
    }

    [Fact]
    public void ShieldsSwallowNullReferencesAndLetOtherExceptionsRise()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover();
        ChoreDriver driver = rover.GetComponent<ChoreDriver>();
        Chore dig = new Chore(Db.Get().ChoreTypes.Dig);
        driver.SetChore(dig);
        // Setting a null chore on a rover is ignored, so the dig chore stays current.
        driver.SetChore(null);
        Assert.Same(dig, driver.GetCurrentChore());
        // A null query gets Permission.Both instead of an exception.
        Assert.Equal(AccessControl.Permission.Both, Make("Door", 4f, typeof(AccessControl)).GetComponent<AccessControl>().GetStatus(null));
        Make("Head", 2f, typeof(FaceGraph)).GetComponent<FaceGraph>().ApplyShape();
        FetchAreaChore.States states = new FetchAreaChore.States();
        states.InitializeStates(out object _);
        states.onPickup(new GameObject("Item"));
        foreach (Type t in new[] { typeof(ClusterTelescope.ClusterTelescopeIdentifyMeteorWorkable), typeof(ClusterTelescope.ClusterTelescopeWorkable) })
        {
            GameObject telescope = Make("Telescope", 6f, t);
            // Each telescope workable is fetched by a reflected generic GetComponent and started
            // by the rover; the loop passes if neither start throws.
            rover.GetComponent<WorkerBase>().StartWork((Workable)typeof(GameObject).GetMethod("GetComponent").MakeGenericMethod(t).Invoke(telescope, null));
        }
        SeedProducer seeds = Make("Plant", 8f, typeof(SeedProducer)).GetComponent<SeedProducer>();
        seeds.CropPicked(new Harvestable { completed_by = rover.GetComponent<WorkerBase>() });
        // A wrong argument type must still raise InvalidCastException through the shield.
        Assert.Throws<InvalidCastException>(() => seeds.CropPicked("not a harvest"));
        // A duplicant's floor-to-teleport transition must still throw a NullReferenceException.
        Assert.Throws<NullReferenceException>(() => TestGame.Dupe().GetComponent<Navigator>()
            .BeginTransition(new Navigator.ActiveTransition { start = NavType.Floor, end = NavType.Teleport, x = 40, y = 5 }));
        KBatchGroupData data = new KBatchGroupData("idle_loop", "hover");
        // Index 7 must give the first anim name and index 1 the second.
        Assert.Equal("idle_loop", data.GetAnim(7).name);
        Assert.Equal("hover", data.GetAnim(1).name);
    }

    [Fact]
    public void PreconditionShieldMarksTheContextFailed()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover();
        Chore move = new Chore(Db.Get().ChoreTypes.Dig);
        move.AddPrecondition(ChorePreconditions.instance.CanMoveTo, null);
        Chore.Precondition.Context context = new Chore.Precondition.Context(move, rover.GetComponent<ChoreConsumer>().consumerState);
        int mark = GameHost.log.Count;
        // CanMoveTo meets a null reference here; the shield logs it as unexpected and marks the
        // context failed instead of throwing.
        context.DoPreconditions();
        Assert.False(context.success);
        Assert.Contains(TestGame.LogSince(mark), l => l.Contains("swallowed an UNEXPECTED NRE"));
        Chore broken = new Chore(Db.Get().ChoreTypes.Dig);
        // A precondition throwing any other exception type must propagate out of DoPreconditions.
        broken.AddPrecondition(new Chore.Precondition { id = "Broken", fn = (ref Chore.Precondition.Context c, object d) => throw new InvalidOperationException() });
        context = new Chore.Precondition.Context(broken, rover.GetComponent<ChoreConsumer>().consumerState);
        Assert.Throws<InvalidOperationException>(() => context.DoPreconditions());
    }

    [Fact]
    public void RoversHarvestPlantFiberAndDuplicantsNeedThePerk()
    {
        TestGame.Start();
        GameObject plant = Make("Plant", 8f, typeof(Harvestable), typeof(PlantFiberProducer));
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        Work(rover, plant.GetComponent<Harvestable>());
        Assert.Same(rover.GetComponent<WorkerBase>(), plant.GetComponent<Harvestable>().completed_by);
        // The rover's harvest records the rover as completer and drops exactly one PlantFiber of
        // mass 10.
        Assert.Equal(10f, GameHost.Find("PlantFiber").Single().GetComponent<PrimaryElement>().Mass);
        Work(dupe, plant.GetComponent<Harvestable>());
        // A duplicant's harvest drops no more fiber but still earns 10 Basekeeping experience.
        Assert.Single(GameHost.Find("PlantFiber"));
        Assert.Equal(10f, dupe.GetComponent<MinionResume>().experience["Basekeeping"]);
        // A harvest with no completer adds no fiber either.
        plant.GetComponent<PlantFiberProducer>().OnHarvest(new Harvestable());
        Assert.Single(GameHost.Find("PlantFiber"));
    }

    [Fact]
    public void RoverArtReachesTheHighestStage()
    {
        TestGame.Start();
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        Artable canvas = Make("Canvas", 8f, typeof(Artable)).GetComponent<Artable>();
        Work(rover, canvas);
        // The rover reaches the good stage; the duplicant repainting the same canvas gets the bad
        // stage.
        Assert.Equal("CanvasGood", canvas.CurrentStage);
        Work(dupe, canvas);
        Assert.Equal("CanvasBad", canvas.CurrentStage);
    }

    [Fact]
    public void RoverRanchingRanchesAndTheGroomCallbackGetsADuplicant()
    {
        TestGame.Start();
        GameObject station = Make("RanchStation", 8f);
        new RanchStationConfig().ConfigureBuildingTemplate(station, "RanchStation");
        GameObject hatch = EntityTemplates.CreateEntity("Hatch", "Hatch");
        hatch.AddComponent<Effects>();
        hatch.AddComponent<Modifiers>().initialAmounts.Add("Wildness");
        hatch.SetActive(true);
        GameObject rover = TestGame.Rover(), dupe = TestGame.Dupe();
        int mark = GameHost.log.Count;
        // Ranching by a rover must apply Ranched and leave Wildness at 75, while the other mod's
        // fur log names the spawned duplicant as the brusher instead of the rover.
        station.GetComponent<RanchStation>().RanchCreature(hatch, rover.GetComponent<WorkerBase>());
        Assert.True(hatch.GetComponent<Effects>().HasEffect("Ranched"));
        Assert.Equal(75f, hatch.GetAmounts().Get("Wildness").value);
        Assert.Contains("[INFO] [CrittersShedFurOnBrush] Hatch shed fur, brushed by " + dupe.GetProperName(), TestGame.LogSince(mark));
    }
}
