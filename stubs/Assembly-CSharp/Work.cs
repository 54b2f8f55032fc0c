// Stand-in for Oxygen Not Included's work (workers, workables, art, harvest, seeds, telescopes, ranching,
// access control, faces, fetch chores) and assignables; not the game. Where the game reads a duplicant's
// MinionResume without a check, so does this, and a rover (which has none) meets a NullReferenceException.
using System;
using System.Collections.Generic;
using Klei.AI;
using UnityEngine;

public class WorkerBase : KMonoBehaviour
{
    public Workable workable;

    public void StartWork(Workable target)
    {
        workable = target;
        target.StartWork(this);
    }

    public void CompleteWork()
    {
        Workable target = workable;
        workable = null;
        target.CompleteWork(this);
    }
}

public class Workable : KMonoBehaviour
{
    public enum WorkableEvent { WorkStarted, WorkCompleted, WorkStopped }

    public WorkerBase worker;
    public string skillExperienceSkillGroup = "Basekeeping";
    public float workTime = 10f;
    public event System.Action<Workable, WorkableEvent> OnWorkableEventCB;

    public void StartWork(WorkerBase worker)
    {
        this.worker = worker;
        OnStartWork(worker);
        OnWorkableEventCB?.Invoke(this, WorkableEvent.WorkStarted);
    }

    /// <summary>The worker gains experience, then the work completes.</summary>
    public void CompleteWork(WorkerBase worker)
    {
        worker.GetComponent<MinionResume>().AddExperienceWithAptitude(skillExperienceSkillGroup, workTime, 1f);
        OnCompleteWork(worker);
        OnWorkableEventCB?.Invoke(this, WorkableEvent.WorkCompleted);
        this.worker = null;
    }

    protected virtual void OnStartWork(WorkerBase worker) { }
    protected virtual void OnCompleteWork(WorkerBase worker) { }
}

public class Artable : Workable
{
    public string CurrentStage = "Default";
    public string userChosenTargetStage;

    /// <summary>The stage follows the artist's skill: none, the first art perk, or both.</summary>
    protected override void OnCompleteWork(WorkerBase worker)
    {
        List<Database.ArtableStage> stages = Db.Get().ArtableStages.GetPrefabStages(GetComponent<KPrefabID>().PrefabID());
        string stage = userChosenTargetStage;
        if (string.IsNullOrEmpty(stage))
        {
            MinionResume resume = worker.GetComponent<MinionResume>();
            int skill = resume == null ? -1 : (resume.HasPerk("CanArtOkay") ? 1 : 0) + (resume.HasPerk("CanArtGreat") ? 1 : 0);
            stage = stages[skill].id;
        }
        CurrentStage = stage;
        userChosenTargetStage = null;
    }
}

public class Harvestable : Workable
{
    public WorkerBase completed_by;

    protected override void OnCompleteWork(WorkerBase worker)
    {
        completed_by = worker;
        Trigger(1272413801, this);
    }
}

public class PlantFiberProducer : KMonoBehaviour
{
    public float amount = 10f;

    protected override void OnSpawn() { Subscribe(1272413801, OnHarvest); }

    /// <summary>A harvester with the plant-fiber perk also gets plant fiber.</summary>
    public void OnHarvest(object obj)
    {
        Harvestable harvestable = obj as Harvestable;
        if (harvestable.completed_by.GetComponent<MinionResume>().HasPerk("CanSalvagePlantFiber")) SpawnPlantFiber();
    }

    void SpawnPlantFiber()
    {
        GameObject go = GameUtil.KInstantiate(Assets.GetPrefab(PlantFiberConfig.ID), transform.position, Grid.SceneLayer.Ore);
        go.GetComponent<PrimaryElement>().Mass = amount;
        go.SetActive(true);
    }
}

public class SeedProducer : KMonoBehaviour
{
    public int seedsProduced;

    protected override void OnSpawn() { Subscribe(1272413801, CropPicked); }

    /// <summary>A farmer with the seed perk gets a seed from each crop.</summary>
    public void CropPicked(object data)
    {
        Harvestable harvestable = (Harvestable)data;
        if (harvestable.completed_by.GetComponent<MinionResume>().HasPerk("CanGetSeeds")) seedsProduced++;
    }
}

public class AccessControl : KMonoBehaviour
{
    public enum Permission { Both, GoLeft, GoRight, Neither }
    public Dictionary<Tag, Permission> savedPermissions = new Dictionary<Tag, Permission>();
    public Permission DefaultPermission = Permission.Both;

    public Permission GetStatus(KPrefabID kpid)
    {
        return savedPermissions.TryGetValue(kpid.PrefabTag, out Permission p) ? p : DefaultPermission;
    }
}

public class ClusterTelescope : KMonoBehaviour
{
    public class ClusterTelescopeWorkable : Workable
    {
        public float efficiency;

        protected override void OnSpawn() { OnWorkableEventCB += OnWorkableEvent; }

        void OnWorkableEvent(Workable workable, WorkableEvent ev)
        {
            if (ev == WorkableEvent.WorkStarted)
                efficiency = worker.GetComponent<MinionResume>().HasPerk("CanUseClusterTelescope") ? 1f : 0.5f;
        }
    }

    public class ClusterTelescopeIdentifyMeteorWorkable : Workable
    {
        public float efficiency;

        protected override void OnSpawn() { OnWorkableEventCB += OnWorkableEvent; }

        void OnWorkableEvent(Workable workable, WorkableEvent ev)
        {
            if (ev == WorkableEvent.WorkStarted)
                efficiency = worker.GetComponent<MinionResume>().HasPerk("CanUseClusterTelescope") ? 1f : 0.5f;
        }
    }
}

public class FaceGraph : KMonoBehaviour
{
    public HashedString expression = "idle_loop";

    /// <summary>Shows the current expression on the head.</summary>
    public void ApplyShape() { GetComponent<KBatchedAnimController>().Play(expression, KAnim.PlayMode.Loop); }
}

public class KBatchedAnimTracker : KMonoBehaviour
{
    public bool forceAlwaysVisible;
}

public class FetchAreaChore : Chore
{
    public FetchAreaChore(ChoreType chore_type) : base(chore_type) { }

    public class StatesInstance { }

    public class States : GameStateMachine<States, StatesInstance, FetchAreaChore>
    {
        public bool trackerAlwaysVisible = true;
        public System.Action<GameObject> onPickup;

        /// <summary>
        /// Builds no states, only the pickup callback, and leaves the default state null; the
        /// game's chore builds its full state tree here.
        /// </summary>
        public override void InitializeStates(out object default_state)
        {
            default_state = null;
            onPickup = delegate (GameObject item) { item.GetComponent<KBatchedAnimTracker>().forceAlwaysVisible = trackerAlwaysVisible; };
        }
    }
}

public class RanchStation : KMonoBehaviour
{
    public System.Action<GameObject, WorkerBase> OnRanchCompleteCb;

    public void RanchCreature(GameObject creature_go, WorkerBase rancher_wb) { OnRanchCompleteCb(creature_go, rancher_wb); }
}

public class RanchStationConfig
{
    public void ConfigureBuildingTemplate(GameObject go, Tag prefab_tag)
    {
        go.AddOrGet<RanchStation>().OnRanchCompleteCb = delegate (GameObject creature_go, WorkerBase rancher_wb)
        {
            rancher_wb.GetComponent<MinionResume>().AddExperienceWithAptitude("Ranching", 10f, 1f);
            creature_go.GetComponent<Effects>().Add("Ranched", true);
            creature_go.GetAmounts().Get("Wildness").ApplyDelta(-25f);
        };
    }
}

public class Schedule
{
    public string name;
    public Schedule(string name) { this.name = name; }
}

public class Schedulable : KMonoBehaviour
{
    Schedule schedule = new Schedule("Default Schedule");
    /// <summary>
    /// Each component holds its own fixed schedule, while in the game the schedule comes from the
    /// colony's ScheduleManager.
    /// </summary>
    public Schedule GetSchedule() { return schedule; }
}

public class Ownables : KMonoBehaviour { }

public class Assignables : KMonoBehaviour { }

public interface IAssignableIdentity
{
    string GetProperName();
    List<Ownables> GetOwners();
    Ownables GetSoleOwner();
    bool IsNull();
    bool HasOwner(Assignables owner);
    int NumOwners();
}

/// <summary>The identity a duplicant's owned items and Jobs row are bound to.</summary>
public class MinionAssignablesProxy : KMonoBehaviour, IAssignableIdentity
{
    public IAssignableIdentity target;
    GameObject targetGO;

    public void SetTarget(IAssignableIdentity target, GameObject targetGO)
    {
        this.target = target;
        this.targetGO = targetGO;
    }

    public GameObject GetTargetGameObject() { return targetGO; }

    protected override void OnPrefabInit() { }
    protected override void OnSpawn() { Components.MinionAssignablesProxy.Add(this); }
    protected override void OnCleanUp() { Components.MinionAssignablesProxy.Remove(this); }

    public string GetProperName() { return targetGO != null ? targetGO.GetProperName() : ""; }
    public List<Ownables> GetOwners() { return new List<Ownables> { GetSoleOwner() }; }
    public Ownables GetSoleOwner() { return GetComponent<Ownables>(); }
    public bool IsNull() { return this == null; }
    public bool HasOwner(Assignables owner) { return false; }
    public int NumOwners() { return 1; }
}

/// <summary>The identity a robot's Jobs row is bound to.</summary>
public class RobotAssignablesProxy : MinionAssignablesProxy
{
    public Tag PrefabID { get { return GetTargetGameObject().GetComponent<KPrefabID>().PrefabTag; } }
}
