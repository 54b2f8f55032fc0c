using HarmonyLib;
using Klei.AI;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SuperRover{
    [HarmonyPatch(typeof(ScoutRoverConfig), "CreatePrefab")]
public class ScoutRoverConfig_CreatePrefab_Patch
{
	public static void Postfix(GameObject __result)
	{
		__result.AddOrGet<InfiniteBatteryComponent>();
		__result.AddOrGet<RoverRechargeGuard>();
		__result.AddOrGet<RoverDiagnostics>();
		__result.AddOrGet<ScoutRoverCountComp>();
		__result.AddOrGet<RoverDeathDropComponent>();
		__result.AddOrGet<Effects>();
		__result.AddOrGet<Traits>();
		__result.AddOrGet<AttributeLevels>();
		__result.AddOrGet<Navigator>();
		Modifiers modifiers = __result.AddOrGet<Modifiers>();
		if ((UnityEngine.Object)modifiers != (UnityEngine.Object)null)
		{
			if (modifiers.initialAmounts == null)
			{
				modifiers.initialAmounts = (new List<string>());
			}
			if (modifiers.initialAttributes == null)
			{
				modifiers.initialAttributes = (new List<string>());
			}
			string[] array = new string[6] { "Learning", "Machinery", "Construction", "Botanist", "Athletics", "Art" };
			foreach (string id in array)
			{
				AddAttribute(modifiers, id);
			}
			try
			{
				string[] all_ATTRIBUTES = TUNING.DUPLICANTSTATS.ALL_ATTRIBUTES;
				foreach (string id2 in all_ATTRIBUTES)
				{
					AddAttribute(modifiers, id2);
				}
			}
			catch (Exception)
			{
			}
		}
		AmountInstance amountInstance = Db.Get().Amounts.InternalChemicalBattery.Lookup(__result);
		if (amountInstance != null)
		{
			amountInstance.value = amountInstance.GetMax();
		}
		__result.AddOrGet<RoverTraitsComponent>();
		__result.AddOrGet<RepackableComponent>();
		__result.AddOrGet<UserNameable>();
		__result.AddOrGet<RoverRowLink>();
		try
		{
			if ((UnityEngine.Object)modifiers != (UnityEngine.Object)null && modifiers.initialTraits != null)
			{
				foreach (string item in modifiers.initialTraits)
				{
					Trait trait = Db.Get().traits.TryGet(item);
					if (trait != null)
					{
						trait.disabledChoreGroups = ModUtil.ModDisabledChoreGroups();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning((object)("[SuperRover] rover trait groups: " + ex.Message));
		}
	}

	private static void AddAttribute(Modifiers modifiers, string id)
	{
		if (!modifiers.initialAttributes.Contains(id))
		{
			modifiers.initialAttributes.Add(id);
		}
	}
}
}
