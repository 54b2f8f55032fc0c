/*
 * Prefix on KAnimControllerBase.Play for objects tagged ScoutRover or ScoutBot. It swaps any
 * animation the controller lacks for "hover" and records the requested animation on
 * RoverTransitionRecovery together with a timer value. The navigator's current transition is read
 * through ReflectCache fields; a transition ending in the Tube nav type sets the timer to 0. Play
 * always proceeds, using the possibly replaced name.
 */
using HarmonyLib;
using System;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(KAnimControllerBase), "Play", new System.Type[] { typeof(HashedString), typeof(KAnim.PlayMode), typeof(float), typeof(float) })]
public class KBatchedAnimController_Play_Patch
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
			bool isRover = true;
			bool isMovingToChargeArea = false;
			// Each reflected field is null-checked before use, and any exception leaves
			// isMovingToChargeArea false.
			try
			{
				Navigator navigator = __instance.GetComponent<Navigator>();
				if (navigator != null && ReflectCache.fTransitionDriver != null)
				{
					object driver = ReflectCache.fTransitionDriver.GetValue(navigator);
					if (driver != null && ReflectCache.fTransition != null)
					{
						object transition = ReflectCache.fTransition.GetValue(driver);
						if (transition != null && ReflectCache.fEnd != null)
						{
							NavType navType = (NavType)ReflectCache.fEnd.GetValue(transition);
							if (navType == NavType.Tube)
							{
								isMovingToChargeArea = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			if (!isRover && !isMovingToChargeArea)
			{
				return true;
			}
			// An animation the controller has is played unchanged, and nothing is recorded.
			if (!__instance.HasAnimation(anim_name))
			{
				HashedString pendingAnim = anim_name;
				anim_name = "hover";
				// Without a RoverTransitionRecovery component, the name is still swapped to hover
				// but the requested animation is not kept.
				RoverTransitionRecovery recovery = __instance.GetComponent<RoverTransitionRecovery>();
				if (recovery != null)
				{
					recovery.pendingAnim = pendingAnim;
					recovery.pendingController = __instance;
					if (isMovingToChargeArea)
					{
						recovery.pendingTimer = 0f;
						recovery.isManeuver = false;
					}
					else
					{
						// Timer and isManeuver depend on the requested hash: two hashes get 0.15,
						// two others get 0.5 with isManeuver set, and any other hash gets 0.1.
						if (pendingAnim.HashValue == 1410188730 || pendingAnim.HashValue == -1654478913)
						{
							recovery.pendingTimer = 0.15f;
							recovery.isManeuver = false;
						}
						else if (pendingAnim.HashValue == -17081860 || pendingAnim.HashValue == 420810836)
						{
							recovery.pendingTimer = 0.5f;
							recovery.isManeuver = true;
						}
						else
						{
							recovery.pendingTimer = 0.1f;
							recovery.isManeuver = false;
						}
					}
				}
			}
		}
		catch (Exception)
		{
		}
		// Exceptions anywhere above are swallowed so the original Play still runs.
		return true;
	}
}
}
