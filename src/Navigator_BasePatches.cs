/*
 * Gives navigators tagged ScoutRover or ScoutBot the Teleport nav type once prefab initialization
 * finishes, by reading the navigator's ValidNavTypes set through reflection and storing an
 * extended copy in its place.
 */
using HarmonyLib;
using UnityEngine;
using System.Reflection;

namespace SuperRover
{
    [HarmonyPatch(typeof(Navigator), "OnPrefabInit")]
    public class Navigator_OnPrefabInit_Patch
    {
        // Post-Execution: Executed completely after the element finishes OnPrefabInit.
        public static void Postfix(Navigator __instance)
        {
            if (__instance != null)
            {
                if (__instance.HasTag("ScoutRover") || __instance.HasTag("ScoutBot"))
                {
                    FieldInfo fiValids = typeof(Navigator).GetField("ValidNavTypes", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    if (fiValids != null)
                    {
                        var list = fiValids.GetValue(__instance) as System.Collections.Generic.HashSet<NavType>;
                        if (list != null && !list.Contains(NavType.Teleport))
                        {
                            // A new set replaces the field, so the set object held before stays
                            // unchanged for anything else that refers to it; if Teleport is
                            // already present nothing is written.
                            var newList = new System.Collections.Generic.HashSet<NavType>(list);
                            newList.Add(NavType.Teleport);
                            fiValids.SetValue(__instance, newList);
                        }
                    }
                }
            }
        }
    }
}
