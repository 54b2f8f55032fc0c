/*
 * Two Harmony finalizers swallow a NullReferenceException from rocket control station work-start
 * and pilot-speed methods when the worker has the ScoutRover or ScoutBot tag; any other exception
 * is passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace SuperRover
{
    [HarmonyPatch]
    public class RocketControlStation_Console_Shields
    {
        /// <summary>
        /// Harmony patches both methods with the same finalizer; the two types are looked up by
        /// name at runtime.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(AccessTools.TypeByName("RocketControlStationLaunchWorkable"), "OnStartWork");
            yield return AccessTools.Method(AccessTools.TypeByName("RocketControlStationIdleWorkable"), "OnStartWork");
        }

        /// <summary>
        /// Harmony fills worker from the patched method's parameter of that name; returning null
        /// swallows the exception, and returning __exception rethrows it.
        /// </summary>
        public static Exception Finalizer(Exception __exception, WorkerBase worker)
        {
            if (__exception is NullReferenceException && worker != null)
            {
                if (worker.HasTag("ScoutRover") || worker.HasTag("ScoutBot"))
                {
                    return null;
                }
            }
            return __exception;
        }
    }

    [HarmonyPatch]
    public class RocketControlStation_Pilot_Shields
    {
        public static MethodBase TargetMethod()
        {
            Type stationType = AccessTools.TypeByName("RocketControlStation");
            if (stationType != null)
            {
                // StatesInstance is a nested type, so it is found by reflection on the outer type,
                // including non-public members.
                Type innerType = stationType.GetNestedType("StatesInstance", BindingFlags.Public | BindingFlags.NonPublic);
                if (innerType != null)
                {
                    return AccessTools.Method(innerType, "SetPilotSpeedMult");
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule as the console finalizer, keyed on the pilot argument.
        /// </summary>
        public static Exception Finalizer(Exception __exception, WorkerBase pilot)
        {
            if (__exception is NullReferenceException && pilot != null)
            {
                if (pilot.HasTag("ScoutRover") || pilot.HasTag("ScoutBot"))
                {
                    return null;
                }
            }
            return __exception;
        }
    }
}
