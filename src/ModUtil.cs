using System.Collections.Generic;
using KSerialization;
using STRINGS;
using HarmonyLib;
using PeterHan.PLib.Core;
using Database;
using Klei.AI;
using Klei;
using UnityEngine;

namespace SuperRover
{
  public static class ModUtil
  {
    /** Centralized place to choke chore types the Rover (robot) must never perform. */
    private static readonly HashSet<string> NeverForRovers = new HashSet<string>
    {
        // Life support / rescue.
        "RescueIncapacitated",
        "RecoverBreath",
        "RecoverWarmth",
        "RecoverFromHeat",
        // Bionic Duplicant oxygen chores.
        "BionicAbsorbOxygen",
        "FindOxygenCanister",
        // Bionic Duplicant supply/upkeep chores.
        "OilChange",
        "SolidOilChange",
        "ReloadElectrobank",
        "SeekAndInstallUpgrade",
        // Physiological / survival — plain Duplicants maintain these.
        "Eat", "BingeEat",
        "Sleep", "SleepDueToDisease", "BionicRestDueToDisease", "BionicBedtimeMode", "RestDueToDisease",
        "TakeMedicine", "GetDoctored", "Heal", "HealCritical",
        // Hygiene / welfare.
        "Shower", "WashHands", "Pee", "BreakPee",
        // Skills / gear / clothing / quarantine: robots don't maintain these.
        "LearnSkill", "UnlearnSkill", "Equip", "Unequip", "SwitchHat", "GeneShuffle",
        "MoveToQuarantine",
        // Mood / idle social behaviour.
        "StressHeal", "StressIdle", "JoyReaction", "Mourn", "Party", "Hug", "Sigh", "Relax",
    };

    /** True when the context targets one of our Rovers (robots) rather than a Duplicant. */
    public static bool IsRover(ref Chore.Precondition.Context context)
    {
        // A context with no consumer state or prefab id is never treated as a rover.
        if (context.consumerState == null || context.consumerState.prefabid == null)
            return false;
        return context.consumerState.prefabid.HasTag("ScoutRover")
            || context.consumerState.prefabid.HasTag("ScoutBot");
    }

    public static bool IsRover(GameObject go)
    {
        if (go == null)
            return false;
        KPrefabID id = go.GetComponent<KPrefabID>();
        return id != null
            && (id.HasTag("ScoutRover") || id.HasTag("ScoutBot"));
    }

    /// <summary>
    /// Chore groups the robot must never perform: recreation always, and — per the
    /// current settings — research, cooking and operating.
    /// </summary>
    public static ChoreGroup[] ModDisabledChoreGroups()
    {
        var db = Db.Get().ChoreGroups;
        // Recreation is always listed. The others reflect Config.Cached at call time, so the
        // returned array goes stale if the settings change.
        var groups = new List<ChoreGroup> { db.Recreation };
        var cfg = Config.Cached;
        if (!cfg.AllowResearch) groups.Add(db.Research);
        if (!cfg.AllowCooking)  groups.Add(db.Cook);
        if (!cfg.AllowOperating) groups.Add(db.MachineOperating);
        return groups.ToArray();
    }

    /// <summary>
    /// Keep the stock ScoutRoverBaseTrait's disabled chore groups in sync with our lists.
    /// Best-effort: a failure leaves the stock trait untouched.
    /// </summary>
    public static void ApplyRoverTraitGroups()
    {
        try {
            // A missing trait is skipped, leaving nothing to update.
            var trait = Db.Get().traits.TryGet("ScoutRoverBaseTrait");
            if (trait != null)
                trait.disabledChoreGroups = ModDisabledChoreGroups();
        } catch (System.Exception ex) {
            UnityEngine.Debug.LogWarning("[SuperRover] rover trait groups: " + ex.Message);
        }
    }

    /// <summary>
    /// The player chore-group override for Rovers: the chore is permitted when the
    /// player permits at least one of its chore groups. A chore without groups, or a
    /// context without a consumer, passes.
    /// </summary>
    public static bool PermittedByPlayer(ref Chore.Precondition.Context context)
    {
        Chore chore = context.chore;
        // choreTypeForPermission takes precedence over the chore's own type when set.
        ChoreType ct = context.choreTypeForPermission ?? (chore != null ? chore.choreType : null);
        if (ct == null || ct.groups == null || ct.groups.Length == 0)
            return true;
        ChoreConsumer consumer = context.consumerState != null ? context.consumerState.consumer : null;
        if (consumer == null)
            return true;
        // One permitted group is enough. Null groups are skipped, so a type whose groups are all
        // null is refused.
        foreach (ChoreGroup g in ct.groups)
            if (g != null && consumer.IsPermittedByUser(g))
                return true;
        return false;
    }

    /// <summary>
    /// Mod denylist: a chore the mod denies the Rover for never reads as permitted,
    /// whatever the player override says.
    /// </summary>
    public static bool RoverMayTake(ref Chore.Precondition.Context context)
    {
        // A context without a chore or chore type is not blocked here.
        if (context.chore == null || context.chore.choreType == null)
            return true;
        return RoverMayTakeType(context.chore.choreType);
    }

    public static bool RoverMayTakeType(ChoreType ct)
    {
        if (ct == null)
            return true;
        // The id denylist is checked before groups, so a listed chore stays denied even when its
        // groups are allowed.
        if (NeverForRovers.Contains(ct.Id))
            return false;
        // Recreation is always denied; Research/Cook/Operating are denied unless the
        // matching setting is on.
        var cfg = Config.Cached;
        if (ct.groups != null) {
            foreach (ChoreGroup g in ct.groups) {
                if (g == null) continue;
                // A chore in several groups is denied if any one of them is denied. These ids must
                // name the same groups as ModDisabledChoreGroups.
                if (g.Id == "Recreation") return false;
                if (g.Id == "Research" && !cfg.AllowResearch) return false;
                if (g.Id == "Cook" && !cfg.AllowCooking) return false;
                if (g.Id == "MachineOperating" && !cfg.AllowOperating) return false;
            }
        }
        return true;
    }
  }
}
