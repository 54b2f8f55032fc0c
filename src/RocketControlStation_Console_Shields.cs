using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace SuperRover
{
    [HarmonyPatch]
    public class RocketControlStation_Console_Shields
    {
        public static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(AccessTools.TypeByName("RocketControlStationLaunchWorkable"), "OnStartWork", null, null);
            yield return AccessTools.Method(AccessTools.TypeByName("RocketControlStationIdleWorkable"), "OnStartWork", null, null);
        }

        public static Exception Finalizer(Exception __exception, WorkerBase worker)
        {
            if (__exception is NullReferenceException && worker != null)
            {
                if (KPrefabIDExtensions.HasTag(worker, "ScoutRover") || KPrefabIDExtensions.HasTag(worker, "ScoutBot"))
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
            Type presentType = AccessTools.TypeByName("RocketControlStation");
            if (presentType != null)
            {
                Type innerType = presentType.GetNestedType("StatesInstance", BindingFlags.Public | BindingFlags.NonPublic);
                if (innerType != null)
                {
                    return AccessTools.Method(innerType, "SetPilotSpeedMult", null, null);
                }
            }
            return null;
        }

        public static Exception Finalizer(Exception __exception, WorkerBase pilot)
        {
            if (__exception is NullReferenceException && pilot != null)
            {
                if (KPrefabIDExtensions.HasTag(pilot, "ScoutRover") || KPrefabIDExtensions.HasTag(pilot, "ScoutBot"))
                {
                    return null;
                }
            }
            return __exception;
        }
    }
}
