/*
 * Prefix on KAnimControllerBase.Queue that, for objects tagged ScoutRover or ScoutBot, replaces an
 * animation the controller lacks with "hover" and raises an event on the game object. The queue
 * call then proceeds with the new name.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(KAnimControllerBase), "Queue", new System.Type[] { typeof(HashedString), typeof(KAnim.PlayMode), typeof(float), typeof(float) })]
public class KBatchedAnimController_Queue_Patch
{
	public static bool Prefix(KAnimControllerBase __instance, ref HashedString anim_name)
	{
		try
		{
			if (__instance == null || __instance.gameObject == null)
			{
				return true;
			}
			KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
			if (kPrefabID == null || (!kPrefabID.HasTag((Tag)"ScoutRover") && !kPrefabID.HasTag((Tag)"ScoutBot")))
			{
				return true;
			}
			if (!__instance.HasAnimation(anim_name))
			{
				anim_name = "hover";
				// Unlike the Play patch, nothing is recorded on RoverTransitionRecovery; the event
				// is triggered without data.
				__instance.gameObject.Trigger(-1061186183);
			}
		}
		catch (Exception)
		{
		}
		return true;
	}
}
}
