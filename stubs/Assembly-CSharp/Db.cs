// Stand-in for Oxygen Not Included's database (Db, chore groups and types, attributes, amounts,
// traits, art stages), Klei.AI modifiers and the Components lists; not the game's content.
using System;
using System.Collections.Generic;
using Klei.AI;
using UnityEngine;

public class Resource
{
    public string Id;
    public string Name;
    public Resource(string id, string name) { Id = id; Name = name ?? id; }
}

public class ResourceSet<T> where T : Resource
{
    public List<T> resources = new List<T>();

    public T Add(T resource) { resources.Add(resource); return resource; }
    public T TryGet(string id) { return resources.Find(r => r.Id == id); }
    public T Get(string id) { return TryGet(id); }
}

public class ChoreGroup : Resource
{
    public Klei.AI.Attribute attribute;
    public ChoreGroup(string id, string name, Klei.AI.Attribute attribute) : base(id, name) { this.attribute = attribute; }
}

public class ChoreType : Resource
{
    public ChoreGroup[] groups;
    public ChoreType(string id, params ChoreGroup[] groups) : base(id, id) { this.groups = groups; }
}

public class Db : UnityEngine.Object
{
    static Db instance;
    public Database.Attributes Attributes;
    public Database.Amounts Amounts;
    public Database.ChoreGroups ChoreGroups;
    public Database.ChoreTypes ChoreTypes;
    public Database.StatusItemCategories StatusItemCategories;
    public ResourceSet<Trait> traits;
    public Database.ArtableStages ArtableStages;

    /// <summary>
    /// In this stub, Get returns null until Initialize has been called on some Db. The game's
    /// Db.Get loads and initializes the database on its first call.
    /// </summary>
    public static Db Get() { return instance; }

    public void Initialize()
    {
        instance = this;
        Attributes = new Database.Attributes();
        Amounts = new Database.Amounts();
        ChoreGroups = new Database.ChoreGroups(Attributes);
        ChoreTypes = new Database.ChoreTypes(ChoreGroups);
        StatusItemCategories = new Database.StatusItemCategories();
        ArtableStages = new Database.ArtableStages();
        traits = new ResourceSet<Trait>();
        traits.Add(new Trait("Robot", "Robot", ChoreGroups.Recreation));
        traits.Add(new Trait("ScoutBotBaseTrait", "Scout Bot", ChoreGroups.Recreation, ChoreGroups.Research));
        traits.Add(new Trait("ScoutRoverBaseTrait", "Scout Rover", ChoreGroups.Recreation, ChoreGroups.Research,
            ChoreGroups.Cook, ChoreGroups.MachineOperating, ChoreGroups.Art));
        traits.Add(new Trait("Uncultured", "Uncultured", ChoreGroups.Art));
    }
}

namespace Database
{
    public class Attributes : ResourceSet<Klei.AI.Attribute>
    {
        public Klei.AI.Attribute Art, SpaceNavigation, Learning, Machinery, Construction, Botanist, Athletics, Digging, Cooking, Ranching, Strength;

        public Attributes()
        {
            Art = Add(new Klei.AI.Attribute("Art", "Creativity"));
            SpaceNavigation = Add(new Klei.AI.Attribute("SpaceNavigation", "Piloting"));
            Learning = Add(new Klei.AI.Attribute("Learning", "Science"));
            Machinery = Add(new Klei.AI.Attribute("Machinery", "Machinery"));
            Construction = Add(new Klei.AI.Attribute("Construction", "Construction"));
            Botanist = Add(new Klei.AI.Attribute("Botanist", "Agriculture"));
            Athletics = Add(new Klei.AI.Attribute("Athletics", "Athletics"));
            Digging = Add(new Klei.AI.Attribute("Digging", "Excavation"));
            Cooking = Add(new Klei.AI.Attribute("Cooking", "Cuisine"));
            Ranching = Add(new Klei.AI.Attribute("Ranching", "Husbandry"));
            Strength = Add(new Klei.AI.Attribute("Strength", "Strength"));
        }
    }

    public class Amounts : ResourceSet<Amount>
    {
        public Amount InternalChemicalBattery, Wildness;

        public Amounts()
        {
            InternalChemicalBattery = Add(new Amount("InternalChemicalBattery", "Battery", 9000f, -15f));
            Wildness = Add(new Amount("Wildness", "Wildness", 100f, 0f));
        }
    }

    public class ChoreGroups : ResourceSet<ChoreGroup>
    {
        public ChoreGroup Build, Dig, Hauling, Art, Research, Cook, MachineOperating, Ranching, Farming, Rocketry, Recreation;

        public ChoreGroups(Attributes a)
        {
            Build = Add(new ChoreGroup("Build", "Construction", a.Construction));
            Dig = Add(new ChoreGroup("Dig", "Digging", a.Digging));
            Hauling = Add(new ChoreGroup("Hauling", "Supplying", a.Strength));
            Art = Add(new ChoreGroup("Art", "Decorating", a.Art));
            Research = Add(new ChoreGroup("Research", "Researching", a.Learning));
            Cook = Add(new ChoreGroup("Cook", "Cooking", a.Cooking));
            MachineOperating = Add(new ChoreGroup("MachineOperating", "Operating", a.Machinery));
            Ranching = Add(new ChoreGroup("Ranching", "Ranching", a.Ranching));
            Farming = Add(new ChoreGroup("Farming", "Farming", a.Botanist));
            Rocketry = Add(new ChoreGroup("Rocketry", "Rocketry", a.SpaceNavigation));
            Recreation = Add(new ChoreGroup("Recreation", "Recreation", null));
        }
    }

    public class ChoreTypes : ResourceSet<ChoreType>
    {
        public ChoreType Eat, RecoverBreath, Relax, Research, Cook, Build, Dig, Art, Harvest, Ranch, Fabricate, Recharge;

        public ChoreTypes(ChoreGroups g)
        {
            Eat = Add(new ChoreType("Eat"));
            RecoverBreath = Add(new ChoreType("RecoverBreath"));
            Relax = Add(new ChoreType("Relax", g.Recreation));
            Research = Add(new ChoreType("Research", g.Research));
            Cook = Add(new ChoreType("Cook", g.Cook));
            Build = Add(new ChoreType("Build", g.Build));
            Dig = Add(new ChoreType("Dig", g.Dig));
            Art = Add(new ChoreType("Art", g.Art));
            Harvest = Add(new ChoreType("Harvest", g.Farming));
            Ranch = Add(new ChoreType("Ranch", g.Ranching));
            Fabricate = Add(new ChoreType("Fabricate", g.MachineOperating));
            Recharge = Add(new ChoreType("Recharge"));
        }
    }

    public class StatusItemCategories
    {
        public StatusItemCategory Main = new StatusItemCategory("Main");
    }

    public class ArtableStage : Resource
    {
        public string id;
        public Tag prefabId;
        public ArtableStage(string id, Tag prefabId) : base(id, id) { this.id = id; this.prefabId = prefabId; }
    }

    public class ArtableStages : ResourceSet<ArtableStage>
    {
        public ArtableStages()
        {
            foreach (string stage in new[] { "Bad", "Average", "Good" })
                Add(new ArtableStage("Canvas" + stage, "Canvas"));
        }

        public List<ArtableStage> GetPrefabStages(Tag prefab_id)
        {
            return resources.FindAll(s => s.prefabId == prefab_id);
        }
    }
}

namespace Klei.AI
{
    public class Attribute : Resource
    {
        public Attribute(string id, string name) : base(id, name) { }
    }

    public class AttributeModifier
    {
        public string AttributeId, Description;
        public float Value;

        /// <summary>
        /// This stub stores only the attribute id, value and description and drops is_multiplier,
        /// uiOnly and is_readonly. As a result, a modifier built as a multiplier is later added
        /// like any flat value.
        /// </summary>
        public AttributeModifier(string attribute_id, float value, string description = null, bool is_multiplier = false,
            bool uiOnly = false, bool is_readonly = true)
        {
            AttributeId = attribute_id;
            Value = value;
            Description = description;
        }
    }

    public class AttributeInstance
    {
        public Attribute Attribute;
        public List<AttributeModifier> Modifiers = new List<AttributeModifier>();
        public AttributeInstance(Attribute attribute) { Attribute = attribute; }

        /// <summary>
        /// This stub's total is the plain sum of every modifier's Value; for example, modifiers of
        /// 2 and 0.5 give 2.5. The game's attribute total also applies multiplier modifiers as a
        /// scale on the additive sum.
        /// </summary>
        public float GetTotalValue()
        {
            float total = 0f;
            foreach (AttributeModifier m in Modifiers) total += m.Value;
            return total;
        }
    }

    public class Attributes
    {
        public List<AttributeInstance> AttributeTable = new List<AttributeInstance>();

        public AttributeInstance Add(Attribute attribute)
        {
            AttributeInstance inst = Get(attribute.Id);
            if (inst == null) AttributeTable.Add(inst = new AttributeInstance(attribute));
            return inst;
        }

        public AttributeInstance Get(string id) { return AttributeTable.Find(a => a.Attribute.Id == id); }

        public void Add(AttributeModifier modifier)
        {
            AttributeInstance inst = Get(modifier.AttributeId);
            if (inst != null) inst.Modifiers.Add(modifier);
        }

        public float GetValue(string id)
        {
            AttributeInstance inst = Get(id);
            return inst != null ? inst.GetTotalValue() : 0f;
        }
    }

    public class Amount : Resource
    {
        public float maxValue, deltaPerSecond;

        public Amount(string id, string name, float maxValue, float deltaPerSecond) : base(id, name)
        {
            this.maxValue = maxValue;
            this.deltaPerSecond = deltaPerSecond;
        }

        public AmountInstance Lookup(GameObject go)
        {
            Amounts amounts = go != null ? go.GetAmounts() : null;
            return amounts != null ? amounts.Get(this) : null;
        }
    }

    public class AmountInstance
    {
        public Amount amount;
        public float value;
        public AmountInstance(Amount amount) { this.amount = amount; value = amount.maxValue; }
        public float GetMax() { return amount.maxValue; }
        public void ApplyDelta(float delta) { value = Math.Max(0f, Math.Min(GetMax(), value + delta)); }
    }

    public class Amounts
    {
        public List<AmountInstance> ModifierList = new List<AmountInstance>();
        public AmountInstance Add(AmountInstance inst) { ModifierList.Add(inst); return inst; }
        public AmountInstance Get(Amount amount) { return ModifierList.Find(a => a.amount == amount); }
        public AmountInstance Get(string id) { return ModifierList.Find(a => a.amount.Id == id); }
    }

    public class Trait : Resource
    {
        public ChoreGroup[] disabledChoreGroups;
        public Trait(string id, string name, params ChoreGroup[] disabled) : base(id, name) { disabledChoreGroups = disabled; }
    }

    public class Traits : KMonoBehaviour
    {
        public List<Trait> TraitList = new List<Trait>();

        public void Add(Trait trait) { if (trait != null && !TraitList.Contains(trait)) TraitList.Add(trait); }

        public bool IsChoreGroupDisabled(ChoreGroup choreGroup, out Trait disablingTrait)
        {
            foreach (Trait t in TraitList)
                if (t.disabledChoreGroups != null && Array.IndexOf(t.disabledChoreGroups, choreGroup) >= 0)
                {
                    disablingTrait = t;
                    return true;
                }
            disablingTrait = null;
            return false;
        }
    }

    public class Effects : KMonoBehaviour
    {
        public List<string> effects = new List<string>();
        public bool HasEffect(string effect_id) { return effects.Contains(effect_id); }
        /// <summary>
        /// In this stub, Add only records the effect id once and ignores should_save, so no
        /// attribute or amount changes follow. The game's Effects.Add looks the effect up and
        /// applies its modifiers to the object.
        /// </summary>
        public void Add(string effect_id, bool should_save) { if (!HasEffect(effect_id)) effects.Add(effect_id); }
    }

    public class AttributeLevels : KMonoBehaviour { }
}

namespace TUNING
{
    public static class DUPLICANTSTATS
    {
        public static string[] ALL_ATTRIBUTES = { "Strength", "Cooking", "Art", "Learning", "Machinery", "Construction",
            "Botanist", "Athletics", "Digging", "Ranching", "SpaceNavigation" };
    }
}

/// <summary>Applies a prefab's initial attributes, amounts and traits when it spawns.</summary>
public class Modifiers : KMonoBehaviour
{
    public List<string> initialAttributes = new List<string>();
    public List<string> initialAmounts = new List<string>();
    public List<string> initialTraits = new List<string>();
    public Klei.AI.Attributes attributes;
    public Amounts amounts;

    protected override void OnPrefabInit()
    {
        attributes = new Klei.AI.Attributes();
        amounts = new Amounts();
        foreach (string id in initialAttributes)
            if (Db.Get().Attributes.TryGet(id) != null) attributes.Add(Db.Get().Attributes.TryGet(id));
        foreach (string id in initialAmounts)
            if (Db.Get().Amounts.TryGet(id) != null) amounts.Add(new AmountInstance(Db.Get().Amounts.TryGet(id)));
        Traits traits = GetComponent<Traits>();
        if (traits != null)
            foreach (string id in initialTraits) traits.Add(Db.Get().traits.TryGet(id));
    }
}

public class Cmps<T>
{
    public List<T> Items = new List<T>();
    public int Count { get { return Items.Count; } }
    public void Add(T item) { if (!Items.Contains(item)) Items.Add(item); }
    public void Remove(T item) { Items.Remove(item); }
}

public static class Components
{
    public static Cmps<Brain> Brains = new Cmps<Brain>();
    public static Cmps<MinionIdentity> MinionIdentities = new Cmps<MinionIdentity>();
    public static Cmps<MinionIdentity> LiveMinionIdentities = new Cmps<MinionIdentity>();
    public static Cmps<RobotAi.Instance> LiveRobotsIdentities = new Cmps<RobotAi.Instance>();
    public static Cmps<MinionAssignablesProxy> MinionAssignablesProxy = new Cmps<MinionAssignablesProxy>();

    internal static void Clear()
    {
        Brains.Items.Clear();
        MinionIdentities.Items.Clear();
        LiveMinionIdentities.Items.Clear();
        LiveRobotsIdentities.Items.Clear();
        MinionAssignablesProxy.Items.Clear();
    }
}
