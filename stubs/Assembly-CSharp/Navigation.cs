// Stand-in for Oxygen Not Included's navigation (navigators, nav grids, path finder abilities, transition
// driver and layers, teleporters, door keys) and its worlds and rockets; not the game. No path finding:
// a target is reachable on the navigator's world, on its floor or, with ladders, at any height.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum NavType { Floor, Ladder, Tube, Teleport, Hover }

public class NavGrid
{
    public string id;
    public NavGrid(string id) { this.id = id; }
}

public class Pathfinding
{
    public static Pathfinding Instance;
    List<NavGrid> navGrids = new List<NavGrid> { new NavGrid("MinionNavGrid"), new NavGrid("RobotNavGrid") };
    public NavGrid GetNavGrid(string id) { return navGrids.Find(g => g.id == id); }
}

public class GridRestrictionSerializer
{
    public static GridRestrictionSerializer Instance;
    Dictionary<Tag, int> tagIds = new Dictionary<Tag, int>();

    public int GetTagId(Tag tag)
    {
        if (!tagIds.TryGetValue(tag, out int id)) tagIds[tag] = id = tagIds.Count + 1;
        return id;
    }
}

public class PathFinderAbilities
{
    protected Navigator navigator;
    public PathFinderAbilities(Navigator navigator) { this.navigator = navigator; }
    public virtual void Refresh(Navigator navigator) { }
}

/// <summary>A duplicant's abilities: its door keys, jet suit fuel and swimming.</summary>
public class MinionPathFinderAbilities : PathFinderAbilities
{
    int proxyID;
    int accessControlDefaultKey;
    bool out_of_fuel;
    bool hasSwimSkill;

    public MinionPathFinderAbilities(Navigator navigator) : base(navigator) { }

    public override void Refresh(Navigator navigator)
    {
        proxyID = navigator.GetComponent<MinionIdentity>().assignableProxy.GetInstanceID();
        accessControlDefaultKey = GridRestrictionSerializer.Instance.GetTagId("DuplicantMinion");
        out_of_fuel = navigator.HasTag("JetSuitOutOfFuel");
        hasSwimSkill = navigator.GetComponent<MinionResume>().HasPerk("CanSwim");
    }
}

public class Navigator : KMonoBehaviour
{
    public class ActiveTransition
    {
        public NavType start, end;
        public int x, y;
        public HashedString anim;
    }

    public string NavGridName;
    public HashSet<NavType> ValidNavTypes = new HashSet<NavType>();
    public PathFinderAbilities abilities;
    public TransitionDriver transitionDriver;
    public NavType CurrentNavType;
    public NavGrid NavGrid { get; private set; }

    protected override void OnPrefabInit()
    {
        NavGrid = Pathfinding.Instance.GetNavGrid(NavGridName);
        transitionDriver = new TransitionDriver(this);
        transitionDriver.overrideLayers.Add(new DoorTransitionLayer(this));
        transitionDriver.overrideLayers.Add(new TubeTransitionLayer(this));
        if (NavGridName == "MinionNavGrid") transitionDriver.overrideLayers.Add(new NavTeleportTransitionLayer(this));
    }

    protected override void OnSpawn()
    {
        abilities = NavGridName == "MinionNavGrid" ? new MinionPathFinderAbilities(this) : new PathFinderAbilities(this);
    }

    public void SimEveryTick(float dt)
    {
        abilities.Refresh(this);
    }

    public void BeginTransition(ActiveTransition transition) { transitionDriver.BeginTransition(this, transition); }

    /// <summary>Reachable on the navigator's world: on its own floor, or at any height with ladders.</summary>
    public bool CanReach(IApproachable approachable)
    {
        int x, y, myX, myY;
        Grid.CellToXY(approachable.GetCell(), out x, out y);
        Grid.CellToXY(Grid.PosToCell(gameObject), out myX, out myY);
        return NavGrid != null && ClusterManager.Instance.WorldIdAt(myX) == ClusterManager.Instance.WorldIdAt(x)
            && (y == myY || ValidNavTypes.Contains(NavType.Ladder));
    }
}

public class TransitionDriver
{
    public List<TransitionLayer> overrideLayers = new List<TransitionLayer>();
    public Navigator.ActiveTransition transition;
    public bool isComplete = true;
    Navigator navigator;

    public TransitionDriver(Navigator navigator) { this.navigator = navigator; }

    public void BeginTransition(Navigator navigator, Navigator.ActiveTransition transition)
    {
        this.transition = transition;
        isComplete = false;
        foreach (TransitionLayer layer in overrideLayers.ToArray()) layer.BeginTransition(navigator, transition);
    }

    /// <summary>The transition's anim has ended: layers end and the navigator takes the new nav type.</summary>
    public void OnAnimComplete(object data)
    {
        if (transition == null) return;
        foreach (TransitionLayer layer in overrideLayers.ToArray()) layer.EndTransition(navigator, transition);
        navigator.CurrentNavType = transition.end;
        transition = null;
        isComplete = true;
    }
}

public abstract class TransitionLayer
{
    protected Navigator navigator;
    protected TransitionLayer(Navigator navigator) { this.navigator = navigator; }
    public abstract void BeginTransition(Navigator navigator, Navigator.ActiveTransition transition);
    public abstract void EndTransition(Navigator navigator, Navigator.ActiveTransition transition);
}

public class DoorTransitionLayer : TransitionLayer
{
    public bool doorOpen;
    public DoorTransitionLayer(Navigator navigator) : base(navigator) { }
    public override void BeginTransition(Navigator navigator, Navigator.ActiveTransition transition) { doorOpen = true; }
    public override void EndTransition(Navigator navigator, Navigator.ActiveTransition transition) { doorOpen = false; }
}

public class TubeTransitionLayer : TransitionLayer
{
    public bool inTube;
    public TubeTransitionLayer(Navigator navigator) : base(navigator) { }

    public override void BeginTransition(Navigator navigator, Navigator.ActiveTransition transition)
    {
        inTube = transition.start == NavType.Tube || transition.end == NavType.Tube;
    }

    public override void EndTransition(Navigator navigator, Navigator.ActiveTransition transition) { inTube = transition.end == NavType.Tube; }
}

public class NavTeleportTransitionLayer : TransitionLayer
{
    public NavTeleporter teleporter;
    public NavTeleportTransitionLayer(Navigator navigator) : base(navigator) { }

    /// <summary>Entering a teleport: the teleporter at the transition's cell must admit the navigator.</summary>
    public override void BeginTransition(Navigator navigator, Navigator.ActiveTransition transition)
    {
        if (transition.end != NavType.Teleport) return;
        teleporter = NavTeleporter.At(Grid.XYToCell(transition.x, transition.y));
        teleporter.occupied = teleporter.IsEntitled(navigator);
    }

    public override void EndTransition(Navigator navigator, Navigator.ActiveTransition transition)
    {
        if (teleporter != null) teleporter.occupied = false;
        teleporter = null;
    }
}

public class NavTeleporter : KMonoBehaviour
{
    static readonly List<NavTeleporter> all = new List<NavTeleporter>();
    public bool occupied;

    protected override void OnSpawn() { all.Add(this); }
    protected override void OnCleanUp() { all.Remove(this); }

    public static NavTeleporter At(int cell) { return all.Find(t => Grid.PosToCell(t.gameObject) == cell); }

    public bool IsEntitled(Navigator navigator) { return navigator.GetComponent<MinionIdentity>() != null; }
}

public class WorldContainer
{
    public int id;
    public int minX, maxX;
}

public class ClusterManager
{
    public static ClusterManager Instance;
    public List<WorldContainer> worlds = new List<WorldContainer> { new WorldContainer { id = 0, minX = 0, maxX = 127 } };

    public WorldContainer CreateWorld(int minX, int maxX)
    {
        WorldContainer w = new WorldContainer { id = worlds.Count, minX = minX, maxX = maxX };
        worlds.Add(w);
        return w;
    }

    public int WorldIdAt(int x)
    {
        WorldContainer w = worlds.Find(c => x >= c.minX && x <= c.maxX);
        return w != null ? w.id : -1;
    }
}

public static class ClusterUtil
{
    public static int GetMyWorldId(GameObject go)
    {
        int x, y;
        Grid.CellToXY(Grid.PosToCell(go), out x, out y);
        return ClusterManager.Instance.WorldIdAt(x);
    }

    public static int GetMyWorldId(KMonoBehaviour cmp) { return GetMyWorldId(cmp.gameObject); }
}

public class CraftModuleInterface : KMonoBehaviour
{
    public WorldContainer interiorWorld;
    public WorldContainer GetInteriorWorld() { return interiorWorld; }
}

public class RocketModuleCluster : KMonoBehaviour
{
    public CraftModuleInterface CraftInterface;
}

public class Clustercraft : KMonoBehaviour
{
    public bool launchRequested, launched;

    public CraftModuleInterface ModuleInterface { get { return GetComponent<CraftModuleInterface>(); } }

    /// <summary>The player asks for a launch; a pilot at the control station then launches.</summary>
    public void RequestLaunch() { launchRequested = true; }

    public void Launch(bool automated = false) { launched = true; }
}

public abstract class ProcessCondition
{
    public enum Status { Failure, Warning, Ready }
    public abstract Status EvaluateCondition();
}

/// <summary>A passenger module's condition: a duplicant is assigned as pilot.</summary>
public class RequireAssignedPilot : ProcessCondition
{
    RocketModuleCluster module;
    public MinionIdentity assignedPilot;

    public RequireAssignedPilot(RocketModuleCluster module) { this.module = module; }

    public override Status EvaluateCondition() { return assignedPilot != null ? Status.Ready : Status.Failure; }
}

public class RocketControlStation : KMonoBehaviour
{
    public StatesInstance smi;

    protected override void OnSpawn() { smi = new StatesInstance(this); }

    public class StatesInstance
    {
        public RocketControlStation master;
        public float pilotSpeedMult = 1f;

        public StatesInstance(RocketControlStation master) { this.master = master; }

        /// <summary>A pilot with the advanced piloting perk flies faster.</summary>
        public void SetPilotSpeedMult(WorkerBase pilot)
        {
            pilotSpeedMult = pilot.GetComponent<MinionResume>().HasPerk("CanPilot2") ? 1.5f : 1f;
        }
    }
}

public class RocketControlStationLaunchWorkable : Workable
{
    public bool pilotSeated;

    protected override void OnStartWork(WorkerBase worker)
    {
        GetComponent<RocketControlStation>().smi.SetPilotSpeedMult(worker);
        pilotSeated = worker.GetComponent<MinionResume>().HasPerk("CanPilot1");
    }
}

public class RocketControlStationIdleWorkable : Workable
{
    public bool pilotSeated;

    protected override void OnStartWork(WorkerBase worker)
    {
        pilotSeated = worker.GetComponent<MinionResume>().HasPerk("CanPilot1");
    }
}
