/*
 * Lets scout rovers (navigators tagged ScoutRover or ScoutBot) use transit meant for duplicants,
 * and lets rockets fly with a rover aboard. One postfix turns a refused teleporter entitlement
 * into an allowed one for rovers. Another follows a launch request by launching automatically when
 * the rocket's interior world holds a rover brain but no duplicant. A third forces the
 * assigned-pilot launch condition to Ready when a rover brain is in that interior. All three use
 * the same tag test to recognise a rover.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace SuperRover
{
    // Patch for Tube and Teleport Entry
    public static class NavTeleporter_IsEntitled_Patch
    {
        /// <summary>
        /// Only a refusal is overridden: a true result is left as is, and a rover gets true even
        /// when the original check said no.
        /// </summary>
        public static void Postfix(object __instance, Navigator navigator, ref bool __result)
        {
            if (!__result && navigator != null)
            {
                KPrefabID kPrefabID = navigator.GetComponent<KPrefabID>();
                if (kPrefabID != null)
                {
                    if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                    {
                        __result = true;
                    }
                }
            }
        }
    }

    // Launch Trigger when a Rover is aboard and no duplicant is
    public class Clustercraft_RequestLaunch_Patch
    {
        public static MethodBase TargetMethod()
        {
            return typeof(Clustercraft).GetMethod("RequestLaunch", BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Both scans compare each object's world id with the rocket interior's id. A craft without
        /// a module interface or interior world is left to the original behaviour.
        /// </summary>
        public static void Postfix(Clustercraft __instance)
        {
            var world = __instance.ModuleInterface != null ? __instance.ModuleInterface.GetInteriorWorld() : null;
            if (world != null)
            {
                bool hasRoverPilot = false;
                bool hasPilot = false;

                foreach (var mi in Components.MinionIdentities.Items)
                {
                    if (mi != null && ClusterUtil.GetMyWorldId(mi) == world.id)
                    {
                        hasPilot = true;
                        break;
                    }
                }

                foreach (var brain in Components.Brains.Items)
                {
                    if (brain != null && ClusterUtil.GetMyWorldId(brain) == world.id)
                    {
                        KPrefabID kPrefabID = brain.GetComponent<KPrefabID>();
                        if (kPrefabID != null)
                        {
                            if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                            {
                                hasRoverPilot = true;
                                break;
                            }
                        }
                    }
                }

                // Example: a rover and no duplicant aboard gives hasRoverPilot true and hasPilot
                // false, so Launch(true) runs; add one duplicant and it does not, leaving the
                // normal launch path.
                if (hasRoverPilot && !hasPilot)
                {
                    Debug.Log("[SuperRover] Custom Launch Trigger: Rover pilot detected aboard " + __instance.gameObject.name + ". Initiating Automated Launch (Flag: true).");
                    __instance.Launch(true);
                }
            }
        }
    }

    // Clears "Requirements Not Met" hold
    public class RequireAssignedPilot_EvaluateCondition_Patch
    {
        public static MethodBase TargetMethod()
        {
            // The condition type is looked up first as a top-level type, then as a type nested in
            // PassengerRocketModule; when neither resolves, null is returned.
            Type t = Type.GetType("RequireAssignedPilot, Assembly-CSharp") ?? Type.GetType("PassengerRocketModule+RequireAssignedPilot, Assembly-CSharp");
            if (t != null)
            {
                return t.GetMethod("EvaluateCondition", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            return null;
        }

        /// <summary>
        /// Walks from the condition's reflected module field to the module's RocketModuleCluster,
        /// its craft interface, the Clustercraft and finally the interior world, stopping silently
        /// at any missing link. Unlike the launch patch, this does not check for duplicants: any
        /// rover brain in the interior turns a non-Ready result into Ready. Any exception leaves
        /// the original status untouched.
        /// </summary>
        public static void Postfix(object __instance, ref ProcessCondition.Status __result)
        {
            if (__result != ProcessCondition.Status.Ready)
            {
                try
                {
                    FieldInfo fModule = __instance.GetType().GetField("module", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    if (fModule != null)
                    {
                        var module = fModule.GetValue(__instance) as KMonoBehaviour;
                        if (module != null)
                        {
                            RocketModuleCluster moduleCluster = module.GetComponent<RocketModuleCluster>();
                            if (moduleCluster != null && moduleCluster.CraftInterface != null)
                            {
                                Clustercraft craft = moduleCluster.CraftInterface.GetComponent<Clustercraft>();
                                if (craft != null)
                                {
                                    var world = craft.ModuleInterface != null ? craft.ModuleInterface.GetInteriorWorld() : null;
                                    if (world != null)
                                    {
                                        bool hasRoverPilot = false;
                                        foreach (var brain in Components.Brains.Items)
                                        {
                                            if (brain != null && ClusterUtil.GetMyWorldId(brain) == world.id)
                                            {
                                                KPrefabID kPrefabID = brain.GetComponent<KPrefabID>();
                                                if (kPrefabID != null)
                                                {
                                                    if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                                                    {
                                                        hasRoverPilot = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (hasRoverPilot)
                                        {
                                            Debug.Log("[SuperRover] Rocket Requirement: Overriding 'Pilot boarded' condition to Ready for Rover aboard " + craft.gameObject.name);
                                            __result = ProcessCondition.Status.Ready;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
