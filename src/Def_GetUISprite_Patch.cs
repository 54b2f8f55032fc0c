using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace SuperRover{

public class Def_GetUISprite_Patch
{
	public static void SafeManualPatch(Harmony harmony)
	{
		Type typeFromHandle = typeof(Def);
		Type typeFromHandle2 = typeof(Assets);
		Type typeFromHandle3 = typeof(Def_GetUISprite_Patch);
		try
		{
			MethodInfo method = typeFromHandle.GetMethod("GetUISprite", new Type[2]
			{
				typeof(Tag),
				typeof(string)
			});
			if (method != null)
			{
				harmony.Patch(method, new HarmonyMethod(typeFromHandle3, "Prefix1", (Type[])null), (HarmonyMethod)null, (HarmonyMethod)null, (HarmonyMethod)null);
			}
			MethodInfo method2 = typeFromHandle.GetMethod("GetUISprite", new Type[2]
			{
				typeof(object),
				typeof(string)
			});
			if (method2 != null)
			{
				harmony.Patch(method2, new HarmonyMethod(typeFromHandle3, "Prefix2", (Type[])null), (HarmonyMethod)null, (HarmonyMethod)null, (HarmonyMethod)null);
			}
			MethodInfo method3 = typeFromHandle.GetMethod("GetUISprite", new Type[3]
			{
				typeof(object),
				typeof(string),
				typeof(bool)
			});
			if (method3 != null)
			{
				harmony.Patch(method3, new HarmonyMethod(typeFromHandle3, "Prefix3", (Type[])null), (HarmonyMethod)null, (HarmonyMethod)null, (HarmonyMethod)null);
			}
			MethodInfo method4 = typeFromHandle2.GetMethod("GetSprite", new Type[1] { typeof(Tag) });
			if (method4 != null)
			{
				harmony.Patch(method4, new HarmonyMethod(typeof(Assets_GetSprite_Patch), "Prefix1", (Type[])null), (HarmonyMethod)null, (HarmonyMethod)null, (HarmonyMethod)null);
			}
			MethodInfo method5 = typeFromHandle2.GetMethod("GetSprite", new Type[1] { typeof(HashedString) });
			if (method5 != null)
			{
				harmony.Patch(method5, new HarmonyMethod(typeof(Assets_GetSprite_Patch), "Prefix2", (Type[])null), (HarmonyMethod)null, (HarmonyMethod)null, (HarmonyMethod)null);
			}
		}
		catch (Exception)
		{
		}
	}

	public static bool IsTarget(Tag tag)
	{
		if (!tag.IsValid)
		{
			return false;
		}
		string text = tag.Name;
		if (!(text == "ScoutRoverKit") && !(text == "scout_rover_kit") && !(text == "ScoutBot"))
		{
			return text == "ScoutRover";
		}
		return true;
	}

	public static bool IsTarget(HashedString tag)
	{
		if (!(tag == (HashedString)"ScoutRoverKit"))
		{
			return tag == (HashedString)"scout_rover_kit";
		}
		return true;
	}

	private static bool HandleMatch(ref Tuple<Sprite, Color> result)
	{
		try
		{
			Sprite val = AssetLoader.LoadCustomSprite();
			if ((UnityEngine.Object)val != (UnityEngine.Object)null)
			{
				result = new Tuple<Sprite, Color>(val, Color.white);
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

	public static bool Prefix2(object obj, string facadeID, ref Tuple<Sprite, Color> __result)
	{
		Tag invalid = Tag.Invalid;
		if (obj != null)
		{
			if (obj is GameObject)
			{
				KPrefabID component = ((GameObject)obj).GetComponent<KPrefabID>();
				if ((UnityEngine.Object)component != (UnityEngine.Object)null)
				{
					invalid = component.PrefabTag;
				}
			}
			else if (obj is KPrefabID)
			{
				invalid = ((KPrefabID)obj).PrefabTag;
			}
			else if (obj is Tag)
			{
				invalid = (Tag)obj;
			}
			else if (obj is ComplexRecipe)
			{
				ComplexRecipe complexRecipe = (ComplexRecipe)obj;
				if (complexRecipe.id != null && complexRecipe.id.IndexOf("ScoutRoverKit", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					invalid = "ScoutRoverKit";
				}
				else if (complexRecipe.results != null && complexRecipe.results.Length > 0)
				{
					invalid = complexRecipe.results[0].material;
				}
			}
		}
		if (!IsTarget(invalid))
		{
			return true;
		}
		return HandleMatch(ref __result);
	}

	public static bool Prefix3(object item, string animName, bool centered, ref Tuple<Sprite, Color> __result)
	{
		Tag invalid = Tag.Invalid;
		if (item != null)
		{
			if (item is GameObject)
			{
				KPrefabID component = ((GameObject)item).GetComponent<KPrefabID>();
				if ((UnityEngine.Object)component != (UnityEngine.Object)null)
				{
					invalid = component.PrefabTag;
				}
			}
			else if (item is KPrefabID)
			{
				invalid = ((KPrefabID)item).PrefabTag;
			}
			else if (item is Tag)
			{
				invalid = (Tag)item;
			}
			else if (item is ComplexRecipe)
			{
				ComplexRecipe complexRecipe = (ComplexRecipe)item;
				if (complexRecipe.id != null && complexRecipe.id.IndexOf("ScoutRoverKit", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					invalid = "ScoutRoverKit";
				}
				else if (complexRecipe.results != null && complexRecipe.results.Length > 0)
				{
					invalid = complexRecipe.results[0].material;
				}
			}
		}
		if (!IsTarget(invalid))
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
			__result = AssetLoader.LoadCustomSprite();
			return (UnityEngine.Object)__result == (UnityEngine.Object)null;
		}
		return true;
	}

	public static bool Prefix2(HashedString tag, ref Sprite __result)
	{
		if (Def_GetUISprite_Patch.IsTarget(tag))
		{
			__result = AssetLoader.LoadCustomSprite();
			return (UnityEngine.Object)__result == (UnityEngine.Object)null;
		}
		return true;
	}
}

public static class KBAC_GetUISprite_Patch
{
	public static bool Prefix(KBatchedAnimController __instance, ref Tuple<Sprite, Color> __result)
	{
		KPrefabID component = __instance.GetComponent<KPrefabID>();
		if ((UnityEngine.Object)component != (UnityEngine.Object)null && Def_GetUISprite_Patch.IsTarget(component.PrefabTag))
		{
			Sprite val = AssetLoader.LoadCustomSprite();
			if ((UnityEngine.Object)val != (UnityEngine.Object)null)
			{
				__result = new Tuple<Sprite, Color>(val, Color.white);
				return false;
			}
		}
		return true;
	}
}
}
