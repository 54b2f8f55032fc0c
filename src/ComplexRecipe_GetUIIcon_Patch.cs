/*
 * Prefix that returns the custom sprite as the UI icon of a ScoutRoverKit recipe; the original
 * runs only if that sprite comes back null.
 */
using System;
using UnityEngine;
namespace SuperRover{
    public static class ComplexRecipe_GetUIIcon_Patch
{
	public static bool Prefix(ComplexRecipe __instance, ref Sprite __result)
	{
		if (__instance != null && __instance.id != null && __instance.id.Contains("ScoutRoverKit"))
		{
			__result = AssetLoader.LoadCustomSprite();
			return __result == null;
		}
		return true;
	}
}
}
