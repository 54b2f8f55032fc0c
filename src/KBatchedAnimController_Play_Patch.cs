using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.Assertions.Comparers;
namespace SuperRover{
    [HarmonyPatch(typeof(KAnimControllerBase), "Play", new System.Type[] { typeof(HashedString), typeof(KAnim.PlayMode), typeof(float), typeof(float) })]
public class KBatchedAnimController_Play_Patch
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
			bool flag = true;
			bool isMovingToChargeArea = false;
			try
			{
				Navigator component2 = ((Component)__instance).GetComponent<Navigator>();
				if ((UnityEngine.Object)component2 != (UnityEngine.Object)null && ReflectCache.fTransitionDriver != null)
				{
					object value = ReflectCache.fTransitionDriver.GetValue(component2);
					if (value != null && ReflectCache.fTransition != null)
					{
						object value2 = ReflectCache.fTransition.GetValue(value);
						if (value2 != null && ReflectCache.fEnd != null)
						{
							NavType navType = (NavType)ReflectCache.fEnd.GetValue(value2);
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
			if (!flag && !isMovingToChargeArea)
			{
				return true;
			}
			if (!__instance.HasAnimation(anim_name))
			{
				HashedString pendingAnim = anim_name;
				anim_name = "hover";
				RoverTransitionRecovery component3 = ((Component)__instance).GetComponent<RoverTransitionRecovery>();
				if ((UnityEngine.Object)component3 != (UnityEngine.Object)null)
				{
					component3.pendingAnim = pendingAnim;
					component3.pendingController = __instance;
					if (isMovingToChargeArea)
					{
						component3.pendingTimer = 0f;
						component3.isManeuver = false;
					}
					else
					{
						if (pendingAnim.HashValue == 1410188730 || pendingAnim.HashValue == -1654478913)
						{
							component3.pendingTimer = 0.15f;
							component3.isManeuver = false;
						}
						else if (pendingAnim.HashValue == -17081860 || pendingAnim.HashValue == 420810836)
						{
							component3.pendingTimer = 0.5f;
							component3.isManeuver = true;
						}
						else
						{
							component3.pendingTimer = 0.1f;
							component3.isManeuver = false;
						}
					}
				}
			}
		}
		catch (Exception)
		{
		}
		return true;
	}
}
}
