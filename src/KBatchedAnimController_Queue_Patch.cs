using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions.Comparers;
namespace SuperRover{
    [HarmonyPatch(typeof(KAnimControllerBase), "Queue", new System.Type[] { typeof(HashedString), typeof(KAnim.PlayMode), typeof(float), typeof(float) })]
public class KBatchedAnimController_Queue_Patch
{
	public static bool Prefix(KAnimControllerBase __instance, ref HashedString anim_name)
	{
		try
		{
			if ((UnityEngine.Object)__instance == (UnityEngine.Object)null || (UnityEngine.Object)((Component)__instance).gameObject == (UnityEngine.Object)null)
			{
				return true;
			}
			KPrefabID component = ((Component)__instance).GetComponent<KPrefabID>();
			if ((UnityEngine.Object)component == (UnityEngine.Object)null || (!component.HasTag((Tag)"ScoutRover") && !component.HasTag((Tag)"ScoutBot")))
			{
				return true;
			}
			if (!__instance.HasAnimation(anim_name))
			{
				anim_name = "hover";
				((Component)__instance).gameObject.Trigger(-1061186183, (object)null);
			}
		}
		catch (Exception)
		{
		}
		return true;
	}
}
}
