/*
 * Prefix on ComplexFabricator.GetRemainingQueueCount that answers 0 and skips the original when
 * the recipe's id is absent from the fabricator's non-public recipeQueueCounts dictionary. In
 * every other case, including a null recipe or id, the original runs.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(ComplexFabricator), "GetRemainingQueueCount")]
public class ComplexFabricator_GetRemainingQueueCount_Patch
{
	private static FieldInfo recipeQueueCountField;

	private static bool refResolved = false;

	public static bool Prefix(ComplexFabricator __instance, ComplexRecipe recipe, ref int __result)
	{
		if (recipe == null || recipe.id == null)
		{
			return true;
		}
		// The field is resolved by reflection once; refResolved stays true even if the lookup
		// returned null, so it is never retried.
		if (!refResolved)
		{
			recipeQueueCountField = typeof(ComplexFabricator).GetField("recipeQueueCounts", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
			refResolved = true;
		}
		if (recipeQueueCountField != null)
		{
			try
			{
				// A value that is not an IDictionary, or any exception while reading it, falls
				// through to the original method.
				if (recipeQueueCountField.GetValue(__instance) is System.Collections.IDictionary dictionary && !dictionary.Contains(recipe.id))
				{
					__result = 0;
					return false;
				}
			}
			catch
			{
			}
		}
		return true;
	}
}
}
