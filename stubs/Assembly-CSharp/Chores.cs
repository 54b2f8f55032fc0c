// Stand-in for Oxygen Not Included's chore system (chores, preconditions, consumers, drivers),
// duplicants, robots and their brains; not the game. Plain checks, as the game's own are named.
using System;
using System.Collections.Generic;
using Klei.AI;
using UnityEngine;

public class PriorityScreen
{
    public enum PriorityClass { idle = -1, basic = 0, high = 1, personalNeeds = 2, topPriority = 3, compulsory = 4 }
}

public struct PrioritySetting
{
    public PriorityScreen.PriorityClass priority_class;
    public int priority_value;
    public PrioritySetting(PriorityScreen.PriorityClass priority_class, int priority_value = 5)
    {
        this.priority_class = priority_class;
        this.priority_value = priority_value;
    }
}

public interface IApproachable
{
    int GetCell();
}

public class Chore
{
    public struct PreconditionInstance
    {
        public Precondition condition;
        public object data;
    }

    public delegate bool PreconditionFn(ref Precondition.Context context, object data);

    public struct Precondition
    {
        public string id;
        public PreconditionFn fn;

        public struct Context
        {
            public Chore chore;
            public ChoreConsumerState consumerState;
            public ChoreType choreTypeForPermission;
            public int failedPreconditionId;
            public bool success;

            public Context(Chore chore, ChoreConsumerState consumer_state)
            {
                this.chore = chore;
                consumerState = consumer_state;
                choreTypeForPermission = chore.choreType;
                failedPreconditionId = -1;
                success = false;
            }

            /// <summary>Runs the chore's preconditions in order; records success or the first failure.</summary>
            public void DoPreconditions()
            {
                success = true;
                failedPreconditionId = -1;
                List<PreconditionInstance> list = chore.GetPreconditions();
                for (int i = 0; i < list.Count; i++)
                    if (!list[i].condition.fn(ref this, list[i].data))
                    {
                        success = false;
                        failedPreconditionId = i;
                        return;
                    }
            }
        }
    }

    public ChoreType choreType;
    public PrioritySetting masterPriority;
    public GameObject target;
    List<PreconditionInstance> preconditions = new List<PreconditionInstance>();

    public Chore(ChoreType chore_type, GameObject target = null, PriorityScreen.PriorityClass priority_class = PriorityScreen.PriorityClass.basic)
    {
        choreType = chore_type;
        this.target = target;
        masterPriority = new PrioritySetting(priority_class);
        AddPrecondition(ChorePreconditions.instance.IsPermitted);
    }

    public void AddPrecondition(Precondition precondition, object data = null)
    {
        preconditions.Add(new PreconditionInstance { condition = precondition, data = data });
    }

    public List<PreconditionInstance> GetPreconditions() { return preconditions; }
}

public class ChorePreconditions
{
    /// <summary>
    /// In this stub, ChorePreconditions.instance is a plain static field that stays null until
    /// something assigns it, so the Chore constructor throws when it reads instance.IsPermitted
    /// before then. In the game, ChorePreconditions.instance is a property that creates the shared
    /// set on first use.
    /// </summary>
    public static ChorePreconditions instance;
    public Chore.Precondition HasSkillPerk, IsMinion, IsNotARobot, IsNotABionic, IsPermitted, CanMoveTo;

    public ChorePreconditions()
    {
        HasSkillPerk = new Chore.Precondition { id = "HasSkillPerk", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            return c.consumerState.resume != null && c.consumerState.resume.HasPerk(data as string);
        } };
        IsMinion = new Chore.Precondition { id = "IsMinion", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            return c.consumerState.resume != null;
        } };
        IsNotARobot = new Chore.Precondition { id = "IsNotARobot", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            return !c.consumerState.prefabid.HasTag(GameTags.Robot);
        } };
        IsNotABionic = new Chore.Precondition { id = "IsNotABionic", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            return !c.consumerState.prefabid.HasTag(GameTags.BionicMinion);
        } };
        IsPermitted = new Chore.Precondition { id = "IsPermitted", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            ChoreType type = c.choreTypeForPermission ?? c.chore.choreType;
            if (type.groups == null || type.groups.Length == 0) return true;
            foreach (ChoreGroup g in type.groups)
                if (c.consumerState.consumer.IsPermittedByUser(g) && !c.consumerState.consumer.IsChoreGroupDisabled(g)) return true;
            return false;
        } };
        CanMoveTo = new Chore.Precondition { id = "CanMoveTo", fn = delegate (ref Chore.Precondition.Context c, object data)
        {
            return c.consumerState.navigator.CanReach((IApproachable)data);
        } };
    }
}

public class ChoreConsumerState
{
    public KPrefabID prefabid;
    public ChoreConsumer consumer;
    public MinionResume resume;
    public Navigator navigator;
    public GameObject gameObject;

    public ChoreConsumerState(ChoreConsumer consumer)
    {
        this.consumer = consumer;
        gameObject = consumer.gameObject;
        prefabid = consumer.GetComponent<KPrefabID>();
        resume = consumer.GetComponent<MinionResume>();
        navigator = consumer.GetComponent<Navigator>();
    }
}

public interface IPersonalPriorityManager
{
    int GetAssociatedSkillLevel(ChoreGroup group);
    int GetPersonalPriority(ChoreGroup group);
    void SetPersonalPriority(ChoreGroup group, int value);
    bool IsChoreGroupDisabled(ChoreGroup group);
    void ResetPersonalPriorities();
}

public class ChoreConsumer : KMonoBehaviour, IPersonalPriorityManager
{
    public const int DEFAULT_PERSONAL_CHORE_PRIORITY = 3;

    public class PreconditionSnapshot
    {
        public List<Chore.Precondition.Context> succeededContexts = new List<Chore.Precondition.Context>();
        public List<Chore.Precondition.Context> failedContexts = new List<Chore.Precondition.Context>();
    }

    public ChoreConsumerState consumerState;
    Dictionary<string, int> choreGroupPriorities = new Dictionary<string, int>();
    PreconditionSnapshot lastSnapshot = new PreconditionSnapshot();

    protected override void OnSpawn() { consumerState = new ChoreConsumerState(this); }

    /// <summary>Checks each chore's preconditions, keeps the snapshot, and answers the best chore that passed.</summary>
    public Chore FindNextChore(List<Chore> chores)
    {
        PreconditionSnapshot snapshot = new PreconditionSnapshot();
        Chore best = null;
        foreach (Chore chore in chores)
        {
            Chore.Precondition.Context context = new Chore.Precondition.Context(chore, consumerState);
            context.DoPreconditions();
            (context.success ? snapshot.succeededContexts : snapshot.failedContexts).Add(context);
            if (context.success && (best == null || chore.masterPriority.priority_class > best.masterPriority.priority_class))
                best = chore;
        }
        lastSnapshot = snapshot;
        return best;
    }

    public PreconditionSnapshot GetLastPreconditionSnapshot() { return lastSnapshot; }

    public int GetPersonalPriority(ChoreGroup group)
    {
        return choreGroupPriorities.TryGetValue(group.Id, out int p) ? p : DEFAULT_PERSONAL_CHORE_PRIORITY;
    }

    public void SetPersonalPriority(ChoreGroup group, int value) { choreGroupPriorities[group.Id] = value; }
    public void ResetPersonalPriorities() { choreGroupPriorities.Clear(); }
    public bool IsPermittedByUser(ChoreGroup chore_group) { return GetPersonalPriority(chore_group) != 0; }

    public bool IsChoreGroupDisabled(ChoreGroup chore_group)
    {
        Traits traits = GetComponent<Traits>();
        return traits != null && traits.IsChoreGroupDisabled(chore_group, out Trait _);
    }

    public int GetAssociatedSkillLevel(ChoreGroup group)
    {
        return (int)gameObject.GetAttributes().GetValue(group.attribute.Id);
    }
}

public class ChoreDriver : KMonoBehaviour
{
    Chore currentChore;

    public Chore GetCurrentChore() { return currentChore; }

    /// <summary>Takes the chore unless the current one may not be preempted by it.</summary>
    public void SetChore(Chore chore)
    {
        if (currentChore == null || CanPreemptCB(chore)) currentChore = chore;
    }

    bool CanPreemptCB(Chore chore)
    {
        return chore.masterPriority.priority_class > currentChore.masterPriority.priority_class;
    }

    public void StopChore() { currentChore = null; }
}

public class MinionResume : KMonoBehaviour
{
    public List<string> perks = new List<string>();
    public Dictionary<string, float> experience = new Dictionary<string, float>();

    public bool HasPerk(string perkId) { return perks.Contains(perkId); }

    public void AddExperienceWithAptitude(string skillGroupId, float workTime, float multiplier)
    {
        experience.TryGetValue(skillGroupId, out float xp);
        experience[skillGroupId] = xp + workTime * multiplier;
    }
}

public class Brain : KMonoBehaviour
{
    protected override void OnSpawn()
    {
        Components.Brains.Add(this);
        Subscribe(1623392196, data => Components.Brains.Remove(this));
    }

    protected override void OnCleanUp() { Components.Brains.Remove(this); }
}

public class MinionIdentity : KMonoBehaviour, IAssignableIdentity
{
    public MinionAssignablesProxy assignableProxy;

    protected override void OnSpawn()
    {
        Components.MinionIdentities.Add(this);
        Components.LiveMinionIdentities.Add(this);
        GameObject go = new GameObject("MinionAssignablesProxy");
        go.AttachComponent(new Ownables());
        assignableProxy = go.AddComponent<MinionAssignablesProxy>();
        assignableProxy.SetTarget(this, gameObject);
        go.SetActive(true);
    }

    protected override void OnCleanUp()
    {
        Components.MinionIdentities.Remove(this);
        Components.LiveMinionIdentities.Remove(this);
        Util.KDestroyGameObject(assignableProxy != null ? assignableProxy.gameObject : null);
    }

    public string GetProperName() { return gameObject.GetProperName(); }
    public List<Ownables> GetOwners() { return new List<Ownables> { GetSoleOwner() }; }
    public Ownables GetSoleOwner() { return assignableProxy.GetComponent<Ownables>(); }
    public bool IsNull() { return this == null; }
    public bool HasOwner(Assignables owner) { return false; }
    public int NumOwners() { return 1; }
}

public class StateMachine
{
    public class Instance
    {
        public GameObject gameObject;
        public Instance(GameObject go) { gameObject = go; }
    }
}

public class GameStateMachine<StateMachineType, StateMachineInstanceType, MasterType> : StateMachine
{
    public virtual void InitializeStates(out object default_state) { default_state = null; }
}

/// <summary>A robot's AI: joins the live robots, drains the battery, leaves when it dies or is removed.</summary>
public class RobotAi : KMonoBehaviour, ISim200ms
{
    public class Instance : StateMachine.Instance
    {
        public Instance(GameObject go) : base(go) { }
    }

    public Instance smi;
    public RobotAssignablesProxy assignableProxy;

    protected override void OnSpawn()
    {
        smi = new Instance(gameObject);
        Components.LiveRobotsIdentities.Add(smi);
        GameObject go = new GameObject("RobotAssignablesProxy");
        go.AttachComponent(new Ownables());
        assignableProxy = go.AddComponent<RobotAssignablesProxy>();
        assignableProxy.SetTarget(assignableProxy, gameObject);
        go.SetActive(true);
        Subscribe(1623392196, OnDied);
    }

    void OnDied(object data) { Leave(); }

    void Leave()
    {
        Components.LiveRobotsIdentities.Remove(smi);
        if (assignableProxy != null) Util.KDestroyGameObject(assignableProxy.gameObject);
        assignableProxy = null;
    }

    protected override void OnCleanUp() { Leave(); }

    public void Sim200ms(float dt)
    {
        if (gameObject.HasTag(GameTags.Dead)) return;
        AmountInstance battery = Db.Get().Amounts.InternalChemicalBattery.Lookup(gameObject);
        if (battery != null) battery.ApplyDelta(battery.amount.deltaPerSecond * dt);
    }
}
