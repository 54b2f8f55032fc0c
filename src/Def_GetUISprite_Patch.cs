/*
 * Patches several Def.GetUISprite overloads plus Assets.GetSprite(Tag) and
 * Assets.GetSprite(HashedString) at runtime so scout rover and rover kit items show the sprite
 * from AssetLoader.LoadCustomSprite. SafeManualPatch resolves each overload by exact parameter
 * types and patches only the ones found. Every prefix reduces its input to a tag, checks it with
 * IsTarget, and on a match returns the custom sprite and skips the original; when the sprite is
 * null, the original runs. KBAC_GetUISprite_Patch applies the same check to an animation
 * controller's own prefab tag.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace SuperRover{

public class Def_GetUISprite_Patch
{
	/// <summary>
	/// All five lookups share one try block, so an exception from an earlier Patch call silently
	/// skips the later ones.
	/// </summary>
	public static void SafeManualPatch(Harmony harmony)
	{
		try
		{
			MethodInfo method = typeof(Def).GetMethod("GetUISprite", new Type[2]
			{
				typeof(Tag),
				typeof(string)
			});
			if (method != null)
			{
				harmony.Patch(method, new HarmonyMethod(typeof(Def_GetUISprite_Patch), "Prefix1"));
			}
			MethodInfo method2 = typeof(Def).GetMethod("GetUISprite", new Type[2]
			{
				typeof(object),
				typeof(string)
			});
			if (method2 != null)
			{
				harmony.Patch(method2, new HarmonyMethod(typeof(Def_GetUISprite_Patch), "Prefix2"));
			}
			MethodInfo method3 = typeof(Def).GetMethod("GetUISprite", new Type[3]
			{
				typeof(object),
				typeof(string),
				typeof(bool)
			});
			if (method3 != null)
			{
				harmony.Patch(method3, new HarmonyMethod(typeof(Def_GetUISprite_Patch), "Prefix3"));
			}
			MethodInfo method4 = typeof(Assets).GetMethod("GetSprite", new Type[1] { typeof(Tag) });
			if (method4 != null)
			{
				harmony.Patch(method4, new HarmonyMethod(typeof(Assets_GetSprite_Patch), "Prefix1"));
			}
			MethodInfo method5 = typeof(Assets).GetMethod("GetSprite", new Type[1] { typeof(HashedString) });
			if (method5 != null)
			{
				harmony.Patch(method5, new HarmonyMethod(typeof(Assets_GetSprite_Patch), "Prefix2"));
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Matches exactly four names: ScoutRoverKit, scout_rover_kit, ScoutBot and ScoutRover. An
	/// invalid tag never matches.
	/// </summary>
	public static bool IsTarget(Tag tag)
	{
		if (!tag.IsValid)
		{
			return false;
		}
		string name = tag.Name;
		if (!(name == "ScoutRoverKit") && !(name == "scout_rover_kit") && !(name == "ScoutBot"))
		{
			return name == "ScoutRover";
		}
		return true;
	}

	/// <summary>
	/// The HashedString overload matches only the two kit names, so hash-based GetSprite calls for
	/// ScoutBot or ScoutRover go to the original.
	/// </summary>
	public static bool IsTarget(HashedString tag)
	{
		if (!(tag == (HashedString)"ScoutRoverKit"))
		{
			return tag == (HashedString)"scout_rover_kit";
		}
		return true;
	}

	/// <summary>
	/// Returns false, which skips the original, only when the sprite loaded; it pairs the sprite
	/// with a white tint. A null sprite or a thrown exception leaves result untouched and returns
	/// true.
	/// </summary>
	private static bool HandleMatch(ref Tuple<Sprite, Color> result)
	{
		try
		{
			Sprite sprite = AssetLoader.LoadCustomSprite();
			if (sprite != null)
			{
				result = new Tuple<Sprite, Color>(sprite, Color.white);
				return false;
			}
		}
		catch (Exception)
		{
		}
		return true;
	}

	public static bool Prefix1(Tag prefabID, string facadeID, ref Tuple<Sprite, Color> __result)
	{
		if (!IsTarget(prefabID))
		{
			return true;
		}
		return HandleMatch(ref __result);
	}

	/// <summary>
	/// Derives a tag from a GameObject's or KPrefabID's prefab tag, from a Tag itself, or from a
	/// ComplexRecipe. Any other object keeps Tag.Invalid and falls through to the original.
	/// </summary>
	public static bool Prefix2(object obj, string facadeID, ref Tuple<Sprite, Color> __result)
	{
		Tag tag = Tag.Invalid;
		if (obj != null)
		{
			if (obj is GameObject)
			{
				KPrefabID kPrefabID = ((GameObject)obj).GetComponent<KPrefabID>();
				if (kPrefabID != null)
				{
					tag = kPrefabID.PrefabTag;
				}
			}
			else if (obj is KPrefabID)
			{
				tag = ((KPrefabID)obj).PrefabTag;
			}
			else if (obj is Tag)
			{
				tag = (Tag)obj;
			}
			else if (obj is ComplexRecipe)
			{
				ComplexRecipe complexRecipe = (ComplexRecipe)obj;
				// The id check ignores case, so an id such as "scoutroverkit_recipe" maps to
				// ScoutRoverKit. Otherwise the material of the first result is tested instead.
				if (complexRecipe.id != null && complexRecipe.id.IndexOf("ScoutRoverKit", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					tag = "ScoutRoverKit";
				}
				else if (complexRecipe.results != null && complexRecipe.results.Length > 0)
				{
					tag = complexRecipe.results[0].material;
				}
			}
		}
		if (!IsTarget(tag))
		{
			return true;
		}
		return HandleMatch(ref __result);
	}

	/// <summary>
	/// Uses the same tag derivation as Prefix2 for the three-parameter overload; animName and
	/// centered do not affect the outcome.
	/// </summary>
	public static bool Prefix3(object item, string animName, bool centered, ref Tuple<Sprite, Color> __result)
	{
		Tag tag = Tag.Invalid;
		if (item != null)
		{
			if (item is GameObject)
			{
				KPrefabID kPrefabID = ((GameObject)item).GetComponent<KPrefabID>();
				if (kPrefabID != null)
				{
					tag = kPrefabID.PrefabTag;
				}
			}
			else if (item is KPrefabID)
			{
				tag = ((KPrefabID)item).PrefabTag;
			}
			else if (item is Tag)
			{
				tag = (Tag)item;
			}
			else if (item is ComplexRecipe)
			{
				ComplexRecipe complexRecipe = (ComplexRecipe)item;
				if (complexRecipe.id != null && complexRecipe.id.IndexOf("ScoutRoverKit", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					tag = "ScoutRoverKit";
				}
				else if (complexRecipe.results != null && complexRecipe.results.Length > 0)
				{
					tag = complexRecipe.results[0].material;
				}
			}
		}
		if (!IsTarget(tag))
		{
			return true;
		}
		return HandleMatch(ref __result);
	}
}

public static class Assets_GetSprite_Patch
{
	public static bool Prefix1(Tag tag, ref Sprite __result)
	{
		if (Def_GetUISprite_Patch.IsTarget(tag))
		{
			// A null sprite is written to __result here, but returning true lets the original run
			// and replace it.
			__result = AssetLoader.LoadCustomSprite();
			return __result == null;
		}
		return true;
	}

	public static bool Prefix2(HashedString tag, ref Sprite __result)
	{
		if (Def_GetUISprite_Patch.IsTarget(tag))
		{
			__result = AssetLoader.LoadCustomSprite();
			return __result == null;
		}
		return true;
	}
}

public static class KBAC_GetUISprite_Patch
{
	/// <summary>
	/// A controller without a KPrefabID, or with a non-matching tag, falls through to the original.
	/// </summary>
	public static bool Prefix(KBatchedAnimController __instance, ref Tuple<Sprite, Color> __result)
	{
		KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
		if (kPrefabID != null && Def_GetUISprite_Patch.IsTarget(kPrefabID.PrefabTag))
		{
			Sprite sprite = AssetLoader.LoadCustomSprite();
			if (sprite != null)
			{
				__result = new Tuple<Sprite, Color>(sprite, Color.white);
				return false;
			}
		}
		return true;
	}
}
}
